using WelmeRen.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Xml;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Extension methods for serialization of <see cref="ParameterDictionary">parameter dictionaries</see> to xml nodes.
    /// </summary>
    public static class ParameterDictionarySerializationExtensions
    {
        //these names are hardcoded - they should never change
        private const string VariantParamNodeElementName = "VariantParameter";

        private const string VariantParamNodeAttributeName = "Name";

        private const string VariantParamNodeAttributeUnitType = "UnitType";

        /// <summary>
        /// Deserialize XML into a dictionary of variant parameters.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="reader"></param>
        public static void ReadFromXml(this IDictionary<string, VariantParameterInfo> dictionary, XmlReader reader)
        {
            reader.MoveToContent();
            // Must be read before ReadStartElement moves past the tag; an empty element has no end
            // tag, so ReadEndElement has to be skipped.
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }

            // Runs until the wrapper's end tag; whitespace, comments and other non-element nodes
            // are stepped over.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                string paramName = reader.Name;
                // For a VariantParameter element the key comes from its Name attribute; any other
                // element's own name becomes the key.
                if (string.Compare(paramName, VariantParamNodeElementName, StringComparison.InvariantCulture) == 0)
                {
                    // read attribute to get the name of variant parameter
                    reader.MoveToAttribute(VariantParamNodeAttributeName);
                    // If Name is missing, MoveToAttribute fails, ReadAttributeValue returns false
                    // and the key stays "VariantParameter".
                    if (reader.ReadAttributeValue())
                    {
                        paramName = reader.Value;
                    }
                }

                // Used when the UnitType attribute is absent.
                var unitsType = UnitsType.Other;

                reader.MoveToAttribute(VariantParamNodeAttributeUnitType);
                // Enum.TryParse here is case-sensitive and also accepts numeric text.
                if (reader.ReadAttributeValue() && !Enum.TryParse(reader.Value, out unitsType))
                {
                    return;
                }

                // Returns from the attribute to the element, since ReadElementString must start on
                // an element.
                reader.MoveToElement();
                // Gives the text content (empty for an empty element) and moves past the end tag,
                // so the loop resumes at the next sibling.
                var value = reader.ReadElementString();

                VariantParameterInfo paramInfo = new VariantParameterInfo()
                {
                    UnitType = unitsType,
                    Value = value
                };

                // A repeated name throws ArgumentException.
                dictionary.Add(paramName, paramInfo);
            }
            // Consumes the wrapper's end tag, leaving the reader after this element as
            // IXmlSerializable.ReadXml requires.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Serialize a parameter dictionary into XML.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="writer"></param>
        public static void WriteToXml(this IDictionary<string, VariantParameterInfo> dictionary, XmlWriter writer)
        {
            // Entries follow dictionary enumeration order, and no wrapper is written. Key V4 with
            // Inches and 4.5 gives <VariantParameter Name="V4"
            // UnitType="Inches">4.5</VariantParameter>.
            foreach (var keyValue in dictionary)
            {
                writer.WriteStartElement(VariantParamNodeElementName);
                writer.WriteAttributeString(VariantParamNodeAttributeName, keyValue.Key);
                // Written by enum name, which ReadFromXml parses back.
                writer.WriteAttributeString(VariantParamNodeAttributeUnitType, keyValue.Value.UnitType.ToString());
                // A null Value writes no text and reads back as an empty string.
                writer.WriteString(keyValue.Value.Value);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Deserialize XML into a string dictionary: read as variant parameters, keeping the values.
        /// </summary>
        public static void ReadFromXml(this IDictionary<string, string> dictionary, XmlReader reader)
        {
            var parameters = new Dictionary<string, VariantParameterInfo>();
            parameters.ReadFromXml(reader);
            foreach (var keyValue in parameters)
            {
                dictionary.Add(keyValue.Key, keyValue.Value.Value);
            }
        }

        /// <summary>
        /// Serialize a string dictionary into XML, as variant parameters without a unit type.
        /// </summary>
        public static void WriteToXml(this IDictionary<string, string> dictionary, XmlWriter writer)
        {
            foreach (var keyValue in dictionary)
            {
                writer.WriteStartElement(VariantParamNodeElementName);
                writer.WriteAttributeString(VariantParamNodeAttributeName, keyValue.Key);
                writer.WriteString(keyValue.Value);
                writer.WriteEndElement();
            }
        }
    }
}
