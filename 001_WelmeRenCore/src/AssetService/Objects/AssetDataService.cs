using WelmeRen.Core.Events;
using WelmeRen.Core.Main;
using WelmeRen.Core.Properties;
using WelmeRen.Server.Storage;
using WelmeRen.Utils;
using WelmeRen.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using static WelmeRen.Core.AssetService.Objects.AssetDataSource;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Settings;

namespace WelmeRen.Core.AssetService.Objects
{
    [XmlType("Family")]
    public sealed class FamilyEntry
    {
        /// <summary>
        /// Shared is true only for SHARED availability; every other availability value gives false.
        /// </summary>
        public static FamilyEntry CreateFromFamily(CloudFamily family)
        {
            // NOTE: these entries are only internal and external facing, so only guard for the "external facing shared" flag. 
            bool isShared = family.Availability == Web.Storage.CaaS.CaasAvailabilityType.Shared;
            return new FamilyEntry(family.Id, family.Name, isShared);
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FamilyEntry()
        {
        }

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public FamilyEntry(Guid id, string name, bool shared)
        {
            Id = id;
            Name = name;
            Shared = shared;
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Shared { get; set; }
    }

    [XmlType("FamilyCollection")]
    public sealed class FamilyEntryCollection
    {
        public static FamilyEntryCollection CreateFromCategory(Category category)
        {
            FamilyEntryCollection collection = new FamilyEntryCollection(category.Id, category.DisplayName);
            foreach (var family in category.Families)
            {
                collection.FamilyEntries.Add(FamilyEntry.CreateFromFamily(family as CloudFamily));
            }
            return collection;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FamilyEntryCollection()
        {
        }

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        internal FamilyEntryCollection(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        private List<FamilyEntry> m_familyEntryList = new List<FamilyEntry>();

        /// <summary>
        /// Each entry is written as a repeated FamilyEntry child of the collection element, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement("FamilyEntry")]
        public List<FamilyEntry> FamilyEntries
        {
            get { return m_familyEntryList; }
            set { m_familyEntryList = value; }
        }
    }
    /// <summary>
    /// This class represents a tree structure of cloud assets, which includes categories and families.
    /// Categories are the top nodes and families are leaf nodes. Families got no children.
    /// </summary>
    [XmlType("UserAssets")]
    public sealed class UserCloudAssetStructure
    {
        private List<FamilyEntryCollection> m_FamilyEntryCollections = new List<FamilyEntryCollection>();

        /// <summary>
        /// We only think about two-level structure, categories for first level and families for second level.
        /// </summary>
        public List<FamilyEntryCollection> Collections
        {
            get { return m_FamilyEntryCollections; }
            set { m_FamilyEntryCollections = value; }
        }

        private List<FamilyEntry> m_familyEntires = new List<FamilyEntry>();

        /// <summary>
        /// If we find user path are empty folder up on the top, we need to unload all exiting assets. We need a default family entry collection to do that.
        /// We can bind this property to user path highest level directory, which is a collection which can hold multi family entries.
        /// </summary>
        public List<FamilyEntry> FamilyEntries
        {
            get { return m_familyEntires; }
            set { m_familyEntires = value; }
        }

        /// <summary>
        /// Get specified family entry by the given familyID, search both first level collection and second level family entries.
        /// </summary>
        /// <param name="familyId"></param>
        /// <returns></returns>
        public FamilyEntry GetFamilyEntryById(Guid familyId)
        {
            // Top-level entries are searched before the collections, and the collections in list
            // order. The first id match wins, and the result is null when there is none.
            var entry = FamilyEntries.FirstOrDefault(it => it.Id == familyId);
            if (entry == null)
            {
                foreach (var collection in Collections)
                {
                    entry = collection.FamilyEntries.FirstOrDefault(it => it.Id == familyId);
                    if (entry != null)
                    {
                        break;
                    }
                }
            }
            return entry;
        }

        public static UserCloudAssetStructure CreateFromRootCategory(Category rootCategory)
        {
            UserCloudAssetStructure structure = new UserCloudAssetStructure();
            // Only direct subcategories become collections. CreateFromCategory reads only a
            // category's own Families, so families in deeper subcategories are not saved.
            foreach (var collection in rootCategory.Subcategories)
            {
                structure.Collections.Add(FamilyEntryCollection.CreateFromCategory(collection));
            }
            foreach (var fa in rootCategory.Families)
            {
                structure.FamilyEntries.Add(FamilyEntry.CreateFromFamily(fa as CloudFamily));
            }
            return structure;
        }

        /// <summary>
        /// Returns null when the file is missing, has the wrong root element or fails to load.
        /// </summary>
        public static UserCloudAssetStructure LoadFromXml(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            UserCloudAssetStructure structure = null;
            try
            {
                var doc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the file are not fetched.
                doc.XmlResolver = null;
                doc.Load(filePath);
                // The root must be the "UserAssets" element that this class serializes to. Any
                // other XML file gives null, the same as a missing file or a read error.
                if (doc.DocumentElement.LocalName != "UserAssets")
                {
                    return null;
                }
                structure = WelmeRen.Utils.SerializableUtil.Load<UserCloudAssetStructure>(new XmlNodeReader(doc));
            }
            catch (Exception)
            {
                // Do nothing, return null if exception occurs, which will remove asset tree when async updating. 
            }

            return structure;
        }

        public void SaveToXml(string filePath)
        {
            WelmeRen.Utils.SerializableUtil.Save(this, filePath, WelmeRen.Utils.SerializableUtil.XmlSettings.UserCloudAssetStructure);
        }
    }

    /// <summary>
    /// Replaces the static AssetFilter until Dispose and then restores the value it replaced.
    /// Because the filter is static, the override is seen by every caller while it lasts. Nested
    /// overriders must be disposed in reverse order, or the wrong filter is left in place.
    /// </summary>
    public sealed class GlobalAssetFilterOverrider : IDisposable
    {
        AssetDataFilter _originalFilter;

        public GlobalAssetFilterOverrider(AssetDataFilter localFilter)
        {
            _originalFilter = AssetDataService.AssetFilter;
            AssetDataService.AssetFilter = localFilter;
        }

        public void Dispose()
        {
            AssetDataService.AssetFilter = _originalFilter;
        }
    }

    public class AssetDataService
    {
        static AssetDataService()
        {
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        /// <summary>
        /// The static constructor registers this handler once per AppDomain. It marks every
        /// unobserved task exception in the process as observed, including exceptions from tasks
        /// that have nothing to do with asset searches.
        /// </summary>
        static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (!e.Observed)
            {
                // The whole Task operation already handled the exception. We just suppress the UnobservedTaskException here. So we don't need exception handling in the
                // asynchronous anonymous method.
                e.SetObserved();
            }
        }
        #region private members

        private AssetDataSources m_assetDataSources;
        private Lazy<IndexServer> m_IndexServer;
        private Lazy<ServerDataServiceController> m_cloudAssetsController;

        #endregion

        #region constructor and destructor

        /// <summary>
        /// When asset browser is opened but even not initialized, keep this field false disable refreshing for compatibility issue.
        /// </summary>
        public bool CanRefreshDataSources { get; set; }

        /// <summary>
        /// Login and logout are subscribed only if UserIdentity exists when this instance is built.
        /// The cloud controller and the index server are created on first use.
        /// </summary>
        public AssetDataService()
        {
            CanRefreshDataSources = true;
            LoadUserCloudAssetsOnLogIn = true;

            if (FactoryCore.UserIdentity != null)
            {
                FactoryCore.UserIdentity.OnLoggedIn += OnUserLoggedIn;
                FactoryCore.UserIdentity.OnLoggedOut += OnUserLoggedOut;
            }
            m_assetDataSources = new AssetDataSources(this);
            m_cloudAssetsController = new Lazy<ServerDataServiceController>(() => new ServerDataServiceController(this));
            m_IndexServer = new Lazy<IndexServer>();

            // Finished downloads arrive under this message key and are merged by
            // OnFamilyDownloadFinished.
            FactoryCore.Messenger.Register<object>("FamilyDownloadEnd", this, OnFamilyDownloadFinished);
        }

        internal ServerDataServiceController CloudAssetsController
        {
            get { return m_cloudAssetsController.Value; }
        }

        /// <summary>
        /// Call this method to manually load all data sources, sometimes the session may not be ready during Factory initial loading.
        /// </summary>
        public void LoadDataSources()
        {
            // Loads all seven source types, with cloud sources loaded asynchronously and no forced
            // refetch from the cloud.
            m_assetDataSources.LoadDataSources(DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM, true, false);
        }

        public void LoadDataSources(DataSourceType options, bool asyncCloud, bool forceFromCloud)
        {
            m_assetDataSources.LoadDataSources(options, asyncCloud, forceFromCloud);
        }

        public void UnloadDataSources()
        {
            m_assetDataSources.UnloadDataSources(DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM);
        }

        public void UnloadDataSources(DataSourceType options)
        {
            m_assetDataSources.UnloadDataSources(options);
        }

        public void LoadAPIDataSources(IEnumerable<LibraryInfo> assetLibraries)
        {
            m_assetDataSources.LoadAPIDataSources(assetLibraries);
        }

        public void UnloadAPIDataSources()
        {
            m_assetDataSources.UnloadAPIDataSources();
        }

        #endregion

        #region properties

        internal IndexServer IndexServer
        {
            get { return m_IndexServer.Value; }
        }
        /// <summary>
        /// Gets the system asset library name from resource.
        /// </summary>
        public static string SystemAssetLibraryName
        {
            get { return Resource.IDS_ASSETBROWSER_SYSTEM_ASSET; }
        }

        /// <summary>
        /// Gets the system asset directory from the AssetConfiguration.
        /// </summary>
        public static string SystemAssetDirectory
        {
            get { return AssetConfiguration.SystemAssetLocation.FullName; }
        }

        /// <summary>
        /// Gets the user asset library name from resource.
        /// </summary>
        public static string UserAssetLibraryName
        {
            get { return Resource.IDS_ASSETBROWSER_USER_ASSET; }
        }

        /// <summary>
        /// Gets the user asset directory from the AssetConfiguration.
        /// </summary>
        public static string UserAssetDirectory
        {
            get { return AssetConfiguration.UserAssetLocation.FullName; }
        }

        /// <summary>
        /// Gets the personal cloud asset library name from resource.
        /// </summary>
        public static string CloudAssetLibraryName
        {
            get { return Resource.IDS_ASSETBROWSER_PERSONAL_CLOUD_ASSET; }
        }

        /// <summary>
        /// Gets or sets the cloud asset directory from the content settings.
        /// </summary>
        public static string CloudAssetLibraryDir
        {
            get { return ContentSettings.CurrentSettings.CloudContentLibraryDir; }
            set { ContentSettings.CurrentSettings.CloudContentLibraryDir = value; }
        }

        public static string CloudAssetConnectorClassesFolder
        {
            // Example: a library dir of "E:\Cloud" gives "E:\Cloud\ConnectorClasses".
            get { return Path.Combine(CloudAssetLibraryDir, ConnectorClassesFolderName); }
        }

        public AssetDataSources AssetDataSources
        {
            get
            {
                return m_assetDataSources;
            }
        }

        /// <summary>
        /// Gets or sets a value indicate that if loading user cloud assets when the user logs in. 
        /// </summary>
        public bool LoadUserCloudAssetsOnLogIn { get; set; }

        /// <summary>
        /// This is interface for other modules to react Connector class file reading or not.
        /// </summary>
        public static bool UseConnectorClasses { get; set; }
        #endregion

        #region Filter

        public static AssetDataFilter AssetFilter { get; set; }

        /// <summary>
        /// Asset chain families are judged only by ShowAssetChain; the other families are judged by
        /// the Require flags. The version check runs last, and only if the family has passed so
        /// far. Example: with Require2D and FilterByVersion set, a family that has 2D but needs a
        /// newer file format than the current one is rejected.
        /// </summary>
        internal static bool SatisfiesFilter(Family family)
        {
            bool satisfies = true;

            if (family.Flags.HasFlag(AssetFlags.AssetChain))
            {
                satisfies &= AssetFilter.HasFlag(AssetDataFilter.ShowAssetChain);
            }
            else
            {
                // Check filter regardless of element type.
                if (AssetFilter.HasFlag(AssetDataFilter.Require2D))
                {                    
                    satisfies &= family.Has2DRepresentation;
                }
                if (AssetFilter.HasFlag(AssetDataFilter.RequireSimulation))
                {                   
                    satisfies &= family.HasSimulationProperty;
                }
            }

            if (satisfies && AssetFilter.HasFlag(AssetDataFilter.FilterByVersion))
            {
                // When the current file format is UNKNOWN, every family passes. Otherwise the
                // family's ConsumableByVersionEnum must not be higher than the current version.
                satisfies &= FactoryCore.CurrentFileFormatVersion == FactoryVersion.Unknown || FactoryCore.CurrentFileFormatVersion >= family.ConsumableByVersionEnum;
            }

            return satisfies;
        }
        #endregion

        public AssetInfo GetAssetInfo(string fullPath)
        {
            return m_assetDataSources.GetAssetInfo(fullPath);
        }

        #region Search
        /// <summary>
        /// this method will return all the families which match the keyword, if no match has been found it will return an empty collection
        /// it will return unique family result
        /// </summary>
        /// <param name="keyword">string to use for the search</param>
        /// <returns>families which match the search string</returns>
        public IEnumerable<Family> SearchByTextResult(string keyword)
        {
            // The cloud search is started first, so it runs while the index and document-managed
            // searches run on this thread.
            Task<FamilyCollection> cloudSearchTask = SearchCloudAssets(keyword);
            IEnumerable<Guid> indexResults = IndexServer.SearchByTextResult(keyword);
            Guid[] diskResult = DataManageAssetDataSource.SearchAsset(keyword);
            var assetGuids = new List<Guid>();
            assetGuids.AddRange(indexResults);
            assetGuids.AddRange(diskResult);
            // The same id can come from both the index search and the disk search.
            IEnumerable<Family> families = m_assetDataSources.GetFamiliesById(assetGuids.ToArray());
            return DealSearchResult(cloudSearchTask, families);
        }

        /// <summary>
        /// search familyid in the result and return the fully loaded one if found
        /// </summary>
        /// <param name="familyIds">the list of familyid to search</param>
        /// <returns>search result</returns>
        public IEnumerable<Family> SearchResult(IEnumerable<Guid> familyIds)
        {
            // in memory search
            IEnumerable<Family> inMemorySearchResult = m_assetDataSources.GetFamiliesById(familyIds.ToArray());
            // cloud service search
            var idsNotFound = familyIds.Except(inMemorySearchResult.Select(it => it.Id));
            // familyIds is enumerated several times, so it must yield the same ids each time. The
            // cloud is asked only for ids missing from memory; when all are found, no cloud call
            // is made.
            Task<FamilyCollection> cloudSearchTask = null;
            if (!idsNotFound.IsEmpty())
            {
                cloudSearchTask = SearchCloudAssets(idsNotFound.ToArray());
            }

            return DealSearchResult(cloudSearchTask, inMemorySearchResult);
        }

        public Family SearchResult(Guid familyId)
        {
            // Returns null when the id is found neither in memory nor in the cloud.
            return SearchResult(new Guid[] { familyId }).FirstOrDefault();
        }

        public IEnumerable<Family> SearchResult(IEnumerable<Tuple<SearchParam, string>> criteria)
        {
            // cloud service search
            Task<FamilyCollection> cloudSearchTask = SearchCloudAssets(criteria);
            return DealSearchResult(cloudSearchTask, Enumerable.Empty<Family>());
        }

        public IEnumerable<Family> SearchResult(DateTime oldestModifiedTime)
        {
            // cloud service search
            Task<FamilyCollection> cloudSearchTask = SearchCloudAssets(oldestModifiedTime);
            return DealSearchResult(cloudSearchTask, Enumerable.Empty<Family>());
        }

        /// <summary>
        /// Blocks the calling thread until the cloud search ends. A null task means no cloud search
        /// was started. An AggregateException from Wait is dropped, and only the in-memory families
        /// are returned. Cloud families that Except treats as equal to an in-memory family are not
        /// added a second time.
        /// </summary>
        private IEnumerable<Family> DealSearchResult(Task<FamilyCollection> cloudSearchTask, IEnumerable<Family> inMemorySearchesult)
        {
            FamilyCollection families = new FamilyCollection(inMemorySearchesult);
            if (cloudSearchTask != null)
            {
                try
                {
                    cloudSearchTask.Wait();
                    if (cloudSearchTask.Result != null)
                    {
                        IEnumerable<Family> newFamlilies = cloudSearchTask.Result.Except(families);
                        DealOrphanFamilies(newFamlilies);
                        families.AddRange(newFamlilies);
                    }
                }
                catch (AggregateException)
                {
                    // network issues. Ignore them.
                }
            }
            return families;
        }

        /// <summary>
        /// The single parameter is passed unchanged to FactoryServerAssetDataAdapter.SearchAssets,
        /// whatever its type. Callers pass a keyword string, a Guid array, a criteria list or a
        /// DateTime.
        /// </summary>
        private Task<FamilyCollection> SearchCloudAssets(object param)
        {
            // If there is no content produced in public/shared content area, initialing cloud assets won't be completed, asset search request will be ignored simply.
            if (CloudAssetDataAdapter.CloudContentInitializing)
            {
                // Returns null only while cloud content is initializing and at least one cloud
                // source is not yet loaded. DealSearchResult treats null as having no cloud
                // results.
                if (AssetDataSources.AllCloudDataSources.Any(ds => !ds.Loaded))
                {
                    return null;
                }
            }
            return Task<FamilyCollection>.Factory.StartNew(FactoryServerAssetDataAdapter.SearchAssets, param);
        }

        private void DealOrphanFamilies(IEnumerable<Family> orphanFamilies)
        {
            // It is possible for data adapter to receive family info during a log out. Since the public content root is set to null
            // during the log out process, we need to first check the null conditions first.
            var dataSource = this.AssetDataSources.FactoryServerPublicAssetDataSource;
            // During logout the data source or its root can be null. In that case nothing is
            // merged, but the search result is unaffected.
            if (dataSource == null)
                return;

            var rootCategory = dataSource.RootCategory;
            if (rootCategory == null)
                return;

            foreach (var fa in orphanFamilies)
            {
                CloudFamily cloudFa = fa as CloudFamily;
                // Only families served by the public adapter are attached to the public root. All
                // orphan families are still returned to the caller by DealSearchResult.
                if (cloudFa != null && cloudFa.DataAdapter == FactoryServerAssetDataAdapter.PublicAssetsDataAdapter)
                {
                    // Init children category and families references to this family, in call to BuildReferencedFamilyList, it is possible an InvalidOperationException may occur.
                    // Since we dont gurantee that we receive the full process of log out, and we cannot sync up the cloud event with the operations in this function.
                    // So we put a try catch block here
                    try
                    {
                        cloudFa.BuildReferencedFamilyList();
                    }
                    catch (InvalidOperationException)
                    {
                        // A family whose reference list cannot be built is not attached to the
                        // root, but it still appears in the search result.
                        continue;
                    }

                    // Families in any other live state are returned but not added to the root
                    // category.
                    if (cloudFa.LiveState == LiveState.Ready || cloudFa.LiveState == LiveState.Updated)
                    {
                        // Only update memory with with refreshing IndexedDb, no need to index again. And index is added as child.
                        rootCategory.AddFamily(cloudFa, true);
                    }
                }
            }
        }
        #endregion

        #region Editable search

        public IEnumerable<Family> SearchEditableResultInLibrary(IEnumerable<Guid> familyIds)
        {
            return m_assetDataSources.GetEditableFamiliesById(familyIds.ToArray());
        }

        public Family SearchEditableResultInLibrary(Guid familyId)
        {
            return SearchEditableResultInLibrary(new Guid[] { familyId }).FirstOrDefault();
        }

        #endregion

        #region DataSource

        public void Refresh(DataSourceType options)
        {
            // Refresh does nothing while CanRefreshDataSources is false.
            if (CanRefreshDataSources)
            {
                this.AssetDataSources.Refresh(options);
            }
        }

        public void WaitForDataSourcesLoaded()
        {
            this.AssetDataSources.WaitForCurrentDataSourcesLoaded();
        }

        #endregion
        #region ConnectorClass

        public const string ConnectorClassExtension = ".connectorclass";
        public const string ConnectorClassesFolderName = "ConnectorClasses";

        /// <summary>
        /// The order sets precedence for FindConnectorClass, which returns the first library
        /// holding the class. The order is project libraries, then user, system, cloud, then
        /// document-managed folders. Project libraries are copied with only their name and path.
        /// </summary>
        public static IEnumerable<LibraryInfo> GetAllAssetLibraries()
        {
            var libraries = new List<LibraryInfo>();

            // get the libraries from the connected inventor projects
            foreach (LibraryInfo lib in InventorProject.GetInventorProjectLibraries())
            {
                libraries.Add(new LibraryInfo(lib.Name, lib.Path));
            }
            // user library
            libraries.Add(new LibraryInfo(UserAssetLibraryName, UserAssetDirectory));
            libraries.Add(new LibraryInfo(SystemAssetLibraryName, SystemAssetDirectory) { IsSystem = true });
            libraries.Add(new LibraryInfo(CloudAssetLibraryName, CloudAssetLibraryDir) { IsSystem = true });

            // Uses the global service instance, so this static method works without a reference to
            // an AssetDataService. Document-managed folders are listed only when that source
            // exists and reports paths.
            var dmDataSource = WelmeRen.Core.Main.FactoryCore.AssetDataService.AssetDataSources.DMAssetDataSource;
            if (dmDataSource != null)
            {
                var localFolders = dmDataSource.AssetLibRootLocalPaths();
                if (localFolders != null)
                {
                    foreach (var localFolder in localFolders)
                    {
                        DirectoryInfo dInfo = new DirectoryInfo(localFolder);
                        // Example: the folder "C:\Libs\Pumps" is listed as
                        // DMDestinationDisplayName + " : Pumps".
                        string newName = DataManageAssetDataSource.DMDestinationDisplayName + " : " + dInfo.Name;
                        libraries.Add(new LibraryInfo(newName, localFolder) { IsSystem = false });
                    }
                }
            }
            return libraries;
        }

        /// <summary>
        /// The extension is appended only when it is missing, ignoring case. Example: "Conveyor"
        /// with root "D:\Lib" gives "D:\Lib\ConnectorClasses\Conveyor.connectorclass", while
        /// "Conveyor.CONNECTORCLASS" is kept as it is.
        /// </summary>
        public static string GetConnectorClassFilePath(string libraryRootFolder, string connectorClassName)
        {
            string name = connectorClassName;
            if (!connectorClassName.EndsWith(ConnectorClassExtension, StringComparison.OrdinalIgnoreCase))
            {
                name = connectorClassName + ConnectorClassExtension;
            }

            return Path.GetFullPath(Path.Combine(Path.Combine(libraryRootFolder, ConnectorClassesFolderName), name));
        }

        public static bool FindConnectorClassInLibrary(ConnectorClassInfo connectorClassInfo)
        {
            var dirInfo = new DirectoryInfo(Path.Combine(connectorClassInfo.LibraryPath, ConnectorClassesFolderName));

            if (!dirInfo.Exists)
            {
                return false;
            }

            // Searches all subfolders. When several files match, the first one GetFiles returns
            // wins, and its path is stored on connectorClassInfo.
            var fileInfos = dirInfo.GetFiles((connectorClassInfo.Name + ConnectorClassExtension), SearchOption.AllDirectories);
            if (fileInfos.Length > 0)
            {
                connectorClassInfo.FilePath = fileInfos[0].FullName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Never returns null. When no library holds the class, it returns an empty
        /// ConnectorClassInfo, which callers test with IsValid.
        /// </summary>
        public static ConnectorClassInfo FindConnectorClass(string connectorClassName)
        {
            var libraries = AssetDataService.GetAllAssetLibraries();
            foreach (var lib in libraries)
            {
                var classInfo = new ConnectorClassInfo
                {
                    Name = connectorClassName,
                    LibraryName = lib.Name,
                    LibraryPath = lib.Path,
                    IsSystem = lib.IsSystem
                };

                if (FindConnectorClassInLibrary(classInfo))
                {
                    return classInfo;
                }
            }

            // cannot find connector class in either official root path or inventor project directory
            return new ConnectorClassInfo();
        }

        /// <summary>
        /// This is an iterator, so the libraries and folders are read again on every enumeration.
        /// Libraries with no class files are left out.
        /// </summary>
        public static IEnumerable<IGrouping<LibraryInfo, ConnectorClassInfo>> GetAllConnectorClasses()
        {
            var libraries = AssetDataService.GetAllAssetLibraries();
            foreach (var lib in libraries)
            {
                // GetFiles runs once here, but the Select over it is deferred. Every enumeration
                // of a group therefore creates new ConnectorClassInfo objects.
                var connectorClasses = GetConnectorClassesInLibrary(lib);
                if (connectorClasses.Any())
                {
                    yield return new ConnectorClassGroup(lib, connectorClasses);
                }
            }
        }

        /// <summary>
        /// A minimal IGrouping, so callers can consume the result like GroupBy output. Enumeration
        /// goes straight to the wrapped sequence.
        /// </summary>
        private class ConnectorClassGroup : IGrouping<LibraryInfo, ConnectorClassInfo>
        {
            private readonly LibraryInfo m_lib;
            private readonly IEnumerable<ConnectorClassInfo> m_connectorClasses;

            internal ConnectorClassGroup(LibraryInfo lib, IEnumerable<ConnectorClassInfo> connectorClasses)
            {
                m_lib = lib;
                m_connectorClasses = connectorClasses;
            }

            public LibraryInfo Key
            {
                get
                {
                    return m_lib;
                }
            }

            public IEnumerator<ConnectorClassInfo> GetEnumerator()
            {
                return m_connectorClasses.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return m_connectorClasses.GetEnumerator();
            }
        }

        private static IEnumerable<ConnectorClassInfo> GetConnectorClassesInLibrary(LibraryInfo lib)
        {
            var dirInfo = new DirectoryInfo(Path.Combine(lib.Path, ConnectorClassesFolderName));
            if (dirInfo.Exists)
            {
                return dirInfo.GetFiles("*" + ConnectorClassExtension, SearchOption.AllDirectories)
                    .Select(f => new ConnectorClassInfo(f, lib));
            }
            else
            {
                return Enumerable.Empty<ConnectorClassInfo>();
            }
        }

        /// <summary>
        /// Returns an empty string when no library holds the class, else the file found, which
        /// may sit in a subfolder of the library's ConnectorClasses folder.
        /// </summary>
        public static string GetConnectorClassFilePath(string connectorClassName)
        {
            string path = string.Empty;
            var connectorInfo = FindConnectorClass(connectorClassName);
            if (connectorInfo.IsValid)
            {
                path = connectorInfo.FilePath;
            }
            return path;
        }
        #endregion

        #region Event Callback

        private void OnUserLoggedIn()
        {
            if (LoadUserCloudAssetsOnLogIn)
            {
                // Only private server sources are loaded on login, asynchronously and without
                // forcing a refetch from the cloud.
                LoadDataSources(DataSourceType.DST_SERVER_PRIVATE, true, false);
            }
        }

        private void OnUserLoggedOut()
        {
            UnloadDataSources(DataSourceType.DST_SERVER_PRIVATE);
        }

        private void OnFamilyDownloadFinished(object param)
        {
            CloudFamily fa = param as CloudFamily;
            if (fa == null)
                return;

            // Private families are never merged into memory here.
            if (fa.Availability == Web.Storage.CaaS.CaasAvailabilityType.Private)
            {
                return;
            }

            // Since public projects can be modified by general user, we need to protect the others' updates from being reflected to user's memory.
            // But if the user opens two same public projects and modify the 2nd one and save back. The data adapter will be changed to basic owner one. The 1st update will not be protected. But actually ignorable.
            if (fa.DataAdapter != FactoryServerAssetDataAdapter.PublicAssetsDataAdapter && (!FactoryCore.UserIdentity.IsLoginValid || fa.OwnerId != FactoryCore.UserIdentity.UserId))
            {
                fa.DataAdapter = FactoryServerAssetDataAdapter.PublicAssetsDataAdapter;
            }

            if (fa.DataAdapter == FactoryServerAssetDataAdapter.PublicAssetsDataAdapter)
            {
                var dataSource = FactoryCore.AssetDataService.AssetDataSources.FactoryServerPublicAssetDataSource;
                if (dataSource == null)
                    return;

                var rootCategory = dataSource.RootCategory;
                if (rootCategory == null)
                    return;

                // Only update memory with with refreshing IndexedDb, no need to index again. And index is added as child.
                rootCategory.AddFamily(fa, true);
            }
        }
        #endregion

    }
}
