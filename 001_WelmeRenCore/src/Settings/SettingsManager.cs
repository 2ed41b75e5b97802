/*
 * Reads, writes and removes named string settings per group. Get and set go through the
 * preferences Group type, reading the whole group and, for a set, writing it back. Removal deletes
 * the registry value directly under the current user's preferences key.
 */
using System;
using System.Globalization;
using WelmeRen.Core.Misc.Preferences;

namespace WelmeRen.Core.Settings
{
    /// <summary>
    /// Named text settings of the user, kept in the preference groups (Misc.Preferences); a
    /// setting never stored reads as null.
    /// </summary>
    public static class SettingsManager
    {
        public static string GetSetting(string groupName, string settingName)
        {
            var group = new Group(groupName);
            object value;
            // A group that fails to read or lacks the name yields null; other stored values become
            // text with the invariant culture, so numbers don't depend on the user's locale.
            if (group.Read() && group.Values.TryGetValue(settingName, out value))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return null;
        }

        public static void SetSetting(string groupName, string settingName, string value)
        {
            var group = new Group(groupName);
            group.Read();
            group[settingName] = value;
            group.Write();
        }

        /// <summary>
        /// Removal bypasses Group and opens the subkey writable. A missing group key does nothing,
        /// and DeleteValue with false does not throw when the value is absent.
        /// </summary>
        public static void RemoveSetting(string groupName, string settingName)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Registry.FactoryPreferencesKeyName + "\\" + groupName, true))
            {
                if (key != null)
                    key.DeleteValue(settingName, false);
            }
        }
    }
}
