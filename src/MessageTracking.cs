/*
 * Plain data holders for messages and related records, with no behaviour beyond the defaults set
 * by their field initialisers. CSendMessage and CReceivedMessage each describe one message,
 * CMessageData describes one logged transfer, and CHostUpdateData carries a computer name. Each
 * new instance gets a fresh GUID string and the current time, so copying fields from another
 * instance needs care to keep or replace these.
 */
using System;
using A;

public class MessageTracking
{
	public MessageTracking()
	{
	}

	public class CSendMessage
	{
		public string recipient;

		public long messageId;

		public long batchId;

		public bool isFlash;

		public Exception exceptionState;

		public int partCount;

		public bool requestReport;

		public string sender = "";

		public string message = "";

		public string messageType = "";

		public string port = "";

		public string priority = StringTable.Get(2396);

		public string subject = "";

		public string userName = "";

		/// <summary>
		/// A new send record allows three retries unless this is changed.
		/// </summary>
		public int retries = 3;

		public string smsc = "";

		public string encoding = "";

		public string userData = "";

		public string reference = "";

		/// <summary>
		/// Generated for each new instance, so two records never share a GUID unless one is copied
		/// over.
		/// </summary>
		public string messageGuid = Guid.NewGuid().ToString();

		public string status = "";

		public string statusText = "";

		public string errorText = "";

		public DateTime createdDT = DateTime.Now;

		public DateTime sendDT = DateTime.Now;

		/// <summary>
		/// MinValue is the default for an outgoing message, while CReceivedMessage defaults
		/// expiryDT to MaxValue.
		/// </summary>
		public DateTime expiryDT = DateTime.MinValue;

		public string customField1 = "";

		public string customField2 = "";

		public string customField3 = "";

		public string customField4 = "";

		public string customField5 = "";
	}

	public class CReceivedMessage
	{
		public bool isReport;

		public bool isMultipart;

		public bool isProcessed;

		public Exception exceptionState;

		/// <summary>
		/// messageType and format start with the same StringTable entry.
		/// </summary>
		public string messageType = StringTable.Get(48269);

		public string sender = "";

		public string recipient = "";

		public string message = "";

		public string port = "";

		public string priority = StringTable.Get(2396);

		public string subject = "";

		public string userName = "";

		public DateTime receivedDT = DateTime.Now;

		public DateTime expiryDT = DateTime.MaxValue;

		public string smsc = "";

		public string format = StringTable.Get(48269);

		public string userData = "";

		public string reference = "";

		public string status = "";

		public string statusText = "";

		public string errorText = "";

		public string originalSender = "";

		public string destination = "";

		public string messageGuid = Guid.NewGuid().ToString();

		public string customField1 = "";

		public string customField2 = "";

		public string customField3 = "";

		public string customField4 = "";

		public string customField5 = "";

		public string customField6 = "";

		public string customField7 = "";

		public string customField8 = "";

		public string customField9 = "";
	}

	public class CMessageData
	{
		public Exception exceptionState = null;

		public DateTime dtSend = DateTime.Now;

		public DateTime dtComplete = DateTime.Now;

		public string messageType = "";

		public string message = "";

		public string attachment = "";

		public string originating = "";

		public string destination = "";

		/// <summary>
		/// A new record has messageID -1, while uniqueID, totalCC and currentCC start at 1 and
		/// isLastBatch is true, so a record that is never filled in reads as the single, final
		/// item.
		/// </summary>
		public long messageID = -1L;

		public string hostCC = "";

		public long uniqueID = 1L;

		public long totalCC = 1L;

		public long currentCC = 1L;

		public bool isLastBatch = true;

		public string status = "";

		public string sender = "";

		public string subject = "";

		public string smtp = "";

		public string from = "";

		public string to = "";

		public string cc = "";

		public string bcc = "";

		public string port = "";

		public string remoteHost = "";

		public string remoteEmail = "";
	}

	public class CHostUpdateData
	{
		/// <summary>
		/// This is null until it is set, unlike the string fields of the other classes, which start
		/// as "".
		/// </summary>
		public string computerName;
	}
}
