/*
 * Helpers for syncing a factory layout with other files. They build file names next to a layout,
 * resolve and download the asset families a layout uses, and convert IDs between hyphen and
 * underscore forms. They also convert transforms between WPF Matrix3D and Inventor Matrix, and ask
 * the user where to save a new layout. The methods share no state;
 * DownloadMissingServerFamilyAssets uses CollectAssetIds and blocks on
 * FactoryCore.AssetDataService while searching, refreshing and downloading. The two ID converters
 * round-trip a GUID string, and the two matrix converters use mirrored index maps, the second also
 * rounding each element.
 */
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Main;
using WelmeRen.Core.Properties;
using WelmeRen.FactoryHost;
using Inventor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using File = System.IO.File;
using Path = System.IO.Path;
using FactoryModelFDMUtils = WelmeRen.Core.Data.FactoryDataModel.FDMUtils;

namespace WelmeRen.Core.FDMUtils
{
    /// <summary>
    /// The common util funciontions used in FDMSync modules.
    /// </summary>
    public static class FDMSyncUtils
    {
        /// <summary>
        /// Generate the dwg name for non Factory part.
        /// </summary>
        /// <param name="layoutName"></param>
        /// <returns></returns>
        public static string GenerateNonFactoryDwgName(string layoutName)
        {
            // The result sits in the layout's folder, with _3d added before the new extension. For
            // example, C:\Plant\Line1.LayoutData gives C:\Plant\Line1_3d.dwg, and a bare name with
            // no folder gives just Line1_3d.dwg.
            string path = Path.GetDirectoryName(layoutName);
            string fileName = Path.GetFileNameWithoutExtension(layoutName);
            return Path.Combine(path, fileName + $"_3d.dwg");
        }

        /// <summary>
        /// Generate the iam name for non Factory part.
        /// </summary>
        /// <param name="layoutName"></param>
        /// <returns></returns>
        public static string GenerateNonFactoryIamName(string layoutName)
        {
            // Same rule as GenerateNonFactoryDwgName, with the .iam extension, so the two names
            // for one layout differ only in extension.
            string path = Path.GetDirectoryName(layoutName);
            string fileName = Path.GetFileNameWithoutExtension(layoutName);
            return Path.Combine(path, fileName + $"_3d.iam");
        }

        /// <summary>
        /// Generate unique layout file name
        /// </summary>
        public static string GenerateLayoutFileName(string inputFilePath, string extension, bool forceUnique)
        {
            // Without forceUnique, the result is the input path with its extension swapped,
            // whether or not that file exists.
            string outputFilePath = Path.ChangeExtension(inputFilePath, extension);
            if (forceUnique)
            {
                // Suffixed names are built from the input's folder and bare name with extension
                // appended as given, so here extension must include its leading dot.
                string outputFileDirectoryPath = Path.Combine(Path.GetDirectoryName(inputFilePath), Path.GetFileNameWithoutExtension(inputFilePath));
                int suffixIndex = 1;

                // Counts up from 1 until a name is free. For example, with Line1.LayoutData and
                // Line1(1).LayoutData on disk, input Line1.dwg with extension .LayoutData gives
                // Line1(2).LayoutData.
                while (File.Exists(outputFilePath))
                {
                    outputFilePath = string.Format(CultureInfo.InvariantCulture, "{0}({1}){2}",
                        outputFileDirectoryPath, suffixIndex, extension);
                    ++suffixIndex;
                }
            }
        
            return outputFilePath;
        }

        /// <summary>
        /// Collect assetIds of all asset instances in the specific factory model.
        /// </summary>
        /// <param name="factoryModel">factory model obtained from the dwg file.</param>
        /// <param name="assetIds">Collected asset ids.</param>
        public static void CollectAssetIds(FactoryModel factoryModel, HashSet<string> assetIds)
        {
            // LayoutDomain must be a FactoryLayoutModel; otherwise the as-cast yields null and the
            // loop throws NullReferenceException. Adding into the caller's set merges IDs across
            // calls and drops duplicates.
            foreach (FactoryAssetInstanceModel assetInstance in (factoryModel.LayoutDomain as FactoryLayoutModel).AssetInstanceList)
            {
                assetIds.Add(assetInstance.Recipe.AssetID);
            }
        }

