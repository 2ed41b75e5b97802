/*
 * Edits the list of custom properties for one asset through bound editor fields (name, type,
 * value, category and display-in-CAD) and keeps the list and the attached property groups in step.
 * The add-or-modify command matches on the exact name: a match updates that property, and no match
 * adds a new one. Delete works the same way. Static caches of names and categories are shared by
 * every instance, so each new instance offers names and categories entered earlier in the process.
 * Load should run first: it fills the list from the asset's "Custom" group and sets
 * CustomPropertyGroups, and until then every group update returns without acting. ExpressionResult
 * writes the editor value into each group for a moment, reads the computed result and then puts
 * the old state back.
 */
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Wpf.Controls;
using static WelmeRen.FactoryHost.Host;
using WelmeRen.Utils.Misc;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using WelmeRen.Utils.Wpf.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    /// <summary>
    /// View model for the custom properties of an asset
    /// </summary>
    public sealed class CustomPropertiesViewModel : ValidationObservableObject
    {
        #region Fields
        /// <summary>
        /// Shared by all instances in the process. DoAddOrModify and the collection-changed handler
        /// append to it, and AddCachedDefaultNames copies it into each new instance. No shown code
        /// removes entries.
        /// </summary>
        private static List<string> defaultNamesCache = new List<string>();
        /// <summary>
        /// Category counterpart of defaultNamesCache. DoAddOrModify adds Category without checking
        /// it, so an empty string can be cached like any other category.
        /// </summary>
        private static List<string> defaultCategoryNamesCache = new List<string>();
        // system category name can note be used in the APPS's categroy.
        // Layer 、Model 、 Project 、 Asset Tag 、 Summary
        private static List<string> systemCategoryName = new List<string>() { "Layer", "Model", "Project", "Asset Tag", "Summary" };
        /// <summary>
        /// Per-instance suggestion list for the view, seeded from defaultNamesCache and grown as
        /// properties are added.
        /// </summary>
        private readonly ObservableCollection<string> m_DefaultNames;
        /// <summary>
        /// Per-instance category suggestions, seeded from defaultCategoryNamesCache.
        /// </summary>
        private readonly ObservableCollection<string> m_DefaultCategories;
        private ICollectionView m_DefaultTypes;
        private ICollectionView m_YesOrNo;
        /// <summary>
        /// The properties being edited. Items added here also feed the name and category
        /// suggestions through m_CustomProperties_CollectionChanged.
        /// </summary>
        private ObservableCollection<CustomProperty> m_CustomProperties;
        private CustomDataType m_CustomDataType;
        private string m_InputValue = String.Empty;
        private string m_Name = String.Empty;
        private string m_Category = String.Empty;
        private CustomProperty m_SelectedProperty = null;
        private bool m_displayInCAD = false;
        #endregion
        /// <summary>
        /// Setup order matters here. The collection is subscribed before anything is added to it.
        /// Both suggestion lists exist before AddCachedDefaultNames, which skips a null list. Reset
        /// runs last, so the Type setter's defaults and change notifications apply to a fully built
        /// object.
        /// </summary>
        public CustomPropertiesViewModel()
        {
            m_CustomProperties = new ObservableCollection<CustomProperty>();
            // Load adds items through this collection, so loaded names and categories reach the
            // suggestion lists by way of this handler.
            m_CustomProperties.CollectionChanged += m_CustomProperties_CollectionChanged;
            m_DefaultNames = new ObservableCollection<string>();
            m_DefaultCategories = new ObservableCollection<string>();
            AddCachedDefaultNames();

            // CustomDefaultTypes builds a new array on each read, so this view wraps its own copy
            // in the order Text, Date, Number, YesOrNo.
            m_DefaultTypes = CollectionViewSource.GetDefaultView(CustomDefaultTypes);
            // These strings come from the Core.Data resources. SetInitializeValue uses the same
            // "No" entry as the default for YesOrNo values.
            m_YesOrNo = CollectionViewSource.GetDefaultView(new string[] { Core.Data.Properties.Resources.AssetProperties_CustomProperty_Yes, Core.Data.Properties.Resources.AssetProperties_CustomProperty_No });

            Reset();
        }
        #region Common Properites

        /// <summary>
        /// Clears the editor back to a blank Text property. Type is set before Value, and for Text
        /// the Type setter already empties Value, so the later Value assignment raises nothing.
        /// </summary>
        void Reset()
        {
            Name = String.Empty;
            Type = CustomDataType.Text;
            Value = String.Empty;
            Category = String.Empty;
            DisplayInCAD = false;
        }
        /// <summary>
        /// Add custom name and category cache to the collection
        /// </summary>
        void AddCachedDefaultNames()
        {
            // Both lists are created in the constructor before this runs, so these checks pass
            // there.
            if (m_DefaultNames != null)
            {
                foreach (string cachedDefaultName in defaultNamesCache)
                {
                    // Contains keeps entries unique, because the shared cache may repeat names
                    // already in this list.
                    if (!m_DefaultNames.Contains(cachedDefaultName))
                    {
                        m_DefaultNames.Add(cachedDefaultName);
                    }
                }
            }
            if (m_DefaultCategories != null)
            {
                foreach (string cachedDefaultCatgoryName in defaultCategoryNamesCache)
                {
                    if (!m_DefaultCategories.Contains(cachedDefaultCatgoryName))
                    {
                        m_DefaultCategories.Add(cachedDefaultCatgoryName);
                    }
                }
            }
        }
        /// <summary>
        /// Localized display names, one for each data type, read from Core.Properties.Resource.
        /// </summary>
        string[] CustomDefaultTypes
        {
            get
            {
                return new string[] {
                                        Core.Properties.Resource.AssetProperties_CustomType_Text,
                                        Core.Properties.Resource.AssetProperties_CustomType_Date,
                                        Core.Properties.Resource.AssetProperties_CustomType_Number,
                                        Core.Properties.Resource.AssetProperties_CustomType_YesOrNo
                                    };
            }
        }
        /// <summary>
        /// default names
        /// </summary>
        public ObservableCollection<String> DefaultNames
        {
            get
            {
                return m_DefaultNames;
            }
        }
        /// <summary>
        /// default category name
        /// </summary>
        public ObservableCollection<String> DefaultCategories
        {
            get
            {
                return m_DefaultCategories;
            }
        }
        /// <summary>
        /// YesOr No type
        /// </summary>
        public ICollectionView YesOrNo
        {
            get
            {
                return m_YesOrNo;
            }
        }
        #endregion
        #region Details
        /// <summary>
        /// A name of the custom property
        /// </summary>
        public String Name
        {
            // There is no equality check, so every assignment refreshes the command enable flags
            // and label. The Add/Modify label depends on whether this name already exists in
            // CustomProperties.
            set
            {
                m_Name = value;
                UpdateCommandUIStatus();
                OnPropertyChanged("Name");
            }
            get
            {
                return m_Name;
            }
        }
        /// <summary>
        /// To get all the default types of the custom property
        /// </summary>
        public ICollectionView DefaultTypes
        {
            get
            {
                return m_DefaultTypes;
            }
        }
        /// <summary>
        /// The enum value of the data type
        /// </summary>
        public CustomDataType Type
        {
            // Assigning a type always replaces Value with that type's default through
            // SetInitializeValue. Any typed value is lost, which is why SelectedCustomProperty
            // sets Type before Value. Only "TypeName" is raised here, not "Type".
            set
            {
                m_CustomDataType = value;
                SetInitializeValue();
                UpdateValueType();
                OnPropertyChanged("TypeName");
            }
            get
            {
                return m_CustomDataType;
            }
        }
        /// <summary>
        /// The local type name of the data type
        /// </summary>
        public string TypeName
        {
            get
            {
                // Maps the enum to its localized label. Any value not listed falls back to the
                // Text label.
                if (Type == CustomDataType.Text)
                {
                    return Properties.Resource.AssetProperties_CustomType_Text;
                }
                else if (Type == CustomDataType.Date)
                {
                    return Properties.Resource.AssetProperties_CustomType_Date;
                }
                else if (Type == CustomDataType.Number)
                {
                    return Properties.Resource.AssetProperties_CustomType_Number;
                }
                else if (Type == CustomDataType.YesOrNo)
                {
                    return Properties.Resource.AssetProperties_CustomType_YesOrNo;
                }
                else
                {
                    return Properties.Resource.AssetProperties_CustomType_Text;
                }
            }
            set
            {
                // Reverse lookup by exact string comparison against each localized label. A string
                // that matches none yields Text. For example, the Number label sets Number, while
                // "abc" sets Text, which makes no change if the type is already Text.
                CustomDataType type = CustomDataType.Text;
                if (Properties.Resource.AssetProperties_CustomType_Text == value)
                    type = CustomDataType.Text;
                if (Properties.Resource.AssetProperties_CustomType_Date == value)
                    type = CustomDataType.Date;
                if (Properties.Resource.AssetProperties_CustomType_Number == value)
                    type = CustomDataType.Number;
                if (Properties.Resource.AssetProperties_CustomType_YesOrNo == value)
                    type = CustomDataType.YesOrNo;
                if (Type != type)
                {
                    Type = type;
                    OnPropertyChanged("TypeName");
                }
            }
        }

        /// <summary>
        /// A value for the custom property
        /// </summary>
        [DelegateValidation("CheckCustomValueError")]
        public String Value
        {
            get
            {
                return m_InputValue;
            }
            set
            {
                // Raising ExpressionResult makes a bound view read that getter again, and the
                // getter writes into the property groups each time.
                if (m_InputValue != value)
                {
                    m_InputValue = value;
                    OnPropertyChanged("Value");
                    OnPropertyChanged("ExpressionResult");
                    OnPropertyChanged("AddOrModifyCommandEnable");
                }
            }
        }

        /// <summary>
        /// Whether the category is a system category
        /// </summary>
        public bool IsSystemCategory { set; get; }

        /// <summary>
        /// category for the custom property
        /// </summary>
        public String Category
        {
            get
            {
                return m_Category;
            }
            set
            {
                // Matching against systemCategoryName uses string.Equals, which is exact and
                // case-sensitive. "Layer" sets IsSystemCategory to true, but "layer" and "Layer "
                // do not. A null category never matches. A system category disables the
                // add-or-modify command through AddOrModifyCommandEnable.
                if (m_Category != value)
                {
                    m_Category = value;

                    if (systemCategoryName.Any(c => c.Equals(m_Category)) == true)
                    {
                        IsSystemCategory = true;
						OnPropertyChanged("IsSystemCategory");
					}
                    else
                    {
                        IsSystemCategory = false;
						OnPropertyChanged("IsSystemCategory");
                    }

					OnPropertyChanged("Category");
                    OnPropertyChanged("AddOrModifyCommandEnable");
                }
            }
        }
        /// <summary>
        /// Whether the custom property is displayed in CAD
        /// </summary>
        public bool DisplayInCAD
        {
            get
            {
                return m_displayInCAD;
            }
            set
            {
                // Notifies only on a real change. It does not affect any command enable state.
                if (m_displayInCAD != value)
                {
                    m_displayInCAD = value;
                    OnPropertyChanged("DisplayInCAD");
                }
            }
        }
        /// <summary>
        /// Check if an error of the value of the custom property
        /// </summary>
        /// <returns></returns>
        public String CheckCustomValueError()
        {
            // Only Number values are checked, and every other type is always valid. A null result
            // means valid, and the resource string is the error message. Parsing tries the current
            // culture first and then the invariant one. Under a comma-decimal culture, "1,5"
            // parses at the first step. "1.5" fails there because NumberStyles.Float has no
            // thousands separator, and then parses as invariant. An empty value fails both and is
            // an error.
            if (Type == CustomDataType.Number)
            {
                Double temp;
                if (Double.TryParse(m_InputValue, NumberStyles.Float, CultureInfo.CurrentCulture, out temp) ||
                    Double.TryParse(m_InputValue, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
                {
                    return null;
                }
                else
                {
                    return Properties.Resource.AssetProperties_CustomInput_Error;
                }
            }
            return null;
        }
        /// <summary>
        /// Valid exactly when CheckCustomValueError returns null or an empty message.
        /// </summary>
        bool IsValidValue
        {
            get
            {
                return string.IsNullOrEmpty(CheckCustomValueError());
            }
        }
        public ObservableCollection<CustomProperty> CustomProperties
        {
            get
            {
                return m_CustomProperties;
            }
        }
        /// <summary>
        /// The selected item in the custom property list
        /// </summary>
        public CustomProperty SelectedCustomProperty
        {
            // Copies the chosen property into the editor fields. Type must come before Value,
            // because the Type setter overwrites Value with a default. A null selection resets the
            // editor to blank. No change notification is raised for SelectedCustomProperty itself.
            set
            {
                m_SelectedProperty = value;
                if (m_SelectedProperty != null)
                {
                    Name = value.Name;
                    Type = value.Type;
                    Value = value.Value;

                    Category = value.Category;
                    DisplayInCAD = value.DisplayInCAD;
                }
                else
                {
                    Reset();
                }
            }
            get
            {
                return m_SelectedProperty;
            }
        }
        #endregion
        #region  AddOrModify Command
        /// <summary>
        /// Add or modify command to the custom property collection
        /// </summary>
        public ICommand AddOrModifyCommand
        {
            get
            {
                // A new RelayCommand is created on each read. Enablement is published separately
                // through AddOrModifyCommandEnable, not through the command.
                return new RelayCommand(DoAddOrModify);
            }
        }
        /// <summary>
        /// To refresh the UI for the CanExexute function
        /// </summary>
        public Boolean AddOrModifyCommandEnable
        {
            get
            {
                // Needs three things: a non-empty name, a value that passes CheckCustomValueError,
                // and a category outside the system list. The setter ignores its value and only
                // raises the notification.
                return !String.IsNullOrEmpty(Name) && IsValidValue && !IsSystemCategory;
            }
            set
            {
                OnPropertyChanged("AddOrModifyCommandEnable");
            }
        }
        /// <summary>
        /// check if the command is Add.
        /// Add is available if the custom property name doesn't exist
        /// </summary>
        public Boolean IsAddCommand
        {
            get
            {
                // Name comparison is exact and case-sensitive. For a non-empty Name, exactly one
                // of IsAddCommand and IsModifyCommand is true. Both are false when Name is empty.
                return !String.IsNullOrEmpty(Name) && !CustomProperties.Any(c => c.Name == Name);
            }
        }
        /// <summary>
        /// check if the command is Modify.
        /// Modify is availabel if the custom property name exists
        /// </summary>
        public Boolean IsModifyCommand
        {
            get
            {
                return !String.IsNullOrEmpty(Name) && (CustomProperties.Any(c => c.Name == Name));
            }
        }
        /// <summary>
        /// Add or modify command to the custom property collection
        /// </summary>
        void DoAddOrModify()
        {
            // The modify branch is checked first. Because the two flags exclude each other, at
            // most one branch runs.
            if (IsModifyCommand)
            {
                CustomProperty property = CustomProperties.FirstOrDefault(c => c.Name == Name);
                if (property != null)
                {
                    // Type is assigned before the value is normalized, so the number check below
                    // looks at the new type.
                    property.Type = Type;
                    if (property.Type == CustomDataType.Number)
                    {
                        String inputValue = Value;
                        Double temp;
                        // support both local format and invaliant format
                        if (Double.TryParse(inputValue, NumberStyles.Float, CultureInfo.CurrentCulture, out temp) ||
                            Double.TryParse(inputValue, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
                        {
                            property.Value = temp.ToString(CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            property.Value = Value;
                        }
                    }
                    else
                    {
                        property.Value = Value;
                    }
                    property.Category = Category;
                    property.DisplayInCAD = DisplayInCAD;
                    // Mirrors the stored values, not the raw editor text, into every attached
                    // group. This does nothing if Load found no group.
                    UpdatePropetyInPropertyGroups(property.Name, property.Value, property.Category, property.Type.ConvertToPropertyDataType());
                }
            }
            else if (IsAddCommand)
            {
                // The add branch uses the same number normalization as the modify branch above.
                CustomProperty customProperty = new CustomProperty(Name);
                customProperty.Type = Type;
                if (customProperty.Type == CustomDataType.Number)
                {
                    String inputValue = Value;
                    Double temp;
                    if (Double.TryParse(inputValue, NumberStyles.Float, CultureInfo.CurrentCulture, out temp) ||
                        Double.TryParse(inputValue, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
                    {
                        customProperty.Value = temp.ToString(CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        customProperty.Value = Value;
                    }
                }
                else
                {
                    customProperty.Value = Value;
                }
                customProperty.Category = Category;
                customProperty.DisplayInCAD = DisplayInCAD;
                // Adding raises CollectionChanged, which already puts the name and category into
                // the suggestion lists, so the checks below find them present.
                CustomProperties.Add(customProperty);
                if (!DefaultNames.Contains(Name))
                {
                    DefaultNames.Add(Name);
                    if (!defaultNamesCache.Contains(Name))
                    {
                        defaultNamesCache.Add(Name);
                    }
                }
                // Writes the normalized value into every attached group so that expressions there
                // can see the new property.
                AddPropertyInPropertyGroups(customProperty.Name, customProperty.Value, customProperty.Category, customProperty.Type.ConvertToPropertyDataType());
                // Only Name is cleared, so Type, Value and Category stay for the next entry. The
                // empty name disables the command and resets its label to Add.
                Name = string.Empty;
            }

            // Runs after either branch, and also when Name is empty and neither branch ran.
            if (!DefaultCategories.Contains(Category))
            {
                DefaultCategories.Add(Category);
                if (!defaultCategoryNamesCache.Contains(Category))
                {
                    defaultCategoryNamesCache.Add(Category);
                }
            }
        }
        /// <summary>
        /// Automatically add the custom property name into the default name content
        /// Automatically add the custom category name into the default category name content
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_CustomProperties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled. Removing a property leaves its name and category in the
            // suggestion lists and the static caches.
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    // Items that are not CustomProperty are skipped.
                    CustomProperty custom = item as CustomProperty;
                    if (custom != null)
                    {
                        if (!DefaultNames.Contains(custom.Name))
                        {
                            DefaultNames.Add(custom.Name);
                            if (!defaultNamesCache.Contains(custom.Name))
                            {
                                defaultNamesCache.Add(custom.Name);
                            }
                        }
                        if (!DefaultCategories.Contains(custom.Category))
                        {
                            DefaultCategories.Add(custom.Category);
                            if (!defaultCategoryNamesCache.Contains(custom.Category))
                            {
                                defaultCategoryNamesCache.Add(custom.Category);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The command content
        /// </summary>
        public String AddOrModifyCommandName
        {
            get
            {
                // Shows the Modify label when the name already exists. Both other cases, including
                // an empty name, show Add. The setter only raises the notification.
                if (IsModifyCommand)
                {
                    return Properties.Resource.AssetProperties_Custom_Modify;
                }
                else if (IsAddCommand)
                {
                    return Properties.Resource.AssetProperties_Custom_Add;
                }
                return Properties.Resource.AssetProperties_Custom_Add; ;
            }
            set
            {
                OnPropertyChanged("AddOrModifyCommandName");
            }
        }
        #endregion
        #region Delete Command
        /// <summary>
        /// Delete the selected custom property by name
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                // Like AddOrModifyCommand, a new RelayCommand is returned on each read.
                return new RelayCommand(DoDelete);
            }
        }
        /// <summary>
        /// To refresh the UI for the CanExexute function
        /// </summary>
        public Boolean DeleteCommandEnable
        {
            get
            {
                // Same test as IsModifyCommand: a non-empty name that exactly matches an existing
                // property.
                return !String.IsNullOrEmpty(Name) && (CustomProperties.Any(c => c.Name == Name));
            }
            set
            {
                OnPropertyChanged("DeleteCommandEnable");
            }
        }
        void DoDelete()
        {
            // The enable condition is checked again here, so running the command while disabled
            // does nothing.
            if (DeleteCommandEnable)
            {
                CustomProperty property = CustomProperties.FirstOrDefault(c => c.Name == Name);
                if (property != null)
                {
                    CustomProperties.Remove(property);
                    // Clearing the selection runs Reset, which empties Name. The group removal
                    // below therefore uses the captured property.Name rather than Name.
                    SelectedCustomProperty = null;
                    DeletePropertyInPropertyGroups(property.Name);
                }
            }
        }
        /// <summary>
        /// Called only from the Name setter. The Value and Category setters refresh
        /// AddOrModifyCommandEnable on their own.
        /// </summary>
        void UpdateCommandUIStatus()
        {
            OnPropertyChanged("AddOrModifyCommandEnable");
            OnPropertyChanged("AddOrModifyCommandName");
            OnPropertyChanged("DeleteCommandEnable");
        }
        /// <summary>
        /// Called from the Type setter so that each type flag below is read again after a type
        /// change.
        /// </summary>
        void UpdateValueType()
        {
            OnPropertyChanged("IsTextType");
            OnPropertyChanged("IsNumberType");
            OnPropertyChanged("IsYesOrNoType");
            OnPropertyChanged("IsDateType");
        }

        /// <summary>
        /// Each of these four flags is true for exactly one data type.
        /// </summary>
        public bool IsTextType
        {
            get
            {
                return Type == CustomDataType.Text;
            }
        }
        public bool IsNumberType
        {
            get
            {
                return Type == CustomDataType.Number;
            }
        }
        public bool IsYesOrNoType
        {
            get
            {
                return Type == CustomDataType.YesOrNo;
            }
        }

        public bool IsDateType
        {
            get
            {
                return Type == CustomDataType.Date;
            }
        }

        /// <summary>
        /// A null value means "ask the host". Each read then returns
        /// HostApplicationUtility.DisplayInCADSupported. Any assigned non-null value overrides the
        /// host, and assigning null restores that behavior. Changes are not notified.
        /// </summary>
        private bool? displayInCADSupported;
        public bool? DisplayInCADSupported
        {
            get
            {
                if (displayInCADSupported == null)
                    return HostApplicationUtility.DisplayInCADSupported;
                else
                    return displayInCADSupported;
            }
            set { displayInCADSupported = value; }
        }
        #endregion

        /// <summary>
        /// Defaults by type: an empty string for Text, "0" for Number, the localized "No" for
        /// YesOrNo, and today's date as a current-culture short date for Date. Each default passes
        /// CheckCustomValueError for its type.
        /// </summary>
        void SetInitializeValue()
        {
            if (m_CustomDataType == CustomDataType.Text)
            {
                Value = string.Empty;
            }
            else if (m_CustomDataType == CustomDataType.Number)
            {
                Value = "0";
            }
            else if (m_CustomDataType == CustomDataType.YesOrNo)
            {
                Value = Core.Data.Properties.Resources.AssetProperties_CustomProperty_No;
            }
            else if (m_CustomDataType == CustomDataType.Date)
            {
                Value = DateTime.Now.ToShortDateString();
            }
        }
        #region ExtendedButton Command
        /// <summary>
        /// A new RelayCommand is returned on each read, and it opens the value editor dialog.
        /// </summary>
        public ICommand ExtendedButtonCommand
        {
            get
            {
                return new RelayCommand(EditAssetStringPropertyByDialog);
            }
        }

        /// <summary>
        /// Passes the current name, value and ParametersDict to the dialog. A null result leaves
        /// Value as it was, and any other string, including an empty one, replaces it.
        /// </summary>
        private void EditAssetStringPropertyByDialog()
        {
            String editStr = AssetPropertyDialog.ShowAssetPropertyDialog(Name, Value, ParametersDict);

            if (editStr != null)
                Value = editStr;
        }

        /// <summary>
        /// Needed to display for the Extended button
        /// </summary>
        public Dictionary<string, FactoryParameter> ParametersDict { get; set; }

        #endregion
        /// <summary>
        /// Set by Load to the asset's "Custom" group. While this is null or empty, the three group
        /// helpers return at once and ExpressionResult returns Value unchanged.
        /// </summary>
        public IEnumerable<PropertyGroup> CustomPropertyGroups { get; set; }

        /// <summary>
        /// Return the value, or the ExpressionResult if exists.
        /// </summary>
        public string ExpressionResult
        {
            // Only Text values are evaluated, and other types return the raw Value. Reading this
            // property changes the groups for a moment, and Value change notifications trigger it.
            get
            {
                if (!IsTextType) return Value;

                if (CustomPropertyGroups == null || this.CustomPropertyGroups.Count() <= 0)
                    return Value;

                // Null means no group has answered yet. The first group's result is kept. A later
                // group with a different result turns it into the localized "varies" text. For
                // example, group results "10" and "12" give "varies".
                string expResult = null;

                foreach (PropertyGroup propertyGroup in this.CustomPropertyGroups)
                {
                    bool created = false;
                    string oldValue = null;
                    string oldCategory = null;
                    PropertyDataType oldDataType = PropertyDataType.String;
                    // When the group has no property of this name, a temporary String property is
                    // created so its expression result can be read.
                    Property property = propertyGroup.GetProperty(this.Name);
                    if (property == null)
                    {
                        created = true;
                        property = propertyGroup.AddProperty(this.Name, this.Value, this.Category, PropertyDataType.String);
                    }
                    else
                    {
                        // An existing property is overwritten with the current editor value and
                        // category just to read the result, and restored afterwards.
                        oldValue = property.Value;
                        oldDataType = property.DataType;
                        oldCategory = property.Category;
                        property = propertyGroup.UpdateProperty(this.Name, this.Value, this.Category, PropertyDataType.String);
                    }

                    // Compares every group against the first result.
                    if (expResult == null)
                    {
                        expResult = property.ExpressionResult;
                    }
                    else if (expResult != property.ExpressionResult)
                    {
                        expResult = Properties.Resource.Resource_Property_Varies;
                    }

                    // Only properties that existed before are restored. Temporary ones are removed
                    // by the next step instead.
                    if (!created)
                    {
                        // The value goes back before the type, so an empty Enums value stays Enums.
                        property.Value = oldValue;
                        property.DataType = oldDataType;
                        property.Category = oldCategory;
                    }

                    // A temporary property is kept only if the name is already in
                    // CustomProperties. Otherwise it is removed from the group so that previewing
                    // leaves no trace.
                    if (created && CustomProperties.FirstOrDefault(p => p.Name == this.Name) == null)
                        // This property is added temporarily just for calc ExpressionResult. Should be removed if "Apply" is not conducted.
                        propertyGroup.RemoveProperty(this.Name);
                }

                return expResult;
            }
        }

        /// <summary>
        /// Reads only the "Custom" group and only properties whose values can be edited. Entries
        /// are appended without clearing CustomProperties first, and each Add passes through the
        /// collection-changed handler. When the group is missing, neither the list nor
        /// CustomPropertyGroups changes.
        /// </summary>
        public void Load(Core.Data.FactoryDataModel.FactoryAssetInstancePropertyModel propertyModel)
        {
            PropertyGroup propertyGroup = propertyModel.GetGroup("Custom");
            if (propertyGroup != null)
            {
                foreach (Core.Data.FactoryDataModel.Property prop in propertyGroup.Properties)
                {
                    if (prop.ValueEditable)
                    {
                        CustomProperty property = prop.ConvertToCustomProperty();
                        // For String properties the raw group value replaces whatever
                        // ConvertToCustomProperty set.
                        if (prop.DataType == PropertyDataType.String)
                            property.Value = prop.Value;
                        CustomProperties.Add(property);
                    }
                }
                // The same group is kept for later writes, so adds, edits and deletes made here
                // apply to it directly.
                CustomPropertyGroups = new List<PropertyGroup>() { propertyGroup };
            }
        }

        /// <summary>
        /// Delete the property by propertyName in the property group properties
        /// </summary>
        /// <param name="propertyName"></param>
        private void DeletePropertyInPropertyGroups(string propertyName)
        {
            // Count() enumerates the sequence. Every attached group then has the named property
            // removed.
            if (CustomPropertyGroups == null || this.CustomPropertyGroups.Count() <= 0)
                return;
            foreach (PropertyGroup propertyGroup in this.CustomPropertyGroups)
            {
                propertyGroup.RemoveProperty(propertyName);
            }
        }

        /// <summary>
        /// Add a custom property to the property group properties.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <param name="propertyCategory"></param>
        /// <param name="propertyDataType"></param>
        private void AddPropertyInPropertyGroups(string propertyName, string propertyValue, string propertyCategory, PropertyDataType propertyDataType)
        {
            // Adds the property to every attached group, using the normalized value chosen in
            // DoAddOrModify.
            if (CustomPropertyGroups == null || this.CustomPropertyGroups.Count() <= 0)
                return;
            foreach (PropertyGroup propertyGroup in this.CustomPropertyGroups)
            {
                propertyGroup.AddProperty(propertyName, propertyValue, propertyCategory, propertyDataType);
            }
        }

        /// <summary>
        /// Update the property in the property group properties by propertyName.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <param name="propertyCategory"></param>
        /// <param name="propertyDataType"></param>
        private void UpdatePropetyInPropertyGroups(string propertyName, string propertyValue, string propertyCategory, PropertyDataType propertyDataType)
        {
            // Updates the named property in every attached group with the stored value, category
            // and converted data type.
            if (CustomPropertyGroups == null || this.CustomPropertyGroups.Count() <= 0)
                return;
            foreach (PropertyGroup propertyGroup in this.CustomPropertyGroups)
            {
                propertyGroup.UpdateProperty(propertyName, propertyValue, propertyCategory, propertyDataType);
            }
        }
    }
}
