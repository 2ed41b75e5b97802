/*
 * Holds an asset's identity, names, flags and locale data for XmlSerializer, which writes only Id,
 * Flags (as an integer), Name and DisplayName. Paths, adapter, source and locale info exist only
 * at runtime. DisplayName resolves through LocaleInfo when one is attached, and both copy paths
 * and Equals read that resolved value.
 */
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.Misc;
using WelmeRen.Utils.Misc;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    public class AssetInfo
    {
        public AssetInfo()
        {  
        }

        /// <summary>
        /// Copies only Name, Id and DisplayName. DisplayName is read through the getter, so a
        /// localized name becomes this object's plain stored name.
        /// </summary>
        internal AssetInfo(AssetInfo copyFrom)
        {
            Name = copyFrom.Name;
            Id = copyFrom.Id;
            DisplayName = copyFrom.DisplayName;
        }

        [XmlAttribute("ID")]
        public Guid Id { get; set; }

        [XmlIgnore]
        public AssetFlags Flags { get; set; }

        /// <summary>
        /// Integer mirror of Flags used for serialization. Because of DefaultValue(0),
        /// XmlSerializer omits the attribute when no flag is set.
        /// </summary>
        [XmlAttribute("Flags")]
        [DefaultValue(0)]
        public int NumericFlags
        {
            get { return (int)Flags; }
            set { Flags = (AssetFlags)value; }
        }

        [XmlElement]
        public string Name { get; set; }

        private string m_displayName;

        [XmlElement]
        public string DisplayName
        {
            // A non-null LocaleInfo always wins, so a value passed to the setter is only returned
            // while LocaleInfo is null.
            get
            {
                if (LocaleInfo != null)
                {
                    return LocaleInfo.DisplayName;
                }

                return m_displayName;
            }
            set
            {
                m_displayName = value;
            }
        }

        [XmlIgnore]
        public virtual string FilePath { get; set; }

        [XmlIgnore]
        public virtual string DirectoryPath { get; set; }
        
        [XmlIgnore]
        public AssetDataAdapter DataAdapter { get; set; }
        
        [XmlIgnore]
        public AssetDataSource DataSource { get; set; }
        
        [XmlIgnore]
        public AssetLocaleInfo LocaleInfo { get; set; }

        /// <summary>
        /// Determines if the asset paths are valid
        /// </summary>
        /// <returns></returns>
        public virtual bool IsPathValid()
        {
            return (PathUtilities.IsPathValid(this.DirectoryPath)
                && PathUtilities.IsPathValid(this.FilePath));
        }

        public string GetParameterLocalizedName(string paramName)
        {
            if (LocaleInfo != null && LocaleInfo.Parameters!=null)
            {
                var dispName = LocaleInfo.Parameters.GetDisplayName(paramName);
                if (dispName != null)
                {
                    return dispName;
                }
            }
            return paramName;
        }
        
        /// <summary>
        /// Copies everything except DataAdapter and DataSource. LocaleInfo and the resolved
        /// DisplayName are both assigned, so this object reads the same name as other.
        /// </summary>
        public void CopyDataFrom(AssetInfo other)
        {
            Id = other.Id;
            Name = other.Name;
            DisplayName = other.DisplayName;
            NumericFlags = other.NumericFlags;
            FilePath = other.FilePath;
            DirectoryPath = other.DirectoryPath;
            LocaleInfo = other.LocaleInfo;
        }

        /// <summary>
        /// Determines if two assets are equal by comparing IDs, 
        /// flags and display names.
        /// </summary>
        /// <param name="other"></param>
        public bool Equals(AssetInfo other)
        {
            // This overload does not override Object.Equals, so hash lookups and default
            // collection equality still compare references.
            string[] propNames= new [] { "Id", "NumericFlags", "DisplayName" };

            return TestExtensions.ObjectPropertiesEqual(this, other, propNames);
        }
    }
}
