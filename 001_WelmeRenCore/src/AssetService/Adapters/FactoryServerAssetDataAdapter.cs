/*
 * Reads the factory server's asset libraries for the asset service: a shared system library, a
 * shared public library and a private library tied to the signed-in user, each reached through a
 * static property. A hierarchy is built when the nested executor's BuildHierarchy calls
 * BuildHierarchyFromServer, which makes a root category and lets the library add its categories
 * and then its families. Search results become CloudFamily objects through the library that owns
 * each asset, chosen by the asset's owner id. Downloads of family files, full info, comments,
 * thumbnails and previews go through the executor to FactoryServerRequests. Creating, renaming,
 * deleting and publishing throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Web.Storage.IO;
using SearchParam = WelmeRen.Server.Storage.SearchParam;

namespace WelmeRen.Core.AssetService.Adapters
{
    /// <summary>
    /// Base of the factory server libraries: the system library, the public library and the
    /// signed-in user's private library. The hierarchy is read from the server through
    /// FactoryServerRequests; each library says how its categories and families are found.
    /// </summary>
    public abstract class FactoryServerAssetDataAdapter : CloudAssetDataAdapter
    {
        /// <summary>
        /// Lazy builds the system adapter on the first read of SystemAssetsDataAdapter, and its
        /// default thread-safe mode means concurrent first reads still get a single instance.
        /// </summary>
        private static readonly Lazy<FactoryServerAssetDataAdapter> s_systemAssetsDataAdapter =
            new Lazy<FactoryServerAssetDataAdapter>(() => new FactoryServerSystemAssetDataAdapter());
        private static readonly Lazy<FactoryServerAssetDataAdapter> s_publicAssetsDataAdapter =
            new Lazy<FactoryServerAssetDataAdapter>(() => new FactoryServerPublicAssetDataAdapter());
        /// <summary>
        /// Not lazy, unlike the two libraries above: this field is replaced whenever the signed-in
        /// user changes, and every read and write of it happens under s_privateLock.
        /// </summary>
        private static FactoryServerPrivateAssetDataAdapter s_privateAssetsDataAdapter;
        private static readonly object s_privateLock = new object();

        public static FactoryServerAssetDataAdapter SystemAssetsDataAdapter
        {
            get { return s_systemAssetsDataAdapter.Value; }
        }

        public static FactoryServerAssetDataAdapter PublicAssetsDataAdapter
        {
            get { return s_publicAssetsDataAdapter.Value; }
        }

        /// <summary>
        /// The private library belongs to the signed-in user: a new adapter is made when another
        /// user has signed in since the last one.
        /// </summary>
        public static FactoryServerAssetDataAdapter PrivateAssetsDataAdapter
        {
            get
            {
                lock (s_privateLock)
                {
                    var identity = FactoryCore.UserIdentity;
                    // A new adapter is made when there is none yet or its OwnerId differs from the
                    // current user id. After user A, then B, then A again, a third adapter is
                    // built; the first one is not reused.
                    if (s_privateAssetsDataAdapter == null || s_privateAssetsDataAdapter.OwnerId != identity.UserId)
                    {
                        s_privateAssetsDataAdapter = new FactoryServerPrivateAssetDataAdapter(identity.Name, identity.UserId);
                    }
                    return s_privateAssetsDataAdapter;
                }
            }
        }

        public abstract bool IsSystem { get; }

        public static bool IsSystemAsset(AssetBasicInfo asset)
        {
            // A null asset gives false, and the owner id matches the system owner id in any letter
            // case.
            return asset != null && string.Equals(asset.OwnerID, FactoryServerConstants.SystemAssetsOwnerId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Cloud search for Task.Factory.StartNew: param is a keyword, an id array, a criteria
        /// list or the oldest modification time.
        /// </summary>
        public static FamilyCollection SearchAssets(object param)
        {
            // Searches use LanguageNameForSearch, while the category and connector class downloads
            // below use LanguageName.
            string language = AssetConfiguration.LanguageNameForSearch;
            IEnumerable<AssetBasicInfo> assets;
            // The type of param picks the request: a string is a keyword search, a Guid array
            // looks up ids, a criteria list is an advanced search, and a DateTime fetches assets
            // of every availability. Null or any other type throws ArgumentException.
            if (param is string keyword)
                assets = FactoryServerRequests.SearchAssets(keyword, language);
            else if (param is Guid[] ids)
                assets = FactoryServerRequests.SearchByFamilyIds(ids, language);
            else if (param is IEnumerable<Tuple<SearchParam, string>> criteria)
                assets = FactoryServerRequests.SearchAssets(criteria, language);
            else if (param is DateTime oldestModifiedTime)
                assets = FactoryServerRequests.SearchAllAssets(CaasAvailabilityType.All, null, language, asset => asset.UpdatedUTC >= oldestModifiedTime);
            else
                throw new ArgumentException("Unsupported search parameter.", "param");

            var families = new FamilyCollection();
            foreach (var asset in assets)
            {
                // Each asset is built by the library that owns it, so the family's Availability
                // and local path follow that library. Assets whose ID is not a GUID come back null
                // and are skipped.
                var family = GetAdapterOfAsset(asset).CreateFamily(asset);
                if (family != null)
                    families.Add(family);
            }
            return families;
        }

        public static string[] GetSearchSuggestions(object keyword)
        {
            // A keyword that is not a string is sent as null.
            return FactoryServerRequests.GetSearchSuggestions(keyword as string, AssetConfiguration.LanguageNameForSearch).ToArray();
        }

        private static FactoryServerAssetDataAdapter GetAdapterOfAsset(AssetBasicInfo asset)
        {
            // The checks run in order: system owner first, then the signed-in user's own assets
            // (only while the login is valid, with ids compared in any case), and everything else
            // is public.
            if (IsSystemAsset(asset))
                return SystemAssetsDataAdapter;
            var identity = FactoryCore.UserIdentity;
            if (identity.IsLoginValid && string.Equals(asset.OwnerID, identity.UserId, StringComparison.OrdinalIgnoreCase))
                return PrivateAssetsDataAdapter;
            return PublicAssetsDataAdapter;
        }

        /// <summary>
        /// Returns null for an asset without a valid id.
        /// </summary>
        protected CloudFamily CreateFamily(AssetBasicInfo asset)
        {
            Guid id;
            // Returns null when the asset is null or its ID does not parse as a GUID.
            if (asset == null || !Guid.TryParse(asset.ID, out id))
                return null;

            // Id is set before SetFamilyFieldsFromAsset because that method builds CloudFullPath
            // from it.
            var family = new CloudFamily(this) { Id = id };
            SetFamilyFieldsFromAsset(family, asset);
            return family;
        }

        protected void SetFamilyFieldsFromAsset(CloudFamily family, AssetBasicInfo asset)
        {
            family.Name = asset.Name;
            family.DisplayName = asset.Name;
            family.Version = asset.Version;
            family.OwnerId = asset.OwnerID;
            family.OwnerName = asset.OwnerName;
            family.CollectionId = asset.Category;
            family.CloudFamilyUrl = asset.AbsolutePath;
            // The full path is "/" followed by the id in Guid's default string form.
            family.CloudFullPath = "/" + family.Id;
            // A category path already on the family is kept, so refreshing fields through
            // DownloadFamilyInfo does not move it. A new family gets the root "/".
            family.CloudCategoryPath = family.CloudCategoryPath ?? "/";
            family.TimeLastModifiedUtc = asset.UpdatedUTC;
            // Availability comes from the adapter that sets the fields: System for the system
            // library, Private for the private adapter, and Public otherwise.
            family.Availability = IsSystem ? CaasAvailabilityType.System
                : (this is FactoryServerPrivateAssetDataAdapter ? CaasAvailabilityType.Private : CaasAvailabilityType.Public);
            // The lists are cleared before being refilled, so a second call replaces their
            // contents instead of appending. A null source list leaves the list empty.
            family.RepresentationFormats.Clear();
            if (asset.RepresentationFormats != null)
                family.RepresentationFormats.AddRange(asset.RepresentationFormats);
            family.UnitTypes.Clear();
            if (asset.UnitTypes != null)
                family.UnitTypes.AddRange(asset.UnitTypes);

            // Only an AssetFullInfo carries property sets. Basic info leaves ConnectorClass and
            // HasFullInfo as they were.
            var fullInfo = asset as AssetFullInfo;
            if (fullInfo != null && fullInfo.CustomPropertySets != null)
            {
                // Takes the first property with the connector-class name across all sets, skipping
                // sets with no properties, and then the first of its values.
                var connectorClass = fullInfo.CustomPropertySets.Where(set => set.Properties != null)
                    .SelectMany(set => set.Properties)
                    .FirstOrDefault(p => p.Key == FactoryServerConstants.ConnectorClassPropertyName);
                if (connectorClass != null && connectorClass.Value != null)
                    family.ConnectorClass = connectorClass.Value.FirstOrDefault();
                family.HasFullInfo = true;
            }
        }

        /// <summary>
        /// Categories first, then the families that hang in them. Any web failure makes the
        /// adapter fall back to the local copies.
        /// </summary>
        protected virtual Category BuildHierarchyFromServer(AssetDataSource dataSource)
        {
            var rootCategory = CreateRootCategory();
            // The data source is attached to the root before any category or family is added below
            // it.
            rootCategory.DataSource = dataSource;
            try
            {
                BuildCategories(rootCategory);
                BuildFamilies(rootCategory);
            }
            catch (WebException)
            {
                // Only a WebException is turned into this exception, and it is not passed on as
                // the inner exception. Any other exception propagates unchanged.
                throw new BuildHierarchyFailedException();
            }
            return rootCategory;
        }

        /// <summary>
        /// By default the root gets no subcategories. Of the libraries here, only the system
        /// library overrides this.
        /// </summary>
        protected virtual void BuildCategories(CloudCategory rootCategory)
        {
        }

        /// <summary>
        /// Each library says which assets belong to it and where they hang under the root.
        /// </summary>
        protected abstract void BuildFamilies(CloudCategory rootCategory);

        public override bool Has2DRepresentation(ServerFamily family)
        {
            // Checks only the local DWG file, so this is true only after that file has been
            // downloaded.
            return File.Exists(family.DwgFilePath);
        }

        protected override bool OnInitialize(bool disableAutoProxyDetection)
        {
            // Initialization succeeds exactly when TryConnectToFactoryServer reports a connection.
            return FactoryServerRequests.TryConnectToFactoryServer();
        }

        protected override ServerAssetDataAdapterExecutor CreateExecutor()
        {
            return new FactoryServerExecutor(this);
        }

        /// <summary>
        /// These libraries can only be read from here; every write operation below throws as well.
        /// </summary>
        public override Category CreateCategory(string categoryName, Category parentCategory)
        {
            throw new NotSupportedException();
        }

        public override bool DeleteCategory(Category category)
        {
            throw new NotSupportedException();
        }

        public override bool RenameCategory(Category category, string newName)
        {
            throw new NotSupportedException();
        }

        public override Family PublishFamily(string familyName, string localDirectory, string parentCategoryPath, PublishOptions options, PublishProcessArg arg)
        {
            throw new NotSupportedException();
        }

        public override bool RepublishFamily(Family family, string localDirectory, PublishOptions options, PublishProcessArg arg)
        {
            throw new NotSupportedException();
        }

        public override bool DeleteFamily(Family family)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The system library: the server's system categories with the system owner's assets.
        /// </summary>
        private sealed class FactoryServerSystemAssetDataAdapter : FactoryServerAssetDataAdapter
        {
            public override bool IsSystem
            {
                get { return true; }
            }

            /// <summary>
            /// Cached by owner and id like another owner's family: the download's end hands a system
            /// family on to the public library (AssetDataService.OnFamilyDownloadFinished).
            /// </summary>
            public override string GetFamilyLocalPath(Family family)
            {
                return PublicAssetsDataAdapter.GetFamilyLocalPath(family);
            }

            protected override void BuildCategories(CloudCategory rootCategory)
            {
                BuildCategoryHierarchy(rootCategory, FactoryServerRequests.DownloadSystemCategories(AssetConfiguration.LanguageName));
            }

            protected override void BuildFamilies(CloudCategory rootCategory)
            {
                // Asks for Public assets and keeps only those owned by the system owner, so a
                // system family is a public asset with the system owner id.
                var assets = FactoryServerRequests.SearchAllAssets(CaasAvailabilityType.Public, null, AssetConfiguration.LanguageNameForSearch, IsSystemAsset);
                foreach (var asset in assets)
                {
                    var family = CreateFamily(asset);
                    if (family == null)
                        continue;
                    // The path is set after CreateFamily, overriding the root "/" that it
                    // assigned. An empty asset category puts the family on the root.
                    family.CloudCategoryPath = string.IsNullOrEmpty(asset.Category) ? "/" : asset.Category;
                    // A family whose category is not found is added to the root instead of being
                    // dropped.
                    Category category = FindCategory(rootCategory, family.CloudCategoryPath) ?? rootCategory;
                    category.AddFamily(family, false);
                }
            }

            /// <summary>
            /// Searches depth-first and returns the first match. Paths are compared with slashes
            /// trimmed at both ends and in any case, so "/Pumps/" matches "pumps". The foreach cast
            /// requires every subcategory to be a CloudCategory.
            /// </summary>
            private static Category FindCategory(Category category, string path)
            {
                foreach (CloudCategory subcategory in category.Subcategories)
                {
                    if (string.Equals(subcategory.ServerCategoryPath.Trim('/'), path.Trim('/'), StringComparison.OrdinalIgnoreCase))
                        return subcategory;
                    var found = FindCategory(subcategory, path);
                    if (found != null)
                        return found;
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the hierarchy and the family files from the factory server.
        /// </summary>
        private sealed class FactoryServerExecutor : CloudAssetDataAdapterExecutor
        {
            public FactoryServerExecutor(FactoryServerAssetDataAdapter dataAdapter)
                : base(dataAdapter)
            {
            }

            /// <summary>
            /// The constructor only accepts a FactoryServerAssetDataAdapter, so this cast holds.
            /// </summary>
            private FactoryServerAssetDataAdapter Adapter
            {
                get { return (FactoryServerAssetDataAdapter)DataAdapter; }
            }

            public override Category BuildHierarchy(AssetDataSource dataSource)
            {
                return Adapter.BuildHierarchyFromServer(dataSource);
            }

            public override void DownloadFamily(ServerFamily family, DownloadProcessArgument arg)
            {
                var cloudFamily = (CloudFamily)family;
                // Creating the directory first lets the download write into it; the call does
                // nothing if the directory already exists.
                Directory.CreateDirectory(family.DirectoryPath);
                // Only the representation formats and unit types that CloudFamilyDownloadSettings
                // picks from the family's own lists are requested.
                FactoryServerRequests.DownloadFamily(cloudFamily.CloudFamilyUrl, family.DirectoryPath, cloudFamily.Availability,
                    CloudFamilyDownloadSettings.FindRepresentationFormatToDownload(cloudFamily.RepresentationFormats).ToList(),
                    CloudFamilyDownloadSettings.FindMeasureTypesToDownload(cloudFamily.UnitTypes).ToList(), arg);
            }

            public override void DownloadFamilyInfo(ServerFamily family)
            {
                var cloudFamily = (CloudFamily)family;
                // When no full info comes back, the fields stay as they were, but the comments
                // below are still replaced.
                var info = DownloadAssetFullInfo(cloudFamily);
                if (info != null)
                    Adapter.SetFamilyFieldsFromAsset(cloudFamily, info);
                cloudFamily.CloudFamilyComments.Clear();
                // The comments are cleared and reloaded on every call, so repeated calls do not
                // duplicate them.
                cloudFamily.CloudFamilyComments.AddRange(FactoryServerRequests.DownloadComments(family.Id.ToString())
                    .Select(comment => new CloudFamilyComment(comment)));
            }

            public override void DownloadIndexFiles(AssetDataSource targetDataSource, DirectoryInfo indexDir)
            {
                // The server holds no index files: the families read from it are indexed here.
                FactoryCore.AssetDataService.IndexServer.IndexDataSource(targetDataSource, indexDir, false);
            }

            public override void DownloadConnectorClasses(string targetPath)
            {
                // Connector classes are fetched in the display language (LanguageName), not the
                // search language.
                FactoryServerRequests.DownloadConnectorClasses(AssetConfiguration.LanguageName, targetPath);
            }

            public override void DownloadThumbnail(ServerFamily family, Stream outputStream)
            {
                // A fresh GUID-named temp directory per call keeps concurrent thumbnail downloads
                // apart.
                string tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                try
                {
                    DownloadRepresentationFiles((CloudFamily)family, RepresentationFormat.Image2d, tempDirectory);
                    // The first file found in the directory is taken as the thumbnail. If there is
                    // none, nothing is written to outputStream and no error is raised.
                    var thumbnail = Directory.Exists(tempDirectory) ? Directory.GetFiles(tempDirectory).FirstOrDefault() : null;
                    if (thumbnail != null)
                    {
                        using (var stream = File.OpenRead(thumbnail))
                            stream.CopyTo(outputStream);
                    }
                }
                finally
                {
                    // The finally block removes the temp directory and its contents even when the
                    // download throws.
                    if (Directory.Exists(tempDirectory))
                        Directory.Delete(tempDirectory, true);
                }
            }

            public override void DownloadDwfPreview(ServerFamily localFamily)
            {
                // The 3D preview is written straight into the family's own directory, not a temp
                // directory.
                DownloadRepresentationFiles((CloudFamily)localFamily, RepresentationFormat.Image3d, localFamily.DirectoryPath);
            }

            public override void DownloadRepresentationFiles(CloudFamily family, RepresentationFormat format, string targetDirectory)
            {
                // The target directory is created before the request so the file has somewhere to
                // land.
                Directory.CreateDirectory(targetDirectory);
                FactoryServerRequests.DownloadRepresentationFile(family.CloudFamilyUrl, targetDirectory, format, family.Availability);
            }

            public override Family PublishFamily(string assetName, string localDirectory, string parentCategoryPath, PublishProcessArg arg)
            {
                throw new NotSupportedException();
            }

            public override bool RepublishFamily(Family family, string localDirectory, PublishProcessArg arg)
            {
                throw new NotSupportedException();
            }

        }
    }
}
