using System;
using System.Collections.ObjectModel;
using System.Linq;
using Inventor;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetVariant.Utilities;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// A parameter group offered in the key-parameter grid's Group column.
    /// </summary>
    public class Group
    {
        public string GroupName { get; set; }
    }

    /// <summary>
    /// One row of the key-parameter grid: a document parameter, whether it is a key parameter,
    /// its factory name and its group.
    /// </summary>
    public class KeyParameter : ObservableObject
    {
        private bool isKey;
        private string factoryName;
        private Group parameterGroup;
        private bool isFactoryNameDuplicate;

        public string ParameterName { get; set; }

        public bool IsKey
        {
            get { return isKey; }
            set { isKey = value; OnPropertyChanged("IsKey"); }
        }

        public string FactoryName
        {
            get { return factoryName; }
            set { factoryName = value; OnPropertyChanged("FactoryName"); }
        }

        public Group ParameterGroup
        {
            get { return parameterGroup; }
            set { parameterGroup = value; OnPropertyChanged("ParameterGroup"); }
        }

        public bool IsFactoryNameDuplicate
        {
            get { return isFactoryNameDuplicate; }
            set { isFactoryNameDuplicate = value; OnPropertyChanged("IsFactoryNameDuplicate"); }
        }
    }

    /// <summary>
    /// View model of KeyParameterControl: the parameters of a document with their key flag,
    /// factory name and group, read from and written to the parameters' factory attributes.
    /// </summary>
    public class KeyParameterPaletteViewModel : ObservableObject
    {
        // The attribute names AssetVariantsHelper reads the factory name and group from.
        private const string FactoryNameAttribute = "Factory_Name";
        private const string FactoryGroupAttribute = "Factory_Group";

        private readonly Document document;

        public KeyParameterPaletteViewModel(Document document)
        {
            this.document = document;
            KeyParameters = new ObservableCollection<KeyParameter>();
            Groups = new ObservableCollection<Group>();
            RefreshPropertiesAction();
        }

        public ObservableCollection<KeyParameter> KeyParameters { get; private set; }

        public ObservableCollection<Group> Groups { get; private set; }

        public KeyParameter ActiveKeyParameter { get; set; }

        public void AddGroup(Group group)
        {
            Groups.Add(group);
        }

        /// <summary>
        /// A factory name is unique when no other row holds it (names compare exactly).
        /// </summary>
        public bool IsFactoryNameUnique(string factoryName, KeyParameter keyParameter)
        {
            return string.IsNullOrEmpty(factoryName)
                || !KeyParameters.Any(k => k != keyParameter && k.FactoryName == factoryName);
        }

        /// <summary>
        /// Writes the active row's key flag, factory name and group to its document parameter.
        /// </summary>
        public void PostKeyParameterUpdateAction()
        {
            KeyParameter row = ActiveKeyParameter;
            if (row == null)
                return;
            Parameter parameter = AssetVariantsHelper.GetInventorParameter(row.ParameterName, document);
            if (parameter == null)
                return;
            parameter.IsKey = row.IsKey;
            AssetVariantsHelper.WriteAttributeValue(parameter, FactoryNameAttribute, row.FactoryName ?? string.Empty);
            AssetVariantsHelper.WriteAttributeValue(parameter, FactoryGroupAttribute, row.ParameterGroup?.GroupName ?? string.Empty);
        }

        /// <summary>
        /// Reloads the rows and the groups from the document's parameters.
        /// </summary>
        public void RefreshPropertiesAction()
        {
            string activeName = ActiveKeyParameter?.ParameterName;
            KeyParameters.Clear();
            Parameters parameters = AssetVariantsHelper.GetActiveDocumentKeyParameters(document);
            if (parameters == null)
                return;
            foreach (Parameter parameter in parameters)
            {
                InventorParameter built = AssetVariantsHelper.BuildInventorParameter(parameter, document);
                Group group = Groups.FirstOrDefault(g => g.GroupName == built.GroupName);
                if (group == null && !string.IsNullOrEmpty(built.GroupName))
                {
                    group = new Group { GroupName = built.GroupName };
                    Groups.Add(group);
                }
                KeyParameters.Add(new KeyParameter
                {
                    ParameterName = built.ParameterName,
                    IsKey = built.IsKey,
                    FactoryName = built.FactoryName,
                    ParameterGroup = group
                });
            }
            ActiveKeyParameter = KeyParameters.FirstOrDefault(k => k.ParameterName == activeName);
        }
    }
}
