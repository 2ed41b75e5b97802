using System;
using System.Globalization;

namespace WelmeRen.Core.AssetVariant.Utilities
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// The value as text in the invariant culture; null gives an empty string.
        /// </summary>
        public static string ToStringInvariantCulture(this object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
