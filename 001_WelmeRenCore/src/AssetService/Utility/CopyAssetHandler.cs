/*
 * Gives TransferAssetHandler its copy behaviour through overrides. It supplies copy-specific
 * resource texts, allows renaming, gives every transferred family a new Guid, and does nothing
 * after a transfer, so the source assets stay where they were.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WelmeRen.Core.AssetService.Objects;

namespace WelmeRen.Core.AssetService.Utility
{
    public class CopyAssetHandler : TransferAssetHandler
    {
        public CopyAssetHandler(IList<AssetInfo> assetInfos)
            : base(assetInfos)
        {
        }

        public CopyAssetHandler(AssetInfo assetInfo)
            : base(assetInfo)
        {
        }

        public override string HandlerName { get { return "Copy Asset"; } }

        public override string HandlerDisplayName { get { return Properties.Resource.CopyAsset_ProgressView_Title; } }

        public override bool SupportRename { get { return true; } }

        public override string NotSupportTransfer { get { return Properties.Resource.Can_Not_Copy_To_Cloud; } }

        public override string HandlerErrorTitle { get { return Properties.Resource.CopyAsset_ErrorTitle; } }

        public override string HandlerProcessingMessage { get { return Properties.Resource.CopyAsset_ProgressView_Lable; } }

        public override string HandlerTerminateMessage { get { return Properties.Resource.CopyAsset_Terminate; } }

        /// <summary>
        /// The warning text is filled with UntransferableAssetInfoCount.
        /// </summary>
        public override string ConflictMessage { get { return string.Format(CultureInfo.CurrentCulture, Properties.Resource.CopyAsset_ConflictWarning, UntransferableAssetInfoCount); } }

        protected override Guid GetTransferFamilyId(Family sourceFamily)
        {
            // A fresh id on every call means the copy never shares an identity with its source
            // family.
            return Guid.NewGuid();
        }

        protected override void PostTransferFamilyAction(Family sourceFamily)
        {
            //do nothing
        }

        protected override void PostTransferCategoryAction(Category sourceCategory)
        {
            //do nothing
        }
    }
}
