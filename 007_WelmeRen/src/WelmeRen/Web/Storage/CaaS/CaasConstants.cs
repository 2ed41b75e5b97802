using System;
using System.Globalization;
using System.Linq;
using System.Text;
using WelmeRen.Web.Storage.Utils;

namespace WelmeRen.Web.Storage.CaaS {
    /// <summary>
    /// All Caas Constants ... Based on API Document and GDE information.
    /// </summary>
    public static class CaasConstants {
        // default language 
        public static string DefaultLanguage = "en-US";

        // current CaaS version for FDS
        public static readonly CaasProductVersion CurrentCaasVersion = CaasProductVersion.V_2020;

        // Different env host
        private const string SearchAPIDevelopmentHost = @"https://staging.search.api.autodesk.com";
        private const string SearchAPIProductionHost = @"https://search.api.autodesk.com";
        private const string SearchAPIVersion = "v3";
        private const string IndexAPIVersion = "v1";
        /// <summary>
        /// This is a mutable static and not a const, so it can be reassigned at run time. CaasHost
        /// reads it on every access.
        /// </summary>
        public static string CaasProductionHost = "content.api.autodesk.com";
        public static string CaasDevelopmentHost = "content-development.example";

        // services Id
        private const string EastmanBetaServiceId = "fdsEastmanBeta";
        private const string EastmanRTMServiceId = "fds";

        // Factory API host
        private const string FactoryAPIProductionHost = "http://factoryapi.autodesk.com";
        private const string FactoryAPIStagingHost = "http://factoryapi-staging.autodesk.com";

        #region Common Values
        /// <summary>
        /// This is the first segment of every identity built by GetCaasIdentity.
        /// </summary>
        public const string FdsNamespace = "fds.autodesk.com";

        public const string RelType2d = "2d";

        public const string RelTypeConnectorClass = "connectorClass";

        public const string RelTypeCategoriesXml = "categories.xml";

        public const string DwgExtension = ".dwg";

        public const string ApplicationXml = @"application/xml";

        public const string AssetContentType = "caas:fdsasset";
        public const string PayloadContentType = "caas:payload";
        public const string CommentContentType = "caas:comment";
        public const string CollectionContentType = "caas:collection";
        public const string MetaContentType = "caas:meta";

        public const string ConnectorClassSubType = "connectorClass";
        public const string CategoriesSubType = "categories";
        public const string SystemAvailability = "system";
        public const string SharedAvailability = "shared";
        public const string PrivateAvailability = "private";
        public const string TrashAvailability = "trash";
        public const string ProcessingAvailability = "processing";

        // The value of default options for metadata enum values
        public const string DefaultValue = "DEFAULT";

        // MeasureType Enum Values ... "Imperial","Metric","All" are also used by METADATA
        public const string Imperial = "Imperial";
        public const string Metric = "Metric";

        // Short names for measure types, consistent with Glossary
        public const string ImperialShort = "imp";
        public const string MetricShort = "met";

        public const string LiveStatus = "live";
        public const string PreviewStatus = "preview";
        public const string unpublishStatus = "unpublished";

        // Connector class file for bimcomponentcreator related lookup
        public const string ConnectorClassesItemId = "ConnectorClasses";

        // system categories file name
        public const string SystemCategoriesItemId = "SystemCategories";

        // Strings used in Object Persier "CaaSObjectPersistence" to persist "Object metadata" retrieved from Object Store
        // Strings used in ComponentSummary.Name "Private:NumberOfVariants" and "Objest Id" into a CaaSObject
        // These data are used as metadata here and are not really "Name" and "Number of variants" in CaaS
        // This one is linked into Name: Public;Component field
        public const string ComponentMetaDataName = "Component";
        public const string ConnectorClassMetaDataName = "ConnectorClass";

        // Strings used in other parts of ComponentSummary.Name "[Flags]:...."
        public const string FlagsMetaDataName = "Flags";
        public const string NameMetaDataName = "Name";

