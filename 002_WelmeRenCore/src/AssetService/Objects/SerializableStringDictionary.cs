/*
 * Makes a string-to-string dictionary XML serializable by passing reading and writing to the
 * string-dictionary extension methods, which store each entry as a VariantParameter element keyed
 * by its Name attribute, and adds an entry-by-entry equality check.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class SerializableStringDictionary : Dictionary<string, string>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public void ReadXml(XmlReader reader)
        {
            this.ReadFromXml(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            this.WriteToXml(writer);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion IXmlSerializable Members

        #region Comparison methods

        /// <summary>
        /// This method help brute-force check if two ParameterDictionary are equal or not.
        /// </summary>
        /// <param name="otherParameters">The ParameterDictionary being compared to.</param>
        /// <returns>True if equal, false if not.</returns>
        public bool Equals(SerializableStringDictionary otherParameters)
        {
            // otherParameters must not be null; a count mismatch ends the check before any lookup.
            if (Count != otherParameters.Count)
            {
                return false;
            }

            foreach (KeyValuePair<string, string> propertyPair in this)
            {
                string tempValue;
                // With equal counts, finding every key of this dictionary in the other means both
                // hold the same keys.
                if (!otherParameters.TryGetValue(propertyPair.Key, out tempValue))
                {
                    return false;
                }

                if (!propertyPair.Value.ObjectsAreEqual(tempValue)) { return false; }
            }

            return true;
        }

        #endregion Comparison methods
    }
}
