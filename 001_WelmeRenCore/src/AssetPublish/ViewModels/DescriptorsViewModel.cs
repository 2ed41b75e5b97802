/*
 * Edits two text properties, "Descriptor" and "DescriptorExt", which belong to one descriptor
 * group. Load reads the descriptor group of an asset instance property model and adds any missing
 * property first, with Descriptor defaulting to the project number. It then copies each value and
 * its display-in-CAD flag into the matching entry. Save rebuilds the group from the entries whose
 * values are not blank. ExecuteAdvanced hands both current values by reference to the DoAdvanced
 * handler and writes the results back into the entries.
 */
using System;
using System.Windows.Input;

using WelmeRen.Core.Wpf.Controls;
using WelmeRen.Core.Wpf;
using WelmeRen.Core.Data;
using FactoryDataModel = WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class DescriptorsViewModel : BasePropertiesViewModel
    {
        const string DescriptorGroup = "Descriptor";
        const string DescriptorProp = "Descriptor";
        const string DescriptorExtProp = "DescriptorExt";

        public DescriptorsViewModel() : base()
        {
            this.AddViewModel(DescriptorProp, DescriptorGroup);
            this.AddViewModel(DescriptorExtProp, DescriptorGroup);

            // Only this constructor creates the command. The command does nothing while DoAdvanced
            // is null.
            this.ExecuteAdvanced = new RelayCommand(() =>
            {
                if (this.DoAdvanced != null)
                {
                    var descriptor = this.ViewModels[DescriptorProp].DataValue;
                    var descriptorExt = this.ViewModels[DescriptorExtProp].DataValue;

                    // The handler may replace either value. The possibly changed values are copied
                    // back into both entries afterwards.
                    this.DoAdvanced(ref descriptor, ref descriptorExt);

                    this.ViewModels[DescriptorProp].DataValue = descriptor;
                    this.ViewModels[DescriptorExtProp].DataValue = descriptorExt;
                }
            });
        }

        /// <summary>
        /// Seeds Descriptor with the given text. ExecuteAdvanced is not assigned here, so it stays
        /// null for instances built this way.
        /// </summary>
        public DescriptorsViewModel(string defaultDescriptor) : base()
        {
            this.AddViewModel(DescriptorProp, DescriptorGroup, defaultDescriptor);
            this.AddViewModel(DescriptorExtProp, DescriptorGroup);
        }

        public ICommand ExecuteAdvanced {get; private set;}

        public AdvancedHandler DoAdvanced { get; set; }


        /// <summary>
        /// True exactly when a DoAdvanced handler is set.
        /// </summary>
        public bool CanDoAdvanced
        {
            get
            {
                if (this.DoAdvanced != null)
                {
                    return true;
                }

                return false;
            }
        }

        public ExpandablePropertyControlPropertyViewModel DescriptorVM
        {
            get
            {
                return this.ViewModels[DescriptorProp];
            }
        }

        public ExpandablePropertyControlPropertyViewModel DescriptorExtVM
        {
            get
            {
                return this.ViewModels[DescriptorExtProp];
            }
        }

        public void Load(FactoryDataModel.FactoryAssetInstancePropertyModel propertyModel)
        {
            var projectNum = string.Empty;
            // If there is no project group or no ProjectNumber property, projectNum stays empty
            // and a newly added Descriptor starts empty.
            var projGroup = propertyModel.ProjectPropertiesGroup(false);
            if (projGroup != null)
            {
                var projectProp = projGroup.GetProperty("ProjectNumber");
                if (projectProp != null)
                {
                    projectNum = projectProp.Value;
                }
            }

            var descriptorGroup = propertyModel.DescriptorPropertiesGroup(false);
            if (descriptorGroup != null)
            {
                // Missing properties are added to the passed model itself, so Load can change that
                // model as well as this view model.
                if (descriptorGroup.GetProperty(DescriptorProp) == null)
                {
                    descriptorGroup.AddProperty(DescriptorProp, projectNum, string.Empty, FactoryDataModel.PropertyDataType.String, true);
                }

                if (descriptorGroup.GetProperty(DescriptorExtProp) == null)
                {
                    descriptorGroup.AddProperty(DescriptorExtProp, string.Empty, string.Empty, FactoryDataModel.PropertyDataType.String);
                }

                // Each property's InvariantName is looked up in the dictionary, so the group may
                // hold only Descriptor and DescriptorExt. Any other name throws
                // KeyNotFoundException.
                foreach (var prop in descriptorGroup.Properties)
                {
                    this.ViewModels[prop.InvariantName].DataValue = prop.Value;
                    this.ViewModels[prop.InvariantName].DisplayInCAD = prop.DisplayInCAD;
                    this.ViewModels[prop.InvariantName].InnerProperties = new System.Collections.Generic.List<FactoryDataModel.Property> { prop };
                    // Reset after copying so that loaded values do not count as user edits.
                    this.ViewModels[prop.InvariantName].UserChanged = false;
                }
            }
        }

        public void Save(FactoryDataModel.FactoryAssetInstancePropertyModel propertyModel)
        {
            var descriptorGroup = propertyModel.DescriptorPropertiesGroup(true);
            // The group is emptied before being refilled, so a blank value drops that property
            // entirely. For example, Descriptor "P-100" with DescriptorExt " " leaves a group
            // holding only Descriptor.
            descriptorGroup.Properties.Clear();

            foreach (var keyvalue in this.ViewModels)
            {
                var vm = keyvalue.Value;

                if (!string.IsNullOrWhiteSpace(vm.DataValue))
                {
                    descriptorGroup.AddProperty(vm.ToCustomProperty().ConvertToProperty());
                }
            }
        }
    }
}
