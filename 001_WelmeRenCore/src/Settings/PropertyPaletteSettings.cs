/*
 * Exposes two property palette flags as booleans kept as text in one settings group through
 * SettingsManager; they are written with bool.ToString, as "True" or "False", and read back with
 * bool.TryParse.
 */
using System;

namespace WelmeRen.Core.Settings
{
    /// <summary>
    /// The property palette's switches, kept with the user's settings (SettingsManager).
    /// </summary>
    public static class PropertyPaletteSettings
    {
        private const string PropertyPaletteGroup = "PropertyPaletteGroup";

        public static bool AlphabeticalSortEnabled
        {
            get { return Get("AlphabeticalSortEnabled", false); }
            set { SettingsManager.SetSetting(PropertyPaletteGroup, "AlphabeticalSortEnabled", value.ToString()); }
        }

        public static bool VariantEditingEnabled
        {
            get { return Get("VariantEditingEnabled", false); }
            set { SettingsManager.SetSetting(PropertyPaletteGroup, "VariantEditingEnabled", value.ToString()); }
        }

        /// <summary>
        /// A setting never stored (null), or text TryParse rejects such as "yes", reads as the
        /// default, which is false for both flags.
        /// </summary>
        private static bool Get(string settingName, bool defaultValue)
        {
            bool value;
            return bool.TryParse(SettingsManager.GetSetting(PropertyPaletteGroup, settingName), out value) ? value : defaultValue;
        }
    }
}
