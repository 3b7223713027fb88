using System;
using System.Collections;
using System.Data.SQLite;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MessageServer.Tests
{
	public class MessageStoreTests : IDisposable
	{
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "MessageStoreTests-" + Guid.NewGuid().ToString("N"));

		private readonly string m_database;

		private readonly string m_log;

		public MessageStoreTests()
		{
			Directory.CreateDirectory(m_folder);
			m_database = Path.Combine(m_folder, "store.db");
			m_log = Path.Combine(m_folder, "errors.log");
		}

		public void Dispose()
		{
			SQLiteConnection.ClearAllPools();
			Directory.Delete(m_folder, true);
		}

		private string LogText()
		{
			return File.Exists(m_log) ? File.ReadAllText(m_log) : "";
		}

		[Fact]
		public void QueuedFilesAreStoredListedAndRemoved()
		{
			MessageStore store = new MessageStore(m_database, new OC(m_log), true);
			DateTime first = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
			store.QueueFile(first, "out/one.msg", "in/one");
			MessageStore.QueuedFile second = new MessageStore.QueuedFile();
			second.MessagePath = "out/two.msg";
			store.QueueFiles(new ArrayList { second });

			Assert.Equal(new ArrayList { first.ToFileTimeUtc().ToString() }, store.GetQueuedTimestamps("out/one.msg"));
			Assert.Single(store.GetQueuedTimestamps("out/two.msg"));
			store.RemoveQueuedFile("out/one.msg");
			Assert.Empty(store.GetQueuedTimestamps("out/one.msg"));
			Assert.Single(store.GetQueuedTimestamps("out/two.msg"));
			Assert.DoesNotContain("no such table", LogText());
		}

		[Fact]
		public void GetSettingReadsTheConfigureTableOrGivesTheDefault()
		{
			MessageStore store = new MessageStore(m_database, new OC(m_log), true);
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=\"" + m_database + "\""))
			{
				connection.Open();
				SQLiteCommand command = new SQLiteCommand("INSERT INTO configure (param, value) VALUES (@param, @value)", connection);
				command.Parameters.Add(new SQLiteParameter("@param", "smtp_port"));
				command.Parameters.Add(new SQLiteParameter("@value", "2525"));
				command.ExecuteNonQuery();
			}

			Assert.Equal("2525", store.GetSetting("smtp_port", "25"));
			Assert.Equal("25", store.GetSetting("smtp_host", "25"));
		}

		[Fact]
		public void SyncRegistryWritesAValueAndReadsItBackForTheDefault()
		{
			Registry.LocalMachine.CreateSubKey("SOFTWARE").Close();
			MessageStore store = new MessageStore(m_database, new OC(m_log), true);

			Assert.Equal("stamp-1", store.SyncRegistry("stamp-1", ""));
			Assert.Equal("stamp-1", store.SyncRegistry("", ""));
			Assert.Equal("stamp-2", store.SyncRegistry("stamp-2", ""));
			Assert.Equal("stamp-2", store.SyncRegistry("", ""));
		}

		[Fact]
		public void TablesSurviveSerialiseAndParse()
		{
			Hashtable table = new Hashtable();
			table["name"] = "queue one";
			table["count"] = "42";
			table["when"] = new DateTime(2026, 12, 15).Ticks.ToString();
			table["on"] = "True";

			Hashtable parsed = MessageStore.ParseTable(MessageStore.SerializeTable(table));
			Assert.Equal(4, parsed.Count);
			Assert.Equal("queue one", MessageStore.GetString(parsed, "name", "none"));
			Assert.Equal(42L, MessageStore.GetLong(parsed, "count", -1));
			Assert.Equal(new DateTime(2026, 12, 15), MessageStore.GetDate(parsed, "when", DateTime.MinValue));
			Assert.True(MessageStore.GetBool(parsed, "on", false));
		}

		[Fact]
		public void ValueReadersFallBackOnMissingOrUnparsableValues()
		{
			Hashtable table = MessageStore.ParseTable("<d><r><n>count</n><v>many</v></r><r><n>on</n><v>yes</v></r></d>");
			Assert.Equal("none", MessageStore.GetString(table, "missing", "none"));
			Assert.Equal(-1L, MessageStore.GetLong(table, "count", -1));
			Assert.Equal(0L, MessageStore.GetLong(table, "missing", -1));
			Assert.Equal(DateTime.MaxValue, MessageStore.GetDate(table, "count", DateTime.MaxValue));
			Assert.True(MessageStore.GetBool(table, "on", true));
			Assert.False(MessageStore.GetBool(table, "missing", true));
		}

		[Fact]
		public void ReadOnlyStoreLogsAFailedWriteInsteadOfThrowing()
		{
			new MessageStore(m_database, new OC(m_log), true);
			string readOnlyLog = Path.Combine(m_folder, "read-only.log");
			MessageStore reader = new MessageStore(m_database, new OC(readOnlyLog), false);

			reader.QueueFile("out/one.msg", "in/one");

			Assert.Contains("readonly", File.ReadAllText(readOnlyLog));
			Assert.Empty(reader.GetQueuedTimestamps("out/one.msg"));
		}
	}
}
