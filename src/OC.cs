using System;
using System.IO;
using System.Threading;

/// <summary>
/// The error log: each entry is appended as one line to the file given at construction.
/// </summary>
public class OC
{
	/// <summary>
	/// The type of an error entry.
	/// </summary>
	public const int C = 1;

	private readonly object m_lockObject = new object();

	private string m_path;

	public OC(string path)
	{
		m_path = path;
	}

	public void A(DateTime time, int type, string text, string details)
	{
		Monitor.Enter(m_lockObject);
		try
		{
			File.AppendAllText(m_path, time.ToString("o") + "\t" + type + "\t" + text + "\t" + details + Environment.NewLine);
		}
		finally
		{
			Monitor.Exit(m_lockObject);
		}
	}
}
