using System;
using System.IO;
using System.Reflection;

namespace WelmeRen.Core.Main
{
    /// <summary>
    /// Contains paths to Copyright.txt file, Factory assets, templates and styles.
    /// </summary>
    public static class FactoryCoreSettings
    {       
        /// <summary>
        /// Used only for the registry key; the folder paths use VersionName instead.
        /// </summary>
        private const string VersionId = "R24";

        private const string CompanyName = "Autodesk";

        private const string ProductName = "Factory Design";

        private const string AssetChainingStyleFileNameANSI = "Support\\AssetChaining\\Prefined_ANSI.assetchaining";

        private const string AssetChainingStyleFileNameISO = "Support\\AssetChaining\\Prefined_ISO.assetchaining";

        private static DirectoryInfo sApplicationLocation;

        /// <summary>
        /// Current version
        /// </summary>
        public static string VersionName
        {
            get { return FactoryCore.CurrentCodeVersion.ToPropertyString(); }
        }

        /// <summary>
        /// Location of core assemblies (for current version)
        /// </summary>
        public static DirectoryInfo ApplicationLocation
        {
            get
            {
                // Cached on first use; not synchronized, so concurrent first calls may both
                // compute it, giving the same directory.
                return sApplicationLocation ?? (sApplicationLocation = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory);
            }
        }

        /// <summary>
        /// Path of folder with files like Copyright.txt, License.txt and CEF settings folders that are common for all users.
        /// </summary>
        public static string FactorySuiteCommonPath
        {
            get
            {
                return Path.Combine(CommonApplicationPath, SuiteRelativePath);
            }
        }

        /// <summary>
        /// Path of the ProgramData directory
        /// </summary>
        public static string CommonApplicationPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
        }

        /// <summary>
        /// The path of  folder with user specific data such as log files, background settings, CEF settings folder name for V24.0 and above versions.
        /// </summary>
        public static string FactorySuiteAppDataPath
        {
            get
            {
                return Path.Combine(AppDataPath, SuiteRelativePath);
            }
        }

        /// <summary>
        /// Path of folder with user specific data such as log files, background settings, CEF settings folder name for below V24.0 i.e. V23.0 or below.
        /// </summary>
        public static string FactorySuiteAppDataPathNoVersion
        {
            get
            {
                return Path.Combine(AppDataPath, SuiteRelativePathNoVersion);
            }
        }

        /// <summary>
        /// Path of the RoamingAppData
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        private static string SuiteRelativePath
        {
            get
            {
                // Example: "Autodesk\Factory Design <VersionName>", appended to the common or
                // roaming data folder.
                return Path.Combine(CompanyName, ProductName + " " + VersionName);
            }
        }

        /// <summary>
        /// Same folder without the version suffix, as used by the earlier per-user layout.
        /// </summary>
        private static string SuiteRelativePathNoVersion
        {
            get
            {
                return Path.Combine(CompanyName, ProductName);
            }
        }

        /// <summary>
        /// Path of the ANSI AssetChaining style file
        /// </summary>
        public static string AssetChainingStyleFilePathANSI
        {
            get
            {
                // Style files live under the shared ProgramData folder for the current version, so
                // all users see the same ones.
                return Path.Combine(FactorySuiteCommonPath, AssetChainingStyleFileNameANSI);
            }
        }

        /// <summary>
        /// Path of the ISO AssetChaining style file 
        /// </summary>
        public static string AssetChainingStyleFilePathISO
        {
            get
            {
                return Path.Combine(FactorySuiteCommonPath, AssetChainingStyleFileNameISO);
            }
        }

        /// <summary>
        /// Path of the folder with local user specific data such as log files.
        /// </summary>
        public static string FactoryLocalAppDataPath
        {
            get
            {
                // Same version-specific folder name as SuiteRelativePath, but under the local,
                // non-roaming data folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Autodesk\" + ProductName + " " + VersionName);
            }
        }




        /// <summary>
        /// Path to the registry key root location
        /// </summary>
        public static string FactorySuiteRegistryKeyPath
        {
            get
            {
                // Relative key; the caller picks the hive, e.g. HKEY_LOCAL_MACHINE or
                // HKEY_CURRENT_USER.
                return @"SOFTWARE\Autodesk\" + ProductName + @"\" + VersionId;
            }
        }

        /// <summary>
        /// True if integration with process simulation is enabled
        /// </summary>
        public static bool EnableProcessSimulationIntegration
        {
            get
            {
                return true;
            }
        }
    }
}