        /// <summary>
        /// This is the variant count number, which is part of component name in bimcomponent creator
        /// </summary>
        public const string NumberOfVariantsMetaDataName = "NumberOfVariants";

        public const string YesMetaDataValue = "Yes";
        public const string NoMetaDataValue = "No";

        /// <summary>
        /// This is the key in ComponentSummary.Flags, which indicates whether the component has nwc or not
        /// </summary>
        public const string HasNWCFlag = "HasNWC";


        public const string SystemAssetsRevisionMeta = "SystemAssetsRevision";

        /// <summary>
        /// This is the Revision ID from Extending Drawing Creation Web Service.
        /// </summary>
        public const string RevisionId = "RevisonId";

        /// <summary>
        /// This is document id for published document.
        /// </summary>
        public const string ShardedDrawingIdName = "ShardedDWGId";

        // The Systemg Objects (payloads, assets, collections) created through API should be created with this user id.
        // This user Id is used to handle proper acl in admin API layer
        public const string SystemObjectOwnerId = "Autodesk";

        #endregion Common Values

        #region SearchAPI Constants

        // maximumn number of results to be returned
        public const int MaxMaxResults = 100;

        // predefined sets of caasavailability
        //  user related object media (asset, payload) in live status
        public const CaasAvailabilityType Availability_UserLive = CaasAvailabilityType.Shared | CaasAvailabilityType.Private;

        // all user related object (asset, payload, collection) in live status
        public const CaasAvailabilityType Availability_AllLive =
            CaasAvailabilityType.Default |
            CaasAvailabilityType.System |
            CaasAvailabilityType.Shared |
            CaasAvailabilityType.Private;

        // all object in all status
        public const CaasAvailabilityType Availability_All =
            CaasAvailabilityType.Default |
            CaasAvailabilityType.System |
            CaasAvailabilityType.Shared |
            CaasAvailabilityType.Private |
            CaasAvailabilityType.Trash;


        // all user related object (asset, payload, collection) in live or preview status            
        public const CaasAvailabilityType Availability_AllExceptTrash =
            CaasAvailabilityType.Default |
            CaasAvailabilityType.System |
            CaasAvailabilityType.Shared |
            CaasAvailabilityType.Private;

        #endregion

        #region Common Properties

        // FDS uses RTM service based on ret setting config
        public static string FdsServiceId {
            // This id is part of CaasPrefix and every base path below, so switching the setting
            // moves all of these paths.
            get { return CaasSettings.CaasServiceId == CaasServiceId.RTM ? EastmanRTMServiceId : EastmanBetaServiceId; }
        }

        public static string CaasHost {
            get { return (CaasSettings.CaasHostEnv == CaasHostEnv.Production ? CaasProductionHost : CaasDevelopmentHost);  }
        }

        public static string SearchAPIHost {
            get { return (CaasSettings.SearchServiceHostEnv == SearchServiceHostEnv.Production ? SearchAPIProductionHost : SearchAPIDevelopmentHost); }
        }

        public static string FactorApiHost
        {
            // This follows SearchServiceHostEnv, not CaasHostEnv, so it switches together with the
            // search host.
            get { return (CaasSettings.SearchServiceHostEnv == SearchServiceHostEnv.Production ? FactoryAPIProductionHost : FactoryAPIStagingHost); }
        }
        public static string SearchURL {
            get { return SearchAPIHost + "/qs/" + SearchAPIVersion + "/search/"; }
        }

        public static string IndexingURL {
            get { return SearchAPIHost + "/indexing/" + IndexAPIVersion + "/"; }
        }

        public static string CaasPrefix {
            // The path segment uses IndexAPIVersion ("v1"), not a separate CaaS version.
            get { return "site/files/" + IndexAPIVersion + "/user/default/service/" + FdsServiceId + "/content"; }
        }

        internal static string CaasBaseUri {
            // The scheme is always http, whichever host is selected.
            get { return "http://" + CaasHost + @"/" + CaasPrefix; }
        }

