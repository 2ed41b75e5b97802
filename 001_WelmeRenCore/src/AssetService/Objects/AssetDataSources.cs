/*
 * Keeps the registry of asset data sources (local system, user, project and API libraries, and the
 * server and data manage sources), loads or unloads them by type flag, and answers family and
 * asset lookups across them. Every source is reached through the static AssetDataSource.Get and
 * GetAll lookups, not through fields of this class, so each getter reads whatever is registered at
 * that moment. LoadDataSources and UnloadDataSources first call WaitForCurrentDataSourcesLoaded
 * and then run the per-type helpers in a fixed order. The local helpers index their source through
 * IndexServer and post "NewDataSourceAdded" or "DataSourceRemoved" through FactoryCore.Messenger.
 * Family queries build a fresh FamilyCollection from the root categories of the registered sources
 * on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelmeRen.Common.Utility;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Settings;
using WelmeRen.Core.Wpf.Dialogs;
using static WelmeRen.FactoryHost.Host;
using Resource = WelmeRen.Core.Properties.Resource;

namespace WelmeRen.Core.AssetService.Objects
{
    public class AssetDataSources
    {
        /// <summary>
        /// Every type flag; the long flag combinations written out in the getters and lookups below
        /// name these same seven flags.
        /// </summary>
        public const DataSourceType AllDataSourceTypes = DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM;
        public const DataSourceType AllSystemDataSourceTypes = DataSourceType.DST_SYSTEM | DataSourceType.DST_SERVER_SYSTEM;
        public const DataSourceType AllCloudDataSourceTypes = DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM;
        /// <summary>
        /// Editable means user, project, private server and data manage; the system, server system
        /// and public server types are left out, and AllEditableFamilies reads this same set.
        /// </summary>
        public const DataSourceType AllEditableDataSourceTypes = DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_DM;
        /// <summary>
        /// Browser roots: AllDataSourceTypes minus DST_SERVER_SYSTEM and DST_SERVER_PUBLIC.
        /// </summary>
        public const DataSourceType AllBrowserRootDataSourceTypes = DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_DM;

        public AssetDataSources(AssetDataService assetDataService)
        {
            AssetDataService = assetDataService;
        }

        public AssetDataService AssetDataService { get; private set; }

        /// <summary>
        /// Read afresh from AssetDataSource.Get on each access; LoadLocalSystemDataSource and
        /// UnloadLocalSystemDataSource treat a null result as no system source.
        /// </summary>
        public AssetDataSource SystemAssetDataSource
        {
            get
            {
                return AssetDataSource.Get(DataSourceType.DST_SYSTEM);
            }
        }

        public AssetDataSource UserAssetDataSource
        {
            get
            {
                return AssetDataSource.Get(DataSourceType.DST_USER);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the registered DST_SERVER_SYSTEM source is not a
        /// CloudAssetDataSource; a null result passes through the cast unchanged.
        /// </summary>
        public CloudAssetDataSource FactoryServerSystemAssetDataSource
        {
            get
            {
                return (CloudAssetDataSource)AssetDataSource.Get(DataSourceType.DST_SERVER_SYSTEM);
            }
        }

        public CloudAssetDataSource FactoryServerPublicAssetDataSource
        {
            get
            {
                return (CloudAssetDataSource)AssetDataSource.Get(DataSourceType.DST_SERVER_PUBLIC);
            }
        }

        public CloudAssetDataSource FactoryServerPrivateAssetDataSource
        {
            get
            {
                return (CloudAssetDataSource)AssetDataSource.Get(DataSourceType.DST_SERVER_PRIVATE);
            }
        }

        /// <summary>
        /// Same cast rule as the cloud getters, here with DataManageAssetDataSource.
        /// </summary>
        public DataManageAssetDataSource DMAssetDataSource
        {
            get
            {
                return (DataManageAssetDataSource)AssetDataSource.Get(DataSourceType.DST_SERVER_DM);
            }
        }

        public IEnumerable<AssetDataSource> ProjectDataSources
        {
            get
            {
                return AssetDataSource.GetAll(DataSourceType.DST_PROJECT);
            }
        }

        public IEnumerable<AssetDataSource> AllCloudDataSources
        {
            get
            {
                return AssetDataSource.GetAll(DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM);
            }
        }

        public IEnumerable<AssetDataSource> GetDataSourcesByType(DataSourceType type)
        {
            return AssetDataSource.GetAll(type);
        }

        /// <summary>
        /// Uses ==, an exact, case-sensitive ordinal string match, unlike the
        /// PathUtilities.PathsAreEqual test used for project libraries; returns null when no source
        /// matches.
        /// </summary>
        public AssetDataSource GetDataSourceByPath(string rootPath)
        {
            return AssetDataSource.GetAll(DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM).FirstOrDefault(dataSource => dataSource.RootPath == rootPath);
        }

        /// <summary>
        /// Union of the types of all registered sources: one system source and two project sources
        /// give DST_SYSTEM | DST_PROJECT, and nothing registered gives None.
        /// </summary>
        internal DataSourceType LoadedDataSourceType
        {
            get
            {
                var res = DataSourceType.None;
                foreach (var dataSource in AssetDataSource.GetAll(DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM))
                {
                    res |= dataSource.DataSourceType;
                }
                return res;
            }
        }

        /// <summary>
        /// options is first narrowed to RegistrySettings.SupportedDatasources, so a request for an
        /// unsupported type does nothing. Server types that were actually loaded are gathered in
        /// serverType and passed to one LoadServerAssets call at the end. For example, DST_SYSTEM |
        /// DST_SERVER_PUBLIC loads the system source, then the public server source, then calls
        /// LoadServerAssets(DST_SERVER_PUBLIC, ...).
        /// </summary>
        public void LoadDataSources(DataSourceType options = AllDataSourceTypes, bool asyncCloud = true, bool forceFromCloud = false)
        {
            options &= RegistrySettings.SupportedDatasources;

            WaitForCurrentDataSourcesLoaded();

            // SYSTEM
            if (options.HasFlag(DataSourceType.DST_SYSTEM))
            {
                LoadLocalSystemDataSource();
            }

            // USER
            if (options.HasFlag(DataSourceType.DST_USER))
            {
                LoadUserAssetDataSource();
            }

            // PROJECT
            if (options.HasFlag(DataSourceType.DST_PROJECT))
            {
                LoadProjectDataSource();
            }

            // FACTORY SERVER
            var serverType = DataSourceType.None;
            if (options.HasFlag(DataSourceType.DST_SERVER_SYSTEM))
            {
                LoadFactoryServerSystemDataSource();
                serverType |= DataSourceType.DST_SERVER_SYSTEM;
            }
            
            // The private source needs a valid login and a non-empty user id; without them it is
            // skipped and DST_SERVER_PRIVATE is not sent to LoadServerAssets.
            if (options.HasFlag(DataSourceType.DST_SERVER_PRIVATE) &&
                FactoryCore.UserIdentity.IsLoginValid && !string.IsNullOrEmpty(FactoryCore.UserIdentity.UserId))
            {
                LoadFactoryServerPrivateDataSource(asyncCloud, forceFromCloud);
                serverType |= DataSourceType.DST_SERVER_PRIVATE;
            }

            if (options.HasFlag(DataSourceType.DST_SERVER_PUBLIC))
            {
                LoadFactoryServerPublicDataSource();
                serverType |= DataSourceType.DST_SERVER_PUBLIC;
            }
            
            // DATA MANAGE
            if (options.HasFlag(DataSourceType.DST_SERVER_DM))
            {
                LoadDataManageDataSource();
                serverType |= DataSourceType.DST_SERVER_DM;
            }

            // Need to load the server assets (families and factory categories).
            if (serverType != DataSourceType.None)
            {
                AssetDataService.CloudAssetsController.LoadServerAssets(serverType, forceFromCloud, asyncCloud);
            }
        }

        /// <summary>
        /// Unlike LoadDataSources, options is not narrowed by RegistrySettings.SupportedDatasources
        /// here.
        /// </summary>
        public void UnloadDataSources(DataSourceType options = AllDataSourceTypes)
        {
            WaitForCurrentDataSourcesLoaded();

            if (options.HasFlag(DataSourceType.DST_SYSTEM))
            {
                UnloadLocalSystemDataSource();

                // Only the system type also calls IndexServer.ClearIndexDirectories; the other
                // types leave it alone.
                AssetDataService.IndexServer.ClearIndexDirectories();
            }

            if (options.HasFlag(DataSourceType.DST_USER))
            {
                UnloadUserAssetDataSource();
            }

            if (options.HasFlag(DataSourceType.DST_PROJECT))
            {
                UnloadProjectDataSources();
            }

            if (options.HasFlag(DataSourceType.DST_SERVER_SYSTEM))
            {
                UnloadFactoryServerSystemDataSource();
            }

            if (options.HasFlag(DataSourceType.DST_SERVER_PUBLIC))
            {
                UnloadFactoryServerPublicDataSource();
            }

            if (options.HasFlag(DataSourceType.DST_SERVER_PRIVATE))
            {
                UnloadFactoryServerPrivateDataSource();
            }

            if (options.HasFlag(DataSourceType.DST_SERVER_DM))
            {
                UnloadDataManageDataSource();
            }
        }

        #region Load/remove system datasource

        /// <summary>
        /// Creates the DST_SYSTEM source over SystemAssetDirectory when none is registered, then
        /// initializes and indexes it if it is not yet Loaded. The new instance is not kept past
        /// the block; the later lines reach it through SystemAssetDataSource. NewDataSourceAdded is
        /// posted only if Initialize and indexing leave the source Loaded, and a second call on a
        /// loaded source does nothing.
        /// </summary>
        private void LoadLocalSystemDataSource()
        {
            if (SystemAssetDataSource == null)
            {
                // Create AssetDataSource for system definitions
                var ds = new AssetDataSource(DataSourceType.DST_SYSTEM, new LocalAssetDataAdapter(AssetDataService.SystemAssetDirectory), false)
                {
                    DisplayName = Resource.IDS_ASSETBROWSER_SYSTEM_ASSET,
                };
            }
            if (!SystemAssetDataSource.Loaded)
            {
                SystemAssetDataSource.Initialize();

                // Create the local system source index
                AssetDataService.IndexServer.IndexDataSource(SystemAssetDataSource, AssetConfiguration.SystemIndexLocation, false);

                if (SystemAssetDataSource.Loaded)
                {
                    FactoryCore.Messenger.NotifyColleagues("NewDataSourceAdded", AssetDataService, SystemAssetDataSource);
                }
            }
        }

        private void UnloadLocalSystemDataSource()
        {
            if (SystemAssetDataSource == null)
            {
                return;
            }

            // Listeners are told of the removal before Dispose runs, while the source is still
            // undisposed.
            FactoryCore.Messenger.NotifyColleagues("DataSourceRemoved", AssetDataService, SystemAssetDataSource);

            SystemAssetDataSource.Dispose();
        }

        #endregion

        #region Load/remove user datasource

        /// <summary>
        /// Same steps as LoadLocalSystemDataSource, for the DST_USER source over
        /// UserAssetDirectory, indexed at UserIndexLocation.
        /// </summary>
        private void LoadUserAssetDataSource()
        {
            if (UserAssetDataSource == null)
            {
                // Create AssetDataSource for user-created definitions
                var ds = new AssetDataSource(DataSourceType.DST_USER, new LocalAssetDataAdapter(AssetDataService.UserAssetDirectory), false)
                {
                    DisplayName = Resource.IDS_ASSETBROWSER_USER_ASSET,
                };
            }
            if (!UserAssetDataSource.Loaded)
            {
                UserAssetDataSource.Initialize();
                AssetDataService.IndexServer.IndexDataSource(UserAssetDataSource, AssetConfiguration.UserIndexLocation, false);
                if (UserAssetDataSource.Loaded)
                {
                    FactoryCore.Messenger.NotifyColleagues("NewDataSourceAdded", AssetDataService, UserAssetDataSource);
                }
            }
        }

        private void UnloadUserAssetDataSource()
        {
            if (UserAssetDataSource == null)
            {
                return;
            }

            FactoryCore.Messenger.NotifyColleagues("DataSourceRemoved", AssetDataService, UserAssetDataSource);

            UserAssetDataSource.Dispose();
        }

        #endregion

        #region Load/remove project datasource(s)

        /// <summary>
        /// The index directory is keyed on the MD5 of the path string, so load and unload reach the
        /// same directory when they pass the same string.
        /// </summary>
        internal static DirectoryInfo GetProjectDataSourceIndexLocation(string projectLibPath)
        {
            return AssetConfiguration.GetIndexLocation(MD5Util.CalcMD5(projectLibPath));
        }

        /// <summary>
        /// Brings the project sources in line with the libraries the project lookup returns.
        /// </summary>
        private void LoadProjectDataSource()
        {
            var items = InventorProject.GetInventorProjectLibraries();

            LoadLibraryInfoCollection(items);
        }

        /// <summary>
        /// Diffs the registered project sources against the given libraries, matching root paths
        /// with PathUtilities.PathsAreEqual. Sources without a library are unloaded, libraries
        /// without a source are loaded, and matches are left untouched. For example, sources at A
        /// and B with libraries B and C unloads A and loads C. The collection is enumerated once
        /// per registered source and again while loading, so it must yield the same items each
        /// time.
        /// </summary>
        private void LoadLibraryInfoCollection(IEnumerable<LibraryInfo> libraryInfoCollection)
        {
            // Materialized with ToArray before any unload, so the loop below does not enumerate
            // ProjectDataSources while sources are being disposed.
            var unloadItems = ProjectDataSources.Where(datasource => libraryInfoCollection.FirstOrDefault(libInfo => PathUtilities.PathsAreEqual(libInfo.Path, datasource.DataAdapter.RootPath)) == null).ToArray();
            // Lazy: each library is tested against ProjectDataSources when the load loop reaches
            // it, after the unloads have run.
            var loadItems = libraryInfoCollection.Where(libInfo => ProjectDataSources.FirstOrDefault(datasourc => PathUtilities.PathsAreEqual(libInfo.Path, datasourc.DataAdapter.RootPath)) == null);

            foreach (var datasource in unloadItems)
            {
                UnloadProjectDataSource(datasource);
            }

            foreach (var libInfo in loadItems)
            {
                LoadProjectDataSource(libInfo);
            }
        }

        /// <summary>
        /// Unlike the system and user loaders there is no Loaded check, so the source is announced
        /// whatever state Initialize and indexing leave it in.
        /// </summary>
        private void LoadProjectDataSource(LibraryInfo libInfo)
        {
            var projectDataSource = new ProjectAssetDataSource(libInfo);
            projectDataSource.Initialize();
            var projectIndexLocation = GetProjectDataSourceIndexLocation(libInfo.Path);
            AssetDataService.IndexServer.IndexDataSource(projectDataSource, projectIndexLocation, false);
            FactoryCore.Messenger.NotifyColleagues("NewDataSourceAdded", AssetDataService, projectDataSource);
        }

        private void UnloadProjectDataSources()
        {
            // ToArray copies the sources first, so unloading does not enumerate the live lookup.
            foreach (var projectDataSource in ProjectDataSources.ToArray())
            {
                UnloadProjectDataSource(projectDataSource);
            }
        }

        /// <summary>
        /// Reverse of LoadProjectDataSource: the index directory is removed and listeners are told
        /// before Dispose.
        /// </summary>
        private void UnloadProjectDataSource(AssetDataSource projectDataSource)
        {
            var projectIndexLocation = GetProjectDataSourceIndexLocation(projectDataSource.DataAdapter.RootPath);
            AssetDataService.IndexServer.RemoveIndexDirectory(projectIndexLocation);
            FactoryCore.Messenger.NotifyColleagues("DataSourceRemoved", AssetDataService, projectDataSource);
            projectDataSource.Dispose();
        }

        #endregion

        #region Load/remove Factory server system datasource

        /// <summary>
        /// Only creates the DST_SERVER_SYSTEM source when none exists; its server assets are
        /// requested by the LoadServerAssets call at the end of LoadDataSources.
        /// </summary>
        void LoadFactoryServerSystemDataSource()
        {
            if (FactoryServerSystemAssetDataSource == null)
            {
                var factoryServerSystemDataSource = new FactoryServerSystemAssetDataSource()
                {
                    DisplayName = Resource.IDS_ASSETBROWSER_SYSTEM_ASSET,
                };
            }
        }

        /// <summary>
        /// When a local system source exists, the server system source is unmerged from it with
        /// UnmergeWith(..., true) in place of the removal message; DataSourceRemoved is posted only
        /// when there is no local system source.
        /// </summary>
        void UnloadFactoryServerSystemDataSource()
        {
            if (FactoryServerSystemAssetDataSource == null)
            {
                return;
            }

            if (SystemAssetDataSource != null)
            {
                SystemAssetDataSource.UnmergeWith(FactoryServerSystemAssetDataSource, true);
            }
            else
            {
                FactoryCore.Messenger.NotifyColleagues("DataSourceRemoved", AssetDataService, FactoryServerSystemAssetDataSource);
            }

            FactoryServerSystemAssetDataSource.Dispose();
        }

        #endregion

        #region Load/remove Factory server public datasource

        /// <summary>
        /// Creates the public server source if it is missing; its assets come through
        /// LoadServerAssets in LoadDataSources.
        /// </summary>
        void LoadFactoryServerPublicDataSource()
        {
            if (FactoryServerPublicAssetDataSource == null)
            {
                var factoryServerPublicDataSource = new FactoryServerPublicAssetDataSource()
                {
                    DisplayName = Resource.IDS_ASSETBROWSER_PUBLIC_CLOUD_ASSETS,
                };
            }
        }

        void UnloadFactoryServerPublicDataSource()
        {
            if (FactoryServerPublicAssetDataSource == null)
            {
                return;
            }

            FactoryCore.Messenger.NotifyColleagues("DataSourceRemoved", AssetDataService, FactoryServerPublicAssetDataSource);

            FactoryServerPublicAssetDataSource.Dispose();
        }

        #endregion

        #region Load/remove Factory private datasource

        /// <summary>
        /// Creates the private source for the current user id; LoadDataSources calls this only
        /// after the login check.
        /// </summary>
        void LoadFactoryServerPrivateDataSource(bool asyncCloud, bool forceFromCloud)
        {
            if (FactoryServerPrivateAssetDataSource == null)
            {
                var factoryServerPrivateDataSource = new FactoryServerPrivateAssetDataSource(FactoryCore.UserIdentity.UserId)
                {
                    DisplayName = Resource.IDS_ASSETBROWSER_PERSONAL_CLOUD_ASSET,
                };
            }
        }

        void UnloadFactoryServerPrivateDataSource()
        {
            if (FactoryServerPrivateAssetDataSource == null)
            {
                return;
            }

            FactoryCore.Messenger.NotifyColleagues("DataSourceRemoved", AssetDataService, FactoryServerPrivateAssetDataSource);

            FactoryServerPrivateAssetDataSource.Dispose();
        }

        #endregion

        #region Load/remove Data Manage datasource

        /// <summary>
        /// Data manage loading and unloading go through static methods of
        /// DataManageAssetDataSource, not an instance lookup.
        /// </summary>
        void LoadDataManageDataSource()
        {
            DataManageAssetDataSource.LoadDMDataSource();
        }

        void UnloadDataManageDataSource()
        {
            DataManageAssetDataSource.UnloadDMDataSource();
        }
        #endregion

        #region Load/remove API datasource(s)

        /// <summary>
        /// API libraries are handled as DST_PROJECT sources through the same diff, so loading them
        /// unloads every project source whose root is not among apiLibs, and UnloadAPIDataSources
        /// removes all project sources.
        /// </summary>
        public void LoadAPIDataSources(IEnumerable<LibraryInfo> apiLibs)
        {
            LoadLibraryInfoCollection(apiLibs);
        }

        public void UnloadAPIDataSources()
        {
            UnloadProjectDataSources();
        }

        #endregion

        /// <summary>
        /// Reloads the data sources in an order and method that does not depend on previous configuration.
        /// This method is a convenience function if you don't need fine control over what is unloaded
        /// and when.
        /// </summary>
        public void Refresh(DataSourceType options = AllDataSourceTypes)
        {
            // Unload runs with the raw options and Load with options narrowed to the supported
            // types, so an unsupported type is unloaded and not loaded again.
            UnloadDataSources(options);
            LoadDataSources(options);
        }

        /// <summary>
        /// Built anew on each read by walking every registered source in GetAll order; a source
        /// with no RootCategory yet adds nothing.
        /// </summary>
        public FamilyCollection AllFamilies 
        {
            get
            {
                var allFamilies = new FamilyCollection();

                foreach (var source in GetDataSourcesByType(DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM))
                {
                    if (source.RootCategory != null)
                    {
                        var sourceFamilies = source.RootCategory.AllContainingFamilies;
                        allFamilies.AddRange(sourceFamilies);
                    }
                }

                return allFamilies;
            }
        }

        /// <summary>
        /// Same walk as AllFamilies, restricted to the types in AllEditableDataSourceTypes.
        /// </summary>
        public FamilyCollection AllEditableFamilies
        {
            get
            {
                var allFamilies = new FamilyCollection();

                foreach (var source in GetDataSourcesByType(DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_DM))
                {
                    if (source.RootCategory != null)
                    {
                        var sourceFamilies = source.RootCategory.AllContainingFamilies;
                        allFamilies.AddRange(sourceFamilies);
                    }
                }
                return allFamilies;
            }
        }

        /// <summary>
        /// new Guid(string) throws FormatException for malformed text and ArgumentNullException for
        /// null before any lookup happens.
        /// </summary>
        public Family GetFamilyById(string id)
        {
            return GetFamilyById(new System.Guid(id));
        }

        public Family GetFamilyById(System.Guid id)
        {
            return GetFamiliesById(id).FirstOrDefault();
        }

        /// <summary>
        /// An empty ids array returns at once without building AllFamilies. Otherwise each call
        /// builds the full collection, so several ids cost less in one call than in a loop of
        /// GetFamilyById.
        /// </summary>
        public IEnumerable<Family> GetFamiliesById(params System.Guid[] ids)
        {
            if (ids.Length == 0)
            {
                return Enumerable.Empty<Family>();
            }

            return AllFamilies.GetFamilies(ids);
        }

        public IEnumerable<Family> GetEditableFamiliesById(params System.Guid[] ids)
        {
            if (ids.Length == 0)
            {
                return Enumerable.Empty<Family>();
            }

            return AllEditableFamilies.GetFamilies(ids);
        }

        /// <summary>
        /// Case-insensitive match; when several families share a name the first in AllFamilies
        /// order wins, and null means none matched.
        /// </summary>
        public Family GetFamilyByName(string name)
        {
            return AllFamilies.Where(f => f.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Sources are tried in GetAll order and the first RootCategory that finds fullPath wins;
        /// null when no source is registered or none matches.
        /// </summary>
        public AssetInfo GetAssetInfo(string fullPath)
        {
            var allDataSources = GetDataSourcesByType(DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM);
            if (allDataSources == null || allDataSources.Count() <= 0)
            {
                return null;
            }

            foreach (var dataSource in allDataSources)
            {
                if (dataSource != null && dataSource.RootCategory != null)
                {
                    var assetInfo = dataSource.RootCategory.FindAssetInfo(fullPath);
                    if (assetInfo != null)
                    {
                        return assetInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// LoadDataSources and UnloadDataSources call this before touching any source.
        /// </summary>
        public void WaitForCurrentDataSourcesLoaded()
        {
            AssetDataService.CloudAssetsController.WaitForAllCloudFamiliesLoaded();
        }

        /// <summary>
        /// This function generates an aggregate of the configured library paths
        /// which we use in the dialog which validates for invalid assets
        /// on initialization.
        /// </summary>
        public static string ConfigurableLibraryPaths
        {
            // Reads through the FactoryCore.AssetDataService instance, not this object. Project
            // root paths come first, then the local library roots of the first data manage source
            // only. For example, projects P1 and P2 with a data manage root R give P1, P2 and R
            // joined by Environment.NewLine; with no paths the result is an empty string.
            get
            {
                var allLibraryPaths = new List<string>();
                var projectLibraries = FactoryCore.AssetDataService.AssetDataSources.GetDataSourcesByType(DataSourceType.DST_PROJECT)
                                                       .Select(x => x.RootPath)
                                                       .ToArray();

                if (projectLibraries != null && projectLibraries.Count() > 0)
                {
                    allLibraryPaths.AddRange(projectLibraries);
                }

                string[] dataManageLibraries = null;
                var dmData = FactoryCore.AssetDataService.AssetDataSources.GetDataSourcesByType(DataSourceType.DST_SERVER_DM);

                if (dmData != null && dmData.Count() > 0)
                {
                    var assetSource = dmData.FirstOrDefault() as DataManageAssetDataSource;
                    if (assetSource != null)
                    {
                        dataManageLibraries = assetSource.AssetLibRootLocalPaths().ToArray();
                    }
                }

                if (dataManageLibraries != null && dataManageLibraries.Count() > 0)
                {
                    allLibraryPaths.AddRange(dataManageLibraries);
                }

                return string.Join(Environment.NewLine, allLibraryPaths.ToArray());
            }
        }

        /// <summary>
        /// Collects InvalidAssetPaths from every registered source and hands them to
        /// PathUtilities.LogInvalidAssetPaths even when the list is empty, then warns only if there
        /// were paths and the log file exists.
        /// </summary>
        public static void NotifyInvalidAssetPath()
        {
            var assetDSList = AssetDataSource.GetAll(DataSourceType.DST_SYSTEM
                | DataSourceType.DST_USER
                | DataSourceType.DST_PROJECT
                | DataSourceType.DST_SERVER_SYSTEM
                | DataSourceType.DST_SERVER_PRIVATE
                | DataSourceType.DST_SERVER_PUBLIC
                | DataSourceType.DST_SERVER_DM).Where(n => n.InvalidAssetPaths.Any()).ToList();

            var invalidPaths = new List<string>();

            assetDSList.ForEach(n => invalidPaths.AddRange(n.InvalidAssetPaths));

            var logFilePath = PathUtilities.GetInvalidAssetPathLogName();

            PathUtilities.LogInvalidAssetPaths(invalidPaths);

            if (invalidPaths.Any() && File.Exists(logFilePath))
            {
                WindowWrapper ownerWindow = new WindowWrapper(HostApplicationUtility.MainWindowHandle);
                // The warning is shown through RunInUiThread with the main window as owner, and
                // the log file path is formatted into the message.
                RunInUiThread.WrapperInvoke(
                        () => MessageBox.Show(ownerWindow, string.Format(CultureInfo.CurrentCulture, Resource.AssetBrowserInitilization_InvalidAssetPath, logFilePath), Resource.AssetBrowserInitilization_InvalidAssetPath_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning));
            }
        }
    }
}
