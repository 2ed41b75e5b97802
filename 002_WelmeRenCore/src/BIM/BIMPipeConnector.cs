/*
 * Models a pipe-type connector on top of BIMConnector: ten pipe settings are public read-write
 * properties mapped to XML elements of the same names, and ConnectorProperties turns them into
 * localized name/value rows. Five private text properties each switch on one enum setting and
 * return the matching string from Resources, or an empty string for a value they don't list.
 * ConnectorProperties takes the inherited list, appends the description, shape and pipe rows in a
 * fixed order, and adds the two diameter rows only when the inherited ConnectorShape is circular.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using WelmeRen.Core.Data.Properties;

namespace WelmeRen.Core.BIM
{
   /// <summary>
   /// Class representing a BIM pipe connector.
   /// </summary>
   public sealed class BIMPipeConnector : BIMConnector
   {
      /// <summary>
      /// Takes no name and chains to the base class's parameterless constructor; because it is
      /// private, code outside the class must use the named constructor below, which always sets
      /// the definition type to the pipe connector type.
      /// </summary>
      BIMPipeConnector()
      {
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="name">The name of the connector.</param>
      public BIMPipeConnector(string name) : base(name, BIMConnectorDefinitionTypeEnum.kBIMPipeConnectorType)
      {
      }

      /// <summary>
      /// Stored as the enum value; the text shown to users comes from ConnectionTypeText, not from
      /// the member's name.
      /// </summary>
      [XmlElement("ConnectionType")]
      public BIMPipeConnectionTypeEnum ConnectionType
      {
         get;
         set;
      }

      [XmlElement("SystemType")]
      public BIMPipeSystemTypeEnum SystemType
      {
         get;
         set;
      }

      [XmlElement("AllowSlopeAdjustment")]
      public bool AllowSlopeAdjustment
      {
         get;
         set;
      }

      [XmlElement("FlowConfiguration")]
      public BIMPipeFlowConfigurationEnum FlowConfiguration
      {
         get;
         set;
      }

      [XmlElement("FlowDirection")]
      public BIMFlowDirectionEnum FlowDirection
      {
         get;
         set;
      }

      /// <summary>
      /// Holds a bare number with no unit attached here; ConnectorProperties formats it with
      /// double.ToString, so the output follows the current culture (1.5 may appear as 1,5).
      /// </summary>
      [XmlElement("FlowValue")]
      public double FlowValue
      {
         get;
         set;
      }

      [XmlElement("LossMethod")]
      public BIMPipeLossMethodEnum LossMethod
      {
         get;
         set;
      }

      /// <summary>
      /// Shown next to LossMethodText and, like FlowValue, formatted with the current culture.
      /// </summary>
      [XmlElement("LossValue")]
      public double LossValue
      {
         get;
         set;
      }

      /// <summary>
      /// Kept as text rather than a number and passed to ConnectorProperties unchanged, so a null
      /// here becomes a null value in that row.
      /// </summary>
      [XmlElement("Diameter")]
      public string Diameter
      {
         get;
         set;
      }

      [XmlElement("NominalDiameter")]
      public string NominalDiameter
      {
         get;
         set;
      }

      /// <summary>
      /// Localized label for ConnectionType, read only by ConnectorProperties; each listed enum
      /// member, the undefined one included, has its own resource string.
      /// </summary>
      private string ConnectionTypeText
      {
         get
         {
            switch (ConnectionType)
            {
            case BIMPipeConnectionTypeEnum.kBrazedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kBrazedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kButtWeldedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kButtWeldedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kCapillaryPipeConnectionType:
               return Resources.BIMPipeConnectionType_kCapillaryPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kCompressionPipeConnectionType:
               return Resources.BIMPipeConnectionType_kCompressionPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kCouplingPipeConnectionType:
               return Resources.BIMPipeConnectionType_kCouplingPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kCrimpedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kCrimpedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kFlangePipeConnectionType:
               return Resources.BIMPipeConnectionType_kFlangePipeConnectionType;

            case BIMPipeConnectionTypeEnum.kFusionPipeConnectionType:
               return Resources.BIMPipeConnectionType_kFusionPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kGluedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kGluedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kGroovedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kGroovedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kSlipJointPipeConnectionType:
               return Resources.BIMPipeConnectionType_kSlipJointPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kSocketWeldedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kSocketWeldedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kSolderedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kSolderedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kThreadedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kThreadedPipeConnectionType;

            case BIMPipeConnectionTypeEnum.kUndefinedPipeConnectionType:
               return Resources.BIMPipeConnectionType_kUndefinedPipeConnectionType;

            // Reached by an enum value outside the listed members, for example an integer cast to
            // the enum; the row then shows an empty string instead of throwing.
            default:
               return string.Empty;
            }
         }  
      }

      /// <summary>
      /// Same pattern as ConnectionTypeText, applied to SystemType; kUndefinedPipeSystemType still
      /// gets a resource label, and only unlisted values fall through to empty.
      /// </summary>
      private string SystemTypeText
      {
         get
         {
            switch (SystemType)
            {
            case BIMPipeSystemTypeEnum.kDomesticColdWaterPipeSystemType:
               return Resources.BIMPipeSystemType_kDomesticColdWaterPipeSystemType;

            case BIMPipeSystemTypeEnum.kDomesticHotWaterPipeSystemType:
               return Resources.BIMPipeSystemType_kDomesticHotWaterPipeSystemType;

            case BIMPipeSystemTypeEnum.kFireProtectionDryPipeSystemType:
               return Resources.BIMPipeSystemType_kFireProtectionDryPipeSystemType;

            case BIMPipeSystemTypeEnum.kFireProtectionOtherPipeSystemType:
               return Resources.BIMPipeSystemType_kFireProtectionOtherPipeSystemType;

            case BIMPipeSystemTypeEnum.kFireProtectionPreActionPipeSystemType:
               return Resources.BIMPipeSystemType_kFireProtectionPreActionPipeSystemType;

            case BIMPipeSystemTypeEnum.kFireProtectionWetPipeSystemType:
               return Resources.BIMPipeSystemType_kFireProtectionWetPipeSystemType;

            case BIMPipeSystemTypeEnum.kHydroPonicReturnPipeSystemType:
               return Resources.BIMPipeSystemType_kHydroPonicReturnPipeSystemType;

            case BIMPipeSystemTypeEnum.kHydroPonicSupplyPipeSystemType:
               return Resources.BIMPipeSystemType_kHydroPonicSupplyPipeSystemType;

            case BIMPipeSystemTypeEnum.kOtherPipeSystemType:
               return Resources.BIMPipeSystemType_kOtherPipeSystemType;

            case BIMPipeSystemTypeEnum.kSanitaryPipeSystemType:
               return Resources.BIMPipeSystemType_kSanitaryPipeSystemType;

            case BIMPipeSystemTypeEnum.kUndefinedPipeSystemType:
               return Resources.BIMPipeSystemType_kUndefinedPipeSystemType;

            default:
               return string.Empty;
            }
         }
      }

      /// <summary>
      /// FlowConfiguration has four listed members and no undefined case here, so any other value
      /// shows as empty.
      /// </summary>
      private string FlowConfigurationText
      {
         get
         {
            switch (FlowConfiguration)
            {
            case BIMPipeFlowConfigurationEnum.kCalculatedFlowConfigurationType:
               return Resources.BIMPipeFlowConfiguration_kCalculatedFlowConfigurationType;

            case BIMPipeFlowConfigurationEnum.kFixtureUnitsFlowConfigurationType:
               return Resources.BIMPipeFlowConfiguration_kFixtureUnitsFlowConfigurationType;

            case BIMPipeFlowConfigurationEnum.kPresetFlowConfigurationType:
               return Resources.BIMPipeFlowConfiguration_kPresetFlowConfigurationType;

            case BIMPipeFlowConfigurationEnum.kSystemFlowConfigurationType:
               return Resources.BIMPipeFlowConfiguration_kSystemFlowConfigurationType;

            default:
               return string.Empty;
            }
         }
      }

      /// <summary>
      /// Maps the three listed flow directions to their labels; any other value yields an empty
      /// string.
      /// </summary>
      private string FlowDirectionText
      {
         get
         {
            switch (FlowDirection)
            {
            case BIMFlowDirectionEnum.kBiDirectionalFlowDirectionType:
               return Resources.BIMFlowDirection_kBiDirectionalFlowDirectionType;

            case BIMFlowDirectionEnum.kInFlowDirectionType:
               return Resources.BIMFlowDirection_kInFlowDirectionType;

            case BIMFlowDirectionEnum.kOutFlowDirectionType:
               return Resources.BIMFlowDirection_kOutFlowDirectionType;

            default:
               return string.Empty;
            }
         }
      }

      /// <summary>
      /// kNonePipeLossMethodType still gets a resource label of its own; only values outside the
      /// three listed members give an empty string.
      /// </summary>
      private string LossMethodText
      {
         get
         {
            switch (LossMethod)
            {
            case BIMPipeLossMethodEnum.kKCoefficientPipeLossMethodType:
               return Resources.BIMPipeLossMethod_kKCoefficientPipeLossMethodType;

            case BIMPipeLossMethodEnum.kNonePipeLossMethodType:
               return Resources.BIMPipeLossMethod_kNonePipeLossMethodType;

            case BIMPipeLossMethodEnum.kSpecificLossPipeLossMethodType:
               return Resources.BIMPipeLossMethod_kSpecificLossPipeLossMethodType;

            default:
               return string.Empty;
            }
         }
      }

      /// <summary>
      /// Returns fixed-length list of connector properties as name, description pairs.
      /// </summary>
      /// <returns>A fixed-length list of string pairs.</returns>
      public override List<KeyValuePair<string, string>> ConnectorProperties()
      {
         // Starts from the inherited rows so the base entries come first; the pipe rows are
         // appended to that same list, which is then returned.
         var connectorProperties = base.ConnectorProperties();

         // Description and ConnectorShapeText are inherited from BIMConnector; the rows run in
         // order: description, shape, then the pipe settings.
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_Description, Description));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_ConnectorShape, ConnectorShapeText));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_ConnectionType, ConnectionTypeText));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_SystemType, SystemTypeText));
         // bool.ToString gives the unlocalized "True" or "False", unlike the labels around it.
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_AllowSlopeAdjustment, AllowSlopeAdjustment.ToString()));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_FlowConfiguration, FlowConfigurationText));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_FlowDirection, FlowDirectionText));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_FlowValue, FlowValue.ToString()));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_LossMethod, LossMethodText));
         connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_LossValue, LossValue.ToString()));

         // The diameter rows appear only for a circular shape, so a non-circular connector gets
         // ten appended rows and a circular one gets twelve.
         if(ConnectorShape == BIMConnectorShapeEnum.kCircularShapeConnector)
         {
            connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_Diameter, Diameter));
            connectorProperties.Add(new KeyValuePair<string, string>(Resources.BIMConnector_NominalDiameter, NominalDiameter));
         }

         return connectorProperties;
      }
   }
}