        /// <summary>
        /// Download missing server family assets.
        /// </summary>
        /// <param name="factoryModel">factory model with asset ids.</param>
        /// <returns>missing server family assets</returns>
        public static IList<string> DownloadMissingServerFamilyAssets(FactoryModel factoryModel)
        {
            // Any exception from this first wait is swallowed, so the search below runs against
            // whatever data sources have loaded.
            try
            {
                FactoryCore.AssetDataService.WaitForDataSourcesLoaded();
            }
            catch
            {
            }

            HashSet<string> assetIds = new HashSet<string>();
            CollectAssetIds(factoryModel, assetIds);

            List<string> missingAssetIds = new List<string>();
            List<Guid> missingFamilyIds = new List<Guid>();
            List<string> downloadFailedServerFamilyIds = new List<string>();
            Collection<ServerFamily> toBeDownloadServerFamilies = new Collection<ServerFamily>();

            // Each distinct ID lands in one of five outcomes. A non-GUID ID goes straight into the
            // result. A GUID with no family is kept for a retry after refresh. A ServerFamily is
            // queued for download. A non-server family whose component file is not on disk is
            // recorded, which triggers the refresh. A found family whose file exists needs
            // nothing.
            foreach (string assetId in assetIds)
            {
                Guid familyId = Guid.Empty;
                if (!Guid.TryParse(assetId, out familyId))
                {
                    missingAssetIds.Add(assetId);
                    continue;
                }
                
                Family family = FactoryCore.AssetDataService.SearchResult(familyId);
                if (null == family)
                {
                    missingFamilyIds.Add(familyId);
                }
                else if (family is ServerFamily svrFamily)
                {
                    toBeDownloadServerFamilies.Add(svrFamily);
                }
                else if (!File.Exists(family.ComponentFilePath))
                {
                    downloadFailedServerFamilyIds.Add(assetId);
                }
            }

            // A refresh is attempted when any family was not found or any local component file is
            // missing.
            if (downloadFailedServerFamilyIds.Count > 0 ||
                missingFamilyIds.Count > 0)
            {
                // If a refresh is not possible, unresolved GUID families are reported as missing
                // without a retry.
                if (FactoryCore.AssetDataService.CanRefreshDataSources)
                {
                    // Reloads the user, project and both server data sources, waits for them, then
                    // searches again only for the GUIDs that were not found. Any still unfound
                    // join the result, and server families found now join the download queue.
                    FactoryCore.AssetDataService.Refresh(DataSourceType.DST_USER |
                                                        DataSourceType.DST_PROJECT |
                                                        DataSourceType.DST_SERVER_PRIVATE |
                                                        DataSourceType.DST_SERVER_DM);
                    FactoryCore.AssetDataService.WaitForDataSourcesLoaded();
                    foreach (Guid familyId in missingFamilyIds)
                    {
                        Family family = FactoryCore.AssetDataService.SearchResult(familyId);
                        if (null == family)
                        {
                            missingAssetIds.Add(familyId.ToString());
                        }
                        else if (family is ServerFamily svrFamily)
                        {
                            toBeDownloadServerFamilies.Add(svrFamily);
                        }
                    }
                }
                else
                {
                    foreach (Guid familyId in missingFamilyIds)
                    {
                        missingAssetIds.Add(familyId.ToString());
                    }
                }
            }

            // Starts the download and then waits for it, so the method blocks until the queued
            // families are done. The returned list holds only IDs that are not GUIDs or stayed
            // unresolved, and download outcomes do not change it.
            if (toBeDownloadServerFamilies.Count > 0)
            {
                var downloader = new FamiliesDownloader(toBeDownloadServerFamilies, false);
                downloader.DownloadAsync();
                downloader.WaitDownloadAsyncComplete();
            }

            return missingAssetIds;
        }

        /// <summary>
        /// Convert Inventor GUID to AutoCAD Handle.
        /// Will replace all hyphens to underscores '_'.
        /// </summary>
        /// <param name="invGuid">GUID</param>
        /// <exception cref="ArgumentNullException" />
        /// <returns>handle string</returns>
        public static string ConvertInventorGuidToAutoCAD(string invGuid)
        {
            // An empty string throws ArgumentNullException, just like null. Every hyphen becomes
            // an underscore; for example, 1a2b-3c4d becomes 1a2b_3c4d.
            if (String.IsNullOrEmpty(invGuid))
            {
                throw new ArgumentNullException(nameof(invGuid));
            }
            return invGuid.Replace('-', '_');
        }

