using WelmeRen.Server.CoreData;

namespace WelmeRen.Server.Storage
{
    using System.Globalization;

    /// <summary>
    /// Factory Server constants.
    /// </summary>
    public static class FactoryServerConstants
    {
        /// <summary>
        /// Static field with no initializer, so it holds the enum's default until some caller
        /// assigns it.
        /// </summary>
        public static FactoryServerProductVersion CurrentProductVersion;
        public const string RelType2d = "2d";

        public const string DwgExtension = ".dwg";

        public const string ApplicationXml = "application/xml";

        public const string Imperial = "Imperial";

        public const string Metric = "Metric";

        // Path fragments
        #region Path fragments

        /// <summary>
        /// The base path fragment of the API.
        /// </summary>
        private const string API_BasePath = "/API/factory/v3/";

        /// <summary>
        /// The system categories path fragment.
        /// </summary>
        public const string SystemCategoriesPath = API_BasePath + "systemcategories";

        /// <summary>
        /// The assets path fragment.
        /// </summary>
        public const string AssetsBasePath = API_BasePath + "assets/";

        /// <summary>
        /// The search path fragment.
        /// </summary>
        internal const string SearchSuggestionsBasePath = API_BasePath + "autosuggestions/?";

        /// <summary>
        /// The connector classes path fragment.
        /// </summary>
        internal const string ConnectorClassesBasePath = API_BasePath + "connectorclasses/";

        /// <summary>
        /// The collections path fragment.
        /// </summary>
        internal const string CollectionsBasePath = API_BasePath + "collections/";

        /// <summary>
        /// The rating Path fragment.
        /// </summary>
        public const string RatingBasePath = API_BasePath + "assetrating/";

        /// <summary>
        /// The comments path fragment.
        /// </summary>
        public const string CommentsBasePath = API_BasePath + "assetcomments/";

        /// <summary>
        /// The {0} placeholder takes an asset id and must be filled with string.Format before the
        /// path is used.
        /// </summary>
        public const string AssetStorageBasePath = API_BasePath + "assets/{0}/storage/";

        /// <summary>
        /// The {0} placeholder takes a connector class id, such as one built by
        /// GetUserConnectorClassId.
        /// </summary>
        public const string ConnectorClassesStorageBasePath = API_BasePath + "connectorclasses/{0}/storage/";

        /// <summary>
        /// The uploadUrl path fragment.
        /// </summary>
        public const string UploadUrl = "uploadurls";

        /// <summary>
        /// Upper bound for a page size in list and search requests.
        /// </summary>
        public const int MaxMaxResults = 100;

        public static string GetUserConnectorClassId(string ownerId, string connectorClassName)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", ownerId, connectorClassName);
        }

        // Property names
        #region Property names
        public const string ComponentPropertyName = "Component";

        public const string ConnectorClassPropertyName = "ConnectorClass";

        public const string FlagsPropertyName = "Flags";

        public const string NamePropertyName = "Name";

        public const string NumberOfVariantsPropertyName = "NumberOfVariants";

        public const string YesPropertyValue = "Yes";
        
        public const string NoPropertyValue = "No";

        public const string SystemAssetsRevisionMeta = "SystemAssetsRevision";

        /// <summary>
        /// The value is spelled "RevisonId"; it is a key sent to the service, so changing its text
        /// changes which property is read or written.
        /// </summary>
        public const string RevisionId = "RevisonId";
        public const string ShardedDrawingIdName = "ShardedDWGId";

        #endregion

        // HTTP headers.
        #region HTTP headers

        public const string SystemAssetsOwnerId = "Autodesk";

        /// <summary>
        /// Owner id for the signed-in user's own assets, set against SystemAssetsOwnerId for the
        /// shared system library.
        /// </summary>
        public const string PrivateAssetsOwnerId = "@me";

        /// <summary>
        /// Sent together with HeaderSharedAsset_Value to let anyone read the asset.
        /// </summary>
        public const string HeaderSharedAsset = "x-ads-acl-allow";

        public const string HeaderSharedAsset_Value = "public get";

        #endregion
        #endregion
    }
}
