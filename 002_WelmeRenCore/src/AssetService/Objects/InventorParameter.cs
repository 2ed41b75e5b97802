/*
 * Describes one named parameter as XML attributes: its value, expression, type, unit type,
 * grouping and notes. Lists of alternative expressions and values are written as child elements.
 * AllowCustomValue is stored through a string wrapper, so its attribute only appears when the flag
 * is true.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    public class InventorParameter
    {
        /// <summary>
        /// Both lists are created up front, so callers can add items without a null check.
        /// </summary>
        public InventorParameter()
        {
            ParameterExpressionList = new Collection<string>();
            ParameterValueList = new Collection<string>();
        }

        [XmlAttribute]
        public string ParameterName { get; set; }

        [XmlAttribute]
        public string ParameterValue { get; set; }

        [XmlAttribute]
        public string ParameterExpression { get; set; }

        [XmlAttribute]
        public string ParameterType { get; set; }

        [XmlAttribute]
        public string ParameterUnitsType { get; set; }

        [XmlAttribute]
        public bool IsKey { get; set; }

        [XmlAttribute]
        public string FactoryName { get; set; }

        [XmlAttribute]
        public string ParameterTips { get; set; }

        [XmlAttribute]
        public string GroupName { get; set; }

        [XmlAttribute]
        public string Comment { get; set; }

        [XmlArrayItem("ParameterExpression")]
        public Collection<string> ParameterExpressionList { get; set; }

        [XmlArrayItem("ParameterValue")]
        public Collection<string> ParameterValueList { get; set; }

        [XmlAttribute("AllowCustomValue")]
        public string AllowCustomValueSerializedProperty
        {
            get
            {
                // Returning null for false keeps the attribute out of the XML; when the attribute
                // is absent the setter never runs and the flag stays false.
                return (AllowCustomValue) ? AllowCustomValue.ToString() : null;
            }
            set
            {
                // Boolean.Parse accepts True or False in any letter case and throws on any other
                // text.
                AllowCustomValue = Boolean.Parse(value);
            }
        }
        
        [XmlIgnore]
        public bool AllowCustomValue { get; set; }

          public override string ToString()
        {
            // For example, the name Width with the expression 10 mm gives Width [10 mm].
            return this.ParameterName + String.Format(System.Globalization.CultureInfo.InvariantCulture, " [{0}]", this.ParameterExpression);
        }

        public string ToColumnHeaderString()
        {
            return this.ParameterName;
        }
    }
}
