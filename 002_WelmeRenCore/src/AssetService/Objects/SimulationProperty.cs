using WelmeRen.Utils;
using System;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Enumeration types of stations that are supported in simulation.
    /// </summary>
    public enum SimulationCategory { None, Unspecified = None, Processor, Buffer, Source, Operator, EndProduct, Group, Connection, Undefined };

    /// <summary>
    /// Wraps one category's settings; the XML element name records which derived category class was
    /// stored.
    /// </summary>
    public class SimulationProperty
    {
        public SimulationProperty()
        {
        }

        /// <summary>
        /// Constructor with copy from another SimulationProperty object.
        /// </summary>
        /// <param name="other"></param>
        public SimulationProperty(SimulationProperty other)
        {
            // other and its CurrentCategory must both be non-null; the copy gets the result of
            // Clone rather than the same category object.
            CurrentCategory = other.CurrentCategory.Clone();
        }

        private string m_strDefaultName;

        /// <summary>
        /// Current category properties. This class is used only as a base class.
        /// The actual properties are the ones reside inside this XmlElements.
        /// The properties are stored in xml through the XmlElements tag and are
        /// only deserialized into specific input objects based upon the category information.
        /// This way, we don't need to define every category based on all possible property types.
        /// </summary>
        [XmlElement(Type = typeof(SourceCategoryProperty), ElementName = "SourceCategory"),
        XmlElement(Type = typeof(BufferCategoryProperty), ElementName = "BufferCategory"),
        XmlElement(Type = typeof(EndProductCategoryProperty), ElementName = "EndProductCategory"),
        XmlElement(Type = typeof(ProcessorCategoryProperty), ElementName = "ProcessorCategory"),
        XmlElement(Type = typeof(ConnectionCategoryProperty), ElementName = "ConnectionCategory"),
        XmlElement(Type = typeof(OperatorCategoryProperty), ElementName = "OperatorCategory"),
        XmlElement(Type = typeof(UndefinedCategoryProperty), ElementName = "UndefinedCategory")
        ]
        public CategoryProperty CurrentCategory { get; set; }

        public string SaveToString()
        {
            return SerializableUtil.SerializeToString(this, settings: SerializableUtil.XmlSettings.KeepNullNodes);
        }

        /// <summary>
        /// name must be a SimulationCategory member name (case-sensitive) or numeric text, else
        /// null is returned. None, Group and Undefined also return null, and Unspecified parses to
        /// None.
        /// </summary>
        public static CategoryProperty LoadFromString(string name, string xmlString)
        {
            SimulationCategory objectType;
            if (!Enum.TryParse(name, out objectType))
            {
                return null;
            }

            switch (objectType)
            {
                case SimulationCategory.Source:
                    return LoadFromXmlString<SourceCategoryProperty>(xmlString);

                case SimulationCategory.Buffer:
                    return LoadFromXmlString<BufferCategoryProperty>(xmlString);

                case SimulationCategory.EndProduct:
                    return LoadFromXmlString<EndProductCategoryProperty>(xmlString);

                case SimulationCategory.Processor:
                    return LoadFromXmlString<ProcessorCategoryProperty>(xmlString);

                case SimulationCategory.Connection:
                    return LoadFromXmlString<ConnectionCategoryProperty>(xmlString);

                case SimulationCategory.Operator:
                    return LoadFromXmlString<OperatorCategoryProperty>(xmlString);

                default:
                    return null;
            }
        }

        /// <summary>
        /// T needs a public constructor taking one bool, since the fallback calls it with true; a
        /// type without one makes Activator.CreateInstance throw MissingMethodException.
        /// </summary>
        private static T LoadFromXmlString<T>(string xmlString) where T : CategoryProperty
        {
            try
            {
                // If XmlSerializer throws InvalidOperationException, the stored values are dropped
                // and a default-loaded instance is returned instead.
                return SerializableUtil.DeserializeFromString<T>(xmlString);
            }
            catch (InvalidOperationException)
            {
                // This happens when a previously saved simulation layout file (FSL in .ini format)
                // is loaded where a new additional parameter has been added to the property xml
                // structure. In this case, we should regard all the parameters as not modified.

                return (T)Activator.CreateInstance(typeof(T), new object[] { true });
            }
        }

        [XmlIgnore]
        public string CategoryDefaultName
        {
            get { return m_strDefaultName; }
            set
            {
                m_strDefaultName = value;
                // Set CurrentCategory before this name; a category assigned later does not receive
                // it. The name is never written to XML.
                if (CurrentCategory != null)
                {
                    CurrentCategory.DefaultName = m_strDefaultName;
                }
            }
        }

        #region Comparison methods

        /// <summary>
        /// This method help brute-force check if two SimulationProperty are equal or not.
        /// </summary>
        /// <param name="otherProperty">The SimulationProperty being compared to.</param>
        /// <returns>True if equal, false if not.</returns>
        public bool Equals(SimulationProperty otherProperty)
        {
            // otherProperty must not be null. Two null categories are equal; otherwise the
            // category's own Equals decides.
            if (CurrentCategory == null)
            {
                return (otherProperty.CurrentCategory == null);
            }
            else
            {
                return CurrentCategory.Equals(otherProperty.CurrentCategory);
            }
        }

        #endregion
    }
}
