using System;
using System.IO;

namespace WelmeRen.Core.Misc
{
    public static class LocaleDefinitionManager
    {
        /// <summary>The language the suite's own texts are written in.</summary>
        public const string NeutralLanguage = "en-US";

        /// <summary>
        /// A language is supported when it is the neutral language or its satellite resources
        /// are installed next to the suite's assemblies.
        /// </summary>
        public static bool IsLanguageSupported(string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName))
            {
                return false;
            }
            if (string.Equals(cultureName, NeutralLanguage, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string directory = Path.GetDirectoryName(typeof(LocaleDefinitionManager).Assembly.Location);
            return Directory.Exists(Path.Combine(directory, cultureName));
        }
    }
}
