using WelmeRen.Core.Data.AssetService.Objects;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// A collection of properties for an asset or an asset instance
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name = {InvariantName}")]
    public class PropertyGroup
    {
        /// <summary>
        /// The invariant property group name that will be used across languages by backend services
        /// </summary>
        [XmlAttribute("InvariantName")]
        public string InvariantName { get; set; }

        private Collection<Property> m_properties;
        /// <summary>
        /// Gets or sets the collection of properties for an asset or an asset instance
        /// </summary>
        [XmlArrayItem("Property", typeof(Property))]
        public Collection<Property> Properties
        {
            // Never returns null; a null set is replaced by an empty collection on the next read.
            get
            {
                if (m_properties == null)
                {
                    m_properties = new Collection<Property>();
                }

                return m_properties;
            }
            set { m_properties = value; }
        }

        /// <summary>
        /// Gets or sets whether the added property values to this group are editable
        /// </summary>        
        [XmlIgnore]
        public bool AddedPropertiesAreEditable { get; set; } = true;

        /// <summary>
        /// default constructor
        /// </summary>
        public PropertyGroup()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="source"></param>
        /// <param name="copyEvaluator"></param>
        public PropertyGroup(PropertyGroup source, bool copyEvaluator = false)
        {
            // Without copyEvaluator the copy and its properties have no evaluator, so String
            // values are returned unevaluated.
            this.CopyFrom(source, copyEvaluator);
        }

        /// <summary>
        /// Copy all information from source
        /// </summary>
        /// <param name="source"></param>
        /// <param name="copyEvaluator"></param>
        public void CopyFrom(PropertyGroup source, bool copyEvaluator = false)
        {
            if (source == null) return;

            this.InvariantName = source.InvariantName;
            this.PropertySetEditable = source.PropertySetEditable;
            // This property is not serialized, so copying it here is the only way a copy keeps the
            // read-only setting.
            this.AddedPropertiesAreEditable = source.AddedPropertiesAreEditable;
            if (copyEvaluator)
                Evaluator = source.Evaluator;

            //properties
            this.Properties.Clear();
            foreach (var prop in source.Properties)
            {
                // AddProperty overwrites the copied ValueEditable with AddedPropertiesAreEditable,
                // which was assigned above.
                this.AddProperty(new Property(prop, copyEvaluator));
            }
        }

        /// <summary>
        /// Copy valuable information from source
        /// </summary>
        /// <param name="source"></param>
        /// <param name="copyEvaluator"></param>
        public void CopyNonEmptyFrom(PropertyGroup source, bool copyEvaluator = false)
        {
            // Unlike CopyFrom, AddedPropertiesAreEditable is not copied, so the target keeps its
            // own setting.
            if (source == null) return;

            this.InvariantName = source.InvariantName;
            this.PropertySetEditable = source.PropertySetEditable;
            if (copyEvaluator)
                Evaluator = source.Evaluator;

            //properties
            this.Properties.Clear();
            foreach (var prop in source.Properties)
            {
                // Blank values are dropped, except in the Custom group, where every property is
                // kept even when empty.
                if (!string.IsNullOrWhiteSpace(prop.Value) || source.InvariantName == InstancePropertiesConstants.CUSTOM_PROPERTY_GROUP_NAME)
                {
                    this.AddProperty(new Property(prop, copyEvaluator));
                }
            }
        }

        [XmlAttribute("PropertySetEditable")]
        public bool PropertySetEditable { get; set; }

        #region Evaluator
        [XmlIgnore]
        internal IExpressionEvaluator Evaluator { get; set; }

        #endregion

        #region Add/Delete/Find Property
        /// <summary>
        /// Always appends without checking for duplicate names, and overwrites ValueEditable with
        /// the group setting.
        /// </summary>
        public Property AddProperty(Property prop)
        {
            prop.ValueEditable = this.AddedPropertiesAreEditable;

            this.Properties.Add(prop);
            return prop;
        }

        /// <summary>
        /// Convenient method to add a property, if the property exists, return the add-ed property object
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <param name="propertyCategory"></param>
        /// <param name="propertyDataType"></param>
        /// <returns></returns>
        public Property AddProperty(string propertyName, string propertyValue, string propertyCategory, PropertyDataType propertyDataType)
        {
            return this.AddProperty(propertyName, propertyValue, propertyCategory, propertyDataType, false);
        }

        /// <summary>
        /// Convenient method to add a property, if the property exists, return the add-ed property object
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <param name="propertyCategory"></param>
        /// <param name="propertyDataType"></param>
        /// <param name="displayInCAD"></param>
        /// <returns></returns>
        public Property AddProperty(string propertyName, string propertyValue, string propertyCategory, PropertyDataType propertyDataType, bool displayInCAD)
        {
            var prop = this.GetProperty(propertyName);
            if (prop == null)
            {
                prop = new Property();
                this.AddProperty(prop);
            }

            prop.InvariantName = propertyName;
            // DataType is set before Value so that an Enums value is converted to Boolean once the
            // value arrives.
            prop.DataType = propertyDataType;
            prop.Evaluator = this.Evaluator;
            prop.Value = propertyValue;
            prop.ValueEditable = this.AddedPropertiesAreEditable;
            prop.Category = propertyCategory;
            prop.DisplayInCAD = displayInCAD;
            return prop;
        }

        /// <summary>
        /// update existing property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <param name="propertyCategory"></param>
        /// <param name="propertyDataType"></param>
        /// <returns></returns>
        public Property UpdateProperty(string propertyName, string propertyValue, string propertyCategory, PropertyDataType propertyDataType)
        {
            // Does nothing and returns null when the name is missing; unlike AddProperty it never
            // creates a property.
            var prop = this.GetProperty(propertyName);
            if (prop == null)
            {
                return null;
            }

            prop.DataType = propertyDataType;
            prop.Value = propertyValue;
            prop.Category = propertyCategory;
            return prop;
        }

        public void RemoveProperty(string propertyName)
        {
            var prop = this.GetProperty(propertyName);
            if (prop == null) return;

            this.Properties.Remove(prop);
        }

        public Property GetProperty(string propertyName)
        {
            var property = this.Properties.FirstOrDefault(p => p.InvariantName == propertyName);
            if (property == null) return null;

            return property;
        }
        #endregion

        #region Equal and GetHashCode
        /// <summary>
        /// Throws if otherPropertyG is null. Compares property count and each name's deep equality;
        /// the group's own name and flags are not compared.
        /// </summary>
        public bool EqualsByDeepComparison(PropertyGroup otherPropertyG)
        {
            if (this.Properties.Count != otherPropertyG.Properties.Count)
                return false;

            foreach (var prop in this.Properties)
            {
                var otherProp = otherPropertyG.Properties.FirstOrDefault(p => p.InvariantName == prop.InvariantName);
                if (otherProp == null) return false;
                if (!prop.EqualsByDeepComparison(otherProp)) return false;
            }
            return true;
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
    }
}
