/*
 * Runs a background worker that sends queued message events to a TrackingClient, carries out
 * queued requests, and keeps an external helper process running when the settings ask for one.
 * Other threads only touch shared state under m_lockObject. AddItem and SetSettings hand work in,
 * and GetResponse and GetMessageInfo collect the results. The worker drains m_incomingItems into
 * m_items, which only it touches, and handles one item each pass. Stop asks the loop to end. The
 * worker then spends at most five seconds flushing message events, ends the helper process and
 * marks itself stopped.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using A;

public class MessageTracker
{
	private TrackingClient m_client;

	private bool m_settingsChanged;

	private Settings m_settings;

	private Response m_response;

	private bool m_stopRequested;

	private bool m_stopped;

	private Process m_process;

	/// <summary>
	/// Touched only by the worker thread, so it is used without the lock.
	/// </summary>
	private ArrayList m_items = new ArrayList();

	private Settings m_newSettings = new Settings();

	private readonly object m_lockObject = new object();

	/// <summary>
	/// Error records from the worker, waiting for GetMessageInfo to take them.
	/// </summary>
	private ArrayList m_messageInfo = new ArrayList();

	private ArrayList m_incomingItems = new ArrayList();

	/// <summary>
	/// Host and port of the running helper process; "" and -1 mean none. StartProgram compares a
	/// new URL against these.
	/// </summary>
	private string m_programHost = "";

	private int m_programPort = -1;

	public MessageTracker()
	{
	}

	public void Start()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			// Each call starts a new worker thread, so Start should be called once per Stop.
			Thread thread = new Thread(new ThreadStart(ThreadWork));
			thread.Start();
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void Stop()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_stopRequested = true;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void SetSettings(Settings settings)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			// Only the reference is stored. The worker clones it on its next pass, so later
			// changes to the object take effect only after another SetSettings call.
			m_newSettings = settings;
			m_settingsChanged = true;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	private Settings GetSettings()
	{
		Settings settings;
		Monitor.Enter(m_lockObject);
		try
		{
			// The flag is cleared under the same lock as the clone, so a SetSettings call that
			// arrives during this call is not lost.
			m_settingsChanged = false;
			settings = m_newSettings.Clone();
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
		return settings;
	}

	private bool SettingsChanged
	{
		get
		{
			return m_settingsChanged;
		}
	}

	public void AddItem(object data, ItemType type)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			Item item = new Item();
			item.Data = data;
			item.Type = type;
			m_incomingItems.Add(item);
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public ArrayList GetMessageInfo()
	{
		ArrayList arrayList = null;
		Monitor.Enter(m_lockObject);
		try
		{
			if (m_messageInfo.Count > 0)
			{
				// The caller gets a copy and the list is cleared, so each record is returned
				// exactly once; when nothing is waiting, null is returned rather than an empty
				// list.
				arrayList = new ArrayList(m_messageInfo.GetRange(0, m_messageInfo.Count));
				m_messageInfo.Clear();
			}
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
		return arrayList;
	}

	private void SetResponse(string text, bool success)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_response = new Response();
			m_response.Text = text;
			m_response.Success = success;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public Hashtable GetResponse()
	{
		Hashtable hashtable = null;
		Monitor.Enter(m_lockObject);
		try
		{
			// Only the latest response is kept, and it is cleared once read, so a second call
			// returns null until the worker sets a new one.
			if (m_response != null)
			{
				hashtable = new Hashtable();
				hashtable[StringTable.Get(60390)] = StringTable.Get(64013);
				hashtable[StringTable.Get(64074)] = m_response.Success ? StringTable.Get(25098) : StringTable.Get(2396);
				if (m_response.Success)
				{
					hashtable[StringTable.Get(64101)] = StringTable.Get(64136);
				}
				else
				{
					hashtable[StringTable.Get(64101)] = StringTable.Get(64197);
				}
				hashtable[StringTable.Get(64232)] = m_response.Text;
				m_response = null;
			}
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
		return hashtable;
	}

	private void ThreadWork()
	{
		TimeSpan flushTime = new TimeSpan(0, 0, 5);
		ResetState();
		try
		{
			// If this constructor throws, the error is recorded and the loop still runs.
			m_client = new TrackingClient("", true, true, 5);
		}
		catch (Exception ex)
		{
			try
			{
				AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
			}
			catch
			{
			}
		}
		while (!StopRequested)
		{
			try
			{
				// m_settings stays null until the first SetSettings call, so items build up in
				// m_items unhandled until then.
				if (SettingsChanged)
				{
					m_settings = GetSettings();
					m_client.Configure(m_settings.url, m_settings.autoConnect, m_settings.autoReconnect, m_settings.timeout);
					if (m_settings.enabled && m_settings.url.StartsWith(StringTable.Get(2263)))
					{
						StartProgram(m_settings.url);
					}
					else
					{
						StopProgram();
					}
				}
			}
			catch (Exception ex)
			{
				try
				{
					AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
				}
				catch
				{
				}
			}
			try
			{
				MoveIncomingItems();
				// Only the head item is handled on each pass.
				if (m_settings != null && m_items.Count > 0)
				{
					try
					{
						if (m_settings.enabled && m_settings.trackMessages)
						{
							// A message event is sent only while tracking is enabled. Otherwise it
							// is dropped without being sent.
							if (((Item)m_items[0]).Type == ItemType.MessageInfo)
							{
								MessageTrackaging.CMessageInfo info = (MessageTrackaging.CMessageInfo)((Item)m_items[0]).Data;
								m_client.LogMessage(info.sendDT, info.messageType, info.message, info.details, info.status);
							}
						}
					}
					catch (Exception ex)
					{
						AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
					}
					try
					{
						if (((Item)m_items[0]).Type == ItemType.Request)
						{
							TrackingClient.Request request = (TrackingClient.Request)((Item)m_items[0]).Data;
							// When this starts a new helper process, the one-second wait gives it
							// time to come up before the request is sent.
							if (StartProgram(request.url))
							{
								Thread.Sleep(1000);
							}
							string response = m_client.ProcessRequest(request);
							SetResponse(response, true);
							// After a request, the helper process goes back to what the current
							// settings call for, since the request may have started a different
							// one.
							if (m_settings.enabled && m_settings.url.StartsWith(StringTable.Get(2263)))
							{
								StartProgram(m_settings.url);
							}
							else
							{
								StopProgram();
							}
						}
					}
					catch (Exception ex)
					{
						SetResponse(ex.Message, false);
					}
					// The head is removed even if sending or the request failed, so a failing item
					// is never retried.
					m_items.RemoveAt(0);
				}
			}
			catch (Exception ex)
			{
				try
				{
					AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
				}
				catch
				{
				}
			}
			// The loop polls every 250 ms when idle and every 50 ms while items are waiting.
			Thread.Sleep(m_items.Count == 0 ? 250 : 50);
		}
		try
		{
			DateTime startDT = DateTime.Now;
			MoveIncomingItems();
			// Requests found during the flush are dropped without a response. If no settings were
			// ever applied, nothing is flushed.
			while (m_settings != null && m_items.Count > 0 && DateTime.Now.Subtract(startDT) < flushTime)
			{
				try
				{
					if (m_settings.enabled && m_settings.trackMessages)
					{
						if (((Item)m_items[0]).Type == ItemType.MessageInfo)
						{
							MessageTrackaging.CMessageInfo info = (MessageTrackaging.CMessageInfo)((Item)m_items[0]).Data;
							m_client.LogMessage(info.sendDT, info.messageType, info.message, info.details, info.status);
						}
					}
				}
				catch (Exception ex)
				{
					AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
				}
				m_items.RemoveAt(0);
			}
		}
		catch (Exception ex)
		{
			try
			{
				AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
			}
			catch
			{
			}
		}
		StopProgram();
		SetStopped();
	}

	private void MoveIncomingItems()
	{
		ArrayList arrayList = TakeIncomingItems();
		if (arrayList != null)
		{
			m_items.AddRange(arrayList);
		}
	}

	private bool StopRequested
	{
		get
		{
			bool result;
			Monitor.Enter(m_lockObject);
			try
			{
				result = m_stopRequested;
			}
			finally
			{
				Monitor.Exit(m_lockObject);
			}
			return result;
		}
	}

	private bool IsStopped
	{
		get
		{
			bool result;
			Monitor.Enter(m_lockObject);
			try
			{
				result = m_stopped;
			}
			finally
			{
				Monitor.Exit(m_lockObject);
			}
			return result;
		}
	}

	private void ResetState()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_stopRequested = false;
			m_stopped = false;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	private void SetStopped()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_stopped = true;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	private void AddMessageInfo(MessageTrackaging.CMessageInfo info)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_messageInfo.Add(info);
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	private ArrayList TakeIncomingItems()
	{
		ArrayList arrayList = null;
		Monitor.Enter(m_lockObject);
		try
		{
			if (m_incomingItems.Count > 0)
			{
				arrayList = new ArrayList(m_incomingItems);
				m_incomingItems.Clear();
			}
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
		return arrayList;
	}

	private void AddErrorInfo(DateTime dtSend, string messageType, string strMessage, string strDetails)
	{
		MessageTrackaging.CMessageInfo info = new MessageTrackaging.CMessageInfo();
		try
		{
			info.sendDT = dtSend;
			info.messageType = messageType;
			info.message = strMessage;
			info.details = strDetails;
			info.status = StringTable.Get(63966);
			AddMessageInfo(info);
		}
		catch
		{
		}
	}

	/// <summary>
	/// The helper is restarted only when host or port differ from the current ones, and true is
	/// returned only when a process was launched here. Example: if the text after the first eight
	/// characters is "prog?5000?x", the host is "prog" and the port is 5000. With fewer than three
	/// '?'-separated parts, nothing happens.
	/// </summary>
	private bool StartProgram(string url)
	{
		bool result = false;
		string[] parts;
		string host = "";
		int port = -1;
		try
		{
			if (url.StartsWith(StringTable.Get(2263)))
			{
				string address = url.Substring(8);
				parts = address.Split(new char[] { '?' });
				if (parts.Length >= 3)
				{
					host = parts[0].Trim();
					try
					{
						// A port that does not parse leaves port at -1, which is then compared and
						// passed on as it is.
						port = int.Parse(parts[1].Trim());
					}
					catch
					{
					}
					if (host != m_programHost || port != m_programPort)
					{
						m_programHost = host;
						m_programPort = port;
						result = StartProgram(m_programHost, m_programPort);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
		}
		return result;
	}

	private bool StartProgram(string host, int port)
	{
		bool result = true;
		// Monitor is re-entrant, so this can be reached while the lock is already held, as
		// OnProgramExited does, and CloseProgram's own Enter nests inside.
		Monitor.Enter(m_lockObject);
		try
		{
			// Passing false keeps m_programHost and m_programPort, which the restart in
			// OnProgramExited depends on.
			CloseProgram(false);
			m_process = new Process();
			m_process.EnableRaisingEvents = true;
			m_process.Exited += new EventHandler(OnProgramExited);
			m_process.StartInfo.UseShellExecute = false;
			m_process.StartInfo.CreateNoWindow = true;
			// The host part of the URL is used as the executable path, and the port is passed as a
			// command-line argument.
			m_process.StartInfo.FileName = host;
			m_process.StartInfo.Arguments = StringTable.Get(64265) + port.ToString();
			m_process.StartInfo.EnvironmentVariables[StringTable.Get(64272)] = StringTable.Get(25098);
			result = m_process.Start();
		}
		catch (Exception ex)
		{
			AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
		return result;
	}

	private void StopProgram()
	{
		CloseProgram(true);
	}

	private void CloseProgram(bool reset)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			if (m_process != null)
			{
				// Detached first, because HasExited can raise Exited on this thread.
				m_process.Exited -= new EventHandler(OnProgramExited);
				if (!m_process.HasExited)
				{
					m_process.Kill();
				}
				m_process.Dispose();
			}
			m_process = null;
			if (reset)
			{
				m_programHost = "";
				m_programPort = -1;
			}
		}
		catch (Exception ex)
		{
			AddErrorInfo(DateTime.Now, MessageTrackaging.COMM_RECEIVE, ex.Message, ex.StackTrace);
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	/// <summary>
	/// Starts the program again a second after it exits, unless it has been closed or replaced
	/// meanwhile. The restart runs as a work item of its own, because the process raises this
	/// event under its own lock, which Dispose takes while m_lockObject is held.
	/// </summary>
	private void OnProgramExited(object sender, EventArgs e)
	{
		ThreadPool.QueueUserWorkItem(delegate
		{
			Thread.Sleep(1000);
			Monitor.Enter(m_lockObject);
			try
			{
				if (sender == m_process)
				{
					StartProgram(m_programHost, m_programPort);
				}
			}
			finally
			{
				Monitor.Exit(m_lockObject);
			}
		});
	}

	private class Item
	{
		public ItemType Type;

		public object Data;
	}

	public class Response
	{
		public bool Success;

		public string Text = "";
	}

	public class Settings
	{
		public bool enabled;

		public bool trackMessages;

		public string url = StringTable.Get(64315);

		public bool autoConnect = true;

		public bool autoReconnect = true;

		public int timeout = 5;

		/// <summary>
		/// Copies every field. A new Settings field must be added here, or the worker will never
		/// see it.
		/// </summary>
		public Settings Clone()
		{
			Settings settings = new Settings();
			settings.enabled = enabled;
			settings.url = url;
			settings.autoConnect = autoConnect;
			settings.autoReconnect = autoReconnect;
			settings.trackMessages = trackMessages;
			settings.timeout = timeout;
			return settings;
		}
	}

	public enum ItemType : int
	{
		/// <summary>
		/// An item whose type is neither MessageInfo nor Request is removed without any action.
		/// </summary>
		None = 0,
		MessageInfo = 1,
		Request = 2
	}
}
