/*
 * Converts between FactoryVersion values and the short version strings used in settings paths.
 * Named members carry a "V_" prefix, which is removed when formatting and added back when parsing.
 */
using System;

namespace WelmeRen.Core.Main
{
    public static class FactoryVersionExtentions
    {
        /// <summary>
        /// Unknown is returned under its full enum name; every other value has its first two
        /// characters removed.
        /// </summary>
        public static string ToPropertyString(this FactoryVersion productVersion)
        {
            string version = productVersion.ToString();
            if (productVersion == FactoryVersion.Unknown)
            {
                return version;
            }

            // For example, a member named V_X yields "X".
            return  version.Substring(2);
        }


        /// <summary>
        /// Returns Unknown for null, an empty string, Unknown's own name, or any text that names no
        /// member once "V_" is put in front of it.
        /// </summary>
        public static FactoryVersion ToFactoryVersion(this string versionName)
        {
            if (String.IsNullOrEmpty(versionName) ||
                ToPropertyString(FactoryVersion.Unknown).Equals(versionName, StringComparison.OrdinalIgnoreCase))
            {
                return FactoryVersion.Unknown;
            }

            FactoryVersion factoryVersion;
            // Parsing ignores case, so "x" and "X" both map to the member V_X.
            var succeded = Enum.TryParse("V_" + versionName, true, out factoryVersion);
            if (succeded)
            {
                return factoryVersion;
            }
            return FactoryVersion.Unknown;
        }
    }
}
