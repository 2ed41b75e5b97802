using WelmeRen.Core.Data.Properties;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// General property object. The name will be converted to invariant name and will be synchronized with other services
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name = {InvariantName}, Value = {Value}, DataType = {DataType}, DisplayInCAD = {DisplayInCAD}")]
    public class Property
    {
        /// <summary>
        /// Booleans are stored in invariant form as "1" or "0".
        /// </summary>
        public const string BooleanTrueValue = "1";
        public const string BooleanFalseValue = "0";
        private const string YesValue = "Yes";
        private const string NoValue = "No";

        private PropertyDataType m_dataType;
        private string m_value;
        private Collection<string> m_ValueCollection;

        /// <summary>
        /// The invariant property name that will be used across languages by backend services
        /// </summary>
        [XmlAttribute("InvariantName")]
        public string InvariantName { get; set; }

        /// <summary>
        /// The property value can be edit or not
        /// </summary>
        [XmlAttribute("ValueEditable")]
        public bool ValueEditable { get; set; }

        /// <summary>
        /// The flag for inventor parameter to show as model element
        /// </summary>
        [XmlAttribute("DisplayInCAD")]
        public bool DisplayInCAD { get; set; }

        /// <summary>
        /// The data type of the property value
        /// </summary>
        [XmlAttribute("DataType")]
        public PropertyDataType DataType
        {
            get
            {
                return m_dataType;
            }
            set
            {
                m_dataType = value;
                // Setting the type to Enums with a non-empty value turns it into a Boolean right
                // away.
                this.ConvertEnumsToBooleans();
            }
        }

        /// <summary>
        /// The property category information that can be display with localized version based on UI user language setting
        /// </summary>
        [XmlAttribute("Category")]
        public string Category { get; set; }

        /// <summary>
        /// The value of the property object
        /// </summary>
        [XmlElement("Value")]
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                // Both setters run the conversion, because XML deserialization may assign DataType
                // and Value in either order.
                this.ConvertEnumsToBooleans();
            }
        }

        /// <summary>
        /// Expression evaluator
        /// </summary>
        [XmlIgnore]
        internal IExpressionEvaluator Evaluator { get; set; }

        /// <summary>
        /// Get the expression calculation result
        /// </summary>
        [XmlIgnore]
        public string ExpressionResult
        {
            get
            {
                // Only String values are evaluated. Other types return the raw invariant value.
                if (this.DataType != PropertyDataType.String)
                    return this.m_value;

                //String type data
                if (this.Evaluator == null)
                    return Value;
                else
                    return this.Evaluator.Evaluate(this.m_value);
            }
        }

        /// <summary>
        /// Get or set the property in current language representation
        /// </summary>
        public string ValueInCurrentCulture
        {
            get
            {
                if (this.DataType == PropertyDataType.String)
                {
                    //String type data
                    return this.ExpressionResult;
                }

                // A Number that cannot be parsed yields null here.
                return ConvertToCurrentCultureRepresentation(this.Value, this.DataType);
            }
        }

        /// <summary>
        /// Allowed value collections this value must follow. Only apply to String data type. Will be empty if no constraints presented.
        /// </summary>
        public Collection<string> ValueCollection
        {
            get
            {
                if (this.m_ValueCollection == null)
                {
                    this.m_ValueCollection = new Collection<string>();
                }

                return this.m_ValueCollection;
            }

            set { this.m_ValueCollection = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Property()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="source"></param>
        /// <param name="copyEvaluator"></param>
        public Property(Property source, bool copyEvaluator = false)
        {
            this.CopyFrom(source, copyEvaluator);
        }

        /// <summary>
        /// Copy all information from source
        /// </summary>
        /// <param name="source"></param>
        /// <param name="copyEvaluator"></param>
        public void CopyFrom(Property source, bool copyEvaluator = false)
        {
            if (source == null) return;

            this.InvariantName = source.InvariantName;
            // DataType is copied before Value, so an Enums source arrives here as Boolean.
            this.DataType = source.DataType;
            this.Value = source.Value;
            this.Category = source.Category;
            this.ValueEditable = source.ValueEditable;
            this.DisplayInCAD = source.DisplayInCAD;

            //Value collection
            this.ValueCollection.Clear();
            foreach (var value in source.ValueCollection)
            {
                this.ValueCollection.Add(value);
            }

            if (copyEvaluator)
                this.Evaluator = source.Evaluator;
        }

        /// <summary>
        /// convert the invariant culture or current culture property value in to current culture expression
        /// </summary>
        /// <param name="valueInInvariantCulture"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string ConvertToCurrentCultureRepresentation(string valueInInvariantCulture, PropertyDataType dataType)
        {
            // Tries invariant parsing first, then the user's culture. Example: "3.5" shows as
            // "3,5" in a comma-decimal culture.
            if (dataType == PropertyDataType.String)
            {
                return valueInInvariantCulture;
            }
            else if (dataType == PropertyDataType.Date)
            {
                // Try to parse data from Invariant Culture
                if (!DateTime.TryParse(valueInInvariantCulture, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                    && !DateTime.TryParse(valueInInvariantCulture, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)) //try to parse date from Current Culture
                    return null;
                return date.ToString("d", CultureInfo.CurrentCulture);
            }
            else if (dataType == PropertyDataType.Number)
            {
                // Try to parse data from Invariant Culture
                bool isNumeric = double.TryParse(valueInInvariantCulture, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
                if (!isNumeric)
                    isNumeric = double.TryParse(valueInInvariantCulture, System.Globalization.NumberStyles.Float, CultureInfo.CurrentCulture, out value); //try to parse number from Current Culture
                if (isNumeric)
                    return value.ToString(CultureInfo.CurrentCulture);
            }
            else if (dataType == PropertyDataType.Boolean || dataType == PropertyDataType.Enums)
            {
                // A null value is returned as null. Values not recognised as yes or no
                // are returned unchanged.
                bool isBooleanValue = bool.TryParse(valueInInvariantCulture, out bool booleanValue);
                if (isBooleanValue && booleanValue || string.Equals(valueInInvariantCulture, BooleanTrueValue, StringComparison.InvariantCulture) || string.Equals(valueInInvariantCulture, YesValue, StringComparison.InvariantCulture))
                    return Resources.AssetProperties_CustomProperty_Yes;
                else if (isBooleanValue && !booleanValue || string.Equals(valueInInvariantCulture, BooleanFalseValue, StringComparison.InvariantCulture) || string.Equals(valueInInvariantCulture, NoValue, StringComparison.InvariantCulture))
                    return Resources.AssetProperties_CustomProperty_No;
                return valueInInvariantCulture;
            }
            return null;
        }

        /// <summary>
        /// convert the invariant culture or current culture property value in to invariant culture expression
        /// </summary>
        /// <param name="expressionValue"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ConvertToInvariantCultureRepresentation(string expressionValue, PropertyDataType type)
        {
            // Order is the reverse of the other conversion: current culture first, then invariant.
            // Example: "1,5" in a comma-decimal culture becomes "1.5"; in an invariant culture,
            // grouping makes "1,5" parse as 15.
            if (type == PropertyDataType.String)
                return expressionValue;
            else if (type == PropertyDataType.Date)
            {
                if (DateTime.TryParseExact(expressionValue, CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns(), CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date)                                  //try to parse date from Current Culture patterns
                    || DateTime.TryParseExact(expressionValue, CultureInfo.InvariantCulture.DateTimeFormat.GetAllDateTimePatterns(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) //try to parse date from Invariant Culture pattern
                    return date.ToString("d", CultureInfo.InvariantCulture);
            }
            else if (type == PropertyDataType.Number)
            {
                if (double.TryParse(expressionValue, System.Globalization.NumberStyles.Float, CultureInfo.CurrentCulture, out double value)        //try to parse number from Current Culture pattern
                    || double.TryParse(expressionValue, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out value))        //try to parse number from Invariant Culture pattern
                    return value.ToString(CultureInfo.InvariantCulture);
            }
            else if (type == PropertyDataType.Boolean || type == PropertyDataType.Enums)
            {
                // Accepts "true"/"false", the localized yes and no, "Yes"/"No" and "1"/"0".
                // Anything else falls through and returns null.
                bool isBooleanValue = bool.TryParse(expressionValue, out bool booleanValue);
                if ((isBooleanValue && booleanValue) || expressionValue.Equals(Resources.AssetProperties_CustomProperty_Yes, StringComparison.InvariantCulture) || expressionValue.Equals(YesValue, StringComparison.InvariantCulture) || expressionValue.Equals(BooleanTrueValue))
                    return BooleanTrueValue;
                else if ((isBooleanValue && !booleanValue) || expressionValue.Equals(Resources.AssetProperties_CustomProperty_No, StringComparison.InvariantCulture) || expressionValue.Equals(NoValue, StringComparison.InvariantCulture) || expressionValue.Equals(BooleanFalseValue))
                    return BooleanFalseValue;
            }
            return null;
        }

        #region Equal and GetHashCode
        /// <summary>
        /// Category and ValueCollection are not compared, so properties that differ only in those
        /// count as equal and Merge will not copy them.
        /// </summary>
        public bool EqualsByDeepComparison(Property other)
        {
            if (other == null) return false;

            if (this.InvariantName == other.InvariantName
                && this.Value == other.Value
                && this.DataType == other.DataType
                && this.ValueEditable == other.ValueEditable
                && this.DisplayInCAD == other.DisplayInCAD)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        /// <summary>
        /// Converts an Enums value to Boolean: "yes" or "true" in any case, or "1", becomes "1", and every other
        /// non-empty value becomes "0". An empty or null value keeps the Enums type.
        /// </summary>
        public void ConvertEnumsToBooleans()
        {
            if (this.DataType == PropertyDataType.Enums && !string.IsNullOrEmpty(m_value))
            {
                this.m_dataType = PropertyDataType.Boolean;
                this.m_value = this.m_value.Equals(YesValue, StringComparison.OrdinalIgnoreCase) || this.m_value.Equals(BooleanTrueValue, StringComparison.Ordinal) || this.m_value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase) ? BooleanTrueValue : BooleanFalseValue;
            }
        }
    }
}
