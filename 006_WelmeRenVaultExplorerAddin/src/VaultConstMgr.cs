/*
 * Shared constants for the factory schema: UDP and custom object system names, display names,
 * content-source names and monikers, entity class ids, link type names and search operator codes.
 * FactoryVaultInitUtils finds existing items by these system names, so changing one makes the next
 * initialization create a second item instead of reporting the existing one. Display names are
 * only sent to the server and shown in messages.
 */
namespace WelmeRen.VaultExplorer.Addin
{
    public class VaultConstMgr
    {
        #region Constant

        #region UDP System Name

        public const string SYSTEMNAME_FACTORYASSETID = "c81df28d-c05f-4cf8-a606-c28cb9f16f7b";
        public const string SYSTEMNAME_FACTORYASSETDATA = "6afc846d-9f90-405d-beeb-9c91fb49f3f4";
        public const string SYSTEMNAME_FACTORYASSETCONSUMABLEVERSION = "8b8bed40-b2e6-4f01-881e-6da6439545fc";
        public const string SYSTEMNAME_FACTORYASSETVERSION = "fe82757e-72d4-4e2a-90b8-d4bc746f3756";
        public const string SYSTEMNAME_FACTORYASSETSEARCHTEXT = "48fc0b78-069a-4d8a-88a3-ab7c757ba997";
        public const string SYSTEMNAME_FACTORYASSETWITH2D = "d0bbc026-cac8-4bbf-b6f1-ee5cab10d39b";

        public const string SYSTEMNAME_FACTORYASSETLIBRARYROOT = "37418b36-d7a8-4ac0-bcf1-fd6b8c6e679c";

        /// <summary>
        /// The system Thumbnail property is only looked up and extended with a mapping, never
        /// created.
        /// </summary>
        public const string SYSTEMNAME_THUMBNAIL = "Thumbnail";

        public const string SYSTEMNAME_FACTORYINSTANCEID = "A088FC2A-810E-4EB5-A8D6-C7F5C2D3B59A";
        public const string SYSTEMNAME_FACTORYASSETTAG = "1020C7C9-923B-4463-AF58-F5D48B236452";
        public const string SYSTEMNAME_FACTORYKEYPARAMETERS = "186274FF-0E0B-4628-9065-3CEB313DB32A";
        public const string SYSTEMNAME_FACTORYINSTANCEDATA = "99E48B8F-639F-4FE9-B4D9-D362116F696A";
        #endregion

        #region CustomObject System Name

        /// <summary>
        /// Compared case-sensitively in FindCustomObjectDefinitionByName, so case changes here also
        /// count as a different definition.
        /// </summary>
        public const string SYSTEMNAME_FACTORYASSETOBJECT = "ef995987-3b6e-4765-b830-c1f27272222c";
        public const string SYSTEMNAME_FACTORYLAYOUTOBJECT = "d7077a53-535c-497c-b97c-56b407d826cf";
        #endregion

        #region Displayed Name

        /// <summary>
        /// Shown in the client and in the "added" or "already exist" messages; the lookups ignore
        /// them.
        /// </summary>
        public const string DISPLAYNAME_FACTORYASSETID = "Factory Asset ID";
        public const string DISPLAYNAME_FACTORYASSETDATA = "Factory Asset Data";
        public const string DISPLAYNAME_FACTORYASSETCONSUMABLEVERSION = "Factory Asset ConsumableByVer";
        public const string DISPLAYNAME_FACTORYASSETVERSION = "Factory Asset Version";
        public const string DISPLAYNAME_FACTORYASSETSEARCHTEXT = "Factory Asset Search Text";
        public const string DISPLAYNAME_FACTORYASSETWITH2D = "Factory Asset With 2D";

        public const string DISPLAYNAME_FACTORYASSETLIBRARYROOT = "Factory Asset Library Root";

        public const string DISPLAYNAME_FACTORYASSETOBJECT = "Factory Asset";
        public const string DISPLAYNAME_FACTORYLAYOUTOBJECT = "Factory Layout";
        public const string DISPLAYNAME_FACTORYINSTANCEID = "Factory Instance ID";
        public const string DISPLAYNAME_FACTORYASSETTAG = "Factory Asset Tag";
        public const string DISPLAYNAME_FACTORYKEYPARAMETERS = "Factory Key Parameters";
        public const string DISPLAYNAME_FACTORYINSTANCEDATA = "Factory Instance Data";
        #endregion

        #region Content Source Property(CSP) Name

