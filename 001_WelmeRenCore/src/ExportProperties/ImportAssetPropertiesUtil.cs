/*
 * Reads a sheet written by the export and writes its values back onto the matching asset
 * instances. Import loads the sheet into a DataTable through ExcelHelper. ApplyToLayout then walks
 * it row by row and finds the instance whose EntityId equals the row's first cell. It sets that
 * instance's descriptor, asset tag and custom Property values and pushes them, grouped by name, to
 * the host's data-model handler. VerifyProperty checks each custom value by data type, and Import
 * turns its errors, like COM and argument failures, into user messages instead of throwing them.
 */
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Data.Properties;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Utilities;
using WelmeRen.FactoryHost;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using Resource = WelmeRen.Core.Properties.Resource;

namespace WelmeRen.Core.ExportProperties
{
    public static class ImportAssetPropertiesUtil
    {
        public static void Import(FactoryLayoutModel layout, string importFileName)
        {
            // Unlike Export, missing arguments throw instead of returning quietly; a
            // whitespace-only file name also counts as missing.
            if (layout is null)
            {
                throw new ArgumentNullException(nameof(layout));
            }

            if (string.IsNullOrWhiteSpace(importFileName))
            {
                throw new ArgumentNullException(nameof(importFileName));
            }

            using (var io = new ExcelHelper(importFileName, Resource.ExportProperties_SheetName))
            {
                try
                {
                    // The workbook is read and closed before any layout change, so the layout is
                    // touched only after the whole sheet has loaded.
                    io.OpenWorkbook();
                    DataTable dt = io.LoadDataTableFromExcel();
                    io.CloseWorkbook();

                    dt.ApplyToLayout(layout);

                }
                catch (ArgumentException ep1)
                {
                    FactoryCore.DialogService.ShowErrorMessage(null, ep1, Resource.ExportProperties_Command_Aborted, Resource.ImportProperties_Title, MessageBoxImage.Error);
                }
                catch (COMException ep2)
                {
                    FactoryCore.DialogService.ShowErrorMessage(null, ep2, Resource.ExportProperties_Command_Aborted, Resource.ImportProperties_Title, MessageBoxImage.Error);
                }
                catch (InvalidPropertyValueException ep)
                {
                    // The exception message is inserted into the localized error text. Rows
                    // applied before the failure keep their changes.
                    string msg = string.Format(CultureInfo.InvariantCulture,
                      Resource.ImportProperties_InvalidValue, ep.Message);
                    ErrorReporter.ReportError(Resource.ImportProperties_Title, msg);
                }
                catch (InvalidProgramException)
                {
                    // InvalidProgramException gets a generic message without detail.
                    ErrorReporter.ReportError(Resource.ImportProperties_Title, Resource.ImportProperties_Error_Message);
                }
            }
        }

