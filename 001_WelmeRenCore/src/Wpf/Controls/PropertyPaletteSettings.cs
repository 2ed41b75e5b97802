using System;
using System.Globalization;
using WelmeRen.Core.Settings;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// The property palette's remembered choices (variant editing, alphabetical sorting), kept
    /// in the palette's settings group.
    /// </summary>
    internal static class PropertyPaletteSettings
    {
        private const string PROPERTY_PALETTE_GROUP = "PropertyPaletteGroup";

        public static bool VariantEditingEnabled
        {
            get { return Get("VariantEditingEnabled"); }
            set { Set("VariantEditingEnabled", value); }
        }

        public static bool AlphabeticalSortEnabled
        {
            get { return Get("AlphabeticalSortEnabled"); }
            set { Set("AlphabeticalSortEnabled", value); }
        }

        private static bool Get(string name)
        {
            bool value;
            return bool.TryParse(SettingsManager.GetSetting(PROPERTY_PALETTE_GROUP, name), out value) && value;
        }

        private static void Set(string name, bool value)
        {
            SettingsManager.SetSetting(PROPERTY_PALETTE_GROUP, name, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
