/*
 * Checks that the current document can be used for an asset group. It warns and fails when the
 * document has no factory asset instances. It passes when every distinct asset ID is a GUID the
 * asset data service can find. Otherwise it asks a yes/no question and passes only on Yes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.DataModel;
using WelmeRen.Core.Main;
using WelmeRen.Core.Properties;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// Contains Utilities used in <see cref="InsertAssetGroupCommand"/> and <see cref="SaveAssetGroupCommand"/>.
    /// </summary>
    public static class InsertAssetGroupUtils
    {
        public static bool ValidateSelectedFile(Object documentEntity)
        {
            // Entities are fetched through the handler registered for FactoryAssetInstanceModel in
            // the current host.
            var instanceModels = EntityHandlerRegistry.CurrentHostHandlerRegistry.GetHandler(typeof(FactoryAssetInstanceModel)).GetAllEntities(documentEntity).Cast<FactoryAssetInstanceModel>();
            if (!instanceModels.Any())
            {
                FactoryCore.DialogService.ShowMessageBox(null, WelmeRen.Core.Properties.Resource.InsertAssetGroup_NoAsset,
                    WelmeRen.Core.Properties.Resource.InsertAssetGroup_Title, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
                return false;
            }

            //check the family exists in currently edited factory
            var assetIDs = new HashSet<String>();
            // The set collapses repeated IDs, so each asset is looked up once; matching is
            // case-sensitive.
            foreach (var instanceModel in instanceModels)
            {
                assetIDs.Add(instanceModel.Recipe.AssetID);
            }

            var missingAssets = new List<String>();
            foreach (var assetId in assetIDs)
            {
                Guid id;
                //an id that is not a guid is an untracked family, treat it as missing.
                if (!Guid.TryParse(assetId, out id))
                {
                    missingAssets.Add(assetId);
                    // One missing asset is enough to trigger the prompt, so the scan stops at the
                    // first one.
                    break;
                }else if (FactoryCore.AssetDataService.SearchResult(id) == null)
                {
                    missingAssets.Add(assetId);
                    break;
                }
            }

            if (!missingAssets.Any())
            {
                return true;
            }

            //return whether user chooses to continue.
            return FactoryCore.DialogService.ShowMessageBox(null,
                Resource.InsertAssetGroup_MissingAsset, Resource.InsertAssetGroup_Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.None) == MessageBoxResult.Yes;
        }
    }
}
