/*
 * Checks VaultLinkMgr.GetAssetDataForAssetObject. For an asset entity it reads the asset data
 * property from the file linked by "Asset-File Link" and ignores a file joined by the source file
 * link. It returns an empty string for a layout entity and for an asset that has no such link. The
 * data is stored as UTF-16 bytes and read back as text.
 */
using System.Text;
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using VaultExplorerHost;
using VaultStandIn;
using WelmeRen.VaultExplorer.Addin;
using Xunit;

namespace WelmeRen.Tests.VaultAddin
{
    [Collection("Vault connection")]
    public class VaultLinkTests
    {
        [Fact]
        public void AssetDataIsReadFromTheAssetFileLinkOnlyAndOnlyForAssets()
        {
            InMemoryVault vault = SampleVault.Create();
            VaultConnectionMgr.VaultConnection = new Connection(vault);
            VaultLibraryMgr.OnLogIn();
            long assetData = vault.FindPropertyDefinition(SampleVault.AssetData).Id;
            CustEnt conveyor = vault.CustomEntities.Find(e => e.Name == "Conveyor");
            CustEnt hallA = vault.CustomEntities.Find(e => e.Name == "Hall A");
            long source = vault.AddFile("conveyor.src");
            long model = vault.AddFile("conveyor.ipt");
            // Both files carry asset data, so the returned text shows which link was followed.
            vault.SetValue(source, assetData, Encoding.Unicode.GetBytes("<source/>"));
            vault.SetValue(model, assetData, Encoding.Unicode.GetBytes("<Family/>"));
            vault.AddLink("CUSTENT", conveyor.Id, "FILE", source, "Asset-Source File Link");
            vault.AddLink("CUSTENT", conveyor.Id, "FILE", model, "Asset-File Link");
            // Hall A is a layout, so the same kind of link still yields an empty string for it.
            vault.AddLink("CUSTENT", hallA.Id, "FILE", model, "Asset-File Link");

            Assert.Equal("<Family/>", VaultLinkMgr.GetAssetDataForAssetObject(conveyor));
            Assert.Equal(string.Empty, VaultLinkMgr.GetAssetDataForAssetObject(hallA));
            Assert.Equal(string.Empty, VaultLinkMgr.GetAssetDataForAssetObject(vault.CustomEntities.Find(e => e.Name == "Robot")));
        }
    }
}
