using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace WelmeRen.Web.Storage.Data
{
    /// <summary>
    /// The Table of Contents of the new schema (i.e Category/Family/File instead of ObjFamily/Asset)
    /// </summary>
    [XmlRoot("TableOfContents")]
    public class TableOfContents
    {
        /// <summary>
        /// Language of the content.
        /// </summary>
        [XmlAttribute("lang")]
        public string Lang { get; set; }

        /// <summary>
        /// Root categories for this tree.
        /// </summary>
        public List<TOCCategory> Categories
        {
            // Get-only, but XmlSerializer still fills it by adding to the existing list.
            get { return _categories; }
        }
        private List<TOCCategory> _categories = new List<TOCCategory>();


        /// <summary>
        /// Families for this tree.
        /// </summary>
        public List<TOCFamily> Families
        {
            get { return _families; }
        }
        private List<TOCFamily> _families = new List<TOCFamily>();

        /// <summary>
        /// The connector class definition files, these are not part of any other structure.
        /// </summary>
        public List<TOCFile> ConnectorClassFiles
        {
            get { return _connectorClassFiles; }
        }
        private List<TOCFile> _connectorClassFiles = new List<TOCFile>();

        /// <summary>
        /// Trying to get the family from this toc
        /// </summary>
        /// <param name="strFamilyFullPath"></param>
        /// <param name="family"></param>
        /// <returns></returns>
        public bool TryGetFamily(string strFamilyFullPath, out TOCFamily family)
        {
            // SingleOrDefault throws if two families share a full path, ignoring case, rather than
            // returning one of them.
            family = Families.SingleOrDefault(f => f.FullPath.Equals(strFamilyFullPath, StringComparison.OrdinalIgnoreCase));
            return (family != null);
        }

        /// <summary>
        /// Try to get the family by its ID from this TOC. Returns
        /// false if the family ID does not exist in this TOC.
        /// </summary>
        /// <param name="familyId">The ID of the family to find.</param>
        /// <returns></returns>
        public bool TryGetFamily(Guid familyId, out TOCFamily family)
        {
            // Throws when two families share an id; returns false when none match.
            family = Families.SingleOrDefault(tocFam => tocFam.ID == familyId);
            return (family != null);
        }

        /// <summary>
        /// Throws ArgumentException when the id is absent instead of returning null.
        /// </summary>
        public TOCFamily GetFamily(Guid familyId)
        {
            TOCFamily family;
            if (!TryGetFamily(familyId, out family))
            {
                throw new ArgumentException("familyId");
            }
            return family;
        }

        /// <summary>
        /// Built once on first use; families or files added after that are not seen by TryGetFile.
        /// Files with the same path ignoring case replace each other, and the last one wins.
        /// </summary>
        private void CreateFileMap()
        {
            m_fileMap = new Dictionary<string, TOCFile>(StringComparer.OrdinalIgnoreCase);
            Families.ForEach(family => family.Files.ForEach(file => m_fileMap[file.FullPath] = file));
        }
        
        /// <summary>
        /// Trying to get the TOCFile corresponding with server path. The path is
        /// case insensitive.
        /// </summary>
        /// <param name="serverPath"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        internal bool TryGetFile(string serverPath, out TOCFile file)
        {
            // The lock only protects building the map; the lookup after it runs outside the lock
            // once the map exists.
            lock (m_fileMapSyncObject)
            {
                if (m_fileMap == null)
                {
                    CreateFileMap();
                }
            }
            // A null serverPath throws ArgumentNullException from the dictionary.
            return m_fileMap.TryGetValue(serverPath, out file);           
        }

        /// <summary>
        /// Returns the category with the specified name, or null if not found.
        /// When recursive is set to false, the method search only the root level.
        /// </summary>
        /// <param name="categoryName">Category name to find</param>
        /// <param name="recursively"></param>
        /// <returns>The TOCCategory object, or null if not found</returns>
        public TOCCategory GetCategoryByName(string categoryName, bool recursively = false)
        {
            return Categories.GetCategoryByName(categoryName, recursively);
        }

        /// <summary>
        /// Follows the path one level at a time, matching names exactly at each level. For
        /// "Doors//Interior Doors/" the empty parts are dropped, giving two lookups.
        /// </summary>
        public TOCCategory GetCategoryByPath(string categoryPath)
        {
            if (string.IsNullOrEmpty(categoryPath))
                return null;
            var catNames = categoryPath.Split(new char[] {'/'},
                StringSplitOptions.RemoveEmptyEntries);
            if (catNames.Length == 0)
                return null;
            TOCCategory currentCat = null;
            for (var i = 0; i < catNames.Length; ++i)
            {
                if (i == 0)
                {
                    currentCat = GetCategoryByName(catNames[i]);
                }
                else
                {
                    currentCat = currentCat.GetCategoryByName(catNames[i]);
                }

                // Stops at the first missing level, so a partial match returns null rather than
                // the deepest category found.
                if (currentCat == null)
                    return null;
            }

            return currentCat;
        }

        private object m_fileMapSyncObject = new object();
        private Dictionary<string, TOCFile> m_fileMap;

        }

    /// <summary>
    /// General base class to hold the relationship information. The file structure for the 2015 release
    /// is Category > Family > File. This is a pure tree in the sense that files only exist in this tree
    /// through their containing families, and not via any other association. The descriptions below
    /// apply to the <see cref="Path"/> of each object as returned by this tree, and are not necessarily
    /// a convention that should be enforced in all Nitrogen Data APIs.
    /// 
    /// <list type="bullet">
    ///     <item>Example category path: \Doors\Interior Doors</item>
    ///     <item>Example family path: \Doors\Interior Doors\My Door</item>
    ///     <item>Example file path: \Doors\Interior Doors\My Doors\0000000001</item>
    /// </list>
    /// 
    /// The last example is an example of an asset file where the file has no extension due to the 
    /// fact files within the LMV and Thumbnails containers do not have extensions.
    /// </summary>
    [XmlType(TypeName = "Category")]
    public class TOCCategory : TOCItem
    {
        /// <summary>
        /// Unused in this class.
        /// </summary>
        private const string TOC_CATEGORY = "Category";

        public TOCCategory()
        {
        }

        public TOCCategory(string categoryName)
            : base(categoryName)
        {
        }

        /// <summary>
        /// Used by AddFamily and CopyTo; kept as given, with no check against the names of parent
        /// categories.
        /// </summary>
        [XmlAttribute("path")]
        public string Path { get; set; }

        /// <summary>
        /// A collection of this category's direct children.
        /// </summary>
        [XmlElement("Category")]
        public List<TOCCategory> Children
        {
            get { return _children; }
        }
        private List<TOCCategory> _children = new List<TOCCategory>();

        /// <summary>
        /// Returns the category with the specified name, or null if not found.
        /// When recursive is set to false, the method search only this category
        /// level.
        /// </summary>
        /// <param name="categoryName">Category name to find</param>
        /// <param name="recursively"></param>
        /// <returns>The TOCCategory object, or null if not found</returns>
        public TOCCategory GetCategoryByName(string categoryName, bool recursively = false)
        {
            return Children.GetCategoryByName(categoryName, recursively);
        }

        /// <summary>
        /// A collection of direct child families. If this TOC is fully populated, this
        /// will only have items if it is a leaf category.
        /// </summary>
        [XmlIgnore]
        public List<TOCFamily> Families
        {
            get { return _families; }
        }
        private List<TOCFamily> _families = new List<TOCFamily>();

        /// <summary>
        /// Convenience API for adding a family to this category. Automatically sets the appropriate path
        /// on the family and adds it to the <see cref="Families"/> collection.
        /// </summary>
        /// <param name="family"></param>
        public void AddFamily(TOCFamily family)
        {
            // Sets the family's category path from this category's Path at the time of adding;
            // changing Path later does not update families already added.
            _families.Add(family);
            family.CategoryPath = Path;
        }

        /// <summary>
        /// Returns a deep copy of this TOCCategory.
        /// </summary>
        /// <param name="includeChildren">Specify whether you want a shallow or deep clone.</param>
        /// <returns></returns>
        public TOCCategory Clone(bool includeChildren)
        {
            var clone = new TOCCategory();
            CopyTo(clone, includeChildren);
            return clone;
        }

        private void CopyTo(TOCCategory toCat, bool includeChildren)
        {
            CopyTo(toCat);
            toCat.Path = Path;

            if (includeChildren)
            {
                foreach (var child in Children)
                {
                    // Each child is cloned in turn, so the whole subtree is copied, not shared.
                    toCat.Children.Add(child.Clone(true));
                }
            }
        }
    }

    /// <summary>
    /// Represents a single web-enabled file
    /// </summary>
    public class TOCFile : TOCItem
    {
        /// <summary>
        /// The different type of files that can exist within a container.
        /// </summary>
        public enum TOCFileType
        {
            /// <summary>
            /// The lowercase and capitalized names share the same values, so both spellings in XML
            /// map to one value. When written out, the enum prints one name per value, not always
            /// the same one that was read.
            /// </summary>
            Unknown = 0,
            //old type in Manifest.xml
            modelfile = 1,
            familyXML = 2,
            thumbnail = 3,
            dwfpreview = 4,
            localemap = 5,
            //new type in TOC.xml
            ModelFile = 1,
            FamilyXML = 2,
            Thumbnail = 3,
            DwfPreview = 4,
            LocaleMap = 5,
            ConnectorClass = 6
        }

        public TOCFile()
        {
        }

        public TOCFile(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// The type of this file (e.g. data, model, family, etc.)
        /// </summary>
        [XmlAttribute("type")]
        public TOCFileType FileType { get; set; }

        /// <summary>
        /// The optional hash of this file.
        /// </summary>
        [XmlAttribute("hash")]
        public string Hash { get; set; }
        [XmlAttribute("crc")]
        public string Crc { get; set; }
        [XmlAttribute("creationDate")]
        public DateTime CreationDate { get; set; }
        [XmlAttribute("lastModifiedDate")]
        public DateTime LastModifiedDate { get; set; }
        /// <summary>
        /// Written as a plain attribute with no unit checks; a zero is indistinguishable from
        /// unset.
        /// </summary>
        [XmlAttribute("size")]
        public long Size { get; set; }
    }

    [XmlType(TypeName = "Family")]
    public class TOCFamily : TOCItem
    {
        public TOCFamily()
        {
        }

        public TOCFamily(string familyName)
            : base(familyName)
        {
        }

        /// <summary>
        /// Default Guid.Empty when the attribute is missing; several such families make the Guid
        /// lookups above throw.
        /// </summary>
        [XmlAttribute]
        public Guid ID { get; set; }

        /// <summary>
        /// The relative path of the parent category. This exists to facilitate
        /// a denormalized family list. Parent paths should be relative from content root and not
        /// have a leading slash (e.g. Doors/Interior Doors)
        /// </summary>
        [XmlAttribute("categoryPath")]
        public string CategoryPath { get; set; }

        [XmlAttribute("component")]
        public string ComponentFileName { get; set; }

        [XmlElement("File")]
        public List<TOCFile> Files
        {
            get { return _files; }
        }
        private List<TOCFile> _files = new List<TOCFile>();

        [XmlAttribute("creationDate")]
        public DateTime CreationDate { get; set; }
        [XmlAttribute("lastModifiedDate")]
        public DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// Specific indicator for whether or not this Family has been
        /// marked as an Asset Chain. An Asset Chain is a special Family
        /// which contains LMV wrapper files and supporting thumbnail and
        /// preview files.
        /// </summary>
        [XmlIgnore]
        public bool IsAssetChain
        {
            // Reads and sets only the AssetChain bit, so other flags are kept.
            get { return (Flags & TOCFlags.AssetChain) == TOCFlags.AssetChain; }
            set
            {
                if (value)
                {
                    Flags |= TOCFlags.AssetChain;
                }
                else
                {
                    Flags &= ~TOCFlags.AssetChain;
                }
            }
        }
    }

    /// <summary>
    /// Shared name search for the root and child lists of categories.
    /// </summary>
    static class ExtensionMethods
    {
        public static TOCCategory GetCategoryByName(this IEnumerable<TOCCategory> categories, string categoryName, bool recursively = false)
        {
            // Matches names with exact, case-sensitive comparison, unlike the family and file
            // lookups. Throws if two siblings share a name.
            var category = categories.SingleOrDefault(cat => cat.Name.Equals(categoryName));
            if (category != null)
            {
                return category;
            }
            // Searches depth first, so a match in an earlier subtree wins over a deeper one found
            // later.
            if (recursively)
            {
                foreach (var cat in categories)
                {
                    category = cat.GetCategoryByName(categoryName, recursively);
                    if (category != null)
                        return category;
                }
            }
            return null;
        }
    }
}
