/*
 * Keeps a tree of asset categories, each holding its own families and child categories, with links
 * back up to the parent, and answers lookups over the whole subtree. Every add or remove passes
 * through a private helper that changes the list, sets or clears the back link, and reports
 * whether anything changed. The public wrappers send a messenger notice only when the helper
 * reports a change. The batch methods send one plural notice carrying just the items that actually
 * changed. Merge and unmerge walk two trees side by side, pairing child categories by name without
 * regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class Category : AssetInfo
    {
        /// <summary>
        /// Direct families only; descendants' families are reached through AllContainingFamilies.
        /// </summary>
        private ThreadSafeList<Family> m_families = new ThreadSafeList<Family>();

        public Category()
        {
        }

        //Create category by asset data adapter
        public Category(AssetDataAdapter adapter, AssetDataSource dataSource = null)
        {
            // Both values are stored as given, and DataSource may stay null.
            DataAdapter = adapter;
            DataSource  = dataSource;
        }

        // Copy Constructor
        internal Category(Category copyFrom) : base(copyFrom)
        {
        }

        /// <summary>
        /// Direct child categories; each one's ParentCategory points back here while it is in this
        /// list.
        /// </summary>
        private ThreadSafeList<Category> m_categories = new ThreadSafeList<Category>();

        internal Category ParentCategory { get; set; }

        public IEnumerable<Family> Families => m_families;

        /// <summary>
        /// Builds a fresh collection on each call: this category's own families first, then the
        /// families of every descendant in the order AllContainingCategories yields them.
        /// </summary>
        public FamilyCollection AllContainingFamilies
        {
            get
            {
                var families = new FamilyCollection(m_families);
                foreach (var category in AllContainingCategories)
                {
                    families.AddRange(category.Families);
                }

                return families;
            }
        }

        public IEnumerable<Category> Subcategories => m_categories;

        /// <summary>
        /// Direct children come first, then each child's own descendants in turn. For example, if A
        /// has children B and C and B has child D, A yields [B, C, D].
        /// </summary>
        private IEnumerable<Category> AllContainingCategories
        {
            get
            {
                var subCategories = new List<Category>(m_categories);

                foreach (var category in Subcategories)
                {
                    subCategories.AddRange(category.AllContainingCategories);
                }

                return subCategories;
            }
        }

        public bool HasDirectFamily => m_families.Any();

        /// <summary>
        /// Duplicates are detected by Id, so a second family object with the same Id is refused.
        /// The family's Category is repointed to this category even if another category still lists
        /// it.
        /// </summary>
        bool _AddFamily(Family family)
        {
            if (m_families.Any(f => f.Id == family.Id))
                return false;

            m_families.Add(family);
            family.Category = this;
            return true;
        }

        public void AddFamily(Family family, bool notifyColleagues)
        {
            if (_AddFamily(family))
            {
                if (notifyColleagues)
                    FactoryCore.Messenger.NotifyColleagues("FamilyAdded", null, family, this);
            }
        }

        public void AddFamilies(IEnumerable<Family> families, bool notifyColleagues)
        {
            var added = new List<Family>();

            foreach (Family family in families)
            {
                if (_AddFamily(family))
                {
                    added.Add(family);
                }
            }

            // The notice is skipped when every family was already present, so listeners never get
            // an empty list.
            if (notifyColleagues && added.Any())
            {
                FactoryCore.Messenger.NotifyColleagues("FamiliesAdded", null, added, this);
            }
        }

        public void RemoveFamily(Family family, bool notifyColleague)
        {
            if (_RemoveFamily(family))
            {
                if (notifyColleague)
                    FactoryCore.Messenger.NotifyColleagues("FamilyRemoved", null, family, this);
            }
        }

        /// <summary>
        /// Matches with Contains rather than by Id, unlike _AddFamily, so removal needs an element
        /// the list treats as equal.
        /// </summary>
        bool _RemoveFamily(Family family)
        {
            if (!m_families.Contains(family))
                return false;

            m_families.Remove(family);
            family.Category = null;

            return true;
        }

        public void RemoveFamilies(IEnumerable<Family> families, bool notifyColleague)
        {
            var removed = new List<Family>();

            foreach (Family family in families)
            {
                if (_RemoveFamily(family))
                {
                    removed.Add(family);
                }
            }

            if (notifyColleague && removed.Any())
            {
                FactoryCore.Messenger.NotifyColleagues("FamiliesRemoved", null, removed, this);
            }
        }

        public void RemoveAllFamilies(bool notifyColleagues)
        {
            // The list is copied first because removing families while enumerating the live list
            // would change it mid-loop.
            RemoveFamilies(Families.ToList(), notifyColleagues);
        }

        public override bool IsPathValid()
        {
            if (!base.IsPathValid())
            {
                // The bad path is recorded on the data source reached through DataAdapter, not
                // through DataSource. This call therefore needs a non-null adapter.
                DataAdapter.AssetDataSource.InvalidAssetPaths.Add(DirectoryPath);
                return false;
            }

            return true;
        }

        bool _AddCategory(Category category)
        {
            // Duplicate children are detected with Contains rather than by Id or name.
            if (m_categories.Contains(category))
                return false;

            m_categories.Add(category);
            category.ParentCategory = this;

            return true;
        }

        public void AddCategory(Category category, bool notifyColleague)
        {
            if (_AddCategory(category))
            {
                if (notifyColleague)
                    FactoryCore.Messenger.NotifyColleagues("CategoryAdded", null, category, this);
            }
        }

        public void AddCategories(IEnumerable<Category> categories, bool notifyColleague)
        {
            var added = new List<Category>();

            foreach (Category cat in categories)
            {
                if (_AddCategory(cat))
                {
                    added.Add(cat);
                }
            }

            if (notifyColleague && added.Any())
            {
                FactoryCore.Messenger.NotifyColleagues("CategoriesAdded", null, added, this);
            }
        }

        bool _RemoveCategory(Category category)
        {
            if (!m_categories.Contains(category))
                return false;

            m_categories.Remove(category);
            category.ParentCategory = null;

            return true;
        }

        public void RemoveCategory(Category category, bool notifyColleague)
        {
            if (_RemoveCategory(category))
            {
                if (notifyColleague)
                    FactoryCore.Messenger.NotifyColleagues("CategoryRemoved", null, category, this);
            }
        }

        public void RemoveCategories(IEnumerable<Category> categories, bool notifyColleague)
        {
            var removed = new List<Category>();

            foreach (Category cat in categories)
            {
                if (_RemoveCategory(cat))
                {
                    removed.Add(cat);
                }
            }

            if (notifyColleague && removed.Any())
            {
                FactoryCore.Messenger.NotifyColleagues("CategoriesRemoved", null, removed, this);
            }
        }

        public void RemoveAllSubCategories(bool notifyColleague)
        {
            RemoveCategories(Subcategories.ToList(), notifyColleague);
        }

        public void Clear(bool notifyColleague)
        {
            // Families are removed before subcategories. Removed subcategories are only detached
            // (ParentCategory cleared) and keep their own families and children.
            RemoveAllFamilies(notifyColleague);
            RemoveAllSubCategories(notifyColleague);
        }

        public void Delete(bool notifyColleague)
        {
            // A category with no parent, such as a root, is left untouched, including its
            // contents.
            if (ParentCategory == null)
            {
                return;
            }

            Clear(notifyColleague);
            ParentCategory.RemoveCategory(this, notifyColleague);
        }

        public AssetInfo FindAssetInfo(string fullPath)
        {
            // Both null and empty paths raise ArgumentNullException.
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }

            if (PathUtilities.PathsAreEqual(fullPath, FilePath))
            {
                return this;
            }

            foreach (var subCat in Subcategories)
            {
                if (PathUtilities.PathsAreEqual(fullPath, FilePath))
                {
                    return subCat;
                }

                // The search goes depth-first, and each subcategory's whole subtree is searched
                // before this category's direct families are checked.
                AssetInfo assetInfo = subCat.FindAssetInfo(fullPath);
                if (assetInfo != null)
                {
                    return assetInfo;
                }
            }

            foreach (var family in Families)
            {
                if (PathUtilities.PathsAreEqual(fullPath, family.FilePath))
                {
                    return family;
                }
            }

            return null;
        }

        public Category GetCategoryById(Guid id)
        {
            return FindMatchingCategory(cat => cat.Id == id);
        }

        /// <summary>
        /// Only descendants are tested, never this category itself, in pre-order: a child is tested
        /// before that child's own children. Null is returned when nothing matches.
        /// </summary>
        protected Category FindMatchingCategory(Func<Category, bool> matchFunc)
        {
            Category resultCat = null;

            foreach (var childCat in Subcategories)
            {
                if (matchFunc(childCat))
                {
                    return childCat;
                }

                resultCat = childCat.FindMatchingCategory(matchFunc);
                if (resultCat != null)
                    return resultCat;
            }
            return resultCat;
        }

        public Family GetFamilyById(Guid id, out Category parentCategory)
        {
            return FindMatchingFamily(family => family.Id == id, out parentCategory);
        }

        public Family GetFamilyByName(string name, out Category parentCategory)
        {
            // The name comparison ignores case, and the first match wins, direct families before
            // any subcategory.
            return FindMatchingFamily(family => string.Equals(family.Name, name, StringComparison.OrdinalIgnoreCase), out parentCategory);
        }

        protected Family FindMatchingFamily(Func<Family, bool> matchFunc, out Category parentCategory)
        {
            // Families held directly by this category are checked before any subcategory, so a
            // direct match sets parentCategory to this category.
            foreach (var family in Families)
            {
                if (matchFunc(family))
                {
                    parentCategory = this;
                    return family;
                }
            }

            Family resultFamily = null;
            parentCategory = null;
            foreach (var childCat in Subcategories)
            {
                // On a miss in every child, parentCategory stays null together with the returned
                // family.
                resultFamily = childCat.FindMatchingFamily(matchFunc, out parentCategory);
                if (resultFamily != null)
                    break;
            }
            return resultFamily;
        }

        public void MergeWith(Category parentCat, bool notifyColleague)
        {
            foreach (var parentFamily in parentCat.Families)
            {
                // The same family objects are shared rather than copied. _AddFamily repoints each
                // one's Category here while parentCat still lists it.
                AddFamily(parentFamily, notifyColleague);
            }

            foreach (var parentChildCat in parentCat.Subcategories)
            {
                // Children are paired by name, ignoring case. SingleOrDefault throws if two of
                // this category's children have names that differ only by case.
                Category childCat = Subcategories.SingleOrDefault(v => v.Name.Equals(parentChildCat.Name, StringComparison.OrdinalIgnoreCase));

                if (childCat == null)
                {
                    // A missing child is copied from the other tree and filled recursively with
                    // notices turned off. It is then attached with one CategoryAdded notice for
                    // the whole new subtree.
                    childCat = new Category(parentChildCat) {FilePath = parentChildCat.FilePath};
                    childCat.DataSource = parentChildCat.DataSource;
                    childCat.DataAdapter = parentChildCat.DataAdapter;
                    childCat.MergeWith(parentChildCat, false);
                    AddCategory(childCat, notifyColleague);
                }
                else
                {
                    childCat.MergeWith(parentChildCat, notifyColleague);
                }
            }
        }

        public void UnmergeWith(Category parentCat, bool notifyColleague)
        {
            foreach (var parentFamily in parentCat.Families)
            {
                // Families are matched by Id, so this undoes a MergeWith even if the objects
                // differ.
                var family = Families.SingleOrDefault(fam => fam.Id == parentFamily.Id);
                if (family != null)
                {
                    RemoveFamily(family, notifyColleague);
                }
            }

            foreach (var parentChildCat in parentCat.Subcategories)
            {
                Category childCat = Subcategories.SingleOrDefault(v => v.Name.Equals(parentChildCat.Name, StringComparison.OrdinalIgnoreCase));
                if (childCat != null)
                {
                    childCat.UnmergeWith(parentChildCat, notifyColleague);
                    // A child left with no families and no subcategories after unmerging is
                    // removed. A child that keeps content of its own stays.
                    if (childCat.Families.Any() == false && childCat.Subcategories.Any() == false)
                    {
                        RemoveCategory(childCat, notifyColleague);
                    }
                }
            }
        }

        /// <summary>
        /// Walks upward from targetCategory through ParentCategory links and compares DirectoryPath
        /// without regard to case at each step. The result is true when the target is this category
        /// itself or lies anywhere below it.
        /// </summary>
        public bool IsContainsCategory(Category targetCategory)
        {
            if (targetCategory == null) return false;

            // For example, if the target's chain of DirectoryPath values is X/A/B, then X/A, then
            // X, a category whose path is X/A returns true on the second step.
            Category tmpCategory = targetCategory;
            while (tmpCategory != null)
            {
                if (string.Compare(DirectoryPath, tmpCategory.DirectoryPath, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
                else
                    tmpCategory = tmpCategory.ParentCategory;
            }
            return false;
        }

        public AssetInfo GetSubAssetInfoByName(string TargetName)
        {
            // Only direct members are searched, families first, so a family and a subcategory with
            // the same name (ignoring case) resolve to the family.
            var familyFirstOrDefault = Families.FirstOrDefault(info => string.Compare(TargetName, info.Name, StringComparison.OrdinalIgnoreCase) == 0);
            if (familyFirstOrDefault != null)
            {
                return familyFirstOrDefault;
            }

            var cateFirstOrDefault = Subcategories.FirstOrDefault(info => string.Compare(TargetName, info.Name, StringComparison.OrdinalIgnoreCase) == 0);
            if (cateFirstOrDefault != null)
            {
                return cateFirstOrDefault;
            }
            
            // No match among direct families or subcategories gives null rather than an exception.
            return null;
        }
    }
}
