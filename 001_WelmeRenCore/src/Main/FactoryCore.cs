using System;
using System.IO;
using System.Reflection;
using WelmeRen.Core.AssetPublish.Objects;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Events;
using WelmeRen.Core.PublicAPIImpl;
using WelmeRen.Core.Settings;
using WelmeRen.Core.Wpf.Dialogs;
using WelmeRen.PublicAPI;
using WelmeRen.PublicAPI.Currency.v2;
using WelmeRen.Server.Storage;
using WelmeRen.Utils;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using ConsumerHelpers.Identity;
using Inventor;
using Unity;
using Unity.Resolution;
using Application = Inventor.Application;

namespace WelmeRen.Core.Main {
    /// <summary>
    /// Expose FactoryCore properties to be used for communications by various Factory tools
    /// </summary>
    public static class FactoryCore {
        /// <summary>
        /// The static constructor runs once, before the first use of any member. The resolver is
        /// hooked first, so any load of the XmlSerializers assembly during later setup can find it.
        /// The file-format version is assigned here because it is a static readonly field without
        /// an initializer.
        /// </summary>
        static FactoryCore()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            InitializeSerializationPostProcessors();
            CurrentFileFormatVersion = FactoryVersion.V_2020;
            FactoryServerConstants.CurrentProductVersion = FactoryServerProductVersion.InventorFactory2020;
            API.Instance = new FactoryAPI();
        }

        /// <summary>
        /// This handler only answers for the WelmeRen.Core.XmlSerializers assembly. Every
        /// other name returns null, so the runtime's normal probing and failure still apply to
        /// those assemblies.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (!args.Name.StartsWith("WelmeRen.Core.XmlSerializers", StringComparison.OrdinalIgnoreCase))
                return null;

            // AssemblyName drops the version, culture and key parts of the full name. For example,
            // "WelmeRen.Core.XmlSerializers, Version=..." becomes
            // "WelmeRen.Core.XmlSerializers.dll".
            var name = new AssemblyName(args.Name);
            string dllName = name.Name + ".dll";
            // The lookup goes next to this assembly's own file, not to the host application's base
            // directory.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string fullPath = Path.Combine(dir, dllName);
            // When the file is missing, the handler returns null, so the resolve fails in the
            // ordinary way rather than throwing from inside the handler.
            if (!File.Exists(fullPath))
                return null;