        internal static string CaasCommentsBasePath {
            get { return @"/content/documents/cpr/comments/" + FdsServiceId;}
        }
        internal static string CaasFdsBasePath {
            get { return @"/content/documents/cpr/caascontents/" + FdsServiceId; }
        }

        internal static string PublicAssetsPath {
            get { return ServerPath.Combine(CaasFdsBasePath, "Public Assets"); }
        }

        internal static string SystemAssetsPath {
            get { return ServerPath.Combine(CaasFdsBasePath, "System Assets"); }
        }

        internal static string MetaPath {
            get { return ServerPath.Combine(CaasFdsBasePath, "Meta"); }
        }
        #endregion

        #region Support Array

        internal static string GetMeasureStringShort(CaasMeasureType measureType) {
            switch (measureType) {
                case CaasMeasureType.Imperial: return CaasConstants.ImperialShort;
                case CaasMeasureType.Metric: return CaasConstants.MetricShort;
                // Every value other than Imperial or Metric falls back to the enum name "All",
                // which is not a short form.
                default: return CaasMeasureType.All.ToString();
            }
        }

        #endregion

        #region Members
        #region CaaS Identity

        public static string GetCaasIdentity(string objectId, string language = "") {
            // Identity format is "fds.autodesk.com:{objectId}", plus ":{language}" only when
            // language is neither null nor empty.
            string identity = FdsNamespace + ":" + objectId;
            if (!string.IsNullOrEmpty(language))
                return identity + ":" + language;
            return identity;
        }

        public static string GetFamilyCaasIdentity(Guid familyId, string language) {
            // Guid.ToString() gives the default hyphenated lowercase form, so the same family
            // always produces the same identity text.
            string id = familyId.ToString();
            return GetCaasIdentity(id, language);
        }

        public static string GetPayloadCaasIdentity(Guid familyId, CaasMeasureType measureType) {
            return GetPayloadCaasIdentity(familyId.ToString(), measureType);
        }

        public static string GetPayloadCaasIdentity(string familyId, CaasMeasureType measureType) {
            return GetCaasIdentity(GetPayloadCaasId(familyId, measureType));
        }
        
        internal static string GetPayloadCaasId(string familyId, CaasMeasureType measureType) {
            // Example: "{familyId}-imp" for Imperial and "{familyId}-All" for All.
            return familyId + "-" + GetMeasureStringShort(measureType);
        }

        // user collection id and guid are the same
        public static string GetUserCollectionCaasIdentity(Guid collectionid) {
            // The language slot holds "DEFAULT", so the identity ends in ":DEFAULT" rather than a
            // real language.
            return GetCaasIdentity(collectionid.ToString(), DefaultValue);
        }

        public static string GetUserConnectorClassId(string ownerId, string connectorClassName)
        {
            // The format uses the invariant culture, giving "{ownerId}.{connectorClassName}".
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", ownerId, connectorClassName);
        }

        public static string GetUserConnectorClassIdentity(string ownerId, string connectorClassName) {
            // Like the user collection identity, this ends in ":DEFAULT".
            return GetCaasIdentity(GetUserConnectorClassId(ownerId, connectorClassName), DefaultValue);
        }

        public static string GetSystemCategoryCaasIdentity(string language) {
           // The language appears twice: "fds.autodesk.com:categories.en-US:en-US". An empty
           // language leaves "categories." with no language suffix.
           string id = string.Format("categories.{0}", language);
           return GetCaasIdentity(id, language);


        }

        /// <summary>
        /// Builds "{namespace}:{name}". GetMetadataNameWithoutPrefix undoes this only for the
        /// Internal namespace.
        /// </summary>
        public static string GetMetadataId(CaasMetadataNamespace nameSpace, string name) {
            return nameSpace.ToString() + ":" + name;
        }

