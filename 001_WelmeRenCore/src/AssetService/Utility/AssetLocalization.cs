using System;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Utils;

namespace WelmeRen.Core.AssetService.Utility
{
    /// <summary>
    /// Utilities to parse localized files
    /// </summary>
    public static class AssetLocalization
    {
        const string LOCALEMAP_FILENAME_PREFIX = "LocaleMap.";
        const string LOCALEMAP_FILE_NAME = LOCALEMAP_FILENAME_PREFIX + "xml";
        const string CATEGORYINFO_FILENAME_PREFIX = "categories.";
        private static Web.Storage.Data.TableOfContents s_categoriesInfo;

        /// <summary>
        /// Prepare file set for later fast processing
        /// </summary>
        static AssetLocalization()
        {
            // Category names come from one table file per UI culture, read once; with no file for
            // the culture, categories keep their own names.
            string filePath = Path.Combine(AssetDataService.SystemAssetDirectory, CATEGORYINFO_FILENAME_PREFIX + AssetConfiguration.UiCulture.Name + ".xml");
            if (File.Exists(filePath))
            {
                s_categoriesInfo = SafelyParseFile<Web.Storage.Data.TableOfContents>(filePath);
            }
        }

        #region Apply Localized Content

        /// <summary>
        /// Apply localized display name for category or localized title for family
        /// </summary>
        /// <param name="assetInfo">Category or Family</param>
        internal static void ApplyLocalizedValues(this AssetInfo assetInfo)
        {
			ApplyLocalizedValues(assetInfo, AssetConfiguration.UiCulture.Name);
        }

        /// <summary>
        /// Gets localized values from xml file based on the languageName
        /// </summary>
        /// <param name="assetInfo">Category or Family</param>
        /// <param name="languageName">Name of the culture, e.g. "en-US"</param>
        public static void ApplyLocalizedValues(this AssetInfo assetInfo, string languageName)
        {
            AssetLocaleInfo localeInfo = null;
            // Categories take names from the shared culture table, which ignores languageName;
            // families read locale files from their own folder.
            if (assetInfo is Category)
            {
                localeInfo = BuildCategoryLocaleInfo(assetInfo);
            }
            else if (assetInfo is Family)
            {
                localeInfo = BuildFamilyLocaleInfo(assetInfo, languageName);
            }
            // Without localized data the existing LocaleInfo is left as it was.
            if (localeInfo != null)
            {
                assetInfo.LocaleInfo = localeInfo;
            }
        }
        #endregion


        #region Internal Helper Functions

        private static FileInfo FindLocaleMapFile(AssetInfo assetInfo, string languageCode)
        {
            if (!Directory.Exists(assetInfo.DirectoryPath))
            {
                return null;
            }

            try
            {
                var directory = new DirectoryInfo(assetInfo.DirectoryPath);
                FileInfo localeMapFile = null;
                var localeFileName = LOCALEMAP_FILE_NAME;
                var languageFileName = LOCALEMAP_FILENAME_PREFIX + languageCode + ".xml";

                // 1st try to find LocaleMap.xml in the language code sub directory (e.g. en-US\LocaleMap.xml)
                var localeDir = directory.GetDirectories(languageCode).FirstOrDefault();
                if (localeDir != null)
                {
                    localeMapFile = localeDir.GetFiles(localeFileName).FirstOrDefault();
                }

                // 2nd try to find LocaleMap.<language code>.xml. Keep for backwards compatibility
                if (localeMapFile == null)
                {
                    localeMapFile = directory.GetFiles(languageFileName).FirstOrDefault();
                }

                // 3rd in case no language code has been found, try to find LocaleMap.xml for any language
                if (localeMapFile == null)
                {
                    localeMapFile = directory.GetFiles(localeFileName).FirstOrDefault();
                }

                return localeMapFile;
            }
            catch (PathTooLongException)
            {
                return null;
            }
        }

        private static AssetLocaleInfo BuildCategoryLocaleInfo(AssetInfo assetInfo)
        {
            if (s_categoriesInfo == null)
            {
                return null;
            }

            var tocCategory = s_categoriesInfo.GetCategoryByName(assetInfo.Name, true);
            if (tocCategory != null)
            {
                // Currently only support categories business title localization.
                return new AssetLocaleInfo { DisplayName = tocCategory.DisplayName };
            }

            return null;
        }

        private static AssetLocaleInfo BuildFamilyLocaleInfo(AssetInfo assetInfo, string languageName)
        {
            FileInfo localeMapFile = FindLocaleMapFile(assetInfo, languageName );
            return localeMapFile == null
                       ? null
                       : SafelyParseFile<AssetLocaleInfo>(localeMapFile.FullName);                       
        }

        /// <summary>
        /// Any parse failure gives default(T), null for these reference types, so a bad locale file
        /// only means no localization.
        /// </summary>
        private static T SafelyParseFile<T>(string filePath)
        {
            try
            {
                return SerializableUtil.Load<T>(filePath);
            }
            catch (Exception)
            {                
                // Localization file might be corrupted, but don't raise exception,just return null 
            }
            return default(T);
        }

        #endregion

    }
}
