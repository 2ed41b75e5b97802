/*
 * Copies families and whole category trees into a category of a local library. Transfer walks
 * AssetInfos in order, and a source category is merged into a same-named subcategory of the target
 * or created there, then filled by recursion. Each family is copied to a temp directory, given the
 * id from the subclass and a name that avoids clashes, saved back to its Family.xml and published
 * into the target's data source. The subclass hooks then run on the source family, or on a source
 * category after all of its contents. Name clashes that cannot be renamed around are counted
 * instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data;
using WelmeRen.Core.Misc;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.IO;

namespace WelmeRen.Core.AssetService.Utility
{
    /// <summary>
    /// Transfers families and categories into a category of a local library. Subclasses say how
    /// the transferred family is identified and what becomes of the source.
    /// </summary>
    public abstract class TransferAssetHandler
    {
        protected TransferAssetHandler(IList<AssetInfo> assetInfos)
        {
            // The list is stored as passed.
            AssetInfos = assetInfos;
        }

        protected TransferAssetHandler(AssetInfo assetInfo)
            : this(new List<AssetInfo> { assetInfo })
        {
        }

        public IList<AssetInfo> AssetInfos { get; private set; }

        /// <summary>
        /// Items left out because the target already holds one of the same name.
        /// </summary>
        public int UntransferableAssetInfoCount { get; private set; }

        public abstract string HandlerName { get; }
        public abstract string HandlerDisplayName { get; }
        public abstract bool SupportRename { get; }
        public abstract string NotSupportTransfer { get; }
        public abstract string HandlerErrorTitle { get; }
        public abstract string HandlerProcessingMessage { get; }
        public abstract string HandlerTerminateMessage { get; }
        public abstract string ConflictMessage { get; }

        protected abstract Guid GetTransferFamilyId(Family sourceFamily);

        protected abstract void PostTransferFamilyAction(Family sourceFamily);

        protected abstract void PostTransferCategoryAction(Category sourceCategory);

        protected virtual void CheckSourcePermission(AssetInfo sourceInfo)
        {
        }

        /// <summary>
        /// Returns false when some item could not be transferred for a name conflict
        /// (ConflictMessage tells how many).
        /// </summary>
        public bool Transfer(Category targetCategory)
        {
            // Server libraries are rejected before anything is copied, with NotSupportTransfer as
            // the message.
            if (targetCategory.DataAdapter is ServerAssetDataAdapter)
                throw new InvalidOperationException(NotSupportTransfer);

            // The counter is reset on every call, so the result reflects only this transfer.
            UntransferableAssetInfoCount = 0;
            foreach (var assetInfo in AssetInfos)
            {
                // Items that are neither a Family nor a Category are skipped without a count.
                if (assetInfo is Family family)
                    TransferFamily(family, targetCategory);
                else if (assetInfo is Category category)
                    TransferCategory(category, targetCategory);
            }
            return UntransferableAssetInfoCount == 0;
        }

        private void TransferCategory(Category sourceCategory, Category targetCategory)
        {
            CheckSourcePermission(sourceCategory);
            // An existing subcategory with the same name, in any case, is reused, so the contents
            // are merged into it.
            var newCategory = targetCategory.Subcategories.FirstOrDefault(c => string.Equals(c.Name, sourceCategory.Name, StringComparison.OrdinalIgnoreCase))
                              ?? targetCategory.DataAdapter.CreateCategory(sourceCategory.Name, targetCategory);
            // ToList takes snapshots, so the loops do not enumerate the live collections while the
            // transfer actions run.
            foreach (var family in sourceCategory.Families.ToList())
                TransferFamily(family, newCategory);
            foreach (var subcategory in sourceCategory.Subcategories.ToList())
                TransferCategory(subcategory, newCategory);
            // The category hook runs only after all of the category's families and subcategories
            // have been handled.
            PostTransferCategoryAction(sourceCategory);
        }

        private void TransferFamily(Family sourceFamily, Category targetCategory)
        {
            CheckSourcePermission(sourceFamily);
            string name = sourceFamily.Name;
            // While the name clashes in the target (in any case), num counts up from 2. For
            // example, "Pump" becomes NewFolderName("Pump", 2), then NewFolderName("Pump", 3) if
            // that is also taken. Without rename support, the first clash counts the family and
            // skips it.
            for (int num = 2; targetCategory.Families.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); num++)
            {
                if (!SupportRename)
                {
                    UntransferableAssetInfoCount++;
                    return;
                }
                name = CategoryUtil.NewFolderName(sourceFamily.Name, num);
            }

            // The copy lives in a unique temp directory, inside a subdirectory named with the
            // final name.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                string familyDirectory = Path.Combine(tempDirectory, name);
                FileUtil.CopyDirectory(sourceFamily.DirectoryPath, familyDirectory, true);
                var family = FamilySerializer.CreateFromDirectory(familyDirectory);
                // The new id and name are written into the copied Family.xml before publishing, so
                // the published family carries them.
                family.Id = GetTransferFamilyId(sourceFamily);
                family.Name = name;
                new FamilySerializer<Family>().Save(family, family.FilePath, SerializableUtil.XmlSettings.Indent);

                var dataSource = targetCategory.DataSource;
                // The source hook runs only when publishing returns true. A false result is not
                // added to UntransferableAssetInfoCount.
                if (dataSource.PublishAsset(name, familyDirectory, targetCategory.DirectoryPath, new PublishOptions(), new PublishProcessArg()))
                    PostTransferFamilyAction(sourceFamily);
            }
            finally
            {
                // The temp copy is deleted in finally, whether publishing succeeded, failed or
                // threw.
                FileUtil.DeleteDirectory(tempDirectory, false, true);
            }
        }
    }
}