        public static string GetMetadataNameWithoutPrefix(TopLevelMetadata metadata) {
            if (metadata == null)
                throw new ArgumentNullException("GetMetadataNameWithoutPrefix - metadata");
            string metadataName = metadata.id;
            // The prefix is stripped only when it starts the id, so "Internal:Width" becomes
            // "Width" and ids in other namespaces come back unchanged. metadata.id must not be
            // null here.
            if (0 == metadataName.IndexOf(CaasMetadataNamespace.Internal.ToString() + ":")) {
                metadataName = metadataName.Substring(CaasMetadataNamespace.Internal.ToString().Length + 1);                   
            }
            return metadataName;
        }
        #endregion

        #region CaaS Path Construction
        /// <summary>
        ///  In FDS: relative path to the user CaaS folder
        ///  E.g User Caas Folder-> Public Asstes\{UserId} 
        /// </summary>
        private static string GetUserCaasFolder(string userId) {
            // Every per-user folder sits directly under "Public Assets".
            return ServerPath.Combine(CaasConstants.PublicAssetsPath, userId);
        }

        /// <summary>
        ///  In FDS: relative path to the user Asset Folder
        ///  E.g User Asset Folder-> Public Asstes\{UserId} \Assets\{FamilyName}
        /// </summary>
        public static string GetUserAssetCaasFolder(string userId, string familyName) {
            return ServerPath.Combine(GetUserCaasFolder(userId), "Assets", familyName);
        }

        /// <summary>
        /// In FDS: relative path to the favorited family Caas url
        /// </summary>
        public static string GetUserFamilyCaasPath(string userId, string familyName) {
            // The family name is used twice, once for the folder and once for the item:
            // ".../Assets/{familyName}/{familyName}".
            return ServerPath.Combine(GetUserAssetCaasFolder(userId, familyName), familyName);
        }

        /// <summary>
        /// In FDS: relative path to the favorited payload Caas url
        /// </summary>
        public static string GetUserPayloadCaasPath(string userId, string familyName, CaasMeasureType measureType) {
            string productVersion = CaasConstants.CurrentCaasVersion.ToPropertyString();
            // The folder name uses the full measure name, not the short form in payload ids. With
            // V_2020 this gives "Payloads/{familyName} (2020-Metric)".
            return ServerPath.Combine(GetUserAssetCaasFolder(userId,familyName), "Payloads",
                string.Format("{0} ({1}-{2})", familyName, productVersion, measureType));
        }

        /// <summary>
        /// In FDS: relative path to the user comment Caas url
        /// E.g User Caas Folder-> Documents\Content\Comments\{userId}
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static string GetCommentPath(string userId) {
            string serverPath = ServerPath.Combine(CaasCommentsBasePath, userId);
            // The path is passed by ref, so the returned value is whatever the helper leaves in
            // it.
            ServerPath.EnsureDirectoryTerminated(ref serverPath);
            return serverPath;
        }


        /// <summary>
        /// In FDS: relative path to the user content Caas Folder
        /// </summary>
        public static string GetUserCollectionCaasPath(string userId, string collectionName) {
            return ServerPath.Combine(GetUserCaasFolder(userId), "Collections", collectionName);
        }

        /// <summary>
        /// In FDS: relative path to the user content Caas Folder
        /// </summary>
        public static string GetUserConnectorClassCaasPath (string userId, string connectorClassName) {
            return ServerPath.Combine(GetUserCaasFolder(userId), CaasConstants.ConnectorClassesItemId, connectorClassName);
        }

        /// <summary>
        ///  In FDS compute the Asset Folder path for system content
        ///  E.g User Asset Folder-> Public Asstes\{SystemUserId} \Assets\category\{FamilyName}
        /// </summary>
        public static string GetSystemFamilyCaasPath(string categoryPath, string familyName) {
            // Unlike the user layout, there is no "Assets" folder and no repeated family-name
            // folder here.
            return ServerPath.Combine(SystemAssetsPath, categoryPath, familyName);
        }

