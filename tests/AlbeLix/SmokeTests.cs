using Xunit;
namespace Tests.AlbeLix
{
    public class SmokeTests
    {
        [Fact]
        public void Bitness() { Assert.True(global::AlbeLix.WindowsVersionInfo.is64bit()); Assert.NotEqual((global::AlbeLix.Internet.InternetTools.ConnectionState)0, global::AlbeLix.Internet.InternetTools.ConnectionStateViaWinApi()); }
    }
}