        /// <summary>
        /// Convert AutoCAD Handle to Inventor GUID.
        /// Will replace all underscores '_' to hyphens.
        /// </summary>
        /// <param name="acadGuid">GUID</param>
        /// <exception cref="ArgumentNullException" />
        /// <returns>GUID</returns>
        public static string ConvertAutoCADGuidToInventor(string acadGuid)
        {
            // Inverse of ConvertInventorGuidToAutoCAD: every underscore becomes a hyphen, so a
            // GUID string passes through both converters unchanged.
            if (String.IsNullOrEmpty(acadGuid))
            {
                throw new ArgumentNullException(nameof(acadGuid));
            }
            return acadGuid.Replace('_', '-');
        }

        /// <summary>
        /// Convert Media3D Matrix to Inventor Matrix.
        /// Will throw exception if null matrix3D or fail to initialize output matrix.
        /// </summary>
        /// <param name="application">Parent of Inventor Class</param>
        /// <param name="matrix3D">WPF Matrix</param>
        /// <returns>Inventor Matrix</returns>
        public static Matrix ConvertMatrix3DToMatrix(Inventor.Application application, Matrix3D matrix3D)
        {
            // Array slot r*4+c receives WPF element M(c+1)(r+1), so the array holds the transpose
            // of the Matrix3D. WPF keeps translation in its bottom row (OffsetX, OffsetY,
            // OffsetZ); here it lands in slots 3, 7 and 11, the last column when the array is read
            // four values per row.
            double[] inventorMatrixData = new double[16];
            inventorMatrixData[0] = matrix3D.M11;
            inventorMatrixData[1] = matrix3D.M21;
            inventorMatrixData[2] = matrix3D.M31;
            inventorMatrixData[3] = matrix3D.OffsetX;
            inventorMatrixData[4] = matrix3D.M12;
            inventorMatrixData[5] = matrix3D.M22;
            inventorMatrixData[6] = matrix3D.M32;
            inventorMatrixData[7] = matrix3D.OffsetY;
            inventorMatrixData[8] = matrix3D.M13;
            inventorMatrixData[9] = matrix3D.M23;
            inventorMatrixData[10] = matrix3D.M33;
            inventorMatrixData[11] = matrix3D.OffsetZ;
            inventorMatrixData[12] = matrix3D.M14;
            inventorMatrixData[13] = matrix3D.M24;
            inventorMatrixData[14] = matrix3D.M34;
            inventorMatrixData[15] = matrix3D.M44;
            // If CreateMatrix returns null, no data is written and null is returned to the caller.
            Matrix assetOccurenceMatrix = application.TransientGeometry.CreateMatrix();
            assetOccurenceMatrix?.PutMatrixData(ref inventorMatrixData);
            return assetOccurenceMatrix;
        }

