using Xunit;

namespace MessageServer.Tests
{
	public class DefaultResponseTests
	{
		[Fact]
		public void GetAnswersDefault()
		{
			Assert.Equal(HandlerResult.Default, DefaultResponse.Get(null, "name", "value", "data"));
		}
	}
}
