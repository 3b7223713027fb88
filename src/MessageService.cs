/*
 * Runs an SMSServer as a Windows service: OnStart creates the server and runs its Run method on a
 * separate thread, and the other service callbacks forward stop, pause, continue, custom-command
 * and power requests to that same m_server instance. Each handler catches exceptions and writes
 * them to the event log, creating the event source first if needed. Only OnStart rethrows. Stop
 * and power handlers poll the server every 250 ms until it reports completion.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using A;

public class MessageService : ServiceBase
{
	/// <summary>
	/// Codes start at 128 because the service control manager reserves custom command values below
	/// 128 for its own controls.
	/// </summary>
	private enum CustomCommands : int
	{
		Navigate = 128,
		RefreshFolders = 129,
		Pause = 130,
		Continue = 131
	}

	public const string c_strSource = "WeldadorSMSService";

	private SMSServer m_server;

	private ThreadStart m_threadStart;

	private Thread m_thread;

	/// <summary>
	/// ServiceName is set from the same StringTable entry, so the event source matches the service
	/// name.
	/// </summary>
	private string m_eventSource = StringTable.Get(63452);

	private string m_eventLog = StringTable.Get(63847);

	public MessageService()
	{
		// Automatic start/stop log entries are off, so the only entries written are the error
		// entries from the catch blocks.
		AutoLog = false;
		try
		{
			this.InitializeComponent();
		}
		catch (Exception ex)
		{
			// WriteEntry needs a registered source, so it is created under m_eventLog the first
			// time an error is logged.
			if (!EventLog.SourceExists(m_eventSource))
			{
				EventLog.CreateEventSource(m_eventSource, m_eventLog);
			}
			EventLog.WriteEntry(m_eventSource, StringTable.Get(63870) + ex.Message, EventLogEntryType.Error, 300);
		}
	}

	private void InitializeComponent()
	{
		ServiceName = StringTable.Get(63452);
		CanPauseAndContinue = true;
		CanHandlePowerEvent = true;
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
	}

	protected override void OnStart(string[] args)
	{
		try
		{
			// The handlers below all use the instance created here.
			m_server = new SMSServer();
			m_threadStart = new ThreadStart(m_server.Run);
			m_thread = new Thread(m_threadStart);
			m_thread.Start();
		}
		catch (Exception ex)
		{
			if (!EventLog.SourceExists(m_eventSource))
			{
				EventLog.CreateEventSource(m_eventSource, m_eventLog);
			}
			EventLog.WriteEntry(m_eventSource, StringTable.Get(63487) + ex.Message, EventLogEntryType.Error, 300);
			// Rethrowing makes the service controller treat the start as failed instead of running
			// without a server thread.
			throw;
		}
	}

	protected override void OnStop()
	{
		try
		{
			m_server.Stop();
			// Blocks until the server reports it has stopped, checking every 250 ms with no time
			// limit.
			while (!m_server.IsStopped())
			{
				Thread.Sleep(250);
			}
		}
		catch (Exception ex)
		{
			if (!EventLog.SourceExists(m_eventSource))
			{
				EventLog.CreateEventSource(m_eventSource, m_eventLog);
			}
			EventLog.WriteEntry(m_eventSource, StringTable.Get(63542) + ex.Message, EventLogEntryType.Error, 300);
		}
	}

	protected override void OnPause()
	{
		try
		{
			m_server.Pause();
		}
		catch (Exception ex)
		{
			if (!EventLog.SourceExists(m_eventSource))
			{
				EventLog.CreateEventSource(m_eventSource, m_eventLog);
			}
			EventLog.WriteEntry(m_eventSource, StringTable.Get(63595) + ex.Message, EventLogEntryType.Error, 300);
		}
	}

	protected override void OnContinue()
	{
		try
		{
			m_server.Continue();
		}
		catch (Exception ex)
		{
			if (!EventLog.SourceExists(m_eventSource))
			{
				EventLog.CreateEventSource(m_eventSource, m_eventLog);
			}
			EventLog.WriteEntry(m_eventSource, StringTable.Get(63650) + ex.Message, EventLogEntryType.Error, 300);
		}
	}

	protected override void OnCustomCommand(int command)
	{
		try
		{
			// Codes outside the four enum values are ignored.
			switch (command)
			{
			case (int)CustomCommands.Navigate:
				m_server.RequestNavigate(true);
				break;
			case (int)CustomCommands.RefreshFolders:
				m_server.RequestRefreshFolders(true);
				break;
			case (int)CustomCommands.Pause:
				m_server.RequestPause(true);
				break;
			case (int)CustomCommands.Continue:
				m_server.RequestContinue(true);
				break;
			}
		}
		catch (Exception ex)
		{
			if (!EventLog.SourceExists(m_eventSource))
			{
				EventLog.CreateEventSource(m_eventSource, m_eventLog);
			}
			EventLog.WriteEntry(m_eventSource, StringTable.Get(63711) + ex.Message, EventLogEntryType.Error, 300);
		}
	}

	protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
	{
		// The wait is capped at 10 seconds from entry; polling every 250 ms gives about 40 checks,
		// plus one final sleep after the limit is passed.
		TimeSpan timeout = new TimeSpan(0, 0, 10);
		bool timedOut = false;
		DateTime started = DateTime.Now;
		try
		{
			// Only these two statuses suspend the server, and only the four resume-type statuses
			// below resume it; other statuses are ignored.
			if (powerStatus == PowerBroadcastStatus.QuerySuspend || powerStatus == PowerBroadcastStatus.Suspend)
			{
				m_server.Suspend(true);
				while (m_server.IsSuspending() && !timedOut)
				{
					if (started.Add(timeout) < DateTime.Now)
					{
						timedOut = true;
					}
					Thread.Sleep(250);
				}
			}
			else
			{
				switch (powerStatus)
				{
				case PowerBroadcastStatus.QuerySuspendFailed:
				case PowerBroadcastStatus.ResumeAutomatic:
				case PowerBroadcastStatus.ResumeCritical:
				case PowerBroadcastStatus.ResumeSuspend:
					m_server.Resume(true);
					while (m_server.IsResuming() && !timedOut)
					{
						if (started.Add(timeout) < DateTime.Now)
						{
							timedOut = true;
						}
						Thread.Sleep(250);
					}
					break;
				}
			}
		}
		catch (Exception ex)
		{
			if (!EventLog.SourceExists(m_eventSource))
			{
				EventLog.CreateEventSource(m_eventSource, m_eventLog);
			}
			EventLog.WriteEntry(m_eventSource, StringTable.Get(63782) + ex.Message, EventLogEntryType.Error, 300);
		}
		// Returns true even after an error or timeout, so a QuerySuspend request is never refused.
		return true;
	}
}
