using WelmeRen.Server.Storage;
using Xunit;

namespace WelmeRen.Tests.ServerStorage
{
    public class ConfigurationTests
    {
        [Fact]
        public void TheServerHostComesFromTheConfigurationNextToTheAssembly()
        {
            // WelmeRen.Server.Storage.dll.config ships pointing at the local server stand-in.
            Assert.Equal("http://127.0.0.1:8731", FactoryServerRequests.ServerHostUrl);
        }
    }
}
