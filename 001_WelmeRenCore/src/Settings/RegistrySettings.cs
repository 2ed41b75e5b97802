using WelmeRen.Core.Main;
using System.Reflection;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Linq;
using static WelmeRen.FactoryHost.Host;
using System;
using System.Globalization;
using WelmeRen.Core.AssetService.Objects;

namespace WelmeRen.Core.Settings
{
    /// <summary>
    /// This class retrieves settings from registry - that one can use for app customization
    /// </summary>
    [Obfuscation]
    public static class RegistrySettings
    {
        #region Constants
        /// <summary>
        /// Registry Key Name for Release Name
        /// </summary>
        private const string RELEASENAME_KEYNAME = "ReleaseName";
        #endregion

        /// <summary>
        /// Return true if subscription should be simulated and the machine is in the company domain
        /// </summary>
        /// <returns></returns>
        public static bool HaveEnableSubscriptionOverride()
        {
            // Both the registry flag and the domain check must hold. The flag alone is not enough.
            if (!GetRegistryInternalBoolSetting("EnableSubscription"))
                return false;

            return IsInAutodeskDomain();
        }

        /// <summary>
        /// Return true if SwitchCloudEnvironment should be shown on the menu
        /// </summary>
        /// <returns></returns>
        public static bool HaveEnableSwitchCloudEnvironment()
        {
            if (!GetRegistryInternalBoolSetting("EnableSwitchCloudEnv"))
                return false;

            return IsInAutodeskDomain();
        }

        /// <summary>
        /// Gets the max number of async tasks to execute for CreateAssetInstance function.
        /// Returns -1 by default which means it will determine task count based on thread pool status.
        /// </summary>
        /// <returns></returns>
        public static int CreateAssetInstanceParallelTaskCount()
        {
            const int defaultValue = -1;
            // The value must be stored as a string; a numeric registry value fails the as-cast and
            // falls back to -1.
            string regvalStr = GetRegistryInternalSetting("CreateAssetInstanceParallelTaskCount") as string;
            if (string.IsNullOrEmpty(regvalStr))
                return defaultValue;

            int regval = defaultValue;
            if (!int.TryParse(regvalStr, out regval))
                return defaultValue;

            // Zero and negative values are rejected, so -1 is the only non-positive result.
            if (regval <= 0)
                return defaultValue;

            return regval;
        }

        /// <summary>
        /// Gets the supported datasource types for asset browser operations
        /// </summary>
        public static DataSourceType SupportedDatasources
        {
            get
            {
                var supportFlags = DataSourceType.None;
                // Every enum value, including None and any combined values, is tested. Each
                // defaults to enabled unless its registry value is false.
                foreach (DataSourceType t in Enum.GetValues(typeof(DataSourceType)))
                {
                    if (GetRegistryInternalBoolSetting("EnableAssetDatasource_" + t.ToString(), true))
                    {
                        supportFlags |= t;
                    }
                }
                return supportFlags;
            }
        }

        public static bool UseBlockGeometryFor2dPublish()
        {
            return GetRegistryInternalBoolSetting("UseBlockGeometryFor2dPublish");
        }

        /// <summary>
        /// Return registry value for the specified setting.
        /// return true if registry setting value is not 0
        /// return defaultValue if registry setting does not exists
        /// </summary>
        private static bool GetRegistryInternalBoolSetting(string valueName, bool defaultValue = false)
        {
            var value = GetRegistryInternalSetting(valueName);
            if (value != null)
            {
                // String values must parse as bool, e.g. "True". Numeric values convert to true
                // when nonzero. Other strings throw FormatException.
                return (bool)Convert.ChangeType(value, typeof(bool), CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }


        /// <summary>
        /// Release Name Registry setting - this is used to setup release name for the clouds
        /// </summary>
        public static string ReleaseName
        {
            get
            {
                RegistryKey curUserKey = Registry.LocalMachine.OpenSubKey(FactoryCoreSettings.FactorySuiteRegistryKeyPath);
                if (curUserKey == null)
                {
                    return string.Empty;
                }

                string productName = HostApplicationUtility.ProductName;

                // Release names are kept per host product in a subkey of the suite key.
                RegistryKey productNameKey = curUserKey.OpenSubKey(productName);
                if (productNameKey == null)
                {
                    return string.Empty;
                }

                string releaseName = productNameKey.GetValue(RELEASENAME_KEYNAME) as string;

                if (string.IsNullOrEmpty(releaseName))
                {
                    return string.Empty;
                }

                return releaseName;
            }
        }

        /// <summary>
        /// Gets the registry setting.
        /// </summary>
        /// <param name="valueName">Name of the value.</param>
        /// <returns></returns>
        private static object GetRegistryInternalSetting(string valueName)
        {
            // Reads under HKLM, not the current user, despite the variable name. Opened keys are
            // not disposed.
            RegistryKey curUserKey = Registry.LocalMachine.OpenSubKey(FactoryCoreSettings.FactorySuiteRegistryKeyPath);
            if (curUserKey != null)
            {
                return curUserKey.GetValue(valueName);
            }

            return null;
        }

        /// <summary>
        /// are we in the company network?
        /// </summary>
        /// <returns></returns>
        private static bool IsInAutodeskDomain()
        {
            // Substring match on the machine's DNS domain, case-insensitive. An empty domain gives
            // false.
            return IPGlobalProperties.GetIPGlobalProperties().DomainName.IndexOf("vendor.example", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
