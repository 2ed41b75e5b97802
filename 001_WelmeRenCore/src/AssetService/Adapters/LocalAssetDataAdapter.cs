/*
 * Keeps an asset hierarchy of categories and families in step with a directory tree on local disk,
 * starting at the root path given to the constructor. BuildHierarchy creates the root category and
 * fills it with _BuildHierarchyFromLocal. Later operations change the disk first and then patch
 * the in-memory tree with the Add/Remove calls that take true. When a category's contents change
 * on disk, it is refilled by calling _BuildHierarchyFromLocal again on that directory.
 */
using System;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Misc;
using WelmeRen.Web.Storage.IO;

namespace WelmeRen.Core.AssetService.Adapters
{
    /// <summary>
    /// Provide methods to build the asset hierarchy by scanning local disk directories.
    /// </summary>
    public class LocalAssetDataAdapter : AssetDataAdapter
    {
        /// <summary>
        /// Root directory for the whole hierarchy. It is set only in the constructor, returned by
        /// RootPath, and is the starting point of every BuildHierarchy scan.
        /// </summary>
        private string m_assetRootPath;

        /// <summary>
        /// Construct LocalAssetDataAdapter instance by local directory path.
        /// </summary>
        public LocalAssetDataAdapter(string path)
        {
            m_assetRootPath = path;
        }

        /// <summary>
        /// Get top level directory
        /// </summary>
        public override string RootPath
        {
            get { return m_assetRootPath; }
        }

        /// <summary>
        /// Build a hierarchy tree graph by scanning directories (including both Category and Family).
        /// Returns null if an argument exception occurs.
        /// </summary>
        public override Category BuildHierarchy(AssetDataSource dataSource = null)
        {
            try
            {
                // Assigned before the scan, so it stays set even when the scan throws and null is
                // returned.
                AssetDataSource = dataSource;
                var rootCategory = new Category(this, dataSource);
                _BuildHierarchyFromLocal(m_assetRootPath, rootCategory);
                return rootCategory;
            }
            catch (ArgumentException)
            {
            }
            // Reached only after an ArgumentException. Any other exception from the scan
            // propagates to the caller.
            return null;
        }

        /// <summary>
        /// Locate family directory and insert new family data into current catagory structure graph.
        /// </summary>
        public override void UpdateHierarchy(Category rootCategory, string targetCategoryPath, Family newFamily)
        {
            // targetCategoryPath must begin with the root category's directory path. For example,
            // root "C:\Assets" and target "C:\Assets\Doors\Wood\" give "\Doors\Wood\", which the
            // Trim turns into "Doors\Wood". A target shorter than the root path makes Substring
            // throw.
            string subPath = targetCategoryPath.Substring(rootCategory.DirectoryPath.Length);
            subPath = subPath.Trim(Path.DirectorySeparatorChar);
            // An empty remainder means the target is the root category itself.
            if (subPath.Length == 0)
            {
                rootCategory.AddFamily(newFamily, true);
                return;
            }

            // "Doors\Wood" becomes ["Doors", "Wood"], and the loop walks down the tree one name
            // per level.
            string[] categoryNames = subPath.Split(Path.DirectorySeparatorChar);
            Category currentCategory = rootCategory;
            for (int i = 0; i < categoryNames.Length; i++)
            {
                // Names are matched ignoring case. SingleOrDefault throws if two subcategories
                // match the same name.
                Category localDirCategory = currentCategory.Subcategories.SingleOrDefault((category) =>
                    categoryNames[i].Equals(category.Name, StringComparison.OrdinalIgnoreCase));
                // For a level that is not yet in the tree, its directory is scanned into a new
                // category and attached, and the loop stops. Anything deeper is whatever that scan
                // finds on disk.
                if (localDirCategory == null)
                {
                    Category newFolderCategory = new Category {DataSource = rootCategory.DataSource, DataAdapter = this};

                    string directoryPath = Path.Combine(currentCategory.DirectoryPath, categoryNames[i]);
                    _BuildHierarchyFromLocal(directoryPath, newFolderCategory);
                    currentCategory.AddCategory(newFolderCategory, true);
                    break;
                }
                else
                {
                    // Only the final path element receives the family; earlier elements are just
                    // descended through.
                    if (i == categoryNames.Length - 1)
                    {
                        localDirCategory.AddFamily(newFamily, true);
                    }
                    currentCategory = localDirCategory;
                }
            }
        }

