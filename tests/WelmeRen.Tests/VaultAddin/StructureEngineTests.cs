/*
 * Checks the chain that turns a vault custom entity into a display tree.
 * DataToDataNodeVautConvertor reads the entity and its links into DataNodes. One of three level
 * convertors then groups these into ViewNodes by asset, configuration or instance and adds
 * quantities. ViewNodeToViewVaultTabConvertor fills a tree list from the result. A layout gives a
 * Uses tree of what it holds, and an asset gives a WhereUsed tree of the layouts that hold it.
 * Each test gets a new sample vault, set as the shared connection in the constructor.
 */
using System.Linq;
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using VaultExplorerHost;
using VaultStandIn;
using WelmeRen.VaultExplorer.Addin;
using WelmeRen.VaultExplorer.Addin.FactoryDataBrowser;
using Xunit;

namespace WelmeRen.Tests.VaultAddin
{
    [Collection("Vault connection")]
    public class StructureEngineTests
    {
        /// <summary>
        /// A new vault for each test instance, so links that one test adds do not reach another.
        /// </summary>
        private readonly InMemoryVault _vault = SampleVault.Create();

        public StructureEngineTests()
        {
            VaultConnectionMgr.VaultConnection = new Connection(_vault);
            VaultLibraryMgr.OnLogIn();
        }

        private DataNode DataNodes(string name)
        {
            return new DataToDataNodeVautConvertor().Convert(_vault.CustomEntities.Single(e => e.Name == name));
        }

        // Children are rendered in name order, since nodes of one name and type have no fixed order.
        private static string Render(ViewNode node)
        {
            // Output is type, name, key parameters for AssetConfig nodes only, "x" and quantity,
            // then the rendered children sorted inside braces. For example, a Robot asset with one
            // child renders as "Asset Robot x1 {AssetConfig Robot Reach:1200 x1}".
            return node.NodeType + " " + node.Name + (node.NodeType == ViewNodeType.AssetConfig ? " " + node.KeyParameters : "") + " x" + node.Quantity
                + (node.Children.Count == 0 ? "" : " {" + string.Join(", ", node.Children.Select(Render).OrderBy(s => s)) + "}");
        }

        [Fact]
        public void ALayoutWithASubLayoutGivesItsUsesAtEachDisplayLevel()
        {
            DataNode hallA = DataNodes("Hall A");
            Assert.Equal(RelationType.Uses, hallA.Relation);
            // Each conveyor instance in Hall A is a separate data child, so Conveyor appears
            // twice.
            Assert.Equal(new[] { "Cell 1", "Conveyor", "Conveyor" }, hallA.Children.Select(c => c.Name));
            Assert.Equal(DataNodeType.Layout, hallA.Children[0].NodeType);
            // The sub-layout Cell 1 carries its own contents as children.
            Assert.Equal(new[] { "I-4" }, hallA.Children[0].Children.Select(c => c.ID));
            Assert.Equal(new[] { "I-1", "I-2" }, hallA.Children.Skip(1).Select(c => c.ID).OrderBy(i => i));

            // At asset level the two conveyor instances merge into one Asset node with quantity 2.
            Assert.Equal("Layout Hall A x3 {Asset Conveyor x2, Layout Cell 1 x1 {Asset Robot x1}}",
                         Render(new DataNodeToViewNodeAssetLevelConvertor().Convert(hallA)));
            // Configuration level splits Conveyor by its key parameters into two configurations,
            // each with quantity 1.
            Assert.Equal("Layout Hall A x3 {Asset Conveyor x2 {AssetConfig Conveyor Length:2000 x1, AssetConfig Conveyor Length:3000 x1}, "
                         + "Layout Cell 1 x1 {Asset Robot x1 {AssetConfig Robot Reach:1200 x1}}}",
                         Render(new DataNodeToViewNodeConfigLevelConvertor().Convert(hallA)));
            // Instance level adds one AssetInstance under each configuration.
            Assert.Equal("Layout Hall A x3 {Asset Conveyor x2 {AssetConfig Conveyor Length:2000 x1 {AssetInstance Conveyor x1}, "
                         + "AssetConfig Conveyor Length:3000 x1 {AssetInstance Conveyor x1}}, "
                         + "Layout Cell 1 x1 {Asset Robot x1 {AssetConfig Robot Reach:1200 x1 {AssetInstance Robot x1}}}}",
                         Render(new DataNodeToViewNodeInstanceLevelConvertor().Convert(hallA)));
        }

