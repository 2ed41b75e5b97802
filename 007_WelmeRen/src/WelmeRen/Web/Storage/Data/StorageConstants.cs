/*
 * Shared file names, folder names, header names and user ids for storage code; names ending in
 * TEM_NAME or TEM_FILENAME are string.Format templates with one {0} slot.
 */
using System;
using ConsumerHelpers.Storage.Response.XML;

namespace WelmeRen.Web.Storage.Data
{
    public static class StorageConstants
    {
        public const string RootPath = "/";

        /// <summary>
        /// Each is formatted with one argument; for example, LOCALMAP_TEM_NAME with en-US gives
        /// LocaleMap.en-US.xml.
        /// </summary>
        public const string INDEX_TEM_NAME = "index.{0}";
        public const string CATEGORY_TEM_NAME = "categories.{0}.xml";
        public const string LOCALMAP_TEM_NAME = "LocaleMap.{0}.xml";

        public const string INDEX_NAME = "index";
        public const string CATEGORY_NAME = "categories.xml";

        public const string FAMILY_XML = "family.xml";

        public const string LOCALMAP_NAME = "LocaleMap.xml";

        public const string PUBLIC_FOLDER = "public";

        public const string PUBLIC_PARENT_FOLDER = "/public/";

        public const string DEFAULT_LANGUAGE = "en-US";

        public const string LIST_FILE_NAME = "list.xml";

        /// <summary>
        /// TOC_TEM_FILENAME with en-US gives toc.en-US.xml, which starts with TOC_FILENAMEBASE.
        /// </summary>
        public const string TOC_FILENAMEBASE = "toc.";
        public const string TOC_SUB_FILENAMEBASE = "toc-sub.";
        public const string TOC_TEM_FILENAME = "toc.{0}.xml";

        public const string ASSETS_FOLDER_NAME = "Assets";

        #region Header and parameter names

        public const string X_ADS_MODIFIEDTIME = @"x-ads-modifiedtime";

        public const string X_ADS_META_PREFIX = @"x-ads-meta-";

        /// <summary>
        /// Built at compile time from the prefix, giving x-ads-meta-crc.
        /// </summary>
        public const string X_ADS_META_CRC = X_ADS_META_PREFIX + @"crc";

        public const string X_ADS_META_SUBSCRIPTIONONLY = X_ADS_META_PREFIX + @"subscriptiononly";

        public const string CONNECTOR_CLASSES_FOLDER_NAME = "ConnectorClasses";

        public const string CONTENT_LENGTH = "Content-Length";

        /// <summary>
        /// One user id per Nitrogen environment, picked by the suffix of the name.
        /// </summary>
        public const string FactorySpaceUserId_N2Staging = "201006012334133";
        public const string FactorySpaceUserId_N2Production = "200809200517968";
        #endregion
    }

    /// <summary>
    /// Bit flags; SubscriptionOnly and AssetChain together are 3.
    /// </summary>
    [Flags]
    public enum TOCFlags
    {
        None = 0,
        SubscriptionOnly = 1,
        AssetChain = 2,
    }
}