        public override string GetFamilyLocalPath(Family family)
        {
            if (family == null) throw new ArgumentNullException("family");
            // A family's local path is its directory joined with its Component value.
            return Path.Combine(family.DirectoryPath, family.Component);
        }

        public override Category CreateCategory(string categoryName, Category parentCategory)
        {
            // If the parent directory is missing, no directory is created and null is returned.
            if (!(Directory.Exists(parentCategory.DirectoryPath)))
            {
                return null;
            }
            string categoryPath = Path.Combine(parentCategory.DirectoryPath, categoryName);
            // CreateDirectory does nothing if the directory already exists, so the scan below
            // picks up any content that is already there.
            Directory.CreateDirectory(categoryPath);
            // The new category belongs to its parent's data source, as categories created in
            // UpdateHierarchy do.
            Category newCategory = new Category(this, parentCategory.DataSource);

            _BuildHierarchyFromLocal(categoryPath, newCategory);
            parentCategory.AddCategory(newCategory, true);
            return newCategory;
        }

        public override bool DeleteCategory(Category category)
        {
            // The tree is changed only when the directory delete succeeds. A category with no
            // parent is deleted from disk only.
            bool isDeleted = FileUtil.DeleteDirectory(category.DirectoryPath, false, true);
            if (isDeleted)
            {
                var parentCategory = category.ParentCategory;
                if (parentCategory != null)
                {
                    parentCategory.RemoveCategory(category, true);
                }
            }
            return isDeleted;
        }

        public override bool RenameCategory(Category category, string newName)
        {
            var currentPath = category.DirectoryPath;
            var pathInfo = new DirectoryInfo(currentPath);
            // The destination is a sibling of the current directory, named newName.
            var destinationPath = Path.Combine(pathInfo.Parent.FullName, newName);
            Directory.Move(currentPath, destinationPath);
            // After the move the category's contents are cleared and rescanned from the new path,
            // so the paths of its children match the new location.
            category.RemoveAllFamilies(true);
            category.RemoveAllSubCategories(true);
            _BuildHierarchyFromLocal(destinationPath, category);
            // Always returns true; a failed move throws from Directory.Move instead.
            return true;
        }

        public override Family PublishFamily(string familyName, string localDirectory, string parentCategoryPath, PublishOptions options,
              PublishProcessArg arg)
        {
            string destinationPath = Path.Combine(parentCategoryPath, familyName);
            Family destinationFamily = null;
            // A family is read from the copied directory only when the copy succeeds; otherwise
            // null is returned.
            if (FileUtil.CopyDirectory(localDirectory, destinationPath, true))
            {
                destinationFamily = FamilySerializer.CreateFromDirectory(destinationPath);
            }
            // Progress moves forward one step whether or not the copy succeeded.
            arg.StepForwardProgress();
            return destinationFamily;
        }

        public override bool RepublishFamily(Family family, string localDirectory, PublishOptions options,
            PublishProcessArg arg)
        {
            var familyDir = family.DirectoryPath;
            bool ret = FileUtil.CopyDirectory(localDirectory, familyDir, true);
            // The family is reloaded from its XML file even if the copy failed, and the in-memory
            // object takes the loaded data. The copy's result is what the method returns.
            var familyOnDisk = FamilySerializer.LoadFromFamilyXml(family.FilePath);
            if (familyOnDisk != null)
                family.CopyDataFrom(familyOnDisk);
            arg.StepForwardProgress();
            return ret;
        }

        public override bool DeleteFamily(Family family)
        {
            // Same order as DeleteCategory: delete on disk first, then detach from the parent
            // category only on success.
            bool isDeleted = FileUtil.DeleteDirectory(family.DirectoryPath, false, true);
            if (isDeleted)
            {
                var parentCategory = family.Category;
                if (parentCategory != null)
                {
                    parentCategory.RemoveFamily(family, true);
                }
            }
            return isDeleted;
        }
    }
}
