/*
 * Holds an asset's definition-level properties: two legacy string dictionaries for summary and
 * project values, simulation settings, and an optional layer. The two dictionaries serialize under
 * the element names SummaryProperties and ProjectProperties. They are created on first read, so
 * callers never see null. CopyDefinitionPropertiesFrom rebuilds both dictionaries from the
 * SummaryProperty and ProjectProperty enums and then fills in matching incoming values.
 * AssetPropertiesDataModel later moves these entries into instance property groups and empties the
 * dictionaries.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.AssetService.Objects;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    public class AssetDefinitionPropertiesModel
    {
        #region Member variables

        private SerializableStringDictionary m_deprecatedSummaryProperties;
        private SerializableStringDictionary m_deprecatedProjectProperties;

        private SimulationProperty m_simulationProperties;
        private FactoryLayer m_layerProperty;
        private bool m_hasSimulationProperties;

        #endregion // Member variables

        public AssetDefinitionPropertiesModel()
        {
            HasSimulationProperties = false;
        }

        #region Properties

        [XmlElement("SummaryProperties")]
        public SerializableStringDictionary DeprecatedSummaryProperties
        {
            get 
            {
                if (m_deprecatedSummaryProperties == null)
                {
                    m_deprecatedSummaryProperties = new SerializableStringDictionary();
                }
                return m_deprecatedSummaryProperties;
            }
            set { m_deprecatedSummaryProperties = value; } 
        }

        [XmlElement("ProjectProperties")]
        public SerializableStringDictionary DeprecatedProjectProperties
        {
            get 
            {
                if (m_deprecatedProjectProperties == null)
                {
                    m_deprecatedProjectProperties = new SerializableStringDictionary();
                }
                return m_deprecatedProjectProperties;
            }
            set { m_deprecatedProjectProperties = value; } 
        }

        /// <summary>
        /// Created on first read like the dictionaries, so reading through this property never
        /// gives null; copy code therefore tests its CurrentCategory rather than null.
        /// </summary>
        public SimulationProperty SimulationPropeties
        {
            get 
            {
                if (m_simulationProperties == null)
                {
                    m_simulationProperties = new SimulationProperty();
                }
                return m_simulationProperties;
            }
            set { m_simulationProperties = value; } 
        }

        public bool HasSimulationProperties
        {
            get { return m_hasSimulationProperties; }
            set { m_hasSimulationProperties = value; }
        }

        public FactoryLayer LayerProperty { get { return m_layerProperty; } set { m_layerProperty = value; } }

        /// <summary>
        /// Get-only, so XmlSerializer does not write it; it only reports whether LayerProperty is
        /// set.
        /// </summary>
        public bool HasLayerProperty { get { return LayerProperty != null; } }

        #endregion // Properties

        public void CopyDefinitionPropertiesFrom(SerializableStringDictionary dict)
        {
            // A null or empty input leaves both dictionaries as they are instead of resetting
            // them.
            if (dict == null || dict.Count() == 0)
            {
                return;
            }

            // Resetting first means the result holds exactly one key per enum member, with
            // incoming values laid over them. For example {PartNumber: "A1", Foo: "x"} leaves
            // PartNumber as "A1" in the project dictionary and every other key empty. Foo is
            // dropped because it names no enum member.
            InitializeDeprecatedProperties();

            var enumerator = dict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The summary dictionary is checked first, so a key present in both enums is
                // written only there.
                if (DeprecatedSummaryProperties.ContainsKey(enumerator.Current.Key))
                {
                    DeprecatedSummaryProperties[enumerator.Current.Key] = enumerator.Current.Value;
                    continue;
                }
                else if (DeprecatedProjectProperties.ContainsKey(enumerator.Current.Key))
                {
                    DeprecatedProjectProperties[enumerator.Current.Key] = enumerator.Current.Value;
                    continue;
                }
            }
        }

        private void InitializeDeprecatedProperties()
        {
            DeprecatedSummaryProperties.Clear();
            foreach (SummaryProperty val in Enum.GetValues(typeof(SummaryProperty)))
            {
                DeprecatedSummaryProperties[val.ToString()] = string.Empty;
            }

            DeprecatedProjectProperties.Clear();
            foreach (ProjectProperty val in Enum.GetValues(typeof(ProjectProperty)))
            {
                DeprecatedProjectProperties[val.ToString()] = string.Empty;
            }
        }
    }
}
