/*
 * Models building-service connectors as objects that can be written to an XML string, rebuilt from
 * one, or rendered as localized label and value text. The abstract base holds the shared data
 * (name, description, definition type, shape and position) and is the root type for XmlSerializer;
 * each sealed subclass adds the fields of its own discipline. Text output runs from ToTextString
 * through the virtual ConnectorProperties: the base supplies the name entry, and each override
 * appends its own entries, turning enum values into resource text and picking dimension entries by
 * the connector's shape. XML is always written and read through the base type, so the concrete
 * subclass is recorded in the document and recreated on deserialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using Properties = WelmeRen.Core.Data.Properties;

namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// Each XmlInclude lets a serializer built for the base type recognise that subclass, write it
    /// with an xsi:type marker, and create it again when reading; a new subclass that is not listed
    /// here cannot be serialized by ToXMLString.
    /// </summary>
    [Serializable]
    [XmlRoot(nameof(BIMConnector))]
    [XmlInclude(typeof(BIMCableTrayConnector))]
    [XmlInclude(typeof(BIMConduitConnector))]
    [XmlInclude(typeof(BIMDuctConnector))]
    [XmlInclude(typeof(BIMElectricalConnector))]
    [XmlInclude(typeof(BIMPipeConnector))]
    public abstract class BIMConnector
    {
        /// <summary>
        /// Parameterless constructor required for serialization.
        /// </summary>
        protected BIMConnector() { }

        /// <summary>
        /// Subclass constructors pass their fixed definition type here, so DefinitionType always
        /// matches the concrete class for objects built in code.
        /// </summary>
        protected BIMConnector(string name, BIMConnectorDefinitionTypeEnum definitionType)
        {
            Name = name;
            DefinitionType = definitionType;
            // A newly built connector starts with the undefined shape, so the shape-dependent
            // dimension entries in the overrides stay hidden until a caller sets a real shape.
            ConnectorShape = BIMConnectorShapeEnum.kUndefinedShapeConnector;
        }

        /// <summary>
        /// The XML element names are fixed by these attributes, so renaming a property keeps stored
        /// XML readable only while the attribute's name stays the same.
        /// </summary>
        [XmlElement(nameof(DefinitionType))]
        public BIMConnectorDefinitionTypeEnum DefinitionType { get; set; }

        [XmlElement(nameof(Name))]
        public string Name { get; set; }

        [XmlElement(nameof(Description))]
        public string Description { get; set; }

        [XmlElement(nameof(ConnectorShape))]
        public BIMConnectorShapeEnum ConnectorShape { get; set; }

        /// <summary>
        /// The XML element is named "Position" rather than after the property; the Point3D value is
        /// written as its X, Y and Z coordinates inside that element.
        /// </summary>
        [XmlElement("Position")]
        public Point3D ConnectorPosition { get; set; }

        /// <summary>
        /// This property has no setter, so XmlSerializer skips it and the text is rebuilt from
        /// DefinitionType on every read in the current UI culture of the resources.
        /// </summary>
        public string DefinitionTypeText
        {
            get
            {
                switch (DefinitionType)
                {
                    case BIMConnectorDefinitionTypeEnum.kBIMCableTrayConnectorType:
                        return Properties.Resources.BIMConnectorDefinitionType_kBIMCableTrayConnectorType;

                    case BIMConnectorDefinitionTypeEnum.kBIMConduitConnectorType:
                        return Properties.Resources.BIMConnectorDefinitionType_kBIMConduitConnectorType;

                    case BIMConnectorDefinitionTypeEnum.kBIMDuctConnectorType:
                        return Properties.Resources.BIMConnectorDefinitionType_kBIMDuctConnectorType;

                    case BIMConnectorDefinitionTypeEnum.kBIMElectricalConnectorType:
                        return Properties.Resources.BIMConnectorDefinitionType_kBIMElectricalConnectorType;

                    case BIMConnectorDefinitionTypeEnum.kBIMPipeConnectorType:
                        return Properties.Resources.BIMConnectorDefinitionType_kBIMPipeConnectorType;

                    // Reached only for a value outside the listed cases, such as an integer cast
                    // to the enum; the heading line in ToTextString is then empty.
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Protected because only subclasses decide whether the shape is listed; an undefined shape
        /// still has its own resource text, while unlisted values give an empty string.
        /// </summary>
        protected string ConnectorShapeText
        {
            get
            {
                switch (ConnectorShape)
                {
                    case BIMConnectorShapeEnum.kCircularShapeConnector:
                        return Properties.Resources.BIMConnectorShape_kCircularShapeConnector;

                    case BIMConnectorShapeEnum.kOvalShapeConnector:
                        return Properties.Resources.BIMConnectorShape_kOvalShapeConnector;

                    case BIMConnectorShapeEnum.kRectangularShapeConnector:
                        return Properties.Resources.BIMConnectorShape_kRectangularShapeConnector;

                    case BIMConnectorShapeEnum.kUndefinedShapeConnector:
                        return Properties.Resources.BIMConnectorShape_kUndefinedShapeConnector;

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Produces the full XML document for this connector, including the subclass's own fields,
        /// and can be passed back to DeserializeFromXml to get an equivalent object.
        /// </summary>
        public string ToXMLString()
        {
            return SerializeToXml();
        }

        /// <summary>
        /// Builds a plain multi-line description: the definition type text first, then one "label:
        /// value" line per entry from ConnectorProperties, in list order.
        /// </summary>
        public string ToTextString()
        {
            var strBuilder = new StringBuilder();
            // For a cable tray connector named "A" with a rectangular shape, the output is the
            // cable tray type text, then lines for name "A", connection type, shape, height and
            // width, six lines in all.
            strBuilder.AppendLine(DefinitionTypeText);
            foreach (var connectorProperty in ConnectorProperties())
            {
                // A null value, such as an unset Height, is interpolated as an empty string,
                // giving a line that ends after the colon.
                strBuilder.AppendLine($"{connectorProperty.Key}: {connectorProperty.Value}");
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Returns a new list on every call with the name entry first; overrides take this list and
        /// append to it, so the name always leads and calls never share or alter each other's
        /// lists.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> ConnectorProperties()
        {
            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Name, Name)
            };
        }

        /// <summary>
        /// Serializing through typeof(BIMConnector) rather than the runtime type makes the root
        /// element BIMConnector with an xsi:type naming the subclass, which is the shape
        /// DeserializeFromXml expects.
        /// </summary>
        private string SerializeToXml()
        {
            var strBuilder = new StringBuilder();
            // Because a StringWriter reports UTF-16 as its encoding, the XML declaration in the
            // returned string names utf-16.
            using (var writer = new StringWriter(strBuilder, CultureInfo.CurrentCulture))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BIMConnector));

                serializer.Serialize(writer, this);
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Reads XML of the form produced by ToXMLString and returns the concrete subclass named by
        /// its xsi:type, typed as the base so callers test or cast for the specific kind.
        /// </summary>
        public static BIMConnector DeserializeFromXml(string xmlString)
        {
            BIMConnector converted = null;
            var serializer = new XmlSerializer(typeof(BIMConnector));
            // A null xmlString makes the StringReader constructor throw ArgumentNullException
            // before any parsing takes place.
            using (var reader = new StringReader(xmlString))
            {
                // Malformed XML, a root element other than BIMConnector, or an enum name the type
                // does not define makes Deserialize throw InvalidOperationException; properties
                // whose elements are absent keep the values set by the parameterless constructor.
                converted = (BIMConnector)serializer.Deserialize(reader);
            }

            return converted;
        }
    }

    /// <summary>
    /// Cable tray connector: adds a connection type and a height and width that are only listed for
    /// rectangular shapes.
    /// </summary>
    public sealed class BIMCableTrayConnector : BIMConnector
    {
        /// <summary>
        /// Parameterless constructor required for serialization.
        /// </summary>
        private BIMCableTrayConnector() { }

        /// <summary>
        /// Fixes the definition type to cable tray; shape, connection type and dimensions are set
        /// afterwards through the properties.
        /// </summary>
        public BIMCableTrayConnector(string name) : base(name, BIMConnectorDefinitionTypeEnum.kBIMCableTrayConnectorType) { }

        [XmlElement(nameof(ConnectionType))]
        public BIMCableTrayConnectionTypeEnum ConnectionType { get; set; }

        [XmlElement(nameof(Height))]
        public string Height { get; set; }

        [XmlElement(nameof(Width))]
        public string Width { get; set; }

        /// <summary>
        /// Maps the connection type to its resource text; values other than the two listed cases
        /// give an empty string.
        /// </summary>
        private string BIMCableTrayConnectionTypeText
        {
            get
            {
                switch (ConnectionType)
                {
                    case BIMCableTrayConnectionTypeEnum.kElectricallyBondedConnectionType:
                        return Properties.Resources.BIMCableTrayConnectionType_kElectricallyBondedConnectionType;

                    case BIMCableTrayConnectionTypeEnum.kUndefinedConnectionType:
                        return Properties.Resources.BIMCableTrayConnectionType_kUndefinedConnectionType;

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Appends connection type and shape after the base name entry, then height and width only
        /// for a rectangular shape; for any other shape the stored dimensions are left out of the
        /// text but still serialized.
        /// </summary>
        public override List<KeyValuePair<string, string>> ConnectorProperties()
        {
            var properties = base.ConnectorProperties();
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ConnectionType, BIMCableTrayConnectionTypeText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ConnectorShape, ConnectorShapeText));

            if (ConnectorShape == BIMConnectorShapeEnum.kRectangularShapeConnector)
            {
                properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Height, Height));
                properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Width, Width));
            }

            return properties;   
        }
    }

    /// <summary>
    /// Conduit connector: adds a connection type and a diameter that is listed only for circular
    /// shapes.
    /// </summary>
    public sealed class BIMConduitConnector : BIMConnector
    {
        /// <summary>
        /// Parameterless constructor required for serialization.
        /// </summary>
        private BIMConduitConnector() { }

        /// <summary>
        /// Fixes the definition type to conduit for connectors built in code.
        /// </summary>
        public BIMConduitConnector(string name) : base(name, BIMConnectorDefinitionTypeEnum.kBIMConduitConnectorType) { }

        [XmlElement(nameof(ConnectionType))]
        public BIMConduitConnectionTypeEnum ConnectionType { get; set; }

        [XmlElement(nameof(Diameter))]
        public string Diameter { get; set; }

        /// <summary>
        /// Maps each of the five listed conduit connection types to its resource text, and any
        /// other value to an empty string.
        /// </summary>
        private string ConnectionTypeText
        {
            get
            {
                switch (ConnectionType)
                {
                    case BIMConduitConnectionTypeEnum.kCompressionConduitConnectionType:
                        return Properties.Resources.BIMConduitConnectionType_kCompressionConduitConnectionType;

                    case BIMConduitConnectionTypeEnum.kGluedConduitConnectionType:
                        return Properties.Resources.BIMConduitConnectionType_kGluedConduitConnectionType;

                    case BIMConduitConnectionTypeEnum.kSetScrewConduitConnectionType:
                        return Properties.Resources.BIMConduitConnectionType_kSetScrewConduitConnectionType;

                    case BIMConduitConnectionTypeEnum.kThreadedConduitConnectionType:
                        return Properties.Resources.BIMConduitConnectionType_kThreadedConduitConnectionType;

                    case BIMConduitConnectionTypeEnum.kUndefinedConduitConnectionType:
                        return Properties.Resources.BIMConduitConnectionType_kUndefinedConduitConnectionType;

                    default:

                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Produces name, connection type and shape entries; the diameter entry follows only for a
        /// circular shape, so an undefined, oval or rectangular conduit lists three entries.
        /// </summary>
        public override List<KeyValuePair<string, string>> ConnectorProperties()
        {
            var properties = base.ConnectorProperties();
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ConnectionType, ConnectionTypeText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ConnectorShape, ConnectorShapeText));

            if (ConnectorShape == BIMConnectorShapeEnum.kCircularShapeConnector)
            {
                properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Diameter, Diameter));
            }

            return properties;
        }
    }

    /// <summary>
    /// Duct connector: adds system type, flow and loss settings with numeric values, and a diameter
    /// or height and width depending on the shape.
    /// </summary>
    public sealed class BIMDuctConnector : BIMConnector
    {
        /// <summary>
        /// Parameterless constructor required for serialization.
        /// </summary>
        private BIMDuctConnector() { }

        /// <summary>
        /// Fixes the definition type to duct for connectors built in code.
        /// </summary>
        public BIMDuctConnector(string name) : base(name, BIMConnectorDefinitionTypeEnum.kBIMDuctConnectorType) { }

        [XmlElement(nameof(ConnectionType))]
        public BIMDuctConnectionTypeEnum ConnectionType { get; set; }

        [XmlElement(nameof(SystemType))]
        public BIMDuctSystemTypeEnum SystemType { get; set; }

        [XmlElement(nameof(FlowConfiguration))]
        public BIMDuctFlowConfigurationEnum FlowConfiguration { get; set; }

        [XmlElement(nameof(FlowDirection))]
        public BIMFlowDirectionEnum FlowDirection { get; set; }

        /// <summary>
        /// Flow and loss values are plain doubles with no stored unit; the text output only formats
        /// them for display.
        /// </summary>
        [XmlElement(nameof(FlowValue))]
        public double FlowValue { get; set; }

        [XmlElement(nameof(LossMethod))]
        public BIMDuctLossMethodEnum LossMethod { get; set; }

        [XmlElement(nameof(LossValue))]
        public double LossValue { get; set; }

        /// <summary>
        /// Diameter, Height and Width are all serialized whatever the shape; ConnectorProperties
        /// picks which of them is shown.
        /// </summary>
        [XmlElement(nameof(Diameter))]
        public string Diameter { get; set; }

        [XmlElement(nameof(Height))]
        public string Height { get; set; }

        [XmlElement(nameof(Width))]
        public string Width { get; set; }

        /// <summary>
        /// Each private text property below maps one duct enum to its resource string and falls
        /// back to an empty string for values outside its cases.
        /// </summary>
        private string ConnectionTypeText
        {
            get
            {
                switch (ConnectionType)
                {
                    case BIMDuctConnectionTypeEnum.kBandedDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kBandedDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kClippedDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kClippedDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kFlangeDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kFlangeDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kMasticDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kMasticDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kOverCollarDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kOverCollarDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kRawEdgeDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kRawEdgeDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kSlipDriveDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kSlipDriveDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kSlipJointDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kSlipJointDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kUndefinedDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kUndefinedDuctConnectionType;

                    case BIMDuctConnectionTypeEnum.kVanStoneDuctConnectionType:
                        return Properties.Resources.BIMDuctConnectionType_kVanStoneDuctConnectionType;

                    default:

                        return string.Empty;
                }
            }
        }

        private string SystemTypeText
        {
            get
            {
                switch (SystemType)
                {
                    case BIMDuctSystemTypeEnum.kExhaustDuctSystemType:
                        return Properties.Resources.BIMDuctSystemType_kExhaustDuctSystemType;

                    case BIMDuctSystemTypeEnum.kOtherDuctSystemType:
                        return Properties.Resources.BIMDuctSystemType_kOtherDuctSystemType;

                    case BIMDuctSystemTypeEnum.kReturnDuctSystemType:
                        return Properties.Resources.BIMDuctSystemType_kReturnDuctSystemType;

                    case BIMDuctSystemTypeEnum.kSupplyDuctSystemType:
                        return Properties.Resources.BIMDuctSystemType_kSupplyDuctSystemType;

                    case BIMDuctSystemTypeEnum.kUndefinedDuctSystemType:
                        return Properties.Resources.BIMDuctSystemType_kUndefinedDuctSystemType;

                    default:

                        return string.Empty;
                }
            }
        }

        private string FlowConfigurationText
        {
            get
            {
                switch (FlowConfiguration)
                {
                    case BIMDuctFlowConfigurationEnum.kCalculatedDuctFlowConfigurationType:
                        return Properties.Resources.BIMDuctFlowConfiguration_kCalculatedDuctFlowConfigurationType;

                    case BIMDuctFlowConfigurationEnum.kPresetDuctFlowConfigurationType:
                        return Properties.Resources.BIMDuctFlowConfiguration_kPresetDuctFlowConfigurationType;

                    case BIMDuctFlowConfigurationEnum.kSystemDuctFlowConfigurationType:
                        return Properties.Resources.BIMDuctFlowConfiguration_kSystemDuctFlowConfigurationType;

                    default:

                        return string.Empty;
                }
            }
        }

        private string FlowDirectionText
        {
            get
            {
                switch (FlowDirection)
                {
                    case BIMFlowDirectionEnum.kBiDirectionalFlowDirectionType:
                        return Properties.Resources.BIMFlowDirection_kBiDirectionalFlowDirectionType;

                    case BIMFlowDirectionEnum.kInFlowDirectionType:
                        return Properties.Resources.BIMFlowDirection_kInFlowDirectionType;

                    case BIMFlowDirectionEnum.kOutFlowDirectionType:
                        return Properties.Resources.BIMFlowDirection_kOutFlowDirectionType;

                    default:

                        return string.Empty;
                }
            }
        }

        private string LossMethodText
        {
            get
            {
                switch (LossMethod)
                {
                    case BIMDuctLossMethodEnum.kCoefficientDuctLossMethodType:
                        return Properties.Resources.BIMDuctLossMethod_kCoefficientDuctLossMethodType;

                    case BIMDuctLossMethodEnum.kNoneDuctLossMethodType:
                        return Properties.Resources.BIMDuctLossMethod_kNoneDuctLossMethodType;

                    case BIMDuctLossMethodEnum.kSpecificLossDuctLossMethodType:
                        return Properties.Resources.BIMDuctLossMethod_kSpecificLossDuctLossMethodType;

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike cable tray and conduit, this listing includes the Description entry, placed after
        /// the connection type.
        /// </summary>
        public override List<KeyValuePair<string, string>> ConnectorProperties()
        {
            var properties = base.ConnectorProperties();
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ConnectionType, ConnectionTypeText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Description, Description));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ConnectorShape, ConnectorShapeText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_SystemType, SystemTypeText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_FlowConfiguration, FlowConfigurationText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_FlowDirection, FlowDirectionText));
            // Numbers are formatted with the current culture, so a flow of 1.5 shows as "1,5"
            // under a culture that uses a comma as its decimal separator.
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_FlowValue, FlowValue.ToString(CultureInfo.CurrentCulture)));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_LossMethod, LossMethodText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_LossValue, LossValue.ToString(CultureInfo.CurrentCulture)));

            // Dimension entries depend on the shape: circular adds the diameter, rectangular or
            // oval adds height then width, and an undefined shape adds none; for example an oval
            // duct ends its list with height and width.
            if (ConnectorShape == BIMConnectorShapeEnum.kCircularShapeConnector)
            {
                properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Diameter, Diameter));
            }
            else if (ConnectorShape == BIMConnectorShapeEnum.kRectangularShapeConnector || ConnectorShape == BIMConnectorShapeEnum.kOvalShapeConnector)
            {
                properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Height, Height));
                properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Width, Width));
            }

            return properties;
        }
    }

    /// <summary>
    /// Electrical connector: adds system type, load and power data; its text listing has no
    /// shape-dependent dimension entries.
    /// </summary>
    public sealed class BIMElectricalConnector : BIMConnector
    {
        /// <summary>
        /// Parameterless constructor required for serialization.
        /// </summary>
        private BIMElectricalConnector() { }

        /// <summary>
        /// Fixes the definition type to electrical for connectors built in code.
        /// </summary>
        public BIMElectricalConnector(string name) : base(name, BIMConnectorDefinitionTypeEnum.kBIMElectricalConnectorType) { }

        [XmlElement(nameof(SystemType))]
        public BIMElectricalSystemTypeEnum SystemType { get; set; }

        [XmlElement(nameof(HasMotor))]
        public bool HasMotor { get; set; }

        /// <summary>
        /// Load classification is free text and is listed as stored, so a null value appears as an
        /// empty entry in ToTextString.
        /// </summary>
        [XmlElement(nameof(LoadClassification))]
        public string LoadClassification { get; set; }

        [XmlElement(nameof(ApparentLoad))]
        public double ApparentLoad { get; set; }

        /// <summary>
        /// The three per-phase loads are stored and listed independently of ApparentLoad; nothing
        /// here sums or checks them against each other.
        /// </summary>
        [XmlElement(nameof(ApparentLoadPhase1))]
        public double ApparentLoadPhase1 { get; set; }

        [XmlElement(nameof(ApparentLoadPhase2))]
        public double ApparentLoadPhase2 { get; set; }

        [XmlElement(nameof(ApparentLoadPhase3))]
        public double ApparentLoadPhase3 { get; set; }

        [XmlElement(nameof(NumberOfPoles))]
        public long NumberOfPoles { get; set; }

        [XmlElement(nameof(PowerFactor))]
        public double PowerFactor { get; set; }

        [XmlElement(nameof(PowerFactorState))]
        public BIMElectricalPowerFactorStateEnum PowerFactorState { get; set; }

        [XmlElement(nameof(Voltage))]
        public double Voltage { get; set; }

        /// <summary>
        /// Maps the nine listed electrical system types to resource text; any other value yields an
        /// empty string.
        /// </summary>
        private string SystemTypeText
        {
            get
            {
                switch (SystemType)
                {
                    case BIMElectricalSystemTypeEnum.kCommunicationElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kCommunicationElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kControlsElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kControlsElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kDataElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kDataElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kFireAlarmElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kFireAlarmElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kNurseCallElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kNurseCallElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kPowerBalancedElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kPowerBalancedElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kPowerUnbalancedElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kPowerUnbalancedElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kSecurityElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kSecurityElectricalSystemType;

                    case BIMElectricalSystemTypeEnum.kTelephoneElectricalSystemType:
                        return Properties.Resources.BIMElectricalSystemType_kTelephoneElectricalSystemType;

                    default:

                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Only lagging and leading have text; any other power factor state value yields an empty
        /// string.
        /// </summary>
        private string PowerFactorStateText
        {
            get
            {
                switch (PowerFactorState)
                {
                    case BIMElectricalPowerFactorStateEnum.kLaggingPowerFactorStateType:
                        return Properties.Resources.BIMElectricalPowerFactorState_kLaggingPowerFactorStateType;

                    case BIMElectricalPowerFactorStateEnum.kLeadingPowerFactorStateType:
                        return Properties.Resources.BIMElectricalPowerFactorState_kLeadingPowerFactorStateType;

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Lists description, shape and the electrical fields after the name in a fixed order; the
        /// shape is shown but never changes which entries appear.
        /// </summary>
        public override List<KeyValuePair<string, string>> ConnectorProperties()
        {
            var properties = base.ConnectorProperties();
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Description, Description));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ConnectorShape, ConnectorShapeText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_SystemType, SystemTypeText));
            // bool.ToString gives "True" or "False" regardless of culture, so this entry is not
            // localized like the numeric ones.
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_HasMotor, HasMotor.ToString()));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_LoadClassification, LoadClassification));
            // Each load, the pole count, power factor and voltage are formatted with the current
            // culture, so a power factor of 0.85 shows as "0,85" under a comma-decimal culture.
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ApparentLoad, ApparentLoad.ToString(CultureInfo.CurrentCulture)));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ApparentLoadPhase1, ApparentLoadPhase1.ToString(CultureInfo.CurrentCulture)));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ApparentLoadPhase2, ApparentLoadPhase2.ToString(CultureInfo.CurrentCulture)));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_ApparentLoadPhase3, ApparentLoadPhase3.ToString(CultureInfo.CurrentCulture)));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_NumberOfPoles, NumberOfPoles.ToString(CultureInfo.CurrentCulture)));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_PowerFactor, PowerFactor.ToString(CultureInfo.CurrentCulture)));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_PowerFactorState, PowerFactorStateText));
            properties.Add(new KeyValuePair<string, string>(Properties.Resources.BIMConnector_Voltage, Voltage.ToString(CultureInfo.CurrentCulture)));

            return properties;
        }
    }
}
