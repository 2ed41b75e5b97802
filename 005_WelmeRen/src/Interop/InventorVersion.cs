/*
 * Maps values of EInventorVersion to two strings, a registry version key and a release name, using
 * lookup tables filled once in the static constructor. Both getters return an empty string for any
 * enum value with no entry. The "current" methods are fixed to Inventor24, so supporting a newer
 * version means adding a row to each table and changing those two calls.
 */
using System.Collections.Generic;

namespace WelmeRen.Interop
{
    public static class InventorVersion
    {
        /// <summary>
        /// Registry version strings keyed by version, read within this class only through
        /// GetRegistryVersion.
        /// </summary>
        private static Dictionary<EInventorVersion, string> eVersionToRegistryVersion;
        /// <summary>
        /// Release names keyed by version, read within this class only through GetReleaseYear.
        /// </summary>
        private static Dictionary<EInventorVersion, string> eVersionToReleaseYear;

        /// <summary>
        /// Runs before any member is first used, so both tables are full before a getter reads
        /// them. Add throws on a duplicate key, which would make type initialization fail.
        /// </summary>
        static InventorVersion()
        {
            eVersionToRegistryVersion = new Dictionary<EInventorVersion, string>();
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor15, "RegistryVersion15.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor16, "RegistryVersion16.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor17, "RegistryVersion17.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor18, "RegistryVersion18.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor19, "RegistryVersion19.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor20, "RegistryVersion20.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor21, "RegistryVersion21.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor22, "RegistryVersion22.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor23, "RegistryVersion23.0");
            eVersionToRegistryVersion.Add(EInventorVersion.Inventor24, "RegistryVersion24.0");

            eVersionToReleaseYear = new Dictionary<EInventorVersion, string>();
            eVersionToReleaseYear.Add(EInventorVersion.Inventor15, "Inventor 2011");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor16, "Inventor 2012");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor17, "Inventor 2013");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor18, "Inventor 2014");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor19, "Inventor 2015");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor20, "Inventor 2016");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor21, "Inventor 2017");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor22, "Inventor 2018");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor23, "Inventor 2019");
            eVersionToReleaseYear.Add(EInventorVersion.Inventor24, "Inventor 2020");
        }

        public static string GetRegistryVersion(EInventorVersion eVersion)
        {
            // The ContainsKey check avoids the KeyNotFoundException the indexer would throw for an
            // unmapped value, and callers get string.Empty instead, which they must treat as
            // unknown.
            if (eVersionToRegistryVersion.ContainsKey(eVersion))
            {
                return eVersionToRegistryVersion[eVersion];
            }
            return string.Empty;
        }

        public static string GetCurrentRegistryVersion()
        {
            return GetRegistryVersion(EInventorVersion.Inventor24);
        }

        public static string GetReleaseYear(EInventorVersion eVersion)
        {
            if (eVersionToReleaseYear.ContainsKey(eVersion))
            {
                return eVersionToReleaseYear[eVersion];
            }
            return string.Empty;
        }

        public static string GetCurrentReleaseYear()
        {
            return GetReleaseYear(EInventorVersion.Inventor24);
        }
    }
}
