namespace WelmeRen.Core.Wpf.Controls
{
    // This is an internal utility class that provides global helper methods to handle
    // the SortingName separator (the "***" characters) employed by assets.
    internal static class SortingNameSeparator
    {
        // We use the separator to allow for a custom order of commonly encountered text.
        // Users will not see the separator or associated ordering logic.
        public const string SORTING_NAME_SEPARATOR = "***";

        public static string ParseToDisplayName(string name)
        {
            const int compareType = (int)global::System.StringComparison.CurrentCulture;
            // Culture-sensitive search for the separator; a null name throws here before any
            // check.
            int indexOfSeparator = name.IndexOf(SORTING_NAME_SEPARATOR, (global::System.StringComparison)compareType);
            if (indexOfSeparator == -1)
            {
                return name;
            }

            // Keeps the text before the first separator, so "Size***010" gives "Size"; a name
            // starting with the separator gives an empty display name.
            return name.Substring(0, indexOfSeparator);
        }

        public static string ParseToSortingName(string name)
        {
            const int compareType = (int)global::System.StringComparison.CurrentCulture;
            int indexOfSeparator = name.IndexOf(SORTING_NAME_SEPARATOR, (global::System.StringComparison)compareType);
            if (indexOfSeparator == -1)
            {
                return name;
            }

            // Skips the three separator characters and keeps the rest, so "Size***010" gives
            // "010"; a name without a separator sorts by itself.
            return name.Substring(indexOfSeparator + 3, name.Length - indexOfSeparator - 3);
        }
    }
}
