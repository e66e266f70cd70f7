using TrueAPIAdapter;
using Xunit;

namespace SyraRia.Tests
{
    public class TrueAPIAdapterTests
    {
        [Fact]
        public void StringRoundTrip()
        {
            TA_String s = "abc";
            Assert.Equal("abc", (string)s);
        }
    }
}
