/*
 * Loads the string table, registers a handler that appends details of any unhandled exception to a
 * log file in the application's base directory, and then runs a Windows service.
 */
using System;
using System.IO;
using A;

namespace LanmeTec
{
	/// <summary>
	/// Service startup class.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Starts program.
		/// </summary>
		private static void Main()
		{
			// Must run first, because the exception handler builds the log path and its separators
			// from this table.
			Startup.LoadStringTable();

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

			// Start up service.
			System.ServiceProcess.ServiceBase.Run(new System.ServiceProcess.ServiceBase[]{new MessageService()});
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			Exception exception = args.ExceptionObject as Exception;

			string directory = AppDomain.CurrentDomain.BaseDirectory;
			string logPath = Path.Combine(directory, StringTable.Get(65199));
			// Each entry holds the local time, the message and the full exception text, joined by
			// fixed separators. The entry is appended, so earlier entries are kept.
			File.AppendAllText(logPath, DateTime.Now.ToString() + StringTable.Get(5417) + exception.Message + StringTable.Get(5417) + exception.ToString() + StringTable.Get(62736));
		}
	}
}
