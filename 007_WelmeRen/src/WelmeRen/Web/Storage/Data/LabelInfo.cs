/*
 * Describes a content label that is read from and written to XML with XmlSerializer. It holds the
 * label text, folder id, active flag, list file id and hash, and the client version the label
 * supports. The enum version is stored as its name in a string element. IsEmpty and the shared
 * Empty instance let callers test for a missing label.
 */
using System;
using System.Xml.Serialization;

namespace WelmeRen.Web.Storage.Data
{
    public class LabelInfo
    {
        public class TocFile
        {
            [XmlAttribute]
            private string Lang { get; set; }
            private string FileId { get; set ; }
            private string Hash { get; set; }
        }

        #region XmlProperty
        [XmlIgnore]
        public string VersionFile { get; set; }
        public string Label { get; set; }
        public string FolderId { get; set; }
        public bool Active { get; set; }
        public bool IsEmpty { get { return string.IsNullOrEmpty(Label); } }

        [XmlIgnore]
        public StorageEnums.ClientVersion SupportedClientVersion { get; set; }
        [XmlElement("SupportedClientVersion")]
        public string SupportedClientVersionString
        {
            get
            {
                return SupportedClientVersion.ToString();
            }

            set
            {
                try
                {
                    // Parsing is exact and case-sensitive. Any string that is not a member name,
                    // including null or empty, makes Enum.Parse throw an ArgumentException. The
                    // value then falls back to Unknown instead of failing deserialization.
                    SupportedClientVersion = (StorageEnums.ClientVersion)Enum.Parse(typeof(StorageEnums.ClientVersion), value);
                }
                catch (ArgumentException)
                {
                    SupportedClientVersion = StorageEnums.ClientVersion.Unknown;
                }
            }
        }

        public string ListXmlFileId { get; set; }
        public string ListXmlHash { get; set; }
        public TocFile[] TocFiles { get; set; }

        #endregion XmlProperty
        

        public static LabelInfo Empty = new LabelInfo { Label = string.Empty };
    }
}
