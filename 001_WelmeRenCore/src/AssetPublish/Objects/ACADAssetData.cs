/*
 * Holds the publish data for a block asset and reads and writes it as XML under the root element
 * Asset. CreateFromFamily fills a new instance from a Family and from an optional
 * PublishSettings.xml file in the family's folder. Older XML can still carry the BOM, summary and
 * descriptor string dictionaries, which are read but never written back.
 * ConvertToInstancePropertyModel moves those dictionaries and CustomProperties into groups of
 * InstanceProperties and then empties them. SaveToString first puts custom values into
 * invariant-culture form, and ConvertToCurrentCulture turns the instance model's custom values
 * back. After InitPropertiesEvaluator registers the object, the instance model uses it to evaluate
 * expressions.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeRen.Core.AssetPublish.Objects
{
    /// <summary>
    /// The root name, not the class name, decides the XML element, so changing it would stop XML
    /// written with an Asset root from loading.
    /// </summary>
    [XmlRoot("Asset")]
    public class ACADAssetData : IExpressionEvaluator
    {

        /// <summary>
        /// Created on the first read of ProcessProperties; having no setter, the XML serializer
        /// adds items through the getter.
        /// </summary>
        private Collection<CategoryProperty> m_ProcessProperties;
        /// <summary>
        /// Plain storage; a null value makes HasLayerProperty false and leaves the layer out of
        /// Equals.
        /// </summary>
        private FactoryLayer m_LayerProperty;
        private Collection<CustomProperty> m_CustomProperties;
        /// <summary>
        /// Null until first read or set; the getter then creates a default model.
        /// </summary>
        private FactoryAssetInstancePropertyModel m_InstanceProperties;

        // deprecated properties
        private SerializableStringDictionary m_deprecatedBOMProperties;
        /// <summary>
        /// Like the BOM dictionary, these stay null unless the deserializer or a caller touches the
        /// property, which the conversion methods check before use.
        /// </summary>
        private SerializableStringDictionary m_deprecatedSummaryProperties;
        private SerializableStringDictionary m_deprecatedDescriptorProperties;

        /// <summary>
        /// Passed to the expression parser so expressions are evaluated with no named parameters;
        /// nothing in this class adds entries.
        /// </summary>
        private Dictionary<string, FactoryParameter> EMPTYPARAMETERDICT = new Dictionary<string, FactoryParameter>(); 

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public ACADAssetData()
        {

            InsertPoint = new Point3();
            Associate3DPath = "";
            // Only Az, Nx, Oy and Pw are set to 1, and every other component stays 0;
            // ComponentLocation.Equals compares all sixteen values with tolerance.
            Associated3DModelPivotTransform = new ComponentLocation();
            Associated3DModelPivotTransform.Az = 1.0;
            Associated3DModelPivotTransform.Nx = 1.0;
            Associated3DModelPivotTransform.Oy = 1.0;
            Associated3DModelPivotTransform.Pw = 1.0;
            TranslatedDWGPathForAssociate3D = "";
            // Defaults for blank data; CreateFromFamily reverses both flags for family-based data.
            EnableExtrusion = true;
            KeepOriginal3D = false;
            ExtrusionHeight = 1.0;
            // With no PublishSettings.xml, a family-based asset keeps this unit and the 1.0
            // height.
            Unit = LengthUnit.Inch;
            IsUnderAssetBuilderEnvironment = false;

        }

        /// <summary>
        /// Builds publish data from a family: name, current simulation category, layer, custom
        /// properties, the family's instance model, and extrusion settings from the family folder.
        /// </summary>
        public static ACADAssetData CreateFromFamily(Family family)
        {
            ACADAssetData data = new ACADAssetData();

            // A null family gives a default-constructed instance rather than null.
            if (family == null)
            {
                return data;
            }

            data.Name = family.Name;
            // Family data keeps the original 3D model and turns off extrusion, the opposite of the
            // constructor defaults.
            data.KeepOriginal3D = true;
            data.EnableExtrusion = false;

            // ProcessProperties
            if (family.SimulationProperty.CurrentCategory != null)
            {
                // The instance is new, so ProcessProperties holds at most this one category after
                // the call.
                data.ProcessProperties.Add(family.SimulationProperty.CurrentCategory);
                data.HasSimulationProperties = true;
            }

            // LayerProperty
            data.LayerProperty = family.LayerProperty;
            
            // Passing false and checking for null means a family without a custom group adds no
            // custom properties.
            PropertyGroup customPropertiesGroup = family.InstanceProperties.CustomPropertiesGroup(false);
            if (customPropertiesGroup != null)
            {
                foreach (Property property in customPropertiesGroup.Properties)
                {
                    // These are also present in the instance model assigned below; a later
                    // ConvertToInstancePropertyModel clears that model's custom group and refills
                    // it from this list.
                    data.CustomProperties.Add(property.ConvertToCustomProperty());
                }
            }

            // InstanceProperties
            data.InstanceProperties = family.InstanceProperties;

            // The settings file is looked for directly in the family's directory under this fixed
            // name.
            var publishSettingsFileName = Path.Combine(family.DirectoryPath, "PublishSettings.xml");

            if (File.Exists(publishSettingsFileName))
            {
                // Only the extrusion height and unit are taken from the settings.
                PublishSettings setting = SerializableUtil.Load<PublishSettings>(publishSettingsFileName);
                data.ExtrusionHeight = setting.ExtrusionHeight;
                data.Unit = setting.ExtrusionUnit;
            }

            return data;
        }

        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public PublishTargetType LastPublishTargetType { get; set; }

        [XmlElement]
        public string LastPublishDestination { get; set; }

        [XmlElement]
        public Point3 InsertPoint { get; set; }

        [XmlElement]
        public LengthUnit Unit { get; set; }

        [XmlElement]
        public double ExtrusionHeight { get; set; }

        [XmlElement]
        public bool EnableExtrusion { get; set; }

        /// <summary>
        /// gets/sets whether it should keep the original 3d model instead of generating one from flatworld dwg
        /// </summary>
        /// <value>true if keep original 3d, false if generate 3d from 2d plan models</value>
        public bool KeepOriginal3D { get; set; }

        /// <summary>
        /// Reads the old BOMProperties element into this property; the getter creates an empty
        /// dictionary, so callers never get null.
        /// </summary>
        [XmlElement("BOMProperties")]
        public SerializableStringDictionary DeprecatedBOMProperties
        {
            set
            {
                m_deprecatedBOMProperties = value;
            }
            get
            {
                if (m_deprecatedBOMProperties == null)
                {
                    m_deprecatedBOMProperties = new SerializableStringDictionary();
                }
                return m_deprecatedBOMProperties;
            }
        }

        /// <summary>
        /// We don't serialize this.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeDeprecatedBOMProperties()
        {
            return false;
        }


        /// <summary>
        /// Same handling as the BOM dictionary, for the old SummaryProperties element.
        /// </summary>
        [XmlElement("SummaryProperties")]
        public SerializableStringDictionary DeprecatedSummaryProperties
        {
            set
            {
                m_deprecatedSummaryProperties = value;
            }
            get
            {
                if (m_deprecatedSummaryProperties == null)
                {
                    m_deprecatedSummaryProperties = new SerializableStringDictionary();
                }
                return m_deprecatedSummaryProperties;
            }
        }

        public bool ShouldSerializeDeprecatedSummaryProperties()
        {
            return false;
        }

        /// <summary>
        /// Same handling for the old DescriptorProperties element.
        /// </summary>
        [XmlElement("DescriptorProperties")]
        public SerializableStringDictionary DeprecatedDescriptorProperties
        {
            set
            {
                m_deprecatedDescriptorProperties = value;
            }
            get
            {
                if (m_deprecatedDescriptorProperties == null)
                {
                    m_deprecatedDescriptorProperties = new SerializableStringDictionary();
                }
                return m_deprecatedDescriptorProperties;
            }
        }

        public bool ShouldSerializeDeprecatedDescriptorProperties()
        {
            return false;
        }

        /// <summary>
        /// There is no setter, so deserialization and callers add to the collection the getter
        /// returns.
        /// </summary>
        [XmlElement]
        public Collection<CategoryProperty> ProcessProperties
        {
            get
            {
                if (m_ProcessProperties == null)
                {
                    m_ProcessProperties = new Collection<CategoryProperty>();
                }
                return m_ProcessProperties;
            }
        }


        [XmlElement]
        public bool HasSimulationProperties { get; set; }

        [XmlElement]
        public FactoryLayer LayerProperty
        {
            get
            {
                return m_LayerProperty;
            }
            set
            {
                m_LayerProperty = value;
            }
        }

        /// <summary>
        /// Derived from LayerProperty and kept out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool HasLayerProperty
        {
            get
            {
                return (LayerProperty != null);
            }

        }

        [XmlElement]
        public Collection<CustomProperty> CustomProperties
        {
            get
            {
                if (m_CustomProperties == null)
                {
                    m_CustomProperties = new Collection<CustomProperty>();
                }
                return m_CustomProperties;
            }
        }

        /// <summary>
        /// Reading never returns null, because the getter creates a model when the field is null.
        /// Setting null only lasts until the next read.
        /// </summary>
        [XmlElement]
        public FactoryAssetInstancePropertyModel InstanceProperties
        {
            get
            {
                if (this.m_InstanceProperties == null)
                {
                    this.m_InstanceProperties = FactoryAssetInstancePropertyModel.Create();
                }
                return this.m_InstanceProperties;
            }
            set
            {
                this.m_InstanceProperties = value;
            }
        }

        #region AssemblyDesigner 3D
        /// <summary>
        /// Stores the file path of the 3D model associated with the 2D block.
        /// </summary>
        [XmlElement]
        public string Associate3DPath { get; set; }

        /// <summary>
        /// Stores the transform of the 3D operation.
        /// </summary>
        [XmlElement]
        public ComponentLocation Associated3DModelPivotTransform { get; set; }

        /// <summary>
        /// Once the 3D model is empty, we translate this model from the 2D plan model. 
        /// However, the block is the in DWG file format. We need a instance of Acad3dAssetPublishInformation
        /// to save the extra data correspond to this DWG file. We store the .Build.xml path in here.  
        /// </summary>
        [XmlElement]
        public string TranslatedDWGPathForAssociate3D { get; set; }
        #endregion

        ///////////////////////////////////////////////////////////////////
        #region BLOCK ASSET HELPER METHODS (XML SERIALIZATION)

        //////////////////////////////// BLOCK ASSET HELPER METHODS ////////////////////////////////////
        /*The methods below are used we serialize AcadAssetData to xml and vice versa*/

        /// <summary>
        /// Saves the ACAD Document information to an Xml string variable
        /// </summary>
        /// <returns>A Xml string variable</returns>
        public string SaveToString()
        {
            // Custom values are rewritten in place before serialization, so the XML is the same
            // under any current culture. They keep the invariant form afterwards, because
            // ConvertToCurrentCulture only touches the instance model.
            ConvertToInvariantCulture();
            return SerializableUtil.SerializeToString<ACADAssetData>(this);
        }

        /// <summary>
        /// Both objects must agree on whether a layer is present before the field-by-field
        /// comparison. Custom properties must match in order as well as in content, and
        /// ExtrusionHeight must match exactly, with no tolerance.
        /// </summary>
        public override bool Equals(object obj)
        {
            ACADAssetData other = obj as ACADAssetData;
            if (other == null)
            {
                return false;
            }
            if (this.HasLayerProperty != other.HasLayerProperty)
            {
                return false;
            }
            // Only the fields listed here count; 3D link, transform, extrusion flag and instance
            // properties do not affect equality. Name may be null.
            return string.Equals(Name, other.Name)
                && InsertPoint.Equals(other.InsertPoint)
                && Unit == other.Unit
                && ExtrusionHeight == other.ExtrusionHeight
                && (HasLayerProperty ? LayerProperty.Equals(other.LayerProperty) : true)
                && KeepOriginal3D == other.KeepOriginal3D
                && CustomProperties.SequenceEqual(other.CustomProperties);
            // other properties are ignored for now since we are only checking this for the sake of going through UploadPublish Page
        }

        public void ConvertToInvariantCulture()
        {
            // Reads the field rather than the getter, so no empty collection is created just to
            // check it.
            if (m_CustomProperties != null && m_CustomProperties.Any())
            {
                foreach (CustomProperty cp in m_CustomProperties)
                {
                    // Each value is converted using its own type mapped to a PropertyDataType.
                    cp.Value = Property.ConvertToInvariantCultureRepresentation(cp.Value, cp.Type.ConvertToPropertyDataType());
                }
            }
        }

        /// <summary>
        /// Moves old dictionary data and CustomProperties into instance model groups, creating each
        /// group only when there is data for it. It then clears each source, so a second call adds
        /// nothing again.
        /// </summary>
        public void ConvertToInstancePropertyModel()
        {
            if (m_deprecatedBOMProperties != null && m_deprecatedBOMProperties.Count > 0)
            {
                var projectList = this.InstanceProperties.ProjectPropertiesGroup(create: true);
                foreach (KeyValuePair<string, string> kv in m_deprecatedBOMProperties)
                {
                    // Entries with empty or whitespace values are dropped rather than migrated.
                    if (!string.IsNullOrWhiteSpace(kv.Value))
                    {
                        projectList.AddProperty(kv.Key, kv.Value, string.Empty, PropertyDataType.String);
                    }

                }
                // Clearing empties the list, so later calls and the source emptiness checks see no
                // BOM data.
                m_deprecatedBOMProperties.Clear();
            }
            if (m_deprecatedSummaryProperties != null && m_deprecatedSummaryProperties.Count > 0)
            {
                var summaryList = this.InstanceProperties.SummaryPropertiesGroup(create: true);
                foreach (KeyValuePair<string, string> kv in m_deprecatedSummaryProperties)
                {
                    if (!string.IsNullOrWhiteSpace(kv.Value))
                    {
                        summaryList.AddProperty(kv.Key, kv.Value, string.Empty, PropertyDataType.String);
                    }
                }
                m_deprecatedSummaryProperties.Clear();
            }
            if (m_deprecatedDescriptorProperties != null && m_deprecatedDescriptorProperties.Count > 0)
            {
                var descriptorGroup = this.InstanceProperties.DescriptorPropertiesGroup(create: true);
                foreach (KeyValuePair<string, string> kv in m_deprecatedDescriptorProperties)
                {
                    if (!string.IsNullOrWhiteSpace(kv.Value))
                    {
                        // Example: {"Descriptor":"Pump","Size":"L"} adds Descriptor=Pump shown in
                        // CAD and DescriptorExt=L hidden. Every key other than Descriptor is added
                        // under the single name DescriptorExt.
                        if (kv.Key == "Descriptor")
                        {
                            descriptorGroup.AddProperty("Descriptor", kv.Value, string.Empty, PropertyDataType.String, displayInCAD: true);
                        }
                        else
                        {
                            descriptorGroup.AddProperty("DescriptorExt", kv.Value, string.Empty, PropertyDataType.String, displayInCAD: false);
                        }
                    }
                }
                m_deprecatedDescriptorProperties.Clear();
            }

            if (m_CustomProperties != null && m_CustomProperties.Any())
            {
                var customGroup = this.InstanceProperties.CustomPropertiesGroup(create: true);
                // Existing custom properties in the model are removed first, so this list replaces
                // the group's content rather than merging with it.
                customGroup.Properties.Clear();

                foreach (var cp in m_CustomProperties)
                {
                    customGroup.AddProperty(cp.ConvertToProperty());
                }

                // Once moved, the list is emptied, so serialization and ConvertToInvariantCulture
                // no longer see these values here.
                m_CustomProperties.Clear();
            }
        }

        /// <summary>
        /// Converts the instance model's custom values to current-culture form. Passing false means
        /// no custom group is created when none exists.
        /// </summary>
        public void ConvertToCurrentCulture()
        {
            PropertyGroup customProperties = this.InstanceProperties.CustomPropertiesGroup(create: false);
            if (customProperties != null && customProperties.Properties.Count > 0)
            {
                foreach (Property p in customProperties.Properties)
                {
                    p.Value = Property.ConvertToCurrentCultureRepresentation(p.Value, p.DataType);
                }
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region IExpressionEvaluator
        /// <summary>
        /// Because each group is requested with true, evaluating the condition creates any missing
        /// summary, project, descriptor or custom group. Only after that is this object registered
        /// as the model's evaluator.
        /// </summary>
        public void InitPropertiesEvaluator()
        {
            if (InstanceProperties != null
                && InstanceProperties.SummaryPropertiesGroup(true) != null 
                && InstanceProperties.ProjectPropertiesGroup(true) != null
                && InstanceProperties.DescriptorPropertiesGroup(true) != null
                && InstanceProperties.CustomPropertiesGroup(true) != null)
            {
                this.InstanceProperties.SetEvaluator(this);
            }
        }

        public string Evaluate(string expression)
        {
            // Parses with an empty parameter dictionary, so expressions cannot refer to named
            // parameters through this evaluator.
            return ExpressionParseUtils.ParseExpression(expression, EMPTYPARAMETERDICT);
        }

        #endregion

        /// <summary>
        /// if this is set to true, the instance property model needs to be reinitialized with current culture
        /// </summary>
        [XmlElement]
        public bool IsUnderAssetBuilderEnvironment { get; set; }

    }
}
