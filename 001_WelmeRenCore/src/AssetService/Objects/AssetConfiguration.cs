using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Container for settings related to the Standard Part and Asset configuration
    /// </summary>
    public static class AssetConfiguration
    {
        private static DirectoryInfo sSystemAssetLocation;
        private static DirectoryInfo sUserAssetLocation;

        private const string SystemLibraryDir = "FactoryLibrary";
        private const string UserLocalAssetsDir = "Factory Library";
        /// <summary>
        /// the folder name to keep the assets which can be shared by all companies
        ///     it is at the same level of 'FactoryLibrary'
        /// </summary>
        public const string CloudLibraryDir = "FactoryCloudLibrary";

        /// <summary>
        /// the folder name to keep the assets which can be shared by companies under a user account
        ///     it is at the same level of 'FactoryLibrary'
        /// </summary>
        public const string UsersCloudLibraryDir = "_PublicAssets";

        /// <summary>
        /// the folder name for connector classes
        /// </summary>
        public const string ConnectorClassesDir = "ConnectorClasses";

        private const string MachineKitDir = "MachineKit";
        private const string TwoDimensionDir = "2d";

        /// <summary>
        /// the folder name to keep the index related data
        /// </summary>
        private const string FactoryIndexParentFolder = "FactoryIndex";

        /// <summary>
        /// the folder name to keep the index related to 'Cloud Library'
        /// </summary>
        private const string CloudIndexSubFolder = "CloudIndex";

        /// <summary>
        /// the folder name to keep the index related to 'System Library'
        /// </summary>
        private const string SystemIndexSubFolder = "SystemIndex";

        /// <summary>
        /// the folder name to keep the index related to 'User Library'
        /// </summary>
        private const string UserIndexSubFolder = "UserIndex";


        /// <summary>
        /// Directory name for the imperial unit system
        /// </summary>
        public const string ImperialDir = "Imperial";
        /// <summary>
        /// Directory name for the metric unit system
        /// </summary>
        public const string MetricDir = "Metric";

        /// <summary>
        /// Imperial unit family XML file name
        /// </summary>
        public const string ImperialFamilyXml = "family.unit.imperial.xml";
        /// <summary>
        /// Metric (SI) Unit unit family xml file name
        /// </summary>
        public const string MetricFamilyXml = "family.unit.metric.xml";
       
        /// <summary>
        /// Filename prefix for unit family XML files
        /// </summary>
        public const string UnitFamilyPrefix = "family.unit";

        public const string SearchFullPath = "$$Search";
        public const string FavoriteFullPath = "$$Favorite";
        public const string RootCategoryFullPath = "$$RootCategoryFullPath";

        /// <summary>
        /// UI Culture information for the running suite
        /// </summary>
        /// <remarks>This value is read when Assets configuration static class is initialized</remarks>
        private static CultureInfo uiCulture;

        /// <summary>
        /// Runs once, before first use of any member, so the UI culture is fixed for the life of
        /// the process and later changes to CurrentUICulture are not seen.
        /// </summary>
        static AssetConfiguration()
        {
            uiCulture = CultureInfo.CurrentUICulture;

            // Unsupported languages fall back to en-US so that asset localization and search
            // always use a culture the locale manager knows.
            if (!LocaleDefinitionManager.IsLanguageSupported(uiCulture.Name))
            {
                uiCulture = CultureInfo.CreateSpecificCulture("en-US");
            }
        }

        /// <summary>
        /// UI Culture for which the assets are to be localized
        /// </summary>
        public static CultureInfo UiCulture
        {
            get
            {
                return uiCulture;
            }
        }

        /// <summary>
        /// Current language name (xx-XX) to be used for assets
        /// </summary>
        public static string LanguageName
        {
            get
            {
                return uiCulture.Name;
            }
        }

        /// <summary>
        /// Current language name (xx,xx-XX) to be used for searching assets
        /// </summary>
        /// <remarks>Ex: for French-Canadian it will be «fr,fr-CA»</remarks>
        public static string LanguageNameForSearch
        {
            get
            {
                // For French-Canadian this gives "fr,fr-CA", so a search matches assets tagged
                // with either the neutral or the specific language.
                return uiCulture.TwoLetterISOLanguageName + "," + uiCulture.Name;
            }
        }


        /// <summary>
        /// Resource which represent where Assets are stored
        /// </summary>
        public static DirectoryInfo SystemAssetLocation
        {
            get
            {
                // Computed once and cached; unlike the user location, a folder deleted later is
                // not recreated here.
                if (sSystemAssetLocation == null)
                {
                    var di = string.Empty;

                    di = Path.Combine(FactoryCoreSettings.FactorySuiteCommonPath, SystemLibraryDir);
                    // The folder is the cache root, so it is created before the DirectoryInfo is
                    // built and handed out.
                    PathUtilities.EnsureDirectoryExists(di);
                    //// We create the directories since it's our cache root directory

                    sSystemAssetLocation = new DirectoryInfo(di);

                }
                return sSystemAssetLocation;
            }
        }

        /// <summary>
        /// Resource which represent where User Assets are stored
        /// </summary>
        public static DirectoryInfo UserAssetLocation
        {
            get
            {
                // Rechecked on every read, so a user library folder deleted while running is
                // created again under My Documents.
                if (sUserAssetLocation == null || !Directory.Exists(sUserAssetLocation.FullName))
                {
                    sUserAssetLocation = new DirectoryInfo(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), UserLocalAssetsDir));
                    PathUtilities.EnsureDirectoryExists(sUserAssetLocation);
                }

                return sUserAssetLocation;
            }
        }

        internal static DirectoryInfo GetIndexLocation(string subFolder)
        {
            // The index lives under LocalApplicationData\FactoryIndex\<subFolder>; the folder is
            // not created here, so callers must handle a missing directory.
            return new DirectoryInfo(Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), FactoryIndexParentFolder), subFolder));
        }

        /// <summary>
        /// Location where the system asset index are stored
        /// </summary>
        public static DirectoryInfo SystemIndexLocation
        {
            get
            {
                return GetIndexLocation(SystemIndexSubFolder);
            }

        }

        /// <summary>
        /// Location where the user asset index are stored
        /// </summary>
        public static DirectoryInfo UserIndexLocation
        {
            get
            {
                return GetIndexLocation(UserIndexSubFolder);
            }

        }

        /// <summary>
        /// Location where the index for the cloud library are stored
        /// </summary>
        public static DirectoryInfo CloudIndexLocation
        {
            get
            {
                return GetIndexLocation(CloudIndexSubFolder);
            }
        }

        /// <summary>
        /// Library folders with these names hold unit, 2D, kit, connector or shared content and
        /// cannot be used as ordinary user folders.
        /// </summary>
        private static string[] sReservedDirectoryNames = new[] 
            { MachineKitDir, ConnectorClassesDir, TwoDimensionDir, ImperialDir, MetricDir, UsersCloudLibraryDir };

        public static IEnumerable<string> ReservedDirectoryNames
        {
            get
            {
                return sReservedDirectoryNames;
            }
        }

        /// <summary>
        /// Determines whether the specified directory name is reserved in the system
        /// </summary>
        /// <param name="directoryName">Directory name to test</param>
        /// <returns>true if the specified directory name is reserved; false otherwise</returns>
        public static bool IsReservedDirectoryName(string directoryName)
        {
            // Matching ignores case, so "METRIC" and "metric" are both reserved, as Windows paths
            // are case-insensitive.
            return ReservedDirectoryNames.Contains(directoryName, System.StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// unit type of the active document
        /// </summary>
        private static UnitType sUnitType = UnitType.Metric;

        /// <summary>
        /// Current unit system (metric/imperial)
        /// </summary>
        public static UnitType UnitType
        {
            get
            {
                return sUnitType;
            }
            set
            {
                sUnitType = value;
            }
        }

        /// <summary>
        /// Folder name corresponding to the unit system currently in use
        /// </summary>
        public static string UnitFolder
        {
            get
            {
                // Any other UnitType value gives an empty folder name, which callers combining
                // paths must allow for.
                switch (UnitType)
                {
                    case UnitType.Imperial:
                        return ImperialDir;
                    case UnitType.Metric:
                        return MetricDir;
                    default:
                        return string.Empty;
                }
            }
        }

        private static int sMaxNumberSuggestion = 10;

        /// <summary>
        /// When a user starts typing something more than this limit in file picker box it will stop giving suggestions.
        /// </summary>
        public static int MaxNumberSuggestion
        {
            get
            {
                return sMaxNumberSuggestion;
            }
            set
            {
                sMaxNumberSuggestion = value;
            }
        }

        /// <summary>
        /// These "$$" names stand for search, favorites and the root category rather than real
        /// folders.
        /// </summary>
        private static string[] sVirtualFullPaths = new string[] { SearchFullPath, FavoriteFullPath, RootCategoryFullPath };

        /// <summary>
        /// Keeps track of all the virtual full paths
        /// </summary>
        public static IEnumerable<string> VirtualFullPaths
        {
            get
            {
                return sVirtualFullPaths;
            }
        }

        private static LengthUnit sLengthUnitType = LengthUnit.Millimeter;
        /// <summary>
        /// Current length unit system
        /// </summary>
        public static LengthUnit LengthUnitType
        {
            get
            {
                return sLengthUnitType;
            }
            set
            {
                // Setting the same value again sends no "ActiveDocumentUnitsChanged" message, so
                // listeners are not refreshed for nothing.
                if (value != sLengthUnitType)
                {
                    sLengthUnitType = value;
                    // we only notify when the value changed
                    FactoryCore.Messenger.NotifyColleagues("ActiveDocumentUnitsChanged");
                }
            }
        }

        private static AngularityUnit sAngularityUnitType = AngularityUnit.DecimalDegree;
        /// <summary>
        /// Current Angularity unit system
        /// </summary>
        public static AngularityUnit AngularityUnitType
        {
            get
            {
                return sAngularityUnitType;
            }
            set
            {
                // As with length units, only a real change raises "ActiveDocumentUnitsChanged".
                if (value != sAngularityUnitType)
                {
                    sAngularityUnitType = value;
                    // we only notify when the value changed
                    FactoryCore.Messenger.NotifyColleagues("ActiveDocumentUnitsChanged");
                }
            }
        }

    }
}
