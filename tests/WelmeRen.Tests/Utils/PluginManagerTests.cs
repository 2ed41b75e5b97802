/*
 * Checks FactoryPluginManager. It takes a list of DLL paths, loads the plug-in that each DLL
 * declares through the assembly-level FactoryPlugin attribute, calls Initialize on it and keeps it
 * in LoadedPlugins. This test assembly declares TestPlugin for itself, so it serves as the plug-in
 * DLL. The tests also show that a bare file name is resolved against the utils folder while the
 * working folder is left unchanged. A file that is not an assembly throws BadImageFormatException,
 * and no plug-in stays loaded.
 */
using System;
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
        /// <summary>
        /// Static, so the count spans all loads in the process; tests compare it with the value
        /// read before loading rather than with zero.
        /// </summary>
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
            // There are three candidates: the test DLL with the attribute, the utils DLL without
            // it, and a path that does not exist. Exactly one plug-in results, so the last two are
            // passed over without error.
            var manager = new FactoryPluginManager(testDll, utilsDll, Path.Combine(Path.GetTempPath(), "no-such-plugin.dll"));
            manager.LoadPlugIns();
            Assert.Equal("test plug-in", manager.LoadedPlugins.Single().Name);
            Assert.Equal(before + 1, TestPlugin.Initialized);
        }

        [Fact]
        public void PluginNamesResolveAgainstTheUtilsFolderAndTheWorkingFolderIsKept()
        {
            // A plug-in named without a folder is looked for next to WelmeRen.Utils.dll.
            var utilsFolder = Path.GetDirectoryName(typeof(FactoryPluginManager).Assembly.Location);
            var plugin = Path.Combine(utilsFolder, "RelativeTestPlugin.dll");
            // Copies the test DLL under another name into the utils folder, replacing any file
            // already there.
            File.Copy(typeof(TestPlugin).Assembly.Location, plugin, true);
            var workingFolder = Environment.CurrentDirectory;
            // Moves the working folder to temp, where a lookup relative to it would not find the
            // DLL.
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                var manager = new FactoryPluginManager("RelativeTestPlugin.dll");
                manager.LoadPlugIns();
                Assert.Single(manager.LoadedPlugins);
                // Trailing separators are trimmed from both sides because the two forms of the
                // temp path may differ in a final slash.
                Assert.Equal(Path.GetFullPath(Path.GetTempPath()).TrimEnd('/', '\\'), Environment.CurrentDirectory.TrimEnd('/', '\\'));
            }
            finally
            {
                Environment.CurrentDirectory = workingFolder;
                File.Delete(plugin);
            }
        }

        [Fact]
        public void ADllThatIsNoAssemblyStopsTheLoading()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var bogus = Path.Combine(folder, "NotAPlugin.dll");
            // A few bytes that do not form a valid assembly image.
            File.WriteAllBytes(bogus, new byte[] { 0x4D, 0x5A, 1, 2, 3, 4 });
            try
            {
                // The bad file is listed first, so the exception ends loading before the valid
                // test DLL is reached, which leaves LoadedPlugins empty.
                var manager = new FactoryPluginManager(bogus, typeof(TestPlugin).Assembly.Location);
                Assert.Throws<BadImageFormatException>(() => manager.LoadPlugIns());
                Assert.Empty(manager.LoadedPlugins);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
