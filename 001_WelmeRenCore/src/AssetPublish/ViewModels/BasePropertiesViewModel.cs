/*
 * Keeps one expandable property view model per property name and relays each one's change notice
 * as a change of a property named after it with a "VM" suffix. A derived class adds entries
 * through AddViewModel and exposes each entry through a property of that suffixed name.
 * AddParameters copies one shared parameter set into every entry's own parameter dictionary.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using WelmeRen.Core.Wpf.Controls;
using WelmeRen.Core.AssetInstance;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Utils.Misc;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class BasePropertiesViewModel : ObservableObject
    {
        public BasePropertiesViewModel()
        {
            this.ViewModels = new Dictionary<string, ExpandablePropertyControlPropertyViewModel>();
        }

        protected Dictionary<string, ExpandablePropertyControlPropertyViewModel> ViewModels { get; private set; }

        protected void AddViewModel(string propertyName, string groupName, string value = "",
            Data.FactoryDataModel.PropertyDataType dataType = Data.FactoryDataModel.PropertyDataType.String)
        {
            string localized = InstancePropertiesUtils.GetLocalizedPropertyName(propertyName);
            // Assigning through the indexer means a repeated property name replaces the earlier
            // entry rather than throwing.
            this.ViewModels[propertyName] = new ExpandablePropertyControlPropertyViewModel(
                propertyName, localized, groupName, string.Empty, value, dataType, true, null);
            this.ViewModels[propertyName].PropertyChanged += this.BasePropertiesViewModel_PropertyChanged;
        }

        void BasePropertiesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender's name is used and the event's own property name is ignored, so any
            // change inside "Descriptor" is announced as "DescriptorVM".
            string propertyName = ((ExpandablePropertyControlPropertyViewModel)sender).PropertyName + "VM";
            this.OnPropertyChanged(propertyName);
        }

        public void AddParameters(Dictionary<string, FactoryParameter> parameters)
        {
            // A null argument leaves every entry's parameters as they were. Otherwise each entry
            // is cleared and refilled, so all entries end with the same keys.
            if (parameters != null)
            {
                foreach (var keyvalue in ViewModels)
                {
                    keyvalue.Value.ParametersDict.Clear();

                    foreach (var item in parameters)
                    {
                        keyvalue.Value.ParametersDict.Add(item.Key, item.Value);
                    }
                }
            }
        }

        public bool IsReadOnly { get; set; }
    }
}
