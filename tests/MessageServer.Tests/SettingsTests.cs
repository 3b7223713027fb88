using Xunit;

namespace MessageServer.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void ValuesParseSerialiseAndMergeWithBOverridingA()
		{
			string a = "<d><host>alpha</host><port>1</port></d>";
			Settings.Values parsed = new Settings.Values(new Settings.Values(a).ToString());
			Assert.Equal(2, parsed.Items.Count);
			Assert.Equal("alpha", parsed.Items["host"]);

			Settings.Values merged = new Settings.Values(Settings.Values.Merge(a, "<d>\n  <port>2</port>\n  <user>bob</user>\n</d>"));
			Assert.Equal(3, merged.Items.Count);
			Assert.Equal("alpha", merged.Items["host"]);
			Assert.Equal("2", merged.Items["port"]);
			Assert.Equal("bob", merged.Items["user"]);
		}

		[Fact]
		public void MergeWithMalformedBKeepsWhatWasReadBeforeTheFault()
		{
			string a = "<d><host>alpha</host><port>1</port></d>";
			Settings.Values unchanged = new Settings.Values(Settings.Values.Merge(a, "not xml"));
			Assert.Equal(2, unchanged.Items.Count);
			Assert.Equal("1", unchanged.Items["port"]);

			Settings.Values partial = new Settings.Values(Settings.Values.Merge(a, "<d><port>2</port><user>"));
			Assert.Equal(2, partial.Items.Count);
			Assert.Equal("2", partial.Items["port"]);
			Assert.False(partial.Items.ContainsKey("user"));
		}
	}
}
