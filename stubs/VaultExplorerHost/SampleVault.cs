// Stands in for a factory vault on the vault server: seeds the in-memory vault with the factory
// schema (the custom object definitions and properties the add-in looks up by system name), a
// library root folder, two assets and three layouts linked to them.
using Autodesk.Connectivity.WebServices;
using VaultStandIn;

namespace VaultExplorerHost
{
    public static class SampleVault
    {
        public const string AssetDefinition = "ef995987-3b6e-4765-b830-c1f27272222c";
        public const string LayoutDefinition = "d7077a53-535c-497c-b97c-56b407d826cf";
        public const string LibraryRoot = "37418b36-d7a8-4ac0-bcf1-fd6b8c6e679c";
        public const string InstanceId = "A088FC2A-810E-4EB5-A8D6-C7F5C2D3B59A";
        public const string KeyParameters = "186274FF-0E0B-4628-9065-3CEB313DB32A";
        public const string AssetTag = "1020C7C9-923B-4463-AF58-F5D48B236452";
        public const string InstanceData = "99E48B8F-639F-4FE9-B4D9-D362116F696A";
        public const string AssetData = "6afc846d-9f90-405d-beeb-9c91fb49f3f4";

        /// <summary>
        /// Conveyor is placed twice in Hall A and once in Hall B; Hall A also holds the sub-layout
        /// Cell 1, which holds Robot.
        /// </summary>
        public static InMemoryVault Create()
        {
            var vault = new InMemoryVault();
            long assetDef = vault.AddCustomEntityDefinition(AssetDefinition, "Factory Asset", "Factory Asset").Id;
            long layoutDef = vault.AddCustomEntityDefinition(LayoutDefinition, "Factory Layout", "Factory Layout").Id;
            long root = vault.AddPropertyDefinition(LibraryRoot, "Factory Asset Library Root", DataType.Bool, false, true, true, new[] { "FLDR" }).Id;
            vault.AddPropertyDefinition(InstanceId, "Factory Instance ID", DataType.String, true, true, null, new[] { "LINK" });
            vault.AddPropertyDefinition(KeyParameters, "Factory Key Parameters", DataType.String, true, true, null, new[] { "LINK" });
            vault.AddPropertyDefinition(AssetTag, "Factory Asset Tag", DataType.String, true, true, null, new[] { "LINK" });
            vault.AddPropertyDefinition(InstanceData, "Factory Instance Data", DataType.Image, false, true, null, new[] { "LINK" });
            vault.AddPropertyDefinition(AssetData, "Factory Asset Data", DataType.Image, false, true, null, new[] { "FILE" });

            vault.SetValue(vault.AddFolder("$/Factory Libraries").Id, root, true);
            vault.AddFolder("$/Factory Libraries/Conveyors");
            vault.AddFolder("$/Projects");

            CustEnt conveyor = vault.AddCustomEntity(assetDef, "Conveyor");
            CustEnt robot = vault.AddCustomEntity(assetDef, "Robot");
            CustEnt hallA = vault.AddCustomEntity(layoutDef, "Hall A");
            CustEnt hallB = vault.AddCustomEntity(layoutDef, "Hall B");
            CustEnt cell1 = vault.AddCustomEntity(layoutDef, "Cell 1");

            Place(vault, hallA, conveyor, "I-1", "Length:2000", "C-01");
            Place(vault, hallA, conveyor, "I-2", "Length:3000", "C-02");
            Place(vault, hallB, conveyor, "I-3", "Length:2000", "C-03");
            Place(vault, cell1, robot, "I-4", "Reach:1200", "R-01");
            vault.AddLink("CUSTENT", hallA.Id, "CUSTENT", cell1.Id, "Layout-Layout Link");
            return vault;
        }

        private static void Place(InMemoryVault vault, CustEnt layout, CustEnt asset, string instanceId, string keyParameters, string tag)
        {
            long link = vault.AddLink("CUSTENT", layout.Id, "CUSTENT", asset.Id, "Layout-Asset Link").Id;
            vault.SetValue(link, vault.FindPropertyDefinition(InstanceId).Id, instanceId);
            vault.SetValue(link, vault.FindPropertyDefinition(KeyParameters).Id, keyParameters);
            vault.SetValue(link, vault.FindPropertyDefinition(AssetTag).Id, tag);
        }
    }
}
