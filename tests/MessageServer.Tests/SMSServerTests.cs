using System;
using System.Threading;
using Xunit;

namespace MessageServer.Tests
{
	public class SMSServerTests
	{
		private static void WaitFor(Func<bool> done)
		{
			DateTime limit = DateTime.Now.AddSeconds(10);
			while (!done() && DateTime.Now < limit)
			{
				Thread.Sleep(50);
			}
		}

		[Fact]
		public void WorkLoopAcknowledgesSuspendAndResumeThenStops()
		{
			SMSServer server = new SMSServer();
			Thread thread = new Thread(new ThreadStart(server.Run));
			thread.Start();

			server.Suspend(true);
			Assert.True(server.IsSuspending());
			WaitFor(() => !server.IsSuspending());
			Assert.False(server.IsSuspending());

			server.Resume(true);
			Assert.True(server.IsResuming());
			WaitFor(() => !server.IsResuming());
			Assert.False(server.IsResuming());

			Assert.False(server.IsStopped());
			server.Stop();
			Assert.True(thread.Join(10000));
			Assert.True(server.IsStopped());
		}
	}
}
