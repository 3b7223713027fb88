/*
 * Keeps a bounded, lock-guarded history of recent message events, drops repeats, and passes each
 * new entry to SMSServerDBWorker and MessageTracker. The shorter AddMessageInfo overloads fill in
 * an empty source and destination and a default status, then call the seven-argument form that
 * does the work. Both collaborators come from the constructor or the two setters and must be
 * non-null before an entry is stored.
 */
using System;
using System.Collections;
using System.Threading;
using A;

public class MessageTrackaging
{
	public class CMessageInfo
	{
		public DateTime sendDT = DateTime.Now;

		public string messageType = StringTable.Get(25098);

		public string message = "";

		public string details = "";

		public string source = "";

		public string destination = "";

		public string status = "";
	}

	private SMSServerDBWorker m_ss;

	private MessageTracker m_cs;

	public readonly object lockObject = new object();

	/// <summary>
	/// Oldest entry first, and never more than 200 entries, because AddMessageInfo drops index 0
	/// once the count goes past that.
	/// </summary>
	private ArrayList arrMessageInfo = new ArrayList();

	public MessageTrackaging(SMSServerDBWorker ss, MessageTracker cs)
	{
		m_ss = ss;
		m_cs = cs;
	}

	public static string COMM_SEND = StringTable.Get(2396);

	public static string COMM_SEND_BATCH = StringTable.Get(4749);

	public static string COMM_RECEIVE = StringTable.Get(4752);

	public static string DESCRIPTION_SYNCHRONIZING = StringTable.Get(61669);

	public void SetSmsService(SMSServerDBWorker ss)
	{
		m_ss = ss;
	}

	public void SetConnectionState(MessageTracker cs)
	{
		m_cs = cs;
	}

	public void AddMessageInfo(DateTime dtSend, string messageType, string strMessage, string strDetails)
	{
		AddMessageInfo(dtSend, messageType, strMessage, strDetails, "", "", StringTable.Get(63909));
	}

	public void AddMessageInfo(DateTime dtSend, string messageType, string strMessage, string strDetails, string strStatus)
	{
		AddMessageInfo(dtSend, messageType, strMessage, strDetails, "", "", strStatus);
	}

	public void AddMessageInfo(DateTime dtSend, string messageType, string strMessage, string strDetails, string strSource, string strDestination, string strStatus)
	{
		bool duplicate = false;
		ArrayList outdated = null;
		// The lock stays held across the calls to m_ss and m_cs, and MessageTracker.AddItem takes
		// the tracker's lock inside it, so this lock is always taken before the tracker's.
		Monitor.Enter(lockObject);
		try
		{
			int index = 0;
			while (index < arrMessageInfo.Count)
			{
				CMessageInfo cMessageInfo = (CMessageInfo)arrMessageInfo[index];
				// Entries of type COMM_SEND or DESCRIPTION_SYNCHRONIZING are never checked for
				// repeats, so they are always stored.
				if (messageType != COMM_SEND)
				{
					if (messageType != DESCRIPTION_SYNCHRONIZING)
					{
						if (cMessageInfo.message == strMessage && cMessageInfo.source == strSource && cMessageInfo.destination == strDestination)
						{
							duplicate = true;
							// For example, a match sent 30 minutes earlier is a repeat and nothing
							// is added, while a match sent 90 minutes earlier is evicted and the
							// new entry is stored.
							if (dtSend.Subtract(cMessageInfo.sendDT) > new TimeSpan(1, 0, 0))
							{
								duplicate = false;
								if (outdated == null)
								{
									outdated = new ArrayList();
								}
								outdated.Add(cMessageInfo);
							}
						}
					}
				}
				index++;
			}
			// Matches are removed only after the scan, so the index loop never runs over a list
			// that is shrinking.
			if (outdated != null)
			{
				foreach (CMessageInfo outdatedInfo in outdated)
				{
					arrMessageInfo.Remove(outdatedInfo);
				}
			}
			if (!duplicate)
			{
				CMessageInfo cMessageInfo = new CMessageInfo();
				cMessageInfo.messageType = messageType;
				if (messageType == DESCRIPTION_SYNCHRONIZING)
				{
					cMessageInfo.messageType = COMM_SEND_BATCH;
				}
				cMessageInfo.message = strMessage;
				cMessageInfo.source = strSource;
				cMessageInfo.destination = strDestination;
				cMessageInfo.details = strDetails;
				cMessageInfo.sendDT = dtSend;
				cMessageInfo.status = strStatus;
				arrMessageInfo.Add(cMessageInfo);
				if (arrMessageInfo.Count > 200)
				{
					arrMessageInfo.RemoveAt(0);
				}
				ArrayList added = new ArrayList();
				added.Add(cMessageInfo);
				m_ss.AddInfo(added, SMSServerDBWorker.InfoType.MessageInfo);
				// This is the status that MessageTracker.AddErrorInfo gives its own error records;
				// entries with it are saved through m_ss but not queued to the tracker.
				if (cMessageInfo.status != StringTable.Get(63966))
				{
					m_cs.AddItem(cMessageInfo, MessageTracker.ItemType.MessageInfo);
				}
			}
		}
		finally
		{
			Monitor.Exit(lockObject);
		}
	}
}