        /// <summary>
        /// These become the DispName of the content-source property in each mapping.
        /// </summary>
        public const string CSPNAME_FACTORYASSETID = "Factory Asset ID(ReadOnly)";
        public const string CSPNAME_FACTORYASSETDATA = "Factory Asset Data(ReadOnly)";
        public const string CSPNAME_FACTORYASSETCONSUMABLEVERSION = "Factory Asset ConsumableByVersion(ReadOnly)";
        public const string CSPNAME_FACTORYASSETVERSION = "Factory Asset Version(ReadOnly)";
        public const string CSPNAME_FACTORYASSETSEARCHTEXT = "Factory Asset SearchText(ReadOnly)";
        public const string CSPNAME_FACTORYASSETWITH2D = "Factory Asset Has2DRepresentation(ReadOnly)";
        public const string CSPNAME_THUMBNAIL = "Thumbnail";

        #endregion
        #region Content Source Property(CSP) Moniker

        /// <summary>
        /// Each moniker joins an index, CSP_PROPERTYSET_ID and a type suffix with '!', e.g. "1!" +
        /// CSP_PROPERTYSET_ID + "!nvarchar". The suffix matches the DataType passed with it in
        /// FactoryVaultInitUtils: nvarchar with String, image with Image, bit with Bool.
        /// </summary>
        public const string CSPMONIKER_FACTORYASSETID = "1!" + CSP_PROPERTYSET_ID + "!nvarchar";
        public const string CSPMONIKER_FACTORYASSETVERSION = "2!" + CSP_PROPERTYSET_ID + "!nvarchar";
        public const string CSPMONIKER_FACTORYASSETCONSUMABLEVERSION = "3!" + CSP_PROPERTYSET_ID + "!nvarchar";
        public const string CSPMONIKER_FACTORYASSETSEARCHTEXT = "4!" + CSP_PROPERTYSET_ID + "!nvarchar";
        public const string CSPMONIKER_FACTORYASSETDATA = "5!" + CSP_PROPERTYSET_ID + "!image";
        public const string CSPMONIKER_FACTORYASSETWITH2D = "6!" + CSP_PROPERTYSET_ID + "!bit";

        /// <summary>
        /// Used with DataType.Image for the thumbnail mapping; unlike the others it is a literal
        /// with its own property set id.
        /// </summary>
        public const string CSPMONIKER_THUMBNAIL = "17!{F29F85E0-4FF9-1068-AB91-08002B27B3D9}!image";
        #endregion

        /// <summary>
        /// Declared after the monikers that use it, which C# allows for constants within a class;
        /// all the concatenations are done at compile time.
        /// </summary>
        public const string CSP_PROPERTYSET_ID = "{EF4D049E-9AC2-4819-A23E-2129D63CB049}";
        /// <summary>
        /// Written into every mapping by CreateCSPCfgDefs and searched for by the thumbnail check;
        /// changing it makes earlier mappings unrecognized, so the thumbnail mapping would be
        /// appended again.
        /// </summary>
        public const int CSP_PROVIDER_ID = 13;
        /// <summary>
        /// Placed in the single-entry PriorityArray of every mapping that is built.
        /// </summary>
        public const int CSP_PRIORITY = 1;

        #region Link Type

        public const string LINKTYPE_ASSET_SOURCEFILE = "Asset-Source File Link";
        public const string LINKTYPE_ASSET_FILE = "Asset-File Link";
        public const string LINKTYPE_LAYOUT_FILE = "Layout-File Link";
        public const string LINKTYPE_LAYOUT_ASSET = "Layout-Asset Link";
        public const string LINKTYPE_LAYOUT_LAYOUT = "Layout-Layout Link";
        #endregion

        #region Entity Class

        /// <summary>
        /// Entity class ids passed to the property service when creating or querying definitions.
        /// </summary>
        public const string EntityClass_File = "FILE";
        public const string EntityClass_Folder = "FLDR";
        public const string EntityClass_CustomObject = "CUSTENT";
        public const string EntityClass_Link = "LINK";
        #endregion

        #region Search Operator

        /// <summary>
        /// Operator codes stored as long values, numbered 1 to 10.
        /// </summary>
        public const long SEARCHOPERATOR_CONTAINS = 1;
        public const long SEARCHOPERATOR_NOTCONTAINS = 2;
        public const long SEARCHOPERATOR_EQUALS = 3;
        public const long SEARCHOPERATOR_EMPTY = 4;
        public const long SEARCHOPERATOR_NOTEMPTY = 5;
        public const long SEARCHOPERATOR_GREATERTHAN = 6;
        public const long SEARCHOPERATOR_GREATERTHANOREQUAL = 7;
        public const long SEARCHOPERATOR_LESSTHAN = 8;
        public const long SEARCHOPERATOR_LESSTHANOREQUAL = 9;
        public const long SEARCHOPERATOR_NOTEQUAL = 10;

        public const long INVALID_ID = -1;

        /// <summary>
        /// Text forms of a boolean, "1" for true and "0" for false.
        /// </summary>
        public const string VAULT_BOOL_TEXT_TRUE = "1";
        public const string VAULT_BOOL_TEXT_FALSE = "0";
        #endregion

        #endregion
    }
}
