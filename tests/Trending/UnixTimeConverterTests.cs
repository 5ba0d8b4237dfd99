using System;
using App.UnixTime;
using Xunit;

namespace DCT.Tests.Trending
{
    public class UnixTimeConverterTests
    {
        [Fact]
        public void CountsSecondsFromTheYear2000()
        {
            Assert.Equal(new DateTime(2000, 1, 1), UnixTimeConverter.ToDateTime(0));
            Assert.Equal(86400u, UnixTimeConverter.ToUnixSeconds(new DateTime(2000, 1, 2)));
        }
    }
}