        [Fact]
        public void ASubLayoutThatLinksBackToItsParentIsShownOnce()
        {
            long hallA = _vault.CustomEntities.Single(e => e.Name == "Hall A").Id;
            long cell1 = _vault.CustomEntities.Single(e => e.Name == "Cell 1").Id;
            // Links Cell 1 back to Hall A, which forms a cycle; the expected tree is unchanged, so
            // Hall A is not expanded a second time.
            _vault.AddLink("CUSTENT", cell1, "CUSTENT", hallA, "Layout-Layout Link");
            Assert.Equal("Layout Hall A x3 {Asset Conveyor x2, Layout Cell 1 x1 {Asset Robot x1}}",
                         Render(new DataNodeToViewNodeAssetLevelConvertor().Convert(DataNodes("Hall A"))));
        }

        [Fact]
        public void AnAssetUsedByTwoLayoutsGivesWhereItIsUsedAtEachDisplayLevel()
        {
            DataNode conveyor = DataNodes("Conveyor");
            Assert.Equal(RelationType.WhereUsed, conveyor.Relation);
            // Hall A appears twice because it holds two Conveyor instances.
            Assert.Equal(new[] { "Hall A", "Hall A", "Hall B" }, conveyor.Children.Select(c => c.Name));
            Assert.All(conveyor.Children, c => Assert.Equal(DataNodeType.Layout, c.NodeType));
            Assert.Equal(new[] { "I-1", "I-2", "I-3" }, conveyor.Children.Select(c => c.ID).OrderBy(i => i));

            // The layouts are grouped by name: two uses in Hall A, one in Hall B.
            Assert.Equal("Asset Conveyor x3 {Layout Hall A x2, Layout Hall B x1}",
                         Render(new DataNodeToViewNodeAssetLevelConvertor().Convert(conveyor)));
            // Here configurations come first and layouts under them: Length 2000 is used once in
            // each hall, and Length 3000 only in Hall A.
            Assert.Equal("Asset Conveyor x3 {AssetConfig Conveyor Length:2000 x2 {Layout Hall A x1, Layout Hall B x1}, "
                         + "AssetConfig Conveyor Length:3000 x1 {Layout Hall A x1}}",
                         Render(new DataNodeToViewNodeConfigLevelConvertor().Convert(conveyor)));
            Assert.Equal("Asset Conveyor x3 {AssetConfig Conveyor Length:2000 x2 {AssetInstance Conveyor x1 {Layout Hall A x1}, "
                         + "AssetInstance Conveyor x1 {Layout Hall B x1}}, AssetConfig Conveyor Length:3000 x1 {AssetInstance Conveyor x1 {Layout Hall A x1}}}",
                         Render(new DataNodeToViewNodeInstanceLevelConvertor().Convert(conveyor)));
        }

        // The tree list stand-in shows its nodes in a WinForms TreeView; it is read through dynamic, as this project
        // has no WinForms reference.
        private static string Rows(dynamic nodes)
        {
            // Builds "[imageIndex values children]" for each row, recursing into child rows; each
            // view node's Tag holds the TreeListNode that carries the cell values.
            string rows = "";
            foreach (dynamic node in nodes)
            {
                TreeListNode row = node.Tag;
                rows += "[" + row.ImageIndex + " " + string.Join("|", row.Values) + Rows(node.Nodes) + "]";
            }
            return rows;
        }

        [Fact]
        public void TheTabTreeShowsKeyParametersFromConfigurationsDownAndTagsOnInstances()
        {
            object treeList = new TreeList();
            new ViewNodeToViewVaultTabConvertor().Convert(new DataNodeToViewNodeInstanceLevelConvertor().Convert(DataNodes("Hall B")), treeList);
            ((dynamic)treeList).ExpandAll();
            // The image index rises with depth from 0 to 3, key parameters appear from the
            // configuration row down, and C-03 appears only on the instance row.
            Assert.Equal("[0 Hall B|1|||[1 Conveyor|1|||[2 Conveyor|1|Length:2000||[3 Conveyor|1|Length:2000|C-03|None]]]]",
                         Rows(((dynamic)treeList).Controls[0].Nodes));
        }

        [Fact]
        public void AnEntityOfAnotherDefinitionGivesNoTree()
        {
            long other = _vault.AddCustomEntityDefinition("other", "Other", "Other").Id;
            // An entity of a definition that is neither asset nor layout converts to null.
            Assert.Null(new DataToDataNodeVautConvertor().Convert(_vault.AddCustomEntity(other, "Misc")));
        }
    }
}
