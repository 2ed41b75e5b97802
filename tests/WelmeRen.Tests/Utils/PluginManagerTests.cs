using System.IO;
using System.Linq;
using WelmeRen.Tests.Utils;
using WelmeRen.Utils.Plugin;
using Xunit;

[assembly: FactoryPlugin(typeof(TestPlugin))]

namespace WelmeRen.Tests.Utils
{
    public class TestPlugin : IFactoryPlugin
    {
        public static int Initialized;
        public string Name { get { return "test plug-in"; } }
        public void Initialize() { Initialized++; }
        public void InitializeUI() { }
        public void Terminate() { }
    }

    public class PluginManagerTests
    {
        [Fact]
        public void LoadsThePluginThatADllDeclaresAndSkipsTheRest()
        {
            var testDll = typeof(TestPlugin).Assembly.Location;
            var utilsDll = typeof(FactoryPluginManager).Assembly.Location;
            var before = TestPlugin.Initialized;
            var manager = new FactoryPluginManager(testDll, utilsDll, Path.Combine(Path.GetTempPath(), "no-such-plugin.dll"));
            manager.LoadPlugIns();
            Assert.Equal("test plug-in", manager.LoadedPlugins.Single().Name);
            Assert.Equal(before + 1, TestPlugin.Initialized);
        }
    }
}
