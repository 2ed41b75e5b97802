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
        private readonly List<List<string>> namesBefore;

        public EditAssetInstancePropertyViewModel(List<CustomProperty> selectedProperties,
            IList<FactoryAssetInstanceModel> instances, List<string> existingNames)
        {
            this.instances = instances;
            ExistingNames = existingNames;
            CustomProperties = new CustomPropertiesViewModel();
            selectedProperties.ForEach(CustomProperties.CustomProperties.Add);
            CustomProperties.CustomPropertyGroups = instances
                .Select(i => i.InstanceProperties.GetOrCreateGroup(CustomGroupName)).ToList();
            namesBefore = CustomProperties.CustomPropertyGroups
                .Select(g => g.Properties.Select(p => p.InvariantName).ToList()).ToList();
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
        /// Writes every instance's custom group, as edited, to its CAD object: the properties it
        /// holds, and the removal of those deleted in the dialog.
        /// </summary>
        public void UpdateInstances()
        {
            for (int i = 0; i < instances.Count; i++)
            {
                var properties = instances[i].InstanceProperties.GetOrCreateGroup(CustomGroupName).Properties.ToList();
                var groups = new Dictionary<string, List<Property>> { { CustomGroupName, properties } };
                FactoryDataModelHandler.UpdateAssetInstanceProperties(instances[i].NativeObject, groups);
                foreach (string name in namesBefore[i].Where(n => properties.All(p => p.InvariantName != n)))
                    FactoryDataModelHandler.DeleteAssetInstanceProperty(instances[i].NativeObject, CustomGroupName, name);
            }
        }
    }
}
