namespace WelmeRen.Core.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using WelmeRen.Core.AssetInstance;
    using WelmeRen.Core.Data.FactoryDataModel;
    using WelmeRen.Core.Data.Interfaces;
    using WelmeRen.Core.Settings;
    using static WelmeRen.FactoryHost.Host;
    using WelmeRen.Utils.Misc;
    using WelmeRen.Utils.Wpf.MvvmFoundation;
    using WelmeRen.Utils.Wpf.Validation;

    using Main;

    using Resource = WelmeRen.Core.Properties.Resource;

    /// <summary>
    /// Root view model of the property panel; owns the categories and stores the name column width
    /// under a per-palette setting name.
    /// </summary>
    public class ExpandablePropertyControlViewModel : ObservableObject
    {
        private const string PROPERTY_PALETTE_GROUP = "PropertyPaletteGroup";
        protected const string DEFAULT_PALLETTE_NAME_COLUMN_WIDTH_SETTING = "InstanceNameColumnWidthSettingName";
        protected string PaletteSettingName
        {
            get
            {
                return m_palleteSettingName;
            }

            set
            {
                m_palleteSettingName = value;
            }
        }
        /// <summary>
        /// Subclasses can replace the setting name so each palette keeps its own column width.
        /// </summary>
        private string m_palleteSettingName = DEFAULT_PALLETTE_NAME_COLUMN_WIDTH_SETTING;
        /// <summary>
        /// Name column auto size width.
        /// </summary>
        public double AutoSizeWidth { get; set; }

        private ObservableCollection<ExpandablePropertyControlCategoryViewModel> m_propertyCategories;

        public ObservableCollection<ExpandablePropertyControlCategoryViewModel> PropertyCategories
        {
            get
            {
                return m_propertyCategories;
            }
        }

        public ExpandablePropertyControlViewModel()
        {
            m_propertyCategories = new ObservableCollection<ExpandablePropertyControlCategoryViewModel>();
        }

        /// <summary>
        /// Only Text properties get inner properties, and each one can widen AutoSizeWidth so the
        /// longest localized name fits.
        /// </summary>
        public void InitPropertyViewModels()
        {
            foreach (ExpandablePropertyControlCategoryViewModel category in PropertyCategories)
            {
                foreach (ExpandablePropertyControlPropertyViewModel property in category.Properties)
                {
                    if (property.DataType == PropertyDataType.String)
                    {
                        // The base returns an empty list, so without an override no inner
                        // properties are found and the width stays unchanged.
                        property.InnerProperties = GetPropertiesFromContext(property.PropertyGroupName, property.PropertyName);
                        SetAutoSizeWidthToPropertyMaxWidth(property.InnerProperties);
                    }
                }
            }
        }

        /// <summary>
        /// Init parent view model for categories.
        /// </summary>
        public void InitCategoryParentViewModel()
        {
            foreach (ExpandablePropertyControlCategoryViewModel category in PropertyCategories)
            {
                category.ParentViewModel = this;
            }
        }

        /// <summary>
        /// Find properties from context conditioned by GroupName and PropertyName.
        /// </summary>
        /// <param name="propertyGroup">Property GroupName.</param>
        /// <param name="propertyName">Property Name.</param>
        /// <returns>Properties have same GroupName and PropertyName.</returns>
        protected virtual IEnumerable<Property> GetPropertiesFromContext(string propertyGroup, string propertyName)
        {
            // Empty by default; derived view models supply the matching properties from their
            // selection context.
            return new List<Property>();
        }

        /// <summary>
        /// Set AutoSizeWidth to Properties' Maximum Width.
        /// </summary>
        /// <param name="properties">Properties which have same PropertyName and PropertyGroupName.</param>
        protected void SetAutoSizeWidthToPropertyMaxWidth(IEnumerable<Property> properties)
        {
            // AutoSizeWidth only grows here, so calling this again never shrinks the column.
            foreach (Property property in properties)
            {
                Label label = new Label { Content = InstancePropertiesUtils.GetLocalizedPropertyName(property.InvariantName) };
                // Measuring with unbounded space gives the label's natural width, with no wrapping
                // or clipping.
                label.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

                if (label.DesiredSize.Width > AutoSizeWidth)
                {
                    AutoSizeWidth = label.DesiredSize.Width;
                }
            }
        }

        public double NameColumnWidth
        {
            get
            {
                // A missing setting means the user never resized the column, so the auto width is
                // used.
                var value = WelmeRen.Core.Settings.SettingsManager.GetSetting(PROPERTY_PALETTE_GROUP, PaletteSettingName);

                // Default value (return AutoSizeWidth).
                if (value == null)
                {
                    return AutoSizeWidth;
                }

                double width = 0;
                // Stored with the invariant culture so the width reads back the same after the
                // user's culture changes.
                if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out width))
                {
                    return AutoSizeWidth;
                }

                return width;
            }

            set
            {
                // Raised before the setting is written; a listener that reads the getter right
                // away still gets the old stored value.
                OnPropertyChanged("NameColumnWidth");

                // If the Name column width is set to the default value, clear the stored setting.
                if (value != AutoSizeWidth)
                {
                    // An exact match with AutoSizeWidth is needed to clear the setting, so a width
                    // that differs only by rounding is kept as a custom width.
                    WelmeRen.Core.Settings.SettingsManager.SetSetting(PROPERTY_PALETTE_GROUP, PaletteSettingName, value.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    WelmeRen.Core.Settings.SettingsManager.RemoveSetting(PROPERTY_PALETTE_GROUP, PaletteSettingName);
                }

                // Other panels listening for this message can pick up the new width.
                FactoryCore.Messenger.NotifyColleagues("NameColumnWidthChanged");
            }
        }

    }

    /// <summary>
    /// One expandable group of properties; its display and sorting names both come from a single
    /// string that may hold the separator.
    /// </summary>
    public class ExpandablePropertyControlCategoryViewModel : ObservableObject
    {
        /// <summary>
        /// Property ParentViewModel data member.
        /// </summary>
        private ExpandablePropertyControlViewModel m_parentViewModel;

        private string m_categoryName;

        private string m_sortingName;

        private bool m_isExpanded;

        private ObservableCollection<ExpandablePropertyControlPropertyViewModel> m_properties;

        /// <summary>
        /// Static, so one handler sees expand and collapse from every category instance.
        /// </summary>
        public static event EventHandler<PropertyControlCategoryExpandedArgs> OnExpandedEvent;

        public ExpandablePropertyControlCategoryViewModel()
        {
            m_properties = new ObservableCollection<ExpandablePropertyControlPropertyViewModel>();
            ParameterCategory = false;

            // Default expanded.
            m_isExpanded = true;
            IsEditable = true;

            // Whenever the sorting method is changed, we will re-trigger the SortedProperties accessor
            // to get the resorted list.
            FactoryCore.Messenger.Register("PropertyPaletteSortChanged", () => { OnPropertyChanged("SortedProperties"); });
        }

        /// <summary>
        /// Gets and sets ParentViewModel property.
        /// </summary>
        public ExpandablePropertyControlViewModel ParentViewModel
        {
            get
            {
                return m_parentViewModel;
            }

            set
            {
                m_parentViewModel = value;
            }
        }

        /// <summary>
        /// Gets the category name.
        /// </summary>
        /// <value>The category name.</value>
        public string CategoryName
        {
            get
            {
                return m_categoryName;
            }

            set
            {
                // Only the part before the separator is kept; the rest is dropped unless it is
                // also assigned to SortingName.
                m_categoryName = SortingNameSeparator.ParseToDisplayName(value);
                OnPropertyChanged("CategoryName");
            }
        }

        /// <summary>
        /// Gets or sets the sorting name.
        /// </summary>
        /// <value>The sorting name.</value>
        public string SortingName
        {
            get
            {
                return m_sortingName;
            }

            set
            {
                // Gets the part after the separator, or the whole value when there is none.
                m_sortingName = SortingNameSeparator.ParseToSortingName(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this category is editable.
        /// </summary>
        /// <value><c>true</c> if editable; otherwise, <c>false</c>.</value>
        public bool IsEditable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return m_isExpanded;
            }

            set
            {
                // Returning early on an unchanged value keeps the expand event from firing for
                // redundant assignments.
                if (m_isExpanded == value)
                {
                    return;
                }

                m_isExpanded = value;

                // The handler is checked for null before the call, since a static event with no
                // subscribers is null.
                if (OnExpandedEvent != null)
                {
                    OnExpandedEvent(this, new PropertyControlCategoryExpandedArgs(CategoryName, m_isExpanded));
                }

                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Gets properties List.
        /// </summary>
        /// <value>Properties.</value>
        public ObservableCollection<ExpandablePropertyControlPropertyViewModel> Properties
        {
            get
            {
                return m_properties;
            }
        }

        /// <summary>
        /// Gets sorted properties list.
        /// </summary>
        /// <value>Sorted properties.</value>
        public ObservableCollection<ExpandablePropertyControlPropertyViewModel> SortedProperties
        {
            get
            {
                // With alphabetical sort off, the live collection itself is returned, so edits to
                // Properties show up at once.
                if (PropertyPaletteSettings.AlphabeticalSortEnabled == false)
                {
                    return m_properties;
                }

                List<ExpandablePropertyControlPropertyViewModel> propertyList = new List<ExpandablePropertyControlPropertyViewModel>();
                ObservableCollection<ExpandablePropertyControlPropertyViewModel> sortedCollection = new ObservableCollection<ExpandablePropertyControlPropertyViewModel>();

                propertyList.AddRange(m_properties);
                // Uses CompareTo: SortOrder first, then sorting name ignoring case.
                propertyList.Sort();

                propertyList.ForEach(prop => sortedCollection.Add(prop));

                // A fresh copy on every read; adding to it does not change Properties.
                return sortedCollection;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a parameter category.
        /// </summary>
        public bool ParameterCategory { get; set; }

        /// <summary>
        /// Gets or sets the on enter.
        /// </summary>
        /// <value>
        /// The Action to be performed when a value is done being edited.
        /// </value>
        public Action OnEnter { get; set; }

        public override string ToString()
        {
            return CategoryName;
        }

        public bool UseCustomEditor
        {
            get
            {
                return CustomEditor != null;
            }
        }

        public UIElement CustomEditor { get; set; }
    }

    /// <summary>
    /// One row in the panel: holds the value in current-culture form, validates and converts edits,
    /// and drives the measure and dialog buttons.
    /// </summary>
    public class ExpandablePropertyControlPropertyViewModel : ValidationObservableObject, ICommandCallbacks, IComparable<ExpandablePropertyControlPropertyViewModel>
    {
        private int m_sortOrder = 0;
        private PropertyDataType m_dataType;
        private string m_value;
        private string buttonTooltip;
        private bool isExtendButtonChecked;
        private bool valueEditable;
        private string toolTips;
        private bool showEditValueExtraButton;
        private bool isEnableExtraButton;
        private bool m_displayInCAD;
        private bool m_displayInCADSupported = true;
        private bool userChanged = false;
        private bool valueNeedsCommitted = false;
        private bool allowCustomValue = false;
        private List<string> m_valueCollection;
        private List<string> m_displayValueCollection;

        public ExpandablePropertyControlPropertyViewModel()
        {
        }

        public ExpandablePropertyControlPropertyViewModel(string name, string displayName, string groupName, string categoryName, string value, PropertyDataType dataType, bool valueEditable, IList<string> valueCollection)
            : this(name, displayName, groupName, categoryName, value, dataType, valueEditable, valueCollection, false)
        {
            // no code, just unify legacy call syntax.
        }

        public ExpandablePropertyControlPropertyViewModel(
             string name,
             string displayName,
             string groupName,
             string categoryName,
             string value,
             PropertyDataType dataType,
             bool valueEditable,
             IList<string> valueCollection,
             bool displayInCAD,
             bool valueInCurrentCulture = false)
        {
            PropertyName = name;
            PropertyGroupName = groupName;
            Category = categoryName;

            // The "varies" marker for mixed selections is kept as is, because culture conversion
            // would mangle it.
            if (value == Resource.Resource_Property_Varies)
            {
                m_value = value;
            }
            else
            {
                m_value = valueInCurrentCulture ? value : Property.ConvertToCurrentCultureRepresentation(value, dataType);
            }

            // A null or unconvertible value becomes empty text, so bindings never see null.
            if (m_value == null)
            {
                m_value = string.Empty;
            }

            m_dataType = dataType;
            ValueEditable = valueEditable;
            ShowEditValueExtraButton = false;

            if (valueCollection != null)
            {
                // The same rule as for the single value applies to each list item: "varies" and
                // values already in the current culture pass through unchanged.
                ValueCollection.AddRange(from n in valueCollection select n == Resource.Resource_Property_Varies | valueInCurrentCulture ? n : Property.ConvertToCurrentCultureRepresentation(n, dataType));
            }

            // A null display name falls back to the property name for both the display and sorting
            // names.
            m_displayName = displayName == null ? PropertyName : SortingNameSeparator.ParseToDisplayName(displayName);
            SortingName = displayName == null ? PropertyName : SortingNameSeparator.ParseToSortingName(displayName);

            m_displayInCAD = displayInCAD;
            m_displayInCADSupported = true;
        }

        public ExpandablePropertyControlPropertyViewModel(Property prop, string groupName, string categoryName)
            : this(prop.InvariantName, prop.InvariantName, groupName, categoryName, prop.Value, prop.DataType, prop.ValueEditable, prop.ValueCollection, prop.DisplayInCAD)
        {
            // no code, just unify legacy call syntax.
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the sorting name. The actual string used to sort this object, which can differ from localized display name due to string formatting.
        /// </summary>
        public string SortingName { get; set; }

        /// <summary>
        /// Gets or sets the sort order, which takes precedence over the sorting name.
        /// </summary>
        public int SortOrder
        {
            get
            {
                return m_sortOrder;
            }

            set
            {
                m_sortOrder = value;
                OnPropertyChanged("SortOrder");
            }
        }

        public int CompareTo(ExpandablePropertyControlPropertyViewModel other)
        {
            // An explicit SortOrder always comes before the name; equal orders, such as the
            // default 0, fall back to the sorting name.
            int identifier = SortOrder.CompareTo(other.SortOrder);
            if (identifier != 0)
            {
                return identifier;
            }

            // Uses the sorting name, which may differ from the localized display name.
            identifier = String.Compare(SortingName, other.SortingName, StringComparison.CurrentCultureIgnoreCase);
            if (identifier != 0)
            {
                return identifier;
            }

            return 0;
        }

        private string m_displayName = string.Empty;

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get
            {
                // Variant parameters get a suffix to distinguish them from normal properties.
                if (VariantParameter)
                {
                    // The suffix appears only when shown and is never stored in m_displayName.
                    return m_displayName + Resource.Variants_PropertyName;
                }

                return m_displayName;
            }
        }

        /// <summary>
        /// Property Group name.
        /// </summary>
        public string PropertyGroupName { get; set; }

        /// <summary>
        /// Gets or sets the property units type.
        /// </summary>
        /// <value>The property units type.</value>
        public string PropertyUnitsType { get; set; }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; private set; }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public PropertyDataType DataType
        {
            get
            {
                return m_dataType;
            }

            internal set
            {
                m_dataType = value;
            }
        }

        /// <summary>
        /// Gets or sets the data value.
        /// </summary>
        /// <value>The value.</value>
        public virtual string DataValue
        {
            get
            {
                return m_value;
            }

            set
            {
                // Evaluate expression if we can, otherwise, fall back to the plain string.
                if (DataType == PropertyDataType.Number)
                {
                    try
                    {
                        // DataTable.Compute evaluates arithmetic typed as a length, so "2*3"
                        // becomes "6". The table locale follows the user's culture.
                        var dt = new System.Data.DataTable { Locale = System.Threading.Thread.CurrentThread.CurrentCulture };
                        var res = dt.Compute(value, null);

                        var resultTypes = new[] { typeof(double), typeof(int), typeof(decimal), typeof(float) };
                        double threeDouble;
                        // Only numeric results count; infinite or NaN results, such as from
                        // dividing by zero, keep the text the user typed.
                        if (res != DBNull.Value && resultTypes.Any(t => t == res.GetType()) && 
                            double.TryParse(res.ToString(), out threeDouble) && !double.IsInfinity(threeDouble) && !double.IsNaN(threeDouble))
                        {
                            // The result is written in the current culture, the same form the
                            // check below expects.
                            value = threeDouble.ToString(CultureInfo.CurrentCulture);
                        }
                    }
                    catch (Exception)
                    { }
                }

                string valueInCurrentCulture = value;
                // Invalid input is silently ignored, so the old value stays and no change is
                // raised.
                if (ValueValidate(value, out valueInCurrentCulture))
                {
                    // A value that only looks different before normalising, such as "1.50" against
                    // "1.5", is not counted as a change.
                    if (this.m_value == valueInCurrentCulture)
                    {
                        return;
                    }

                    this.m_value = valueInCurrentCulture;
                    OnPropertyChanged("DataValue");

                    UpdateExpressionResult();  // inner properties change
                    // Setting UserChanged also marks the value as needing a commit.
                    UserChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets Value which might be formatted.
        /// </summary>
        /// <value>The value.</value>
        public virtual string DisplayValue
        {
            get
            {
                if (DataType == PropertyDataType.Number && !string.IsNullOrWhiteSpace(NumberFormat))
                {
                    // A format is only applied to lengths; the stored DataValue keeps the
                    // unformatted number.
                    return FormatStringValue(DataValue);
                }

                return DataValue;
            }

            set
            {
                // DataValue does the validation; DisplayValue is raised even when the value was
                // rejected or unchanged, so the binding rereads the stored text.
                DataValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// Gets NumberFormat.
        /// </summary>
        public string NumberFormat { get; set; }

        /// <summary>
        /// Gets or sets message shown on button.
        /// </summary>
        /// <value>Property length tips.</value>
        public string ButtonTooltip
        {
            get
            {
                return buttonTooltip;
            }

            set
            {
                buttonTooltip = value;
                OnPropertyChanged("ButtonTooltip");
            }
        }

        /// <summary>
        /// Gets or sets IsExtendButtonChecked.
        /// </summary>
        /// <value>IsExtendButtonChecked.</value>
        public bool IsExtendButtonChecked
        {
            get
            {
                return isExtendButtonChecked;
            }

            set
            {
                isExtendButtonChecked = value;
                OnPropertyChanged("IsExtendButtonChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value is editable or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the value is editable; otherwise, <c>false</c>.
        /// </value>
        public bool ValueEditable
        {
            get
            {
                return valueEditable;
            }

            set
            {
                valueEditable = value;
                OnPropertyChanged("ValueEditable");
            }
        }

        /// <summary>
        /// Gets or sets the tool tips.
        /// </summary>
        /// <value>
        /// The tool tips.
        /// </value>
        public string ToolTips
        {
            get
            {
                return toolTips;
            }

            set
            {
                toolTips = value;
                OnPropertyChanged("ToolTips");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show edit value extra button].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show edit value extra button]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowEditValueExtraButton
        {
            get
            {
                return showEditValueExtraButton;
            }

            set
            {
                showEditValueExtraButton = value;
                OnPropertyChanged("ShowEditValueExtraButton");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is enable extra button].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is enable extra button]; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnableExtraButton
        {
            get
            {
                return isEnableExtraButton;
            }

            set
            {
                isEnableExtraButton = value;
                OnPropertyChanged("IsEnableExtraButton");
            }
        }

        /// <summary>
        /// Gets or sets a flag to distinguish variant parameters from normal properties.
        /// </summary>
        public bool VariantParameter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [display in cad].
        /// </summary>
        /// <value>
        /// <c>true</c> if [display in cad]; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayInCAD
        {
            get
            {
                return m_displayInCAD;
            }

            set
            {
                m_displayInCAD = value;
                OnPropertyChanged("DisplayInCAD");
                // Any assignment counts as a user change, including setting the same value again.
                UserChanged = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [display in cad supported].
        /// </summary>
        /// <value>
        /// <c>true</c> if [display in cad suppoted]; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayInCADSupported
        {
            get
            {
                // The host application must also support the feature, so setting true here alone
                // is not enough to show it.
                return m_displayInCADSupported && HostApplicationUtility.DisplayInCADSupported;
            }

            set
            {
                m_displayInCADSupported = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag which is true when the user has changed this property.
        /// </summary>
        /// <value>
        /// The userChanged.
        /// </value>
        public virtual bool UserChanged
        {
            get
            {
                return userChanged;
            }

            set
            {
                userChanged = value;
                OnPropertyChanged("UserChanged");
                // Clearing UserChanged also clears the pending commit, and setting it marks one.
                ValueNeedsCommitted = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag which is true when the value needs to be committed.
        /// </summary>
        /// <value>
        /// The value needs committed.
        /// </value>
        public bool ValueNeedsCommitted
        {
            get
            {
                return valueNeedsCommitted;
            }

            set
            {
                valueNeedsCommitted = value;
                OnPropertyChanged("ValueNeedsCommitted");
            }
        }

        /// <summary>
        /// Gets or sets a flag whether the custom value is allowed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow custom value]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowCustomValue
        {
            get
            {
                return allowCustomValue;
            }

            set
            {
                allowCustomValue = value;
                OnPropertyChanged("AllowCustomValue");
            }
        }

        /// <summary>
        /// Determines whether the value meets the data type specification of this property.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <param name="outCurrentCultureValue">The new value corrected for the Current Culture.</param>
        /// <returns>True if value is valid</returns>
        public bool ValueValidate(string value, out string outCurrentCultureValue)
        {
            // default to just using supplied value
            outCurrentCultureValue = value;

            if (value == Resource.Resource_Property_Varies)
            {
                return true;
            }

            // convert between internal data value representation and display ("Current Culture") representation of numbers and dates
            if (m_dataType == PropertyDataType.Number)
            {
                double outValue;
                // The current culture is tried first, then the invariant one, so "1.5" still
                // parses where the comma is the decimal mark.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outValue) || 
                    double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out outValue))
                {
                    // Update our data value with the reformatted value.
                    outCurrentCultureValue = outValue.ToString(CultureInfo.CurrentCulture);
                    return true;
                }
 
                return false;
            }

            if (m_dataType == PropertyDataType.Date)
            {
                DateTime outValue;
                // Any standard pattern of the current culture is accepted, then any invariant
                // pattern; the result is saved as a short date, so the time of day is dropped.
                if (DateTime.TryParseExact(value, CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns(), CultureInfo.CurrentCulture, DateTimeStyles.None, out outValue) ||
                    DateTime.TryParseExact(value, CultureInfo.InvariantCulture.DateTimeFormat.GetAllDateTimePatterns(), CultureInfo.InvariantCulture, DateTimeStyles.None, out outValue))
                {
                    // Update our data value with the reformatted value.
                    outCurrentCultureValue = outValue.ToString("d", CultureInfo.CurrentCulture);
                    return true;
                }

                return false;
            }

            // Types other than length and date are accepted as they are.
            return true;
        }

        /// <summary>
        /// Gets the value collection.
        /// </summary>
        /// <value>The value collection.</value>
        public List<string> ValueCollection
        {
            get
            {
                if (m_valueCollection == null)
                {
                    m_valueCollection = new List<string>();
                }
                return m_valueCollection;
            }
        }

        /// <summary>
        /// Gets the value collection.
        /// </summary>
        /// <value>The value collection.</value>
        public List<string> DisplayValueCollection
        {
            get
            {
                // Rebuilt on every read, so the list always matches the current ValueCollection
                // and format.
                if (ValueCollection != null && DataType == PropertyDataType.Number && !string.IsNullOrWhiteSpace(NumberFormat))
                {
                    if (m_displayValueCollection == null)
                    {
                        m_displayValueCollection = new List<string>();
                    }

                    // Clear the old values.
                    m_displayValueCollection.Clear();

                    // Save the new values
                    m_displayValueCollection.AddRange(from n in ValueCollection select FormatStringValue(n));

                    return m_displayValueCollection;
                }

                return ValueCollection;
            }
        }

        #region Formatting
        /// <summary>
        /// Formats the string value.
        /// </summary>
        /// <param name="originalValue">The original value.</param>
        /// <returns>string value.</returns>
        private string FormatStringValue(string originalValue)
        {
            double realValue = 0d;
            // Parses in the current culture, matching how lengths are stored; text that is not a
            // number is returned unformatted.
            if (double.TryParse(originalValue, out realValue))
            {
                // NumberFormat is a composite format string such as "{0:F2}", so 1.234 becomes
                // "1.23".
                return string.Format(CultureInfo.CurrentCulture, NumberFormat, realValue);
            }

            return originalValue;
        }
        #endregion

        public virtual WelmeRen.Core.Data.AssetService.Objects.CustomProperty ToCustomProperty()
        {
            return new Data.AssetService.Objects.CustomProperty()
            {
                Name = PropertyName,
                Category = (Category == Resource.AssetInstancePropertyCategory_Uncategorized) ? string.Empty : Category,
                Type = WelmeRen.Core.Data.AssetService.Objects.CustomPropertyExtensions.ConvertToCustomDataType(DataType),
                Value = DataValue,
                DisplayInCAD = DisplayInCAD
            };
        }

        #region ExtendedButtonPropertyViewModel
        public ICommand ExtendedButtonCommand
        {
            // A new command object is made on every read.
            get { return new RelayCommand(ExtendedButtonCmd); }
        }

        /// <summary>
        /// Extended button command.
        /// </summary>
        private void ExtendedButtonCmd()
        {
            // Only text and length rows have an extra button action; other types do nothing.
            switch (this.DataType)
            {
                case PropertyDataType.String:
                    {
                        EditAssetStringPropertyByDialog();
                        break;
                    }

                case PropertyDataType.Number:
                    {
                        EditAssetLengthPropertyByMeasure();
                        break;
                    }
            }
        }

        private void EditAssetLengthPropertyByMeasure()
        {
            // The tooltip changes to cancel while measuring; Done puts back the measure tooltip.
            ButtonTooltip = Resource.CancelMeasureTooltip;

            HostApplicationUtility.MeasurePropertyDistance(this);
        }

        private void EditAssetStringPropertyByDialog()
        {
            var newValue = AssetPropertyDialog.ShowAssetPropertyDialog(DisplayName, DataValue, ParametersDict);

            // A null result means the dialog was cancelled, so the value is left unchanged.
            if (newValue == null)
            {
                return;
            }

            DataValue = newValue;
        }

        #endregion ExtendedButtonPropertyViewModel

        /// <summary>
        /// Gets or sets Parameters Dictionary.
        /// </summary>
        public Dictionary<string, FactoryParameter> ParametersDict { get; set; } = new Dictionary<string, FactoryParameter>();

        /// <summary>
        /// Gets or sets inner properties, which means the properties referenced by property expression.
        /// </summary>
        internal IEnumerable<Property> InnerProperties { get; set; }

        protected void UpdateExpressionResult()
        {
            UpdateInnerProperties();
            OnPropertyChanged("ExpressionResult");
        }

        /// <summary>
        /// Update inner properties.
        /// </summary>
        private void UpdateInnerProperties()
        {
            if (DataType != PropertyDataType.String)
            {
                return;
            }

            // Count() enumerates the sequence, which may be a lazy query.
            if (InnerProperties == null || InnerProperties.Count() <= 0)
            {
                return;
            }

            // Update inner properties.
            foreach (Property property in InnerProperties)
            {
                // Every selected property gets the same expression text before the results are
                // read back.
                property.Value = DataValue;
            }
        }

        /// <summary>
        /// Gets expression result.
        /// </summary>
        public string ExpressionResult
        {
            get
            {
                if (this.DataType != PropertyDataType.String)
                {
                    return this.DataValue;
                }

                if (InnerProperties == null || InnerProperties.Count() <= 0)
                {
                    return this.DataValue;
                }

                string result = null;

                // The first result is kept; any later result that differs turns the whole value
                // into "varies".
                foreach (Property property in InnerProperties)
                {
                    if (null == result)
                    {
                        result = property.ExpressionResult;
                    }
                    else
                    {
                        // If multiple-selection, return "varies" when expression results are variant.
                        if (result != property.ExpressionResult)
                        {
                            result = Resource.Resource_Property_Varies;
                        }
                    }
                }

                return result;
            }
        }

        public override string ToString()
        {
            return PropertyName;
        }

        public ImageSource MeasureButtonPicture
        {
            get
            {
                // A new BitmapSource is built on every read of the theme picture.
                return BitmapUtil.Bitmap2BitmapSource((Bitmap)WelmeRen.Core.Wpf.Themes.PaletteThemes.CurrentTheme.MeasureButtonPicture);
            }
        }

        #region ICommandCallbacks Members

        /// <summary>
        /// Called by the host when measuring ends; a null or "Invalid Result" answer only resets
        /// the button state.
        /// </summary>
        public void Done(object result)
        {
            // Use string type here since the measured value is string type
            string measuredValue = result as string;
            if (measuredValue != null && string.Compare(measuredValue, InvalidResult, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Assigned through DisplayValue so the measured text is evaluated and validated
                // like typed input.
                DisplayValue = measuredValue;
            }

            IsExtendButtonChecked = false;
            ButtonTooltip = Resource.MeasureDistanceTooltip;
        }

        private const string INVALID_RESULT = "Invalid Result";

        /// <summary>
        /// Gets invalid result.
        /// </summary>
        /// <value>Invalid result.</value>
        public string InvalidResult
        {
            get
            {
                return INVALID_RESULT;
            }
        }

        #endregion
    }
}
