using Xunit;

namespace BelvoTor.Tests
{
    public class HelperTests
    {
        [Fact]
        public void BothHashesAreSha256InTheirOwnCase()
        {
            const string abc = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

            // The same SHA-256 digest, upper-case hex from QuickHash and lower-case from
            // ComputeSha256Hash.
            Assert.Equal(abc.ToUpperInvariant(), StringHelper.QuickHash("abc"));
            Assert.Equal(abc, StringHelper.ComputeSha256Hash("abc"));
        }

        [Fact]
        public void JavaScriptMillisecondsCountFromTheUtcEpoch()
        {
            Assert.Equal(1500, new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc).ToJavaScriptMilliseconds());
            Assert.Equal(-1000, new DateTime(1969, 12, 31, 23, 59, 59, DateTimeKind.Utc).ToJavaScriptMilliseconds());
            // Local time is turned back into UTC before counting, so the zone does not change the
            // result.
            Assert.Equal(1577836800000, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime().ToJavaScriptMilliseconds());
        }

        [Fact]
        public void PostUrlIsTheUParameterElseTheUrlItself()
        {
            // The "u" parameter is URL-decoded (%20 becomes a space). Without it the URL comes
            // back unchanged.
            Assert.Equal("https://a.b/c d", Reach.Call("ExtractUrlPost", "https://l.x/l.php?u=https%3A%2F%2Fa.b%2Fc%20d&h=1"));
            Assert.Equal("https://a.b/c?x=1", Reach.Call("ExtractUrlPost", "https://a.b/c?x=1"));
        }
    }
}