        /// <summary>
        /// Convert Inventor Matrix to Media3D Matrix.
        /// </summary>
        /// <param name="matrix">Inventor Matrix</param>
        /// <returns>WPF Matrix</returns>
        public static Matrix3D ConvertMatrixToMatrix3D(Matrix matrix)
        {
            // Mirror of ConvertMatrix3DToMatrix: element M(r)(c) is read from slot (c-1)*4+(r-1),
            // so M12 comes from slot 4 and OffsetX from slot 3. Every element also passes through
            // GetFDMRoundedValue, so the round trip can differ by that rounding.
            Matrix3D matrix3D = new Matrix3D();
            double[] matrixData = new double[16];
            // GetMatrixData fills the preallocated 16-element array through ref.
            matrix.GetMatrixData(ref matrixData);
            matrix3D.M11 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[0]);
            matrix3D.M12 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[4]);
            matrix3D.M13 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[8]);
            matrix3D.M14 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[12]);
            matrix3D.M21 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[1]);
            matrix3D.M22 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[5]);
            matrix3D.M23 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[9]);
            matrix3D.M24 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[13]);
            matrix3D.M31 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[2]);
            matrix3D.M32 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[6]);
            matrix3D.M33 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[10]);
            matrix3D.M34 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[14]);
            matrix3D.OffsetX = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[3]);
            matrix3D.OffsetY = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[7]);
            matrix3D.OffsetZ = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[11]);
            matrix3D.M44 = FactoryModelFDMUtils.GetFDMRoundedValue(matrixData[15]);
            return matrix3D;
        }

        /// <summary>
        /// Prompt user to select the layout file name.
        /// </summary>
        /// <param name="initialDirectory">The initial directory of the save file dialog.</param>
        /// <param name="fileName">The initial file name of the save file dialog.</param>
        /// <returns>Target file name</returns>
        public static string PromptForLayoutFileName(string initialDirectory, string fileName)
        {
            // OverwritePrompt is off; the overwrite questions are asked below instead and cover
            // the dwg, iam and nwf files next to the layout as well as the LayoutData file.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = Resource.CreateLayout_SaveDialogTitle,
                Filter = Resource.CreateLayout_Filter,
                DefaultExt = "LayoutData",
                RestoreDirectory = true,
                OverwritePrompt = false
            };

            // Null or empty arguments leave the dialog's own defaults in place.
            if (!string.IsNullOrEmpty(fileName))
            {
                saveFileDialog.FileName = fileName;
            }

            if (!string.IsNullOrEmpty(initialDirectory) && !string.IsNullOrWhiteSpace(initialDirectory))
            {
                saveFileDialog.InitialDirectory = initialDirectory;
            }

            // Loops so that answering No to an overwrite question reopens the dialog. Closing or
            // cancelling the dialog itself returns an empty string, which is also the result of
            // Cancel in either question.
            while (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                string layoutFilePath = saveFileDialog.FileName;
                const string extension = ".LayoutData";
                // The extension check ignores case, and a name without it gets it appended. For
                // example, Line1 becomes Line1.LayoutData, and Line1.txt becomes
                // Line1.txt.LayoutData.
                if (!Path.GetExtension(layoutFilePath).Equals(extension, StringComparison.OrdinalIgnoreCase))
                {
                    layoutFilePath += extension;
                }

                var replacedCadFiles = new System.Text.StringBuilder();
                // These files share the layout's folder and base name; for example,
                // Line1.LayoutData checks Line1.dwg, Line1.iam and Line1.nwf.
                string dwgFilePath = Path.ChangeExtension(layoutFilePath, "dwg");
                string iamFilePath = Path.ChangeExtension(layoutFilePath, "iam");
                string nwfFilePath = Path.ChangeExtension(layoutFilePath, "nwf");

                if (File.Exists(dwgFilePath))
                {
                    replacedCadFiles.Append(dwgFilePath);
                    replacedCadFiles.Append("\n\r");
                }

                if (File.Exists(iamFilePath))
                {
                    replacedCadFiles.Append(iamFilePath);
                    replacedCadFiles.Append("\n\r");
                }

                if (File.Exists(nwfFilePath))
                {
                    replacedCadFiles.Append(nwfFilePath);
                    replacedCadFiles.Append("\n\r");
                }

                // When any of them exists, one question lists them all. In that branch the
                // LayoutData file gets no separate question, even if it exists.
                if (replacedCadFiles.Length > 0)
                {
                    string layoutFileName = Path.GetFileNameWithoutExtension(layoutFilePath);
                    string displayName = Path.GetFileName(layoutFilePath);
                    System.Windows.MessageBoxResult overwriteFactoryCADFiles = System.Windows.MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resource.CreateLayout_CADFilesAlreadyExist,
                           layoutFileName, replacedCadFiles.ToString(), displayName), Resource.CreateLayout_Title,
                           System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation);

                    // Yes falls through and returns the path, No shows the dialog again, and
                    // Cancel gives up with an empty string.
                    if (overwriteFactoryCADFiles == System.Windows.MessageBoxResult.No)
                    {
                        continue;
                    }
                    else if (overwriteFactoryCADFiles == System.Windows.MessageBoxResult.Cancel)
                    {
                        return string.Empty;
                    }
                }
                else if (File.Exists(layoutFilePath))
                {
                    // Notify users if they want to overwrite the existing LayoutData file
                    System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resource.CreateLayout_DataFileAlreadyExists,
                        layoutFilePath), Resource.CreateLayout_Title,
                        System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation);
                    // Same three-way handling as the question about the other files.
                    if (result == System.Windows.MessageBoxResult.No)
                    {
                        continue;
                    }
                    else if (result == System.Windows.MessageBoxResult.Cancel)
                    {
                        return string.Empty;
                    }
                }

                // Reached when nothing conflicts or the user agreed to overwrite; the path ends in
                // .LayoutData, in some letter case.
                return layoutFilePath;
            }

            return string.Empty;
        }
    }
}
