/*
 * Pairs an asset's definition properties with its instance property groups and keeps the two in
 * step by migrating legacy dictionary entries. Reading InstancePropertiesDataModel creates the
 * instance model if needed and runs MigrateDeprecatedProperties. That method moves any summary and
 * project dictionary entries from the definition model into the matching instance groups and then
 * empties the dictionaries. The copy methods duplicate simulation, layer and instance data onto
 * another model. InitPropertiesEvaluator builds a name-to-parameter table, registers this object
 * as the instance model's evaluator, and Evaluate hands that table to the expression parser.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    public class AssetPropertiesDataModel : IExpressionEvaluator
    {
        #region Fields

        private AssetDefinitionPropertiesModel m_DefinitionPropertiesDataModel;
        private FactoryAssetInstancePropertyModel m_instPropertiesDataModel;
        #endregion

        #region Properties

        public FactoryAssetInstancePropertyModel InstancePropertiesDataModel
        {
            get
            {
                if (m_instPropertiesDataModel == null)
                {
                    m_instPropertiesDataModel = FactoryAssetInstancePropertyModel.Create();
                }
                // Migration runs on every read, not only on creation; once the legacy dictionaries
                // are empty it adds nothing until new entries appear in them.
                MigrateDeprecatedProperties();

                return m_instPropertiesDataModel;
            }

            set
            {
                m_instPropertiesDataModel = value;
            }
        }

        public AssetDefinitionPropertiesModel DefinitionPropertiesDataModel
        {
            get
            {
                if (m_DefinitionPropertiesDataModel == null)
                {
                    m_DefinitionPropertiesDataModel = new AssetDefinitionPropertiesModel();
                }

                return m_DefinitionPropertiesDataModel;
            }

            set
            {
                m_DefinitionPropertiesDataModel = value;
            }
        }
        #endregion

        #region Methods

        private void MigrateDeprecatedProperties()
        {
            // Reads the field rather than the property so that a missing definition model is not
            // created just to migrate nothing.
            if (m_DefinitionPropertiesDataModel == null)
            {
                return;
            }

            if (m_instPropertiesDataModel == null)
            {
                m_instPropertiesDataModel = FactoryAssetInstancePropertyModel.Create();
            }

            if (m_DefinitionPropertiesDataModel.DeprecatedSummaryProperties.Count > 0)
            {
                // Every legacy entry, including the empty placeholders written by
                // CopyDefinitionPropertiesFrom, becomes a String-typed property in the group.
                // Clearing the dictionary afterwards keeps the next migration from adding the same
                // entries again; the project block below works the same way.
                var groupSummary = m_instPropertiesDataModel.SummaryPropertiesGroup(true);
                foreach (var prop in m_DefinitionPropertiesDataModel.DeprecatedSummaryProperties)
                {
                    groupSummary.AddProperty(prop.Key, prop.Value, string.Empty, PropertyDataType.String);
                }

                m_DefinitionPropertiesDataModel.DeprecatedSummaryProperties.Clear();
            }

            if (m_DefinitionPropertiesDataModel.DeprecatedProjectProperties.Count > 0)
            {
                var groupProject = m_instPropertiesDataModel.ProjectPropertiesGroup(true);
                foreach (var prop in m_DefinitionPropertiesDataModel.DeprecatedProjectProperties)
                {
                    groupProject.AddProperty(prop.Key, prop.Value, string.Empty, PropertyDataType.String);
                }

                m_DefinitionPropertiesDataModel.DeprecatedProjectProperties.Clear();
            }
        }

        public string SaveToString()
        {
            return SerializableUtil.SerializeToString(this, SerializableUtil.XmlSettings.IndentedUtf8);
        }

        public string SaveInstancePropertiesToString()
        {
            return InstancePropertiesDataModel.SaveToString();
        }

        public void CopyTo(AssetPropertiesDataModel dataModel)
        {
            if (dataModel == null)
            {
                return;
            }
            // The flag is copied in every case, but the simulation settings are copied only when
            // the source has a current category; otherwise the target keeps the settings it
            // already had.
            dataModel.DefinitionPropertiesDataModel.HasSimulationProperties = DefinitionPropertiesDataModel.HasSimulationProperties;
            if (DefinitionPropertiesDataModel.SimulationPropeties.CurrentCategory != null)
            {
                dataModel.DefinitionPropertiesDataModel.SimulationPropeties = new SimulationProperty(DefinitionPropertiesDataModel.SimulationPropeties);
            }

            // The target's layer is reset first so that a source without a layer leaves the target
            // without one too.
            dataModel.DefinitionPropertiesDataModel.LayerProperty = null;
            if(DefinitionPropertiesDataModel.HasLayerProperty)
            {
                dataModel.DefinitionPropertiesDataModel.LayerProperty = new FactoryLayer(DefinitionPropertiesDataModel.LayerProperty);
            }
            // Reading this side's InstancePropertiesDataModel runs migration on the source before
            // the copy. The target's instance model is replaced, not merged.
            dataModel.InstancePropertiesDataModel = new FactoryAssetInstancePropertyModel(this.InstancePropertiesDataModel);
        }

        public void CopyToExceptFileSubtypeAndPartNumber(AssetPropertiesDataModel dataModel)
        {
            if (dataModel == null)
            {
                return;
            }

            // These references come from the target's current instance model before CopyTo
            // replaces it, so they still hold the target's original values afterwards.
            var typeProp = dataModel.InstancePropertiesDataModel.GetPropertyByName("Project", ProjectProperty.FileSubtype.ToString());
            var partNumberProp = dataModel.InstancePropertiesDataModel.GetPropertyByName("Project", ProjectProperty.PartNumber.ToString());

            CopyTo(dataModel);

            // Example: a target PartNumber of "P-7" with a source value of "P-9" ends as "P-7". A
            // target without PartNumber and a source "P-9" ends with an empty value. A target
            // "P-7" and a source without one gets a copied "P-7" property added. FileSubtype
            // follows the same three cases.
            var group = dataModel.InstancePropertiesDataModel.ProjectPropertiesGroup(true);
            var type = group.GetProperty(ProjectProperty.FileSubtype.ToString());
            if (type != null) // if it's valid, use the original value
            {
                type.Value = (typeProp != null) ? typeProp.Value : string.Empty;
            }
            else if (typeProp != null)  // if not found, but we had a valid original value, just add it
            {
                group.AddProperty(new Property(typeProp, false));
            }

            var partNum = group.GetProperty(ProjectProperty.PartNumber.ToString());
            if (partNum != null) // if it's valid, use the original value
            {
                partNum.Value = (partNumberProp != null) ? partNumberProp.Value : string.Empty;
            }
            else if (partNumberProp != null) // if not found, but we had a valid original value, just add it
            {
                group.AddProperty(new Property(partNumberProp, false));
            }
        }

        #region Methods
        public void CopyDefinitionPropertiesFrom(SerializableStringDictionary dict)
        {
            DefinitionPropertiesDataModel.CopyDefinitionPropertiesFrom(dict);
            // Migration follows at once, so the rebuilt legacy entries land in the instance groups
            // and the dictionaries end empty; the DefinitionPropertiesDataModel read above ensures
            // the field migration checks is set.
            MigrateDeprecatedProperties();
        }

        public void CopyInstancePropertiesFrom(List<PropertyGroup> groups)
        {
            if (groups == null || groups.Count <= 0)
            {
                return;
            }

            // Groups are appended after any existing ones; none is merged with an existing group
            // of the same name.
            InstancePropertiesDataModel.InstancePropertyGroups.AddRange(groups);
        }
        #endregion

        #region IExpressionEvaluator

        public string Evaluate(string expression)
        {
            // Resolves names against the table filled by InitPropertiesEvaluator; before that call
            // the table is empty.
            return ExpressionParseUtils.ParseExpression(expression, m_evaluationParameterDict);
        }

        private Dictionary<string, FactoryParameter> m_evaluationParameterDict = new Dictionary<string, FactoryParameter>();
        private ICollection<InventorParameter> m_evaluationParameters = new System.Collections.ObjectModel.Collection<InventorParameter>();

        public void InitPropertiesEvaluator(ICollection<InventorParameter> parameters, IStringValueConverter stringValueConverter)
        {
            // Reading InstancePropertiesDataModel here also triggers migration. The method returns
            // without touching the table if any of the four standard groups comes back null.
            if (InstancePropertiesDataModel == null ||
                InstancePropertiesDataModel.SummaryPropertiesGroup(true) == null ||
                InstancePropertiesDataModel.ProjectPropertiesGroup(true) == null ||
                InstancePropertiesDataModel.DescriptorPropertiesGroup(true) == null ||
                InstancePropertiesDataModel.CustomPropertiesGroup(true) == null)
                return;

            m_evaluationParameters = parameters;

            foreach (var parameter in parameters)
            {
                // A name already in the table keeps its first value, so calling this again with
                // changed values does not update existing entries.
                if (m_evaluationParameterDict.ContainsKey(parameter.ParameterName) == false)
                {
                    // Each value is turned into a string by the supplied converter; only the
                    // FactoryName and this string are kept for evaluation.
                    string paramValue = stringValueConverter.ValueAsString(null, parameter.ParameterValue, parameter.ParameterUnitsType, true, true);
                    FactoryParameter factoryParameter = new FactoryParameter()
                    {
                        FactoryName = parameter.FactoryName,
                        ParameterValue = paramValue,
                    };
                    m_evaluationParameterDict.Add(parameter.ParameterName, factoryParameter);
                }
            }

            // Registering this object last means the instance model evaluates against a fully
            // built table.
            InstancePropertiesDataModel.SetEvaluator(this);
        }
        #endregion
        #endregion
    }
}
