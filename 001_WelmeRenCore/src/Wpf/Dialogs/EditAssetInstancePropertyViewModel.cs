using System.Collections.Generic;
using System.Linq;
using WelmeRen.Core.AssetPublish.ViewModels;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using static WelmeRen.FactoryHost.Host;

namespace WelmeRen.Core.Wpf.Dialogs
{
    /// <summary>
    /// View model of the "Edit Properties" dialog of the instance palette: the editable custom
    /// properties of the selected instances, added, changed and deleted in every instance's
    /// "Custom" group at once.
    /// </summary>
    public class EditAssetInstancePropertyViewModel : ObservableObject
    {
        private const string CustomGroupName = "Custom";

        private readonly IList<FactoryAssetInstanceModel> instances;

        public EditAssetInstancePropertyViewModel(List<CustomProperty> selectedProperties,
            IList<FactoryAssetInstanceModel> instances, List<string> existingNames)
        {
            this.instances = instances;
            ExistingNames = existingNames;
            CustomProperties = new CustomPropertiesViewModel();
            selectedProperties.ForEach(CustomProperties.CustomProperties.Add);
            CustomProperties.CustomPropertyGroups = instances
                .Select(i => i.InstanceProperties.GetOrCreateGroup(CustomGroupName)).ToList();
        }

        /// <summary>
        /// The editor shown by the dialog's custom view.
        /// </summary>
        public CustomPropertiesViewModel CustomProperties { get; private set; }

        /// <summary>
        /// Names of the properties changed in the palette and not yet written.
        /// </summary>
        public List<string> ExistingNames { get; private set; }

        /// <summary>
        /// Writes every instance's custom group, as edited, to its CAD object.
        /// </summary>
        public void UpdateInstances()
        {
            foreach (FactoryAssetInstanceModel instance in instances)
            {
                var groups = new Dictionary<string, List<Property>>
                {
                    { CustomGroupName, instance.InstanceProperties.GetOrCreateGroup(CustomGroupName).Properties.ToList() }
                };
                FactoryDataModelHandler.UpdateAssetInstanceProperties(instance.NativeObject, groups);
            }
        }
    }
}
