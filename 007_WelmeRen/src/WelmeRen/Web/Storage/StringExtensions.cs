using System;

namespace WelmeRen.Web.Storage
{
    public static class StringExtensions
    {
        /// <summary>
        /// Whether value occurs in the text under the given comparison (net48's string lacks this overload).
        /// </summary>
        public static bool Contains(this string text, string value, StringComparison comparisonType)
        {
            return text.IndexOf(value, comparisonType) >= 0;
        }
    }
}
