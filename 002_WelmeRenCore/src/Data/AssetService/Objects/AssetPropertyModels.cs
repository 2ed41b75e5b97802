using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.Properties;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.AssetService.Objects
{
    /// <summary>
    /// This class represents a custom property
    /// </summary>
    public class CustomProperty : ObservableObject
    {
        #region Private Fields
        /// <summary>
        /// The value is held only as a string. Its meaning depends on m_CustomDataType and is read
        /// back through ParseFromString.
        /// </summary>
        private string m_value;
        private string m_category;
        private bool m_displayInCAD = false;
        private string m_name = string.Empty;
        /// <summary>
        /// Text is the default, so a property built without a typed value parses its value as a
        /// plain string.
        /// </summary>
        private CustomDataType m_CustomDataType = CustomDataType.Text;
        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor of CustomProperty
        /// </summary>
        public CustomProperty()
        {
        }

        /// <summary>
        /// Constructor with name property
        /// </summary>
        /// <param name="name">Name of the custom property being created</param>
        public CustomProperty(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Constructor with name property and value property
        /// </summary>
        /// <param name="name">Name of the custom property being created</param>
        /// <param name="value">Value of the custom property being created</param>
        public CustomProperty(string name, object value)
        {
            m_name = name;

            // The last matching check wins, but the value has only one runtime type, so at most
            // one check fires. Any other type (for example float or long) leaves the type as Text,
            // and its ToString() text is stored.
            if (value is bool)
            {
                m_CustomDataType = CustomDataType.YesOrNo;
            }

            if (value is double)
            {
                m_CustomDataType = CustomDataType.Number;
            }

            if (value is DateTime)
            {
                m_CustomDataType = CustomDataType.Date;
            }

            if (value is string)
            {
                m_CustomDataType = CustomDataType.Text;
            }

            if (value is int)
            {
                // An int is stored as Number. It reads back through RealValue as a double, so 5
                // becomes 5.0.
                m_CustomDataType = CustomDataType.Number;
            }

            // Must run after the type is chosen, because ConvertToString casts according to that
            // type. A null value with type Text throws here.
            m_value = ConvertToString(value, m_CustomDataType);
        }

        /// <summary>
        /// Copy Constructor of CustomProperty class
        /// </summary>
        /// <param name="other">The CustomProperty instance to be copied</param>
        public CustomProperty(CustomProperty other)
        {
            this.Name = other.Name;
            // Assigned through the public setters, which raise PropertyChanged on an object that
            // has no subscribers yet.
            this.Value = other.Value;
            this.m_CustomDataType = other.m_CustomDataType;
            this.m_category = other.m_category;
            this.m_displayInCAD = other.m_displayInCAD;
        }
        #endregion

        #region Public Properteis of CustomProperty

        /// <summary>
        /// Gets or sets name of this CustomProperty
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the data type of this custom property
        /// </summary>
        [XmlAttribute]
        public CustomDataType Type
        {
            get
            {
                return m_CustomDataType;
            }
            set
            {
                m_CustomDataType = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Gets or sets the category string of this custom property
        /// </summary>
        public string Category
        {
            get
            {
                return m_category;
            }
            set
            {
                m_category = value;
                OnPropertyChanged("Category");
            }
        }

        /// <summary>
        /// Gets or sets value of this CustomProperty as a string
        /// </summary>
        [XmlAttribute]
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Gets or sets whether this CustomProperty is displayed in CAD
        /// </summary>
        [XmlAttribute]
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
            }
        }


        /// <summary>
        /// Gets real value of this CustomProperty
        /// </summary>
        [XmlAttribute]
        public object RealValue
        {
            get
            {
                // Parsed again on every read. If the stored string no longer parses as the current
                // Type, this yields null for Date and Number and false for YesOrNo.
                return ParseFromString(m_value, m_CustomDataType);
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Convert string type value to C# type depending on CustomDataType using current culture.
        /// </summary>
        public static object ParseFromString(string stringValue, CustomDataType type)
        {
            if (type == CustomDataType.Text)
            {
                // Text is returned as stored. A null string stays null.
                return stringValue;
            }
            else if (type == CustomDataType.Date)
            {
                DateTime date;
                // Parses with the current culture. A date saved under another culture may fail to
                // parse or may swap day and month.
                if (DateTime.TryParse(stringValue, out date))
                {
                    return date;
                }
            }
            else if (type == CustomDataType.Number)
            {
                double number;
                // Uses the current culture, so "1,5" is 1.5 under a comma-decimal culture but
                // fails or differs elsewhere.
                if (double.TryParse(stringValue, NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out number))
                {
                    return number;
                }
            }
            else if (type == CustomDataType.YesOrNo)
            {
                // Only an exact match with the localized "Yes" text is true. Anything else,
                // including text saved under another UI language, reads as false.
                return (stringValue == Properties.Resources.AssetProperties_CustomProperty_Yes);
            }

            // Reached when a Date or Number value fails to parse, or when the type is not one of
            // the four handled types.
            return null;
        }

        /// <summary>
        /// Convert C# type to string type value using current culture.
        /// </summary>
        public static string ConvertToString(object value, CustomDataType type)
        {
            if (type == CustomDataType.Text)
            {
                string strValue = value as string;
                if (strValue == null)
                {
                    // Non-string values fall back to ToString(), which throws on null.
                    return value.ToString();
                }
                return strValue;
            }
            else if (type == CustomDataType.Date)
            {
                DateTime dateTimeValue = (DateTime)value;
                // The short date format of the current culture drops the time of day, so it does
                // not survive a round trip.
                return dateTimeValue.ToShortDateString();
            }
            else if (type == CustomDataType.Number)
            {
                // Culture-sensitive ToString(), which pairs with the current-culture parse in
                // ParseFromString. Under a comma-decimal culture, 2.5 is written as "2,5".
                return value.ToString();
            }
            else if (type == CustomDataType.YesOrNo)
            {
                // The unboxing cast requires an actual bool. Any other value throws
                // InvalidCastException.
                bool isValueYes = (bool)value;
                if (isValueYes == false)
                {
                    // Writes the localized text, which ParseFromString later compares against the
                    // localized Yes.
                    return Properties.Resources.AssetProperties_CustomProperty_No;
                }
                else
                {
                    return Properties.Resources.AssetProperties_CustomProperty_Yes;
                }
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Extension Methods for CustomProperty
    /// </summary>
    public static class CustomPropertyExtensions
    {
        /// <summary>
        /// Convert current Object of CustomDataType type to PropertyDataType Type
        /// </summary>
        /// <returns>Object of type PropertyDataType</returns>
        public static PropertyDataType ConvertToPropertyDataType(this CustomDataType type)
        {
            // Any unknown value maps to String, so the conversion always returns a defined type.
            PropertyDataType propType = PropertyDataType.String;
            switch (type)
            {
                case CustomDataType.Date:
                    propType = PropertyDataType.Date;
                    break;
                case CustomDataType.Number:
                    propType = PropertyDataType.Number;
                    break;
                case CustomDataType.Text:
                    propType = PropertyDataType.String;
                    break;
                case CustomDataType.YesOrNo:
                    propType = PropertyDataType.Boolean;
                    break;
                default:
                    propType = PropertyDataType.String;
                    break;
            }
            return propType;
        }

        /// <summary>
        /// Convert current object of PropertyDataType type to CustomDataType Type
        /// </summary>
        /// <returns>Object of type CustomDataType</returns>
        public static CustomDataType ConvertToCustomDataType(this PropertyDataType type)
        {
            // Any unknown value maps to Text, which mirrors ConvertToPropertyDataType.
            CustomDataType propType = CustomDataType.Text;
            switch (type)
            {
                case PropertyDataType.Date:
                    propType = CustomDataType.Date;
                    break;
                case PropertyDataType.Boolean:
                    propType = CustomDataType.YesOrNo;
                    break;
                case PropertyDataType.Number:
                    propType = CustomDataType.Number;
                    break;
                case PropertyDataType.String:
                    propType = CustomDataType.Text;
                    break;
                default:
                    propType = CustomDataType.Text;
                    break;
            }
            return propType;
        }

        /// <summary>
        /// Convert CustomDataType to Property Datatype
        /// </summary>
        /// <param name="customProp">Object of type CustomProperty</param>
        /// <returns>Object of type Property</returns>
        public static Property ConvertToProperty(this CustomProperty customProp)
        {
            Property prop = new Property();

            prop.DataType = ConvertToPropertyDataType(customProp.Type);
            prop.InvariantName = customProp.Name;
            prop.Category = customProp.Category;
            // CustomProperty stores its value in current-culture text, while Property stores
            // invariant text. This converts from one to the other, so the DataType must be set
            // first.
            prop.Value = Property.ConvertToInvariantCultureRepresentation(customProp.Value, prop.DataType);
            prop.ValueEditable = true;
            prop.DisplayInCAD = customProp.DisplayInCAD;
            if (customProp.Type == CustomDataType.YesOrNo)
            {
                // Boolean properties are offered a fixed choice of "0" and "1" as their invariant
                // values, replacing any entries already present.
                prop.ValueCollection.Clear();
                prop.ValueCollection.Add("0");
                prop.ValueCollection.Add("1");
            }
            return prop;
        }

        /// <summary>
        /// Convert Current Object of Type Property to CustomProperty
        /// </summary>
        /// <param name="prop">Object of type Property</param>
        /// <returns>Object of type CustomProperty</returns>
        public static CustomProperty ConvertToCustomProperty(this Property prop)
        {
            // Reads ValueInCurrentCulture, which reverses the invariant conversion done in
            // ConvertToProperty.
            return new CustomProperty { Name = prop.InvariantName, Value = prop.ValueInCurrentCulture, Type = ConvertToCustomDataType(prop.DataType), Category = prop.Category, DisplayInCAD = prop.DisplayInCAD };
        }
    }
}
