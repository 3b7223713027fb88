using System;
using Xunit;

namespace MessageServer.Tests
{
	public class BCryptTests
	{
		private const string Salt = "$2a$06$DCq7YPn5Rq63x1Lad4cll.";

		[Fact]
		public void HashesMatchBcryptAndVerifyRoundTrips()
		{
			// Expected values computed by the npm package bcryptjs with the same key bytes.
			Assert.Equal(Salt + "TV4S6ytwfsfvkgY8jIucDrjc8deX1s.", BCrypt.HashPassword("", Salt));
			Assert.Equal(Salt + "FatWQjJiJNJpXcLoEatkfRbTmj/p4S2", BCrypt.HashPassword("ab", Salt));

			string salt = BCrypt.GenerateSalt(4);
			Assert.Matches(@"^\$2a\$04\$[./A-Za-z0-9]{22}$", salt);
			string hash = BCrypt.HashString("secret", 4);
			Assert.Equal(60, hash.Length);
			Assert.True(BCrypt.Verify("secret", hash));
			Assert.False(BCrypt.Verify("Secret", hash));
		}

		[Fact]
		public void MalformedSaltsAndCostsOutOfRangeAreRejected()
		{
			Assert.Throws<ArgumentException>(() => BCrypt.HashPassword("pw", ""));
			Assert.Throws<FormatException>(() => BCrypt.HashPassword("pw", "$3a$06$DCq7YPn5Rq63x1Lad4cll."));
			Assert.Throws<FormatException>(() => BCrypt.HashPassword("pw", "$2b$06$DCq7YPn5Rq63x1Lad4cll."));
			Assert.Throws<FormatException>(() => BCrypt.HashPassword("pw", "$2a$100$DCq7YPn5Rq63x1Lad4cll."));
			Assert.Throws<ArgumentException>(() => BCrypt.HashPassword("pw", "$2a$06$DCq7!Pn5Rq63x1Lad4cll."));
			Assert.Throws<ArgumentException>(() => BCrypt.HashPassword("pw", "$2a$03$DCq7YPn5Rq63x1Lad4cll."));
			Assert.Throws<FormatException>(() => BCrypt.Verify("pw", "$2x$06$DCq7YPn5Rq63x1Lad4cll.TV4S6ytwfsfvkgY8jIucDrjc8deX1s."));
			Assert.Throws<ArgumentOutOfRangeException>(() => BCrypt.GenerateSalt(3));
			Assert.Throws<ArgumentOutOfRangeException>(() => BCrypt.GenerateSalt(32));
		}
	}
}
