/*
 * Defines the concrete asset data sources: a project source over a local library folder, a
 * DataManage source, and three factory-server cloud sources that take static adapters and allow
 * one instance each. The private cloud source removes public families that share a private
 * family's Id when it initializes. It hands its ready or updated families back to the public
 * source when disposed. DataManage state is static: the adapter is loaded lazily by reflection
 * from an assembly beside the executing one, and at most one current source is kept. Messenger
 * login and logout handlers reload or unload DataManage sources through the asset data service.
 */
#region Using directives

using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Settings;
using WelmeRen.Utils.Misc;
using WelmeRen.Web.Storage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;

#endregion

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Server based asset data source, the actual files are stored on the 
    /// server.
    /// </summary>
    public class ServerAssetDataSource : AssetDataSource
    {
        /// <summary>
        /// ServerAssetDataSource constructor
        /// </summary>
        /// <param name="dataSourceType">Type of the server data source</param>
        /// <param name="dataAdapter">Data adapter</param>
        /// <param name="allowMultiple">True to allow multiple data sources of the same 
        /// data source type</param>
        public ServerAssetDataSource(DataSourceType dataSourceType, AssetDataAdapter dataAdapter, bool allowMultiple)
            : base(dataSourceType, dataAdapter, allowMultiple)
        {
        }
    }

    /// <summary> Cloud asset data source, the asset files are stored on Cloud</summary>
    public class CloudAssetDataSource : ServerAssetDataSource
    {
        /// <summary>
        /// Cloud DataSource constructor
        /// </summary>
        /// <param name="dataSourceType">Type of the data source</param>
        /// <param name="dataAdapter">Data adapter</param>
        /// <param name="allowMultiple">True to allow multiple data sources of 
        /// the same data source type</param>
        public CloudAssetDataSource(DataSourceType dataSourceType, AssetDataAdapter dataAdapter,bool allowMultiple = false)
            : base(dataSourceType, dataAdapter, allowMultiple)
        {
        }
    }

    internal sealed class ProjectAssetDataSource : AssetDataSource
    {
        /// <summary>
        /// allowMultiple is true so several project libraries can coexist, each with its own local
        /// adapter rooted at the library path.
        /// </summary>
        public ProjectAssetDataSource(LibraryInfo libInfo)
            : base(DataSourceType.DST_PROJECT, 
                new LocalAssetDataAdapter(libInfo.Path), true)
        {
            DisplayName = libInfo.Name;
        }

        public override DirectoryInfo IndexLocation
        {
            get 
            {
                // Derived from the adapter root, which is the library path given to the
                // constructor.
                return AssetDataSources.GetProjectDataSourceIndexLocation(DataAdapter.RootPath);
            }
        }
    }

    internal sealed class FactoryServerSystemAssetDataSource : CloudAssetDataSource
    {
        public FactoryServerSystemAssetDataSource()
            : base(DataSourceType.DST_SERVER_SYSTEM,
                FactoryServerAssetDataAdapter.SystemAssetsDataAdapter,false)
        {
        }
    }

    internal sealed class FactoryServerPublicAssetDataSource : CloudAssetDataSource
    {
        public FactoryServerPublicAssetDataSource()
            : base(DataSourceType.DST_SERVER_PUBLIC, 
                FactoryServerAssetDataAdapter.PublicAssetsDataAdapter, false)
        {
        }
    }

    internal sealed class FactoryServerPrivateAssetDataSource : CloudAssetDataSource
    {
        private bool m_disposed;

        public FactoryServerPrivateAssetDataSource(string ownerId)
            : base(DataSourceType.DST_SERVER_PRIVATE,
                FactoryServerAssetDataAdapter.PrivateAssetsDataAdapter, false)

        {
        }

        /// <summary> 
        /// Loads the family categories and families
        /// </summary>
        public override void Initialize()
        {
            // Sync runs after base initialization, which per its summary loads the categories; if
            // RootCategory is still null the sync does nothing.
            base.Initialize();

            SyncWithPublicAssetDataSource(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            // Families go back to the public source only on explicit disposal. This happens before
            // base.Dispose runs, so the sync still sees this source's own categories.
            if (disposing)
            {
                SyncWithPublicAssetDataSource(false);
            }

            base.Dispose(disposing);
        }

        private void SyncWithPublicAssetDataSource(bool whenLoaded)
        {
            // Nothing happens when this source has no categories, or when the public source is
            // absent or not yet loaded.
            if (RootCategory == null) return;

            var publicDs = Get(DataSourceType.DST_SERVER_PUBLIC);
            if (publicDs != null && publicDs.Loaded)
            {
                if (whenLoaded)
                {
                    // Only top-level families of the public root are searched, and only the first
                    // match per Id is removed. For example, with private families A and B where
                    // only A is also public, A leaves the public root and nothing else changes.
                    foreach (var privFam in RootCategory.AllContainingFamilies)
                    {
                        var famToRemove = publicDs.RootCategory.Families.FirstOrDefault(
                            it => it.Id.Equals(privFam.Id));

                        if (famToRemove != null)
                        {
                            publicDs.RootCategory.RemoveFamily(famToRemove, true);
                        }
                    }
                }
                else
                {
                    // The foreach cast requires every contained family to be a CloudFamily, or it
                    // throws InvalidCastException. Families in live states other than Ready or
                    // Updated are not handed back.
                    foreach (CloudFamily privFam in RootCategory.AllContainingFamilies)
                    {
                        if (privFam.LiveState == LiveState.Ready || privFam.LiveState == LiveState.Updated )
                        {
                            publicDs.RootCategory.AddFamily(privFam, true);
                        }
                    }
                }
            }
        }
    }

    public class DataManageAssetDataSource : ServerAssetDataSource
    {
        /// <summary>
        /// A static constructor runs once before first use of the type, so the login and logout
        /// handlers are registered once however many instances exist.
        /// </summary>
        static DataManageAssetDataSource()
        {
            FactoryCore.Messenger.Register("DataManageSystemLogin", OnLogin);
            FactoryCore.Messenger.Register("DatamanageSystemLogout", OnLogout);
            SuppressLoginEvent = false;
        }

        public DataManageAssetDataSource(ServerAssetDataAdapter dataManageDataAdapter, bool allowMultiple = false)
            : base(DataSourceType.DST_SERVER_DM, dataManageDataAdapter, allowMultiple)
        {
        }

        #region Static properties and methods

        public static DataManageAssetDataSource CurrentDataSource => _currentDMDataSource;

        /// <summary>
        /// These status queries report false or an empty string when no adapter can be loaded. Each
        /// call retries the load while the adapter is still null.
        /// </summary>
        public static bool IsDMSystemAvailable => DMDataAdapter?.IsSystemAvailable == true;

        public static bool IsDMSystemActivated => DMDataAdapter?.IsSystemActivated == true;

        public static bool IsDMSystemConnected => DMDataAdapter?.IsSystemConnected == true;

        public static string DMSystemDisplayName => DMDataAdapter == null ? string.Empty : DMDataAdapter.SystemDisplayName;

        public static string DMDestinationDisplayName => DMDataAdapter == null ? string.Empty : DMDataAdapter.DestinationDisplayName;

        public static string DMSystemName => DMDataAdapter == null ? string.Empty : DMDataAdapter.SystemName;

        private static void OnLogout()
        {
            // Without an adapter there is nothing to clean up. Otherwise data sources are unloaded
            // before the adapter's CleanupSystem runs.
            if (DMDataAdapter == null)
            {
                return;
            }

            // Unload the asset data source
            FactoryCore.AssetDataService.UnloadDataSources(DataSourceType.DST_SERVER_DM);

            DMDataAdapter.CleanupSystem();
        }

        public static bool SuppressLoginEvent { get; set; }

        private static void OnLogin()
        {
            // Lets a caller log in without triggering this reload.
            if (SuppressLoginEvent)
            {
                return;
            }

            if (DMDataAdapter == null)
            {
                return;
            }

            // Cleanup always comes first. A load is requested only for an activated system.
            DMDataAdapter.CleanupSystem();

            if (DMDataAdapter.IsSystemActivated)
            {
                FactoryCore.AssetDataService.LoadDataSources(DataSourceType.DST_SERVER_DM, true, false);
            }
        }

        public static void LoadDMDataSource()
        {
            if (DMDataAdapter == null)
            {
                return;
            }

            // Creates at most one instance. A second call while one exists, or a call before
            // activation, does nothing and sends no message.
            if (DMDataAdapter.IsSystemActivated && _currentDMDataSource == null)
            {
                _currentDMDataSource = new DataManageAssetDataSource(DMDataAdapter)
                {
                    DisplayName = DMDataAdapter.SystemDisplayName
                };
            }
        }

        /// <summary>
        /// Destroy the current DataManage data source
        /// </summary>
        public static void UnloadDMDataSource()
        {
            // Remove the previous one, if any
            if (_currentDMDataSource == null)
            {
                return;
            }

            // Raise DataSourceRemoved message
            FactoryCore.Messenger.NotifyColleagues("DataSourceRemoved", FactoryCore.AssetDataService,
                _currentDMDataSource);

            // Listeners get DataSourceRemoved before disposal, so they still receive a live
            // object. The status message is sent only after the field is cleared.
            _currentDMDataSource.Dispose();
            _currentDMDataSource = null;

            FactoryCore.Messenger.NotifyColleagues("DatamanageSystemStatusChanged");
        }

        #endregion

        #region Properties
        private static DataManageDataAdapter DMDataAdapter
        {
            get
            {
                // A failed load leaves the field null, so each later access repeats the file check
                // and reflection until it succeeds.
                if (_dmDataAdapter == null)
                {
                    LoadDMAdapterObject();
                }

                return _dmDataAdapter;
            }
        }

        #endregion

        #region Methods

        public static Guid[] SearchAsset(string keyword)
        {
            // Returns an empty array rather than null when the system is unavailable, so callers
            // can iterate the result directly.
            if (DMDataAdapter == null || !DMDataAdapter.IsSystemActivated)
            {
                return new Guid[0];
            }

            return DMDataAdapter.SearchAssets(keyword);
        }

        public override bool CanEditAsset()
        {
            return true;
        }

        public IEnumerable<string> AssetLibRootLocalPaths()
        {
            // Unlike SearchAsset, this returns null when the system is unavailable, so callers
            // must check before enumerating. It reads the shared static adapter, not per-instance
            // state.
            if (DMDataAdapter == null || !DMDataAdapter.IsSystemActivated)
            {
                return null;
            }

            return DMDataAdapter.AssetLibRootLocalPaths();
        }

        private static DataManageDataAdapter LoadDMAdapterObject()
        {
            if (_dmDataAdapter != null)
            {
                return _dmDataAdapter;
            }

            // The DLL is looked for only in the executing assembly's directory. If it is absent,
            // null is returned and nothing is loaded.
            var assemblyFile = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var vaultDllFullName = Path.Combine(assemblyFile.Directory.FullName, VAULT_DLL_NAME);
            if (!File.Exists(vaultDllFullName))
            {
                return null;
            }

            var vault = System.Reflection.Assembly.LoadFrom(vaultDllFullName);
            
            var adapterType = vault.GetType(VAULT_DATA_ADAPTER_NAME);
            if (adapterType==null)
            {
                return null;
            }
            
            // The as-cast yields null if the type does not derive from DataManageDataAdapter,
            // which leaves the field null as on the other failure paths.
            _dmDataAdapter = System.Activator.CreateInstance(adapterType) as DataManageDataAdapter;
            return _dmDataAdapter;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Static state shared by all static members: the single current DataManage source and the
        /// lazily loaded adapter.
        /// </summary>
        private static DataManageAssetDataSource _currentDMDataSource;
        private static DataManageDataAdapter _dmDataAdapter;
        /// <summary>
        /// File name and full type name that LoadDMAdapterObject uses to find the adapter by
        /// reflection.
        /// </summary>
        private const string VAULT_DLL_NAME = "WelmeRen.FileManagementSystem.Vault.dll";
        private const string VAULT_DATA_ADAPTER_NAME = "WelmeRen.FileManagementSystem.Vault.VaultAssets.VaultAssetDataAdapter";
        #endregion
    }
}
