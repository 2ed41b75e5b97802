using System.IO;
using WelmeRen.Core.Data;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Loads a Family from its Family.xml through the data serializer FamilySerializer&lt;Family&gt;,
    /// and records where it was read from.
    /// </summary>
    public static class FamilySerializer
    {
        public static bool IsFamilyDirectory(string directory)
        {
            return File.Exists(Path.Combine(directory, Family.FamilyXmlFileName));
        }

        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public static Family LoadFromFamilyXml(string familyXmlFilePath)
        {
            if (!File.Exists(familyXmlFilePath))
                return null;

            var family = new FamilySerializer<Family>().Load(familyXmlFilePath);
            family.FilePath = familyXmlFilePath;
            family.DirectoryPath = Path.GetDirectoryName(familyXmlFilePath);
            family.TimeLastModifiedUtc = File.GetLastWriteTimeUtc(familyXmlFilePath);
            return family;
        }

        public static Family CreateFromDirectory(string directory)
        {
            return LoadFromFamilyXml(Path.Combine(directory, Family.FamilyXmlFileName));
        }
    }
}