        /// <summary>
        /// Rows are processed in sheet order, and each row's changes are pushed before the next row
        /// starts. An exception therefore stops the import partway, with the earlier rows already
        /// applied.
        /// </summary>
        private static void ApplyToLayout(this DataTable sourceTable, FactoryLayoutModel layout)
        {
            for (int i = 0; i < sourceTable.Rows.Count; i++)
            {
                DataRow dr = sourceTable.Rows[i];
                // The instance ID is read from column 0 by position, matching the first column the
                // export writes. Rows whose ID matches no EntityId in the layout are skipped.
                string instanceId = dr[0].ToString();
                FactoryAssetInstanceModel model =
                    layout.AssetInstanceList.Find(c => c.EntityId == instanceId);
                if (model is null)
                {
                    continue;
                }

                //all properties need to be updated.
                Dictionary<string, List<Property>> propertyToUpdate = new Dictionary<string, List<Property>>();
                // Both descriptor properties share one Descriptor entry, and both asset tag
                // properties share one AssetTag entry. Each is updated only if the instance has
                // the property and the sheet has its column. ToString turns a DBNull cell into an
                // empty string, so an empty cell clears the value.
                Property descriptor = model.InstanceProperties.DescriptorProperty;
                if (descriptor != null && dr.HasColumn(Resource.Annotation_Descriptor_Tag))
                {
                    descriptor.Value = dr[Resource.Annotation_Descriptor_Tag].ToString();
                    propertyToUpdate.AddProperty("Descriptor", descriptor);
                }

                Property descriptorExt = model.InstanceProperties.DescriptorExtProperty;
                if (descriptorExt != null && dr.HasColumn(Resource.Annotation_Extended_Descriptor))
                {
                    descriptorExt.Value = dr[Resource.Annotation_Extended_Descriptor].ToString();
                    propertyToUpdate.AddProperty("Descriptor", descriptorExt);
                }

                Property assetTag = model.InstanceProperties.AssetTagProperty;
                if (assetTag != null && dr.HasColumn(Resource.Annotation_AssetTag))
                {
                    assetTag.Value = dr[Resource.Annotation_AssetTag].ToString();
                    propertyToUpdate.AddProperty("AssetTag", assetTag);
                }

                Property assetTagExt = model.InstanceProperties.AssetTagExtProperty;
                if (assetTagExt != null && dr.HasColumn(Resource.Annotation_Extended_AssetTag))
                {
                    assetTagExt.Value = dr[Resource.Annotation_Extended_AssetTag].ToString();
                    propertyToUpdate.AddProperty("AssetTag", assetTagExt);
                }


                // Custom values are looked up under the group's invariant name, a dot and the
                // property's invariant name. Sheet columns that match no custom property on this
                // instance are ignored.
                PropertyGroup customPropertyGroup = model.InstanceProperties.GetGroup("Custom");
                if (customPropertyGroup != null)
                {
                    foreach (Property customProperty in customPropertyGroup.Properties)
                    {
                        string customColumnName = customPropertyGroup.InvariantName + "." + customProperty.InvariantName;
                        if (dr.HasColumn(customColumnName))
                        {
                            object dataRowValue = dr[customColumnName];
                            try
                            {
                                // Verification runs before assignment, so a rejected value never
                                // reaches the property.
                                VerifyProperty(customColumnName, customProperty, dataRowValue);
                            }
                            catch (InvalidPropertyValueException)
                            {
                                // Before the error propagates, the changes already collected for
                                // this row (descriptor, tags and earlier custom values) are still
                                // pushed to the host. The exception then goes up to Import.
                                Host.FactoryDataModelHandler.UpdateAssetInstanceProperties(model.NativeObject, propertyToUpdate);
                                throw;
                            }

                            // Accepted values are stored as text; ToString converts a DateTime or
                            // double using the current culture.
                            customProperty.Value = dataRowValue.ToString();
                            propertyToUpdate.AddProperty("Custom", customProperty);
                        }
                    }
                }

                // Called once for every matched row, even when nothing was collected and the
                // dictionary is empty.
                Host.FactoryDataModelHandler.UpdateAssetInstanceProperties(model.NativeObject, propertyToUpdate);
            }
        }

        /// <summary>
        /// Only Boolean, Date and Number are checked; values for every other data type pass
        /// unchecked.
        /// </summary>
        private static void VerifyProperty(string columnName, Property property, object newValue)
        {
            if (property.DataType == PropertyDataType.Boolean)
            {
                string columnValue = newValue.ToString();
                // A Boolean must equal the localized yes or no text exactly, as an ordinal
                // comparison, so differences in case or surrounding spaces are rejected.
                if (columnValue != WelmeRen.Core.Data.Properties.Resources.AssetProperties_CustomProperty_Yes &&
                    columnValue != WelmeRen.Core.Data.Properties.Resources.AssetProperties_CustomProperty_No)
                {
                    throw new InvalidPropertyValueException(columnName);
                }
            }
            else if (property.DataType == PropertyDataType.Date)
            {
                // Date and Number values must already arrive typed as DateTime and double. A
                // string such as "12", an int or a DBNull value is rejected.
                if (newValue.GetType() != typeof(DateTime))
                {
                    throw new InvalidPropertyValueException(columnName);
                }
            }
            else if (property.DataType == PropertyDataType.Number)
            {
                if (newValue.GetType() != typeof(Double))
                {
                    throw new InvalidPropertyValueException(columnName);
                }
            }
        }

        /// <summary>
        /// Creates the group's list on first use and then appends to it; adding the same property
        /// twice lists it twice.
        /// </summary>
        private static void AddProperty(this Dictionary<string, List<Property>> dictionary, string groupName, Property property)
        {
            if (!dictionary.ContainsKey(groupName))
            {
                dictionary.Add(groupName, new List<Property>());
            }

            dictionary[groupName].Add(property);
        }

        /// <summary>
        /// An unknown column name makes the DataRow indexer throw ArgumentException, which is
        /// answered with false. For an existing column the cell holds a value or DBNull, never
        /// null, so the result is true even when the cell is empty.
        /// </summary>
        private static bool HasColumn(this DataRow dataRow, string columnName)
        {
            try
            {
                return dataRow[columnName] != null;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
