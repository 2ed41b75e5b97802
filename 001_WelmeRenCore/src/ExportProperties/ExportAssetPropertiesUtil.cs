/*
 * Writes every asset instance of a layout to one Excel sheet, with one row per instance. Export
 * builds an in-memory DataTable in two passes that must run in order. AddColumns first creates the
 * full column schema. FillInRows then writes each row by column name, so every name FillInRows
 * uses has to exist in that schema. The finished table is handed to ExcelHelper, and the file is
 * opened afterwards if requested. ArgumentException and COMException raised in these steps are
 * shown to the user in an error dialog instead of reaching the caller.
 */
using WelmeRen.Core.AssetInstance;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Main;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils.Misc;
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Resource = WelmeRen.Core.Properties.Resource;

namespace WelmeRen.Core.ExportProperties
{
    /// <summary>
    /// Holds no state; every call rebuilds its table from the layout passed in.
    /// </summary>
    public static class ExportAssetPropertiesUtil
    {
        /// <summary>
        /// Add columns to the data table
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        private static void AddColumns(DataTable dataTable, FactoryLayoutModel layout)
        {
            // The ten fixed columns come first, in this order. ImportAssetPropertiesUtil reads the
            // instance ID back by position (column 0), so this column must stay first.
            DataTableUtil.AddColumn(dataTable, Resource.Export_AssetProperties_ColumnName_AssetInstanceID, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Export_AssetProperties_ColumnName_AssetID, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Export_AssetProperties_ColumnName_AssetName, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Annotation_Offset_X, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Annotation_Offset_Y, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Annotation_Offset_Z, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Annotation_Descriptor_Tag, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Annotation_Extended_Descriptor, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Annotation_AssetTag, typeof(string));
            DataTableUtil.AddColumn(dataTable, Resource.Annotation_Extended_AssetTag, typeof(string));
            // Dynamic columns come from the instance properties of the whole list, keyed by name
            // and typed by PropertyDataType. FillInRows later writes summary, project and custom
            // values under names of the form group.property. Those names must be among these keys,
            // or the DataRow indexer throws ArgumentException and the export is aborted.
            var instaancePropertiesDict = InstancePropertiesUtils.GetInstancePropertiesNameTypeDict(layout.AssetInstanceList);
            foreach (var kvp in instaancePropertiesDict)
            {
                PropertyDataType dataType = kvp.Value;
                switch (dataType)
                {
                    // Number and Date keep native column types (double, DateTime). On import,
                    // VerifyProperty accepts a custom Number or Date value only when it arrives
                    // with exactly those CLR types.
                    case PropertyDataType.Number:
                        DataTableUtil.AddColumn(dataTable, kvp.Key, typeof(double));
                        break;

                    case PropertyDataType.Date:
                        DataTableUtil.AddColumn(dataTable, kvp.Key, typeof(DateTime));
                        break;

                    // Every other data type, Boolean included, becomes a string column.
                    default:
                        DataTableUtil.AddColumn(dataTable, kvp.Key, typeof(string));
                        break;
                }
            }

            // Key parameters are the last column, after all dynamic ones.
            DataTableUtil.AddColumn(dataTable, Resource.Export_AssetProperties_ColumnName_KeyParameters, typeof(string));
        }