        /// <summary>
        ///  In FDS compute the payload Folder path for system content
        ///  E.g System Payload Caas Folder-> Public Asstes\{UserId}\Assets\category \{FamilyName}\{FamilyName} [ProductVersion-Metric]
        /// </summary>
        public static string GetSystemPayloadCaasPath(string categoryPath, string familyName, string productVersion, CaasMeasureType measureType) {
            // Same naming as the user payload path, but the version comes from the caller rather
            // than CurrentCaasVersion.
            return ServerPath.Combine(GetSystemFamilyCaasPath(categoryPath, familyName), "Payloads",
                string.Format("{0} ({1}-{2})", familyName, productVersion, measureType));
        }

        /// <summary>
        /// NOTE:
        ///  With new RET refactor API, this path is different with legacy API
        /// </summary>
        /// <returns></returns>
        public static string GetSystemConnectorClassesCaasPath () {
            return ServerPath.Combine(MetaPath, ConnectorClassesItemId);
        }

        public static string GetSystemCategoriesCaasPath() {
            return ServerPath.Combine(MetaPath, SystemCategoriesItemId);
        }

        internal static string GetFamilyThumbnailFileName(string familyName) {
            return familyName + ".png";
        }
        internal static string GetFamilyDwfPreviewFileName(string familyName) {
            return familyName + ".dwf";
        }
        #endregion

        #endregion
    }


    /// <summary>
    /// Maps enum values to the strings stored in CaaS properties, and parses version strings back
    /// into enum values.
    /// </summary>
    public static class CaasConstantExtensions {

        /// <summary>
        /// Translate given enum value to a matching string 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ToPropertyString(this CaasAvailabilityType type) {
            switch (type) {
                // None maps to an empty string, so no availability text is written for it.
                case CaasAvailabilityType.None : return String.Empty;
                case CaasAvailabilityType.Default: return CaasConstants.DefaultValue;
                case CaasAvailabilityType.System : return CaasConstants.SystemAvailability;
                case CaasAvailabilityType.Shared : return CaasConstants.SharedAvailability;
                case CaasAvailabilityType.Private : return CaasConstants.PrivateAvailability;
                case CaasAvailabilityType.Trash : return CaasConstants.TrashAvailability;
                case CaasAvailabilityType.Processing : return CaasConstants.ProcessingAvailability;
                default:
                    var sb = new StringBuilder();
                    // A combined value has no case of its own, so it is split on the ", " that
                    // Enum.ToString puts between flag names, and each single flag is mapped by a
                    // recursive call. Example: Shared | Private gives "shared,private", in the
                    // order Enum.ToString lists the flags.
                    foreach (CaasAvailabilityType t in from v in type.ToString().Split(new string[] { ", " }, StringSplitOptions.None)
                                                      select (CaasAvailabilityType)Enum.Parse(typeof(CaasAvailabilityType), v)) {
                        // Parts are joined with a bare comma and no space, unlike the ", " that
                        // Enum.ToString produces.
                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.Append(t.ToPropertyString());
                    }
                    return sb.ToString();
            }            
        }


        /// <summary> 
        /// Translate given enum value to a matching string
        /// </summary>     
        public static string ToPropertyString(this CaasProductVersion productVersion) {
            var versionNum = productVersion.ToString();
            if (productVersion == CaasProductVersion.None)
                return versionNum;
            // need to remove the prefix "V_"
            return versionNum.Substring(2);
        }

        /// <summary> 
        /// Translate string version number (e.g. "2013") to a matching CaasProductVersion enum 
        /// </summary>     
        public static CaasProductVersion ToCaasProductVersion(this string versionName) {
            // None.ToPropertyString() returns "None", so "none" in any case maps back to None
            // before the "V_" prefix is added.
            if (CaasProductVersion.None.ToPropertyString().Equals(versionName, StringComparison.OrdinalIgnoreCase))
                return CaasProductVersion.None;
            var versionNum = "V_" + versionName;          
            // The parse ignores case. A name with no matching member makes Enum.Parse throw
            // ArgumentException.
            return (CaasProductVersion)Enum.Parse(typeof(CaasProductVersion), versionNum, true);
        }
    }
}
