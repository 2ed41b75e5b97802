/*
 * Loads and saves the ActiveVariants object as an XML file. The overloads without a path use a
 * fixed file name inside the application data folder and make sure that folder exists first.
 * Loading returns null for a missing file or for a document whose root element is not
 * ActiveVariants.
 */
using System.IO;
using System.Xml;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using  WelmeRen.Core.Misc;
using WelmeRen.Utils;

namespace WelmeRen.Core.AssetService.Utility
{
    internal static class ActiveAssetsSerializer
    {
        private const string ActiveVariantsXmlFileName = "ActiveVariants.xml";

        static string GetActiveVariantsFilePath()
        {
            // The folder is created even when the path is only used for loading.
            PathUtilities.EnsureDirectoryExists(FactoryCoreSettings.FactorySuiteAppDataPath);
            var activeVariantsFilePath = Path.Combine(FactoryCoreSettings.FactorySuiteAppDataPath,
                ActiveVariantsXmlFileName);
            return activeVariantsFilePath;
        }

        internal static ActiveVariants LoadActiveVariantsFromXml()
        {
            return LoadActiveVariantsFromXml(GetActiveVariantsFilePath());
        }

        internal static ActiveVariants LoadActiveVariantsFromXml(string xmlFilePath)
        {
            // A missing file gives null instead of an exception.
            if (!File.Exists(xmlFilePath))
            {
                return null;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFilePath);

            // Any other root element name gives null. A malformed file makes XmlDocument.Load
            // throw.
            if (xmlDoc.DocumentElement.LocalName != "ActiveVariants")
            {
                return null;
            }

            return SerializableUtil.Load<ActiveVariants>(new XmlNodeReader(xmlDoc));
        }

        internal static void SaveActiveVariantsToXml(this ActiveVariants assets)
        {
            SaveActiveVariantsToXml(assets, GetActiveVariantsFilePath());
        }

        internal static void SaveActiveVariantsToXml(this ActiveVariants assets, string saveToPath)
        {
            assets.Save(saveToPath, SerializableUtil.XmlSettings.StandardDataSaveSettings);
        }
    }
}