        /// <summary>
        /// Fill in the row with all the data.
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        private static void FillInRows(DataTable dataTable, FactoryLayoutModel layout)
        {
            // Rows follow list order; an empty AssetInstanceList produces a table that has columns
            // but no rows.
            foreach (FactoryAssetInstanceModel model in layout.AssetInstanceList)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow[Resource.Export_AssetProperties_ColumnName_AssetInstanceID] = model.EntityId;
                dataRow[Resource.Export_AssetProperties_ColumnName_AssetID] = model.Recipe.AssetID;
                dataRow[Resource.Export_AssetProperties_ColumnName_AssetName] = model.InstanceName;
                dataRow[Resource.Annotation_Offset_X] = model.Position.OffsetX;
                dataRow[Resource.Annotation_Offset_Y] = model.Position.OffsetY;
                dataRow[Resource.Annotation_Offset_Z] = model.Position.OffsetZ;
                // Descriptor and asset tag cells are set only when the value has non-whitespace
                // text. Otherwise the cell is left unset, so a blank value and a missing value
                // look the same in the sheet.
                var descriptor = model.InstanceProperties.DescriptorResult;
                var descriptorExt = model.InstanceProperties.DescriptorExtResult;
                if (!string.IsNullOrWhiteSpace(descriptor))
                {
                    dataRow[Resource.Annotation_Descriptor_Tag] = descriptor;
                }
                if (!string.IsNullOrWhiteSpace(descriptorExt))
                {
                    dataRow[Resource.Annotation_Extended_Descriptor] = descriptorExt;
                }

                var assetTag = model.InstanceProperties.AssetTagResult;
                var assetTagExt = model.InstanceProperties.AssetTagExtResult;
                if (!string.IsNullOrWhiteSpace(assetTag))
                {
                    dataRow[Resource.Annotation_AssetTag] = assetTag;
                }
                if (!string.IsNullOrWhiteSpace(assetTagExt))
                {
                    dataRow[Resource.Annotation_Extended_AssetTag] = assetTagExt;
                }

                var instanceProperties = model.InstanceProperties;
                // Passing false to the group getter may yield null, in which case the whole group
                // is skipped. Only properties listed in SummaryPropertyLocalNamesDict are
                // exported, under the group's invariant name, a dot and the mapped local name; for
                // example, group S with property P mapped to L fills column S.L.
                var systems = instanceProperties.SummaryPropertiesGroup(false);
                if (systems != null)
                {
                    foreach (var property in systems.Properties)
                    {
                        if (InstancePropertiesUtils.SummaryPropertyLocalNamesDict.ContainsKey(property.InvariantName))
                        {
                            var columeName = systems.InvariantName + "." + InstancePropertiesUtils.SummaryPropertyLocalNamesDict[property.InvariantName];
                            dataRow[columeName] = property.ValueInCurrentCulture;
                        }
                    }
                }

                // Same scheme as the summary group, using ProjectPropertyLocalNamesDict for the
                // mapping.
                var project = instanceProperties.ProjectPropertiesGroup(false);
                if (project != null)
                {
                    foreach (var property in project.Properties)
                    {
                        if (InstancePropertiesUtils.ProjectPropertyLocalNamesDict.ContainsKey(property.InvariantName))
                        {
                            var columeName = project.InvariantName + "." + InstancePropertiesUtils.ProjectPropertyLocalNamesDict[property.InvariantName];
                            dataRow[columeName] = property.ValueInCurrentCulture;
                        }
                    }
                }

                // Custom properties need no name mapping: each goes to Custom.<invariant name>. On
                // import, ApplyToLayout looks for a custom value under the group's invariant name
                // plus the property's invariant name.
                var customGroup = instanceProperties.GetGroup("Custom");
                if (customGroup != null)
                {
                    foreach (var prop in customGroup.Properties)
                    {
                        var command = "Custom." + prop.InvariantName;
                        dataRow[command] = prop.ValueInCurrentCulture;
                    }
                }

                // Key parameters are flattened into one string of Name=Expression pairs, each
                // followed by a semicolon. For parameters W=10 and H=W*2 the cell reads
                // W=10;H=W*2;, and with no parameters it is an empty string.
                string customKeys = string.Empty;
                foreach (AssetKeyParameter p in model.KeyParameterList)
                {
                    var combineVal = p.Name + "=" + p.Expression;
                    if (!string.IsNullOrEmpty(combineVal))
                    {
                        customKeys += combineVal + ";";
                    }
                }
                dataRow[Resource.Export_AssetProperties_ColumnName_KeyParameters] = customKeys;

                // The row joins the table only after every cell is set. An exception before this
                // point leaves the partial row out and ends the whole export.
                dataTable.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Export asset properties to file.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="exportFileName"></param>
        /// <param name="openExcelAfterExport"></param>
        public static void Export(FactoryLayoutModel layout, string exportFileName, bool openExcelAfterExport = true)
        {
            // A null layout or empty file name ends the call quietly, with no file written and no
            // message shown.
            if (layout is null || string.IsNullOrEmpty(exportFileName))
            {
                return;
            }

            var dataTable = new DataTable("AssetProperties")
            {
                // Because we dynamcially add column, we need to setting the locale to solve the "'[MaxSystems]' is neither a DataColumn nor a DataRelation for table Table.\r\nParameter name: columnName" error.
                Locale = CultureInfo.CurrentCulture
            };
            // The helper's Dispose runs when this block ends, both on success and after a handled
            // exception.
            using (var io = new ExcelHelper(exportFileName, Resource.ExportProperties_SheetName))
            {
                try
                {
                    // Columns must exist before FillInRows assigns cells by name.
                    AddColumns(dataTable, layout);
                    FillInRows(dataTable, layout);

                    io.DumpDataTableToExcel(dataTable);

                    // The file is started only when it exists after the dump and
                    // openExcelAfterExport is true.
                    if (File.Exists(exportFileName) & openExcelAfterExport)
                    {
                        Process.Start(exportFileName);
                    }
                }
                catch (ArgumentException ep1)
                {
                    // ArgumentException, such as one raised by an unknown column name in
                    // FillInRows, and COMException are reported through the same dialog. Any other
                    // exception type propagates to the caller.
                    FactoryCore.DialogService.ShowErrorMessage(null, ep1, Resource.ExportProperties_Command_Aborted, Resource.ExportProperties_Title, MessageBoxImage.Error);
                }
                catch (COMException ep2)
                {
                    FactoryCore.DialogService.ShowErrorMessage(null, ep2, Resource.ExportProperties_Command_Aborted, Resource.ExportProperties_Title, MessageBoxImage.Error);
                }
            }
        }

    }
}
