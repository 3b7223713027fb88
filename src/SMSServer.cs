using System;
using System.Threading;

/// <summary>
/// The service's work loop, which MessageService runs on its own thread. Requests are set from
/// the service's thread and taken by the next pass of the loop.
/// </summary>
public class SMSServer
{
	private bool m_stopRequested;

	private bool m_stopped;

	private bool m_paused;

	private bool m_suspended;

	private bool m_navigateRequested;

	private bool m_refreshFoldersRequested;

	private bool m_pauseRequested;

	private bool m_continueRequested;

	private bool m_suspendRequested;

	private bool m_resumeRequested;

	private readonly object m_lockObject = new object();

	public SMSServer()
	{
	}

	public void Run()
	{
		while (!TakeRequests())
		{
			Thread.Sleep(250);
		}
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

	/// <summary>
	/// Takes the pending requests and returns whether a stop was requested. Navigate and
	/// refresh-folders requests are cleared: this source holds no part for them to drive.
	/// </summary>
	private bool TakeRequests()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			if (m_pauseRequested)
			{
				m_paused = true;
				m_pauseRequested = false;
			}
			if (m_continueRequested)
			{
				m_paused = false;
				m_continueRequested = false;
			}
			if (m_suspendRequested)
			{
				m_suspended = true;
				m_suspendRequested = false;
			}
			if (m_resumeRequested)
			{
				m_suspended = false;
				m_resumeRequested = false;
			}
			m_navigateRequested = false;
			m_refreshFoldersRequested = false;
			return m_stopRequested;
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

	public bool IsStopped()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			return m_stopped;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void Pause()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_paused = true;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void Continue()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_paused = false;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void RequestNavigate(bool request)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_navigateRequested = request;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void RequestRefreshFolders(bool request)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_refreshFoldersRequested = request;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void RequestPause(bool request)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_pauseRequested = request;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void RequestContinue(bool request)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_continueRequested = request;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void Suspend(bool request)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_suspendRequested = request;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public bool IsSuspending()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			return m_suspendRequested;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public void Resume(bool request)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			m_resumeRequested = request;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}

	public bool IsResuming()
	{
		Monitor.Enter(m_lockObject);
		try
		{
			return m_resumeRequested;
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}
}
