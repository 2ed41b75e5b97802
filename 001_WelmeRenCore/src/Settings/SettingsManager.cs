using System;
using System.Globalization;
using WelmeRen.Core.Misc.Preferences;

namespace WelmeRen.Core.Settings
{
    /// <summary>
    /// Named string settings kept in the user's preference groups (Misc.Preferences): a setting
    /// never stored reads as null.
    /// </summary>
    public static class SettingsManager
    {
        public static string GetSetting(string groupName, string settingName)
        {
            var group = new Group(groupName);
            if (!group.Read() || !group.Values.ContainsKey(settingName))
                return null;
            return Convert.ToString(group.Values[settingName], CultureInfo.InvariantCulture);
        }

        public static void SetSetting(string groupName, string settingName, string value)
        {
            var group = new Group(groupName);
            group.Values[settingName] = value;
            group.Write();
        }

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