            return Assembly.LoadFrom(fullPath);
        }

        public static Application InventorApplication { get; set; } 
      
        /// <summary>
        /// These services are built on first access, so simply touching FactoryCore does not
        /// construct the container or the event service.
        /// </summary>
        private static Lazy<IUnityContainer> s_unityContainer = new Lazy<IUnityContainer>(CreateUnityContainer);
        private static Lazy<EventService> s_eventService = new Lazy<EventService>(CreateEventService);

        private static Lazy<AssetDataService> s_assetDataService = new Lazy<AssetDataService>();

        public static InventorServerObject InventorServerObject
        {
            // Until a server object is assigned explicitly, the getter falls back to the
            // application cast as InventorServerObject. That cast yields null when the application
            // is not one.
            get
            {
                if (s_invServerObject == null)
                    return InventorApplication as InventorServerObject;
                return s_invServerObject;
            }

            set
            {
                s_invServerObject = value;
            }
        }

        private static Inventor.InventorServerObject s_invServerObject = null;

        public static IUnityContainer UnityContainer
        {
            get
            {
                return s_unityContainer.Value;
            }
        }

        private static EventService EventService
        {
            get
            {
                return s_eventService.Value;
            }
        }

        public static AssetDataService AssetDataService
        {
            get
            {
                return s_assetDataService.Value;
            }
        }

        /// <summary>
        /// The user identity is never null at startup; it begins as a DefaultUserIdentity.
        /// </summary>
        private static IUserIdentity s_userIdentity = new DefaultUserIdentity();
        public static IUserIdentity UserIdentity
        {
            get
            {
                return s_userIdentity;
            }
            // Each assignment also replaces the process-wide SecurityProtocol with Tls, Tls11 and
            // Tls12. This affects every later HTTPS connection in the AppDomain, not only the ones
            // tied to this identity.
            set
            {
                s_userIdentity = value;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                       | System.Net.SecurityProtocolType.Tls11
                                                       | System.Net.SecurityProtocolType.Tls12;
            }
        }

        public static readonly FactoryVersion CurrentCodeVersion = FactoryVersion.V_2020;
        public static readonly string CurrentMilestone = "Update1";
        /// <summary>
        /// This field is set only in the static constructor, since it has no initializer here.
        /// </summary>
        public static readonly FactoryVersion CurrentFileFormatVersion;

      
        private static Lazy<Messenger> s_messenger = new Lazy<Messenger>();
        public static Messenger Messenger
        {
            get
            {
                return s_messenger.Value;
            }
        }

        /// <summary>
        /// The dialog service is registered as a single instance, so every resolve of
        /// IDialogService returns the same object. IOpenFileDialog is registered as a type, so each
        /// resolve creates a new view model.
        /// </summary>
        private static IUnityContainer CreateUnityContainer()
        {
            UnityContainer container = new UnityContainer();
            container.RegisterInstance<IDialogService>(new DialogService());
            container.RegisterType<IOpenFileDialog, WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs.OpenFileDialogViewModel>();
            return container;
        }

        private class SecondaryDialogService : DialogService
        {
            public SecondaryDialogService()
            {
            }
        }

        /// <summary>
        /// The identifiers added here must match the strings used by AssetBrowserEvents and
        /// ResourceBrowserEvents below. If they differ, those properties return null.
        /// </summary>
        private static EventService CreateEventService()
        {
            var service = new EventService();
            service.Add(new BrowserEvents("Asset-Factory-Events-Browser"));
            service.Add(new BrowserEvents("Resource-Factory-Events-Browser"));
            return service; 
        }

        public static BrowserEvents AssetBrowserEvents
        {
            get
            {
                return EventService["Asset-Factory-Events-Browser"] as BrowserEvents;
            }
        }

        public static BrowserEvents ResourceBrowserEvents
        {
            get
            {
                return EventService["Resource-Factory-Events-Browser"] as BrowserEvents;
            }
        }

        /// <summary>
        /// Replacement only happens for an identifier that is already registered. An unknown
        /// identifier is ignored silently rather than added. The new instance does not receive the
        /// previous instance's handlers.
        /// </summary>
        public static void ResetEvent(BrowserEvents newEvent)
        {
            if (EventService[newEvent.UniqueIdentifier] == null)
                return;
            EventService[newEvent.UniqueIdentifier] = newEvent;
        }

        private static T Resolve<T>(params ResolverOverride[] overrides)
        {
            return UnityContainer.Resolve<T>(overrides);
        }

        /// <summary>
        /// Each access goes through Unity. With the instance registration above, every call returns
        /// the same DialogService.
        /// </summary>
        public static IDialogService DialogService
        {
            get
            {
                return Resolve<IDialogService>();
            }
        }

        internal const string MSG_DO_SEARCH = "DoSearch";
        internal const string MSG_SHOW_SEARCH_RESULT = "ShowSearchResult";
        internal const string MSG_ASSET_FAVORITE_ADDED = "AssetFavoriteAdded";         // raised when asset is added as a favorite
        internal const string MSG_ASSET_FAVORITE_REMOVED = "AssetFavoriteRemoved";     // raised when asset is removed as a favorite
        internal const string MSG_FOLDER_FAVORITE_ADDED = "FolderFavoriteAdded";       // raised when folder is added as a favorite
        internal const string MSG_FOLDER_FAVORITE_RENAMED = "FolderFavoriteRenamed";   // raised when a folder favorite is renamed
        internal const string MSG_FOLDER_FAVORITE_REMOVED = "FolderFavoriteRemoved";   // raised when folder is removed as a favorite
        internal const string MSG_GOBACK_UPPER_CATEGORY = "GobackUpperCategory";        // raised when a category is double clicked twice

        internal const string MSG_ASSET_LIBRARY_CHANGED = "AssetLibraryChanged";        // raised when the browser is filled with Asset Library.
        internal const string MSG_CURRENT_CATEGORY_CHANGED = "CurrentCategoryChanged";  // raised when the browser current category changes. Must be in Asset or Resource library

        internal const string MSG_CLOUD_CONNECT_EXCEPTION = "CloudConnectException";   // raised when the applications want to let browser explain a cloud connection fail event

        internal const string MSG_FAMILY_STATUS_UPDATED = "FamilyStatusUpdated";        // raised when a family is installed, uninstalled, accessed, etc.

        internal const string MSG_CLOUD_FAMILY_DOWNLOAD_BEGIN = "FamilyDownloadBegin";        // raised when a family is downloading.
        internal const string MSG_CLOUD_FAMILY_DOWNLOAD_END = "FamilyDownloadEnd";            // raised when a family download is complete.
        internal const string MSG_CLOUD_FAMILY_DOWNLOAD_ABORT = "FamilyDownloadAbort";        // raised when a family download is cancelled.
        internal const string MSG_CLOUD_FAMILY_DOWNLOAD_PROGRESS_UPDATED = "CloudFamilyDownloadProgressUpdated"; // raised when the family download progress changes.
        internal const string MSG_CATEGORY_STATUS_UPDATED = "CategoryStatusUpdated";        // raised when a category is enabled or disabled

        internal const string MSG_FAMILY_PROPERTIES_UPDATED = "FamilyPropertiesUpdated";    // raised when family properties are updated (i.e. expanded state, favorite state, etc.)

        internal const string MSG_CLOUD_STATUS_CHANGED = "CloudStatusChanged";          // raised when the cloud status is changed (i.e. Online/Offline)

        internal const string MSG_DATASOURCE_MERGED = "CloudAssetsMerged";              // raised when a datasource overrites another datasource in the in-memory cache
        internal const string MSG_NEW_DATASOURCE_ADDED = "NewDataSourceAdded";          // raised when a new DataSource is added
        internal const string MSG_DATASOURCE_REMOVED = "DataSourceRemoved";             // raised when a DataSource is removed.


        internal const string MSG_CATEGORY_ADDED = "CategoryAdded";                     // raised when a category is added
        internal const string MSG_CATEGORIES_ADDED = "CategoriesAdded";                 // raised when multiple categories are added (i.e. when the tree is filled)
        internal const string MSG_CATEGORY_REMOVED = "CategoryRemoved";                 // raised when a category is removed
        internal const string MSG_CATEGORIES_REMOVED = "CategoriesRemoved";             // raised when multiple categories are removed

        internal const string MSG_FAMILY_ADDED = "FamilyAdded";                         // raised when a family is added
        internal const string MSG_FAMILIES_ADDED = "FamiliesAdded";                     // raised when multiple families were added
        internal const string MSG_FAMILY_REMOVED = "FamilyRemoved";                     // raised when a family is removed
        internal const string MSG_FAMILIES_REMOVED = "FamiliesRemoved";                 // raised when multiple families are removed

        public const string MSG_ASSET_EDIT = "FactoryAssetEdit";                        // raised when user wants to edit an asset
        public const string MSG_FIND_IN_LIBRARY = "DoFindInLibrary";                    // raised when user wants to show file in library

        internal const string MSG_DATASOURCE_BEFORE_UPDATE = "DataSourceBeforeUpdate";  // raised when a datasource enters the update process
        internal const string MSG_DATASOURCE_UPDATED = "DataSourceUpdated";             // raised when a datasource updated.

        public const string DwgFileExtension = "dwg";
        public const string InvFileExtension = "iam";
        public const string NwsFileExtension = "nwf";
        public const string LayoutDataFileExtension = "LayoutData";

        public const string MSG_ASSET_VARIANT_TABLE_ROW_ADDED = "AssetVariantRowAdded";                                // raised when iproperty row is added
        public const string MSG_ACTIVE_DOCUMENT_UNITS_CHANGED = "ActiveDocumentUnitsChanged";

        public const string MSG_FAMILY_PUBLISHED = "FamilyPublished";                                                   // raised when a family (or family catalog) is published to cloud
        public const string MSG_ASSET_TOOLTIP_VISIBILITY_CHANGED = "AssetTooltipVisibilityChanged";  // raised when user wants a tooltip on browser that the asset is already published

        public const string ASSETEDIT_RegAppName = "FACT_ACAD_FACTORY_ASSETEDIT";       // reg app added when family files are defined as assetsfamily
        public const string ASSETEDIT_DictionaryName = "FACT_ASSETEDIT_DIC";            // dictionary added when family files are defined as assetsfamily

        public const string ASSETEDIT_AssetFolder = "FACT_ASSET_FOLDER";                // asset folder acadObjectTable entry

        #region Multi-file Authentication messages

        public const string MSG_DATAMANAGESYSTEM_LOGIN = "DataManageSystemLogin";
        public const string MSG_DATAMANAGESYSTEM_LOGOUT = "DatamanageSystemLogout";
        public const string MSG_DATAMANAGESYSTEM_STATUS_CHANGED = "DatamanageSystemStatusChanged";

        #endregion //Multi-file Authentication messages

        public const string MSG_MFA_SETTINGS_SYNC_COMPLETE = "MFASettingsSyncComplete";
        public const string MSG_MFA_DOMAIN_SYNC_COMPLETE = "MFADomainSyncComplete";

        public const string MSG_PROPERTYPALETTE_SORT_CHANGED = "PropertyPaletteSortChanged";
        public const string MSG_PROPERTYPALETTE_RESET = "PropertyPaletteReset";
        public const string MSG_NAME_COLUMN_WIDTH_CHANGED = "NameColumnWidthChanged";

        public const string MSG_EXECUTE_MOVE_ASSET_COMMAND = "ExecuteMoveAssetCommand";
        public const string MSG_EXECUTE_COPY_ASSET_COMMAND = "ExecuteCopyAssetCommand";

        public const string MSG_EXECUTE_PLACE_GROUP_COMMAND = "ExecutePlaceGroupCommand";

        /// <summary>
        /// Sets the desired behavior regarding user interaction while an WelmeRen function is executing.
        /// </summary>
        /// <value>If set to true, WelmeRen will try to run silently without user interaction otherwise a user interaction may be expected.</value>
        /// <remarks>By default SilentOperation is set to false,so in case of WelmeRen function execution there may be several questions from UI to user.
        /// By setting the property to true, user will not see any questions and the result will be done by WelmeRen based on default answer.</remarks>
        public static bool SilentOperation
        {
            get
            {
                return s_silent;
            }
            set
            {
                s_silent = value;
            }
        }

        /// <summary>
        /// These post-processors are registered from the static constructor, so they are in place
        /// before any load through SerializableUtil that happens via FactoryCore.
        /// </summary>
        private static void InitializeSerializationPostProcessors()
        {
            SerializableUtil.AddPostProcessor(typeof(FamilyData), Family.FixDoubleStrings);
            SerializableUtil.AddPostProcessor(typeof(AssetKeyParameter), AssetKeyParameter.FixDoubleStrings);
        }

        private static bool s_silent = false;
    }

    /// <summary>
    /// This class sets SilentOperation for a using-scope and restores the earlier value on Dispose.
    /// Nested switchers unwind correctly only when they are disposed in reverse order. The flag is
    /// a plain static, so another thread changing it in between is overwritten on restore.
    /// </summary>
    public sealed class SilentOperationSwitcher : IDisposable
    {
        public SilentOperationSwitcher(bool newValue)
        {
            this.m_oldValue = FactoryCore.SilentOperation;
            FactoryCore.SilentOperation = newValue;
        }

        public void Dispose()
        {
            FactoryCore.SilentOperation = this.m_oldValue;
            GC.SuppressFinalize(this);
        }

        private bool m_oldValue;
    }

    /// <summary>
    /// This is the same scoped set-and-restore pattern, applied to
    /// AssetDataService.LoadUserCloudAssetsOnLogIn. Creating it forces the lazy AssetDataService to
    /// be built.
    /// </summary>
    public sealed class LoadUserCloudAssetsOnLogInSwitcher : IDisposable
    {
        public LoadUserCloudAssetsOnLogInSwitcher(bool newValue)
        {
            _oldValue = FactoryCore.AssetDataService.LoadUserCloudAssetsOnLogIn;
            FactoryCore.AssetDataService.LoadUserCloudAssetsOnLogIn = newValue;
        }

        public void Dispose()
        {
            FactoryCore.AssetDataService.LoadUserCloudAssetsOnLogIn = _oldValue;
            GC.SuppressFinalize(this);
        }

        private readonly bool _oldValue;
    }
}
