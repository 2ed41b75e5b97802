using System;
using System.IO;
using System.Linq;
using Autodesk.Connectivity.Explorer.Extensibility;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using VaultExplorerHost;
using VaultStandIn;
using WelmeRen.VaultExplorer.Addin;
using Xunit;

namespace WelmeRen.Tests.VaultAddin
{
    [Collection("Vault connection")]
    public class ExtensionHostTests
    {
        // DetailTabs and OnLogOff are not called: they load the tab type, which holds a WindowsFormsIntegration
        // (WPF) host that Mono lacks.
        [Fact]
        public void TheHostLoadsTheExtensionWithItsCommandsAndLogOnKeepsTheConnection()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelmeRen.VaultExplorer.Addin.vcet.config");
            IExplorerExtension extension = Program.LoadExtension(config);
            var sites = extension.CommandSites().ToList();
            Assert.All(sites, s => Assert.Equal(CommandSiteLocation.ToolsMenu, s.Location));
#if DEBUG
            Assert.Equal(new[] { "FactoryAssetLibraryConfigCommand", "InitFactoryVaultCommand" }, sites.Select(s => s.Commands.Single().Id));
#else
            Assert.Equal(new[] { "FactoryAssetLibraryConfigCommand" }, sites.Select(s => s.Commands.Single().Id));
#endif

            var other = new InMemoryVault();
            other.AddPropertyDefinition(SampleVault.LibraryRoot, "root", Autodesk.Connectivity.WebServices.DataType.Bool, false, true, true, new[] { "FLDR" });
            var first = new ExplorerApplication(new Connection(other));
            extension.OnLogOn(first);
            Assert.Same(first.Connection, VaultConnectionMgr.VaultConnection);
            Assert.Empty(VaultLibraryMgr.AllFactoryLibraryRoots);

            // Log on to another vault: the cached definition ids of the first one are dropped.
            var second = new ExplorerApplication(new Connection(SampleVault.Create()));
            extension.OnLogOn(second);
            Assert.Same(second.Connection, VaultConnectionMgr.VaultConnection);
            Assert.Equal(new[] { "$/Factory Libraries" }, VaultLibraryMgr.AllFactoryLibraryRoots.Select(f => f.FullName));
        }
    }
}
