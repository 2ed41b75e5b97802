/*
 * Holds the content settings as one lazily created shared instance, loaded from an XML file and
 * written back to it. The first read of CurrentSettings builds that instance from the per-user
 * app-data file, falling back to a common file and then to defaults. The Set methods and
 * UpdateContentSettings change the shared instance and rewrite the per-user file.
 * UpdateContentSettings also compares old and new values to choose between a full asset data
 * refresh and a proxy-only change, then raises ContentSettingsUpdated with the previous values.
 */
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Properties;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace WelmeRen.Core.Settings
{
    /// <summary>
    /// Used for storing and setting different paths used for content in FactorySuite 
    /// </summary>
    [Serializable]
    [XmlRoot("Settings")]
    public sealed class ContentSettings
    {
        #region Constants

        /// <summary>
        /// Default Cloud Content Library Directory
        /// </summary>
        private const string FactoryCloudCacheLibraryDefaultDir = @"Autodesk\Factory\CloudCache\";

        /// <summary>
        /// Cloud content settings file name
        /// </summary>
        private const string FactoryCloudSettingFilePath = "CloudContentSetting.xml";

        #endregion

        #region Variables

        /// <summary>
        /// Read outside the lock in CreateInstance; volatile keeps that unlocked read from seeing a
        /// partly built instance.
        /// </summary>
        private static volatile ContentSettings sCurrentSettings;
        /// <summary>
        /// One lock object shared by all callers, so only one thread can build the shared instance.
        /// </summary>
        private static object syncRoot = new Object();

        #endregion

        #region Properties
        /// <summary>
        /// Public properties
        /// </summary>
        public static ContentSettings CurrentSettings
        {
            get
            {
                // Every read goes through CreateInstance, so the first access anywhere loads the
                // saved file and later reads return the same object.
                CreateInstance();
                return sCurrentSettings;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ContentSettings()
            : this(false)
        {
            // XmlSerializer builds objects through this public constructor, so any element missing
            // from the file keeps the default set here.
            SetDefault();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="useSavedSettings">Use default or saved setting</param>
        private ContentSettings(bool useSavedSettings)
        {
            // Only CreateInstance passes true, so only the shared instance starts from the saved
            // file rather than from defaults.
            if (useSavedSettings)
            {
                Read();
            }
            else
            {
                SetDefault();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cloneSource">source ContentSetting to create a new instance ffrom</param>
        internal ContentSettings(ContentSettings cloneSource)
        {
            // Copies every settable property and applies no defaults first; the new object starts
            // with no ContentSettingsUpdated subscribers.
            CloneFrom(cloneSource);
        }
        #endregion

        #region Methods
        private static void CreateInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops a thread that waited on the lock from building a second one.
            if (sCurrentSettings == null)
            {
                lock (syncRoot)
                {
                    if (sCurrentSettings == null)
                    {
                        sCurrentSettings = new ContentSettings(true);
                    }
                }
            }
        }

        /// <summary>
        /// reload the content settings from the saved file
        /// </summary>
        public static void ReloadCurrentSettings()
        {
            // If the shared instance does not exist yet, CurrentSettings creates and loads it
            // first, so on that first call the file is read twice.
            CurrentSettings.Read();
            if (sCurrentSettings != null && sCurrentSettings.ContentSettingsUpdated != null)
            {
                // Reloaded passes null as the previous settings, because Read has already
                // overwritten them.
                sCurrentSettings.ContentSettingsUpdated(CurrentSettings,
                    new ContentSettingsUpdatedEventArgs(ContentSettingsUpdateAction.Reloaded, null));
            }
        }


        /// <summary>
        /// Loads the file into this instance. The deserialized object was built by the public
        /// constructor, so XmlIgnore properties come back as their SetDefault values and overwrite
        /// the current ones.
        /// </summary>
        public void Read()
        {
            ContentSettings temp = DeserializeFromXml();
            // A blank or whitespace library directory from the file is replaced by the computed
            // default, so CloudContentLibraryDir is never empty after a read.
            if (string.IsNullOrWhiteSpace(temp.CloudContentLibraryDir))
            {
                temp.SetDefaultCloudContentLibraryDir();
            }
            CloneFrom(temp);
        }

        /// <summary>
        /// Always writes the full state of this instance, even when it is not the shared one, and
        /// only to the per-user file.
        /// </summary>
        private void Write()
        {
            SerializeToXml();
        }

        public void SetDefault()
        {
            // ActiveBrowserView, BrowserSortType and BrowserSortOrder are not set here, so they
            // keep their current values, which are 0 on a new instance.
            IsCloudContentEnabled = true;

            IsAutoProxyDetectionDisabled = true;
            // This touches the file system and may create the app-data library directory.
            SetDefaultCloudContentLibraryDir();

            // Default Values
            InventorProjectForLibraries = null;
            InventorDocumentProjectForLibraries = null;
            BatchPublishBlocksToExclude = Resource.ExcludedBlocks_DefaultList;
            ActiveDocumentName = string.Empty;
            EnableAssetToolTip = true;
            InsertAssetGroupDirectory = null;
        }

        /// <summary>
        /// Prefers FactoryCloudLibrary under the user's Personal folder, but only when that
        /// directory already exists and holds at least one entry. The Personal-folder directory is
        /// never created here.
        /// </summary>
        private void SetDefaultCloudContentLibraryDir()
        {
            // if primary is not available, use the secondary directory
            CloudContentLibraryDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "FactoryCloudLibrary");
            // For example, an existing but empty Personal-folder library is passed over. The
            // app-data library is then used and created if needed.
            if (!DirectoryHasContent(CloudContentLibraryDir))
            {
                CloudContentLibraryDir = Path.Combine(
                    FactoryCoreSettings.FactorySuiteAppDataPath,
                    "FactoryCloudLibrary");
                PathUtilities.EnsureDirectoryExists(CloudContentLibraryDir);
            }
        }

        /// <summary>
        /// Here target is the source being copied from. All twelve settable properties are copied,
        /// and the event is left alone, so subscribers on the shared instance survive reloads and
        /// updates. Any new property must be added here and in Equals, or it is lost on reload and
        /// ignored by UpdateContentSettings.
        /// </summary>
        private void CloneFrom(ContentSettings target)
        {
            IsCloudContentEnabled = target.IsCloudContentEnabled;
            IsAutoProxyDetectionDisabled = target.IsAutoProxyDetectionDisabled;
            CloudContentLibraryDir = target.CloudContentLibraryDir;
            InventorProjectForLibraries = target.InventorProjectForLibraries;
            InventorDocumentProjectForLibraries = target.InventorDocumentProjectForLibraries;
            BatchPublishBlocksToExclude = target.BatchPublishBlocksToExclude;
            ActiveBrowserView = target.ActiveBrowserView;
            BrowserSortType = target.BrowserSortType;
            BrowserSortOrder = target.BrowserSortOrder;
            ActiveDocumentName = target.ActiveDocumentName;
            EnableAssetToolTip = target.EnableAssetToolTip;
            InsertAssetGroupDirectory = target.InsertAssetGroupDirectory;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Compares all twelve settable properties, and string values are matched with ordinal
            // case-insensitive rules.
            if (obj == null)
            {
                return false;
            }

            ContentSettings target = obj as ContentSettings;
            if (target == null)
            {
                return false;
            }

            if (IsCloudContentEnabled != target.IsCloudContentEnabled)
            {
                return false;
            }

            if (IsAutoProxyDetectionDisabled != target.IsAutoProxyDetectionDisabled)
            {
                return false;
            }

            // The directory is compared by calling Equals on it, so this instance's
            // CloudContentLibraryDir must not be null.
            if (CloudContentLibraryDir.Equals(target.CloudContentLibraryDir, StringComparison.OrdinalIgnoreCase) ==
                false)
            {
                return false;
            }

            // For this string and the next three, null and empty count as equal. If both are empty
            // the check passes, if only one is empty it fails, and otherwise "Abc" against "aBC"
            // matches.
            if (string.IsNullOrEmpty(InventorProjectForLibraries))
            {
                if (!string.IsNullOrEmpty(target.InventorProjectForLibraries))
                {
                    return false;
                }
            }
            else
            {
                if (InventorProjectForLibraries.Equals(target.InventorProjectForLibraries,
                        StringComparison.OrdinalIgnoreCase) == false)
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(InventorDocumentProjectForLibraries))
            {
                if (!string.IsNullOrEmpty(target.InventorDocumentProjectForLibraries))
                {
                    return false;
                }
            }
            else
            {
                if (InventorDocumentProjectForLibraries.Equals(target.InventorDocumentProjectForLibraries,
                        StringComparison.OrdinalIgnoreCase) == false)
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(BatchPublishBlocksToExclude))
            {
                if (!string.IsNullOrEmpty(target.BatchPublishBlocksToExclude))
                {
                    return false;
                }
            }
            else
            {
                if (BatchPublishBlocksToExclude.Equals(target.BatchPublishBlocksToExclude,
                        StringComparison.OrdinalIgnoreCase) == false)
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(ActiveDocumentName))
            {
                if (!string.IsNullOrEmpty(target.ActiveDocumentName))
                {
                    return false;
                }
            }
            else
            {
                if (ActiveDocumentName.Equals(target.ActiveDocumentName,
                        StringComparison.OrdinalIgnoreCase) == false)
                {
                    return false;
                }
            }

            if (ActiveBrowserView != target.ActiveBrowserView)
            {
                return false;
            }

            if (BrowserSortType != target.BrowserSortType)
            {
                return false;
            }

            if (BrowserSortOrder != target.BrowserSortOrder)
            {
                return false;
            }

            if (EnableAssetToolTip != target.EnableAssetToolTip)
            {
                return false;
            }

            // string.Compare orders null before the empty string, so for this property null and
            // empty count as different, unlike the strings above.
            if (string.Compare(InsertAssetGroupDirectory, target.InsertAssetGroupDirectory,
                    StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get Hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Update the content Settings
        /// </summary>
        /// <param name="source"></param>
        public static void UpdateContentSettings(ContentSettings source)
        {
            // When source equals the current settings nothing happens: no copy, no write, no
            // refresh and no event.
            if (!source.Equals(CurrentSettings))
            {
                // The snapshot is taken before CloneFrom overwrites the shared instance. It feeds
                // the change test below and is handed to subscribers as the old settings.
                var oldtSetting = new ContentSettings(CurrentSettings);
                CurrentSettings.CloneFrom(source);
                // The per-user file is rewritten before any refresh or event below runs.
                CurrentSettings.Write();

                // Counts as a content change only when the cloud flag or one of the three paths
                // differs, as PathUtilities.PathsAreEqual judges them. Sort options, tooltip,
                // exclude list and document name never trigger a refresh.
                bool changed =
                    oldtSetting.IsCloudContentEnabled != source.IsCloudContentEnabled ||
                    PathUtilities.PathsAreEqual(oldtSetting.InventorProjectForLibraries,
                        source.InventorProjectForLibraries) == false
                        ||
                    PathUtilities.PathsAreEqual(oldtSetting.InventorDocumentProjectForLibraries,
                        source.InventorDocumentProjectForLibraries) == false
                    ||
                    PathUtilities.PathsAreEqual(oldtSetting.CloudContentLibraryDir, source.CloudContentLibraryDir) ==
                    false;

                if (changed)
                {
                    // Refreshes all seven listed data source kinds in one call.
                    FactoryCore.AssetDataService.Refresh(DataSourceType.DST_SYSTEM | DataSourceType.DST_USER |
                        DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM |
                        DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC |
                        DataSourceType.DST_SERVER_DM);
                }
                else if (oldtSetting.IsAutoProxyDetectionDisabled != source.IsAutoProxyDetectionDisabled)
                {
                    // Reached only when no content change was found, so a change to the proxy flag
                    // alone is applied without a refresh. If both change, only the refresh branch
                    // runs.
                    FactoryCore.AssetDataService.CloudAssetsController.SetAutoProxyStatus(
                        source.IsAutoProxyDetectionDisabled);
                }

                // notify all other components
                if (CurrentSettings != null && CurrentSettings.ContentSettingsUpdated != null)
                {
                    // Subscribers receive the shared instance as sender and the pre-update
                    // snapshot, so old and new values can be compared.
                    CurrentSettings.ContentSettingsUpdated(CurrentSettings,
                        new ContentSettingsUpdatedEventArgs(ContentSettingsUpdateAction.Updated, oldtSetting));
                }
            }
        }

        #region FactorySuite Cloud Content Library
        /// <summary>
        /// Public properties
        /// </summary>
        [XmlElement("CloudContentEnabled")]
        public bool IsCloudContentEnabled { get; set; }

        /// <summary>
        /// The XML element names differ from the property names. Renaming a property keeps existing
        /// files readable, but changing an element name stops that value from loading.
        /// </summary>
        [XmlElement("AutoProxyDetectionDisabled")]
        public bool IsAutoProxyDetectionDisabled { get; set; }

        [XmlElement("CloudLibraryDir")]
        public string CloudContentLibraryDir { get; set; }
        #endregion

        #region Inventor Settings
        // Inventor Active Project file path used to determine where to save AIMs and FIMs
        [XmlElement]
        public string InventorProjectForLibraries { get; set; }

        /// <summary>
        /// Not serialized, so it lives only in memory, and every Read resets it to null.
        /// </summary>
        [XmlIgnore]
        public string InventorDocumentProjectForLibraries { get; set; }

        #endregion


        #region Publish Content Settings

        // Block names to exclude from batch publish.
        // Blocks to exclude are seperated by commas
        [XmlElement]
        public string BatchPublishBlocksToExclude { get; set; }

        public string CloudConnectorClassesDir
        {
            // Derived on each read and never stored; a library directory of C:\Lib yields
            // C:\Lib\ConnectorClasses.
            get { return Path.Combine(CloudContentLibraryDir, "ConnectorClasses"); }
        }

        #endregion

        /// <summary>
        /// Raised only on the shared instance, by UpdateContentSettings and ReloadCurrentSettings,
        /// so handlers must be attached through CurrentSettings.
        /// </summary>
        public event EventHandler<ContentSettingsUpdatedEventArgs> ContentSettingsUpdated;

        /// <summary>
        /// Active document name.
        /// </summary>
        [XmlIgnore]
        public string ActiveDocumentName { get; set; }

        /// <summary>
        /// Given the user Id, return the user Cloud connector class directory
        /// </summary>
        /// <param name="ownerId"></param>
        /// <returns></returns>
        public string GetUserCloudConnectorClassesDir(string ownerId)
        {
            return Path.Combine(CloudConnectorClassesDir, ownerId);
        }


        public string UsersCloudContentLibraryDir
        {
            // Derived from CloudContentLibraryDir on each read, so it follows any change to the
            // library directory.
            get { return Path.Combine(CloudContentLibraryDir, "_PublicAssets"); }
        }

        /// <summary>
        /// Given a userId, return the library dir for that user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string GetUserCloudContentLibraryDir(string userId)
        {
            return Path.Combine(UsersCloudContentLibraryDir, userId);
        }

        #region Layout Asset Browser Settings
        /// <summary>
        /// The active asset browser view index.
        /// </summary>
        [XmlElement]
        public int ActiveBrowserView { get; set; }

        /// <summary>
        /// Sets the active browser view.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void SetActiveBrowserView(int newValue)
        {
            ActiveBrowserView = newValue;
            // Persists at once without comparing against the saved values, and raises no
            // ContentSettingsUpdated event.
            this.Write();
        }

        /// <summary>
        /// The browser asset sorting type.
        /// </summary>
        [XmlElement]
        public int BrowserSortType { get; set; }

        /// <summary>
        /// The browser asset sorting order.
        /// </summary>
        [XmlElement]
        public int BrowserSortOrder { get; set; }

        /// <summary>
        /// Sets the browser sort options.
        /// </summary>
        /// <param name="sortType">Type of the sort.</param>
        /// <param name="sortOrder">The sort order.</param>
        public void SetBrowserSortOptions(int sortType, int sortOrder)
        {
            BrowserSortType = sortType;
            BrowserSortOrder = sortOrder;
            // Both values are set before the single write, so the file never holds one new value
            // and one old one.
            this.Write();
        }

        /// <summary>
        /// The enabling asset tool tip.
        /// </summary>
        [XmlElement]
        public bool EnableAssetToolTip { get; set; }

        /// <summary>
        /// Sets the tooltip visibility options.
        /// </summary>
        /// <param name="tooltipVisibility">
        /// tooltip visibility flag.
        /// </param>
        public void SetTooltipVisibilityOptions(bool tooltipVisibility)
        {
            EnableAssetToolTip = tooltipVisibility;
            // Persists straight away like the other Set methods, and no event is raised.
            this.Write();
        }

        /// <summary>
        /// Case sensitive Asset group name within browser.
        /// </summary>
        [XmlElement]
        public string InsertAssetGroupDirectory { get; set; }

        /// <summary>
        /// Sets the sub group path.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SetInsertAssetGroupDirectory(string path)
        {
            InsertAssetGroupDirectory = path;
            // The path is stored as given, with no check that it exists, and then written out.
            this.Write();
        }
        #endregion

        #region Serialization
        
        /// <summary>
        /// True only when the directory exists and has at least one file or subdirectory. Any stops
        /// at the first entry, so a large folder is not listed in full.
        /// </summary>
        private static bool DirectoryHasContent(string path)
        {
            if (Directory.Exists(path) == false)
            {
                // Directory doesn't exist, so definitely no content.
                return false;
            }

            return Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// The instance it is called on is not read. It clones the shared settings, flips only the
        /// cloud flag and goes through UpdateContentSettings, so a real change is saved, refreshes
        /// the data service and raises the event.
        /// </summary>
        public void EnableOrDisableCloudContent(bool enable)
        {
            var settings = new ContentSettings(CurrentSettings);
            settings.IsCloudContentEnabled = enable;
            UpdateContentSettings(settings);
        }
        #endregion

        #region Private Statics
        /// <summary>
        /// Full path to CloudContentSetting.xml
        /// </summary>
        private static string ContentSettingFilePath
        {
            get
            {
                string factoryCoreAppDataDir = FactoryCoreSettings.FactorySuiteAppDataPath;
                // Reading this path creates the app-data folder if needed, so Write always has a
                // folder to write into.
                PathUtilities.EnsureDirectoryExists(factoryCoreAppDataDir);
                return Path.Combine(factoryCoreAppDataDir, FactoryCloudSettingFilePath);
            }
        }
        /// <summary>
        /// Full path to common CloudContentSetting.xml
        /// </summary>
        private static string ContentSettingsCommonFilePath =>
            Path.Combine(FactoryCoreSettings.FactorySuiteCommonPath, FactoryCloudSettingFilePath);

        /// <summary>
        /// Deserize xml into ContentSettings object
        /// </summary>
        /// <returns>ContentSettings object</returns>
        private static ContentSettings DeserializeFromXml()
        {
            // These defaults are returned when neither file exists or the file cannot be parsed,
            // because the empty catch keeps this object.
            ContentSettings settings = new ContentSettings();

            // The per-user file wins when present; the common file is only a fallback and is never
            // written by this class.
            var filePath = (File.Exists(ContentSettingFilePath)) ?
                ContentSettingFilePath
                : ContentSettingsCommonFilePath;

            if (File.Exists(filePath))
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ContentSettings));
                        settings = (ContentSettings)serializer.Deserialize(reader);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Serialize current settings
        /// </summary>
        private void SerializeToXml()
        {
            // Always the per-user path, even when the settings came from the common file, so the
            // first save creates a per-user copy that is read from then on.
            var filePath = ContentSettingFilePath;
            // StreamWriter replaces the whole file, and write errors are not caught here, so they
            // reach the caller.
            using (TextWriter tw = new StreamWriter(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ContentSettings));
                serializer.Serialize(tw, this);
            }
        }
        #endregion Private Statics
        #endregion
    }


}
