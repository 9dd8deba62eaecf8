using DRADEVIO.OpenAPISDK.BaseLayer.Discovery;
using Xunit;

namespace DRADEVIO.OpenAPISDK.Tests
{
    public class OperatingSystemCheckTests
    {
        [Fact]
        public void GetOSAnswersLinux()
        {
            Assert.Equal(OperatingSystemCheck.EnumOperatingSystem.Linux, OperatingSystemCheck.GetOS());
        }
    }
}
