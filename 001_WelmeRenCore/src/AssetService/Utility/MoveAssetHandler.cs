/*
 * Gives TransferAssetHandler its move behaviour. Each transferred family keeps its original id.
 * After a family is transferred, its source is deleted and removed from the favourites. After a
 * category is transferred, its source is deleted through its data adapter, but only once it has no
 * subcategories and no families left. Before any of this, CheckSourcePermission turns each failure
 * into an AssetPublishException that carries a MessageID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Utils;
using WelmeRen.Core.AssetPublish.Exception;
using WelmeRen.Core.AssetService.Adapters;

namespace WelmeRen.Core.AssetService.Utility
{
    public class MoveAssetHandler : TransferAssetHandler
    {
        public MoveAssetHandler(IList<AssetInfo> assetInfos)
            : base(assetInfos)
        {
        }

        public MoveAssetHandler(AssetInfo assetInfo)
            : base(assetInfo)
        {
        }

        public override string HandlerName { get { return "Move Asset"; } }

        public override string HandlerDisplayName { get { return Properties.Resource.MoveAsset_Dialog_Title; } }

        /// <summary>
        /// Renaming is not offered when moving, unlike copying.
        /// </summary>
        public override bool SupportRename { get { return false; } }

        public override string HandlerErrorTitle { get { return Properties.Resource.MoveAsset_ErrorTitle; } }

        public override string HandlerProcessingMessage { get { return Properties.Resource.MoveAsset_ProgressView_Label; } }

        public override string HandlerTerminateMessage { get { return Properties.Resource.MoveAsset_Terminate; } }

        public override string ConflictMessage { get { return string.Format(CultureInfo.CurrentCulture, Properties.Resource.MoveAsset_ConflictWarning, UntransferableAssetInfoCount); } }

        public override string NotSupportTransfer { get { return Properties.Resource.Can_Not_Move_To_Cloud; } }

        protected override Guid GetTransferFamilyId(Family sourceFamily)
        {
            // Keeping the source id lets the moved family keep the same identity.
            return sourceFamily.Id;
        }

        protected override void PostTransferFamilyAction(Family sourceFamily)
        {
            if (sourceFamily == null)
            {
                return;
            }

            // The source family is deleted first, then taken out of the favourites if it is there.
            sourceFamily.Delete();
            if (FavoriteAssets.Contains(sourceFamily))
            {
                FavoriteAssets.RemoveAsset(sourceFamily);
            }
        }

        //remove sourceCategory from DataAdapter if its subcategories empty and its family empty.
        protected override void PostTransferCategoryAction(Category sourceCategory)
        {
            if (sourceCategory == null)
            {
                return;
            }

            // A category that still holds any subcategory or family is kept, so only sources that
            // have been fully emptied are removed.
            if (sourceCategory.Subcategories != null && sourceCategory.Subcategories.Count() > 0)
            {
                return;
            }

            if (sourceCategory.Families != null && sourceCategory.Families.Count() > 0)
            {
                return;
            }

            // The delete goes through the category's own adapter. For LocalAssetDataAdapter this
            // removes the directory and then detaches the category from its parent.
            AssetDataAdapter adapter = sourceCategory.DataAdapter;
            if (adapter != null)
            {
                adapter.DeleteCategory(sourceCategory);
            }
        }

        protected override void CheckSourcePermission(AssetInfo sourceInfo)
        {
            if (sourceInfo == null)
            {
                return;
            }

            var cateInfo = sourceInfo as Category;
            var fmInfo = sourceInfo as Family;

            try
            {
                // this exception can be security or source data source is read only
                if (sourceInfo.DataAdapter == null || sourceInfo.DataAdapter.AssetDataSource == null ||
                    !sourceInfo.DataAdapter.AssetDataSource.IsWritable)
                {
                    // No adapter, no data source, or a data source that is not writable each end
                    // up here. The handler below turns this into the SourceCannotMove message.
                    throw new InvalidOperationException();
                }

                // Categories need only the writability check above; the modify-permission check
                // that follows applies to families.
                if (cateInfo != null)
                {
                    // no need to check permission for category, but its subfamilies.
                    return;
                }

                // this exception can be readonly or robocopy failure(copied files are read-only attribute)
                sourceInfo.DataAdapter.AssetDataSource.CheckModifyPermission(sourceInfo);
            }
            catch (IOException ex)
            {
                // Disk errors keep their original message and use the Move_IOError id.
                throw new AssetPublishException(ex.Message, ex) { MessageID = "Move_IOError" };
            }
            catch (InvalidOperationException ex)
            {
                throw new AssetPublishException(
                    Properties.Resource.MoveAsset_Error_SourceCannotMove, ex)
                    { MessageID = "MoveAsset_InvalidOpError" };
            }
            catch (Exception ex)
            {
                // Any other failure gets a family or category permission message depending on the
                // source type. For a source that is neither, both the message and the id stay
                // null.
                string messageID = null;
                string message = null;
                if (fmInfo != null)
                {
                    message = Properties.Resource.MoveAsset_PermissionError;
                    messageID = "MoveAsset_PermissionError";
                }
                if (cateInfo != null)
                {
                    message = Properties.Resource.MoveCategory_PermissionError;
                    messageID = "MoveCategory_PermissionError";
                }
                throw new AssetPublishException(message, ex) { MessageID = messageID };
            }
        }
    }
}
