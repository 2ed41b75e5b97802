/*
 * Checks how VaultLibraryMgr marks folders as factory library roots through a boolean folder
 * property, and how it lists those roots. Each test puts a new sample vault on the static
 * VaultConnectionMgr.VaultConnection and calls OnLogIn before querying. The "Vault connection"
 * collection stops these tests from running at the same time as other tests that use the same
 * static.
 */
using System;
using System.Linq;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using VaultExplorerHost;
using VaultStandIn;
using WelmeRen.VaultExplorer.Addin;
using Xunit;

namespace WelmeRen.Tests.VaultAddin
{
    [Collection("Vault connection")]
    public class LibraryRootTests
    {
        /// <summary>
        /// Sorted by name, since these tests do not depend on the order in which
        /// AllFactoryLibraryRoots returns folders.
        /// </summary>
        private static string[] Roots()
        {
            return VaultLibraryMgr.AllFactoryLibraryRoots.Select(f => f.FullName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void SetAndClearALibraryRootAndListTheRoots()
        {
            InMemoryVault vault = SampleVault.Create();
            VaultConnectionMgr.VaultConnection = new Connection(vault);
            VaultLibraryMgr.OnLogIn();
            var libraries = vault.Folders.Single(f => f.FullName == "$/Factory Libraries");
            var projects = vault.Folders.Single(f => f.FullName == "$/Projects");
            // The sample vault starts with exactly one root.
            Assert.Equal(new[] { "$/Factory Libraries" }, Roots());

            VaultLibraryMgr.SetFactoryAssetLlibraryRoot(projects, true);
            Assert.Equal(new[] { "$/Factory Libraries", "$/Projects" }, Roots());

            // Clearing a root removes it from the list, and setting it again below brings it back
            // next to Projects.
            VaultLibraryMgr.SetFactoryAssetLlibraryRoot(libraries, false);
            Assert.Equal(new[] { "$/Projects" }, Roots());

            VaultLibraryMgr.SetFactoryAssetLlibraryRoot(libraries, true);
            Assert.Equal(new[] { "$/Factory Libraries", "$/Projects" }, Roots());
        }

        [Fact]
        public void ClearingAFolderThatWasNeverARootLeavesItWithoutTheFlag()
        {
            InMemoryVault vault = SampleVault.Create();
            VaultConnectionMgr.VaultConnection = new Connection(vault);
            VaultLibraryMgr.OnLogIn();
            var conveyors = vault.Folders.Single(f => f.FullName == "$/Factory Libraries/Conveyors");

            // Clearing a folder that was never a root leaves its property value null rather than
            // storing false.
            VaultLibraryMgr.SetFactoryAssetLlibraryRoot(conveyors, false);

            Assert.Null(vault.GetValue(conveyors.Id, vault.FindPropertyDefinition(SampleVault.LibraryRoot).Id));
            Assert.Equal(new[] { "$/Factory Libraries" }, Roots());
        }

        [Fact]
        public void AVaultNotSetUpForFactoryIsReported()
        {
            VaultConnectionMgr.VaultConnection = new Connection(new InMemoryVault());
            VaultLibraryMgr.OnLogIn();

            // An empty vault lacks the library root property definition, so reading the roots
            // throws with this message.
            var error = Assert.Throws<InvalidOperationException>(() => VaultLibraryMgr.AllFactoryLibraryRoots);
            Assert.Equal("Current vault is not created for Factory", error.Message);
        }
    }
}
