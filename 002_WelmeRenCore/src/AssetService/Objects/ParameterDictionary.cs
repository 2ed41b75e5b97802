using WelmeRen.Utils;
using WelmeRen.Utils.Misc;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Extends a dictionary class to implement xml serialization. <br/>
    /// This class is a dictionary of variant parameters which maps parameter name to <see cref="Tuple">key-value pairs</see> of
    /// <see cref="AssetDataManager.StockUnitType"/> and value. <br/>
    /// This class overrides and uses custom serialization to produce more compact xml nodes than the default serialization.
    /// Default serialization:
    /// <para>
    /// <para><![CDATA[<ParameterDictionary>]]></para>
    /// <para><![CDATA[     <V4>   <!-- node name is parameter name --> ]]></para>
    /// <para><![CDATA[         <Item1>Inches</Item1> <!-- node Item1 is Tuple.UnitType -->]]></para>
    /// <para><![CDATA[         <Item2>4.5</Item2> <!-- node Item2 is Tuple.Value -->]]></para>
    /// <para><![CDATA[     </V4>]]></para>
    /// <para><![CDATA[</ParameterDictionary>]]></para>
    /// </para>
    /// Custom serialization (<see cref="ParameterDictionarySerializationExtensions"/>):
    /// <para>
    /// <para><![CDATA[<ParameterDictionary>]]></para>
    /// <para>    <![CDATA[ <VariantParameter Name="V4" UnitType="Inches">4.5</VariantParameter>]]></para>
    /// <para><![CDATA[</ParameterDictionary>]]></para>
    /// </para>
    /// </summary>
    public class ParameterDictionary : Dictionary<string, VariantParameterInfo>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Entries are added to what is already present; a name already in the dictionary makes Add
        /// throw ArgumentException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.ReadFromXml(reader);
        }

        /// <summary>
        /// Writes only the VariantParameter children. XmlSerializer writes the surrounding element
        /// itself, while ReadXml has to consume it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            this.WriteToXml(writer);
        }

        #endregion IXmlSerializable Members

        #region Comparison methods

        /// <summary>
        /// This method help brute-force check if two ParameterDictionary are equal or not.
        /// </summary>
        /// <param name="otherParameters">The ParameterDictionary being compared to.</param>
        /// <returns>True if equal, false if not.</returns>
        public bool Equals(ParameterDictionary otherParameters)
        {
            // Equal counts plus every key found in the other mean both have the same key set, so
            // no reverse pass is needed. otherParameters must not be null.
            if (Count != otherParameters.Count)
            {
                return false;
            }

            foreach (KeyValuePair<string, VariantParameterInfo> propertyPair in this)
            {
                VariantParameterInfo tempValueTuple;
                if (!TryGetValue(propertyPair.Key, out tempValueTuple))
                {
                    return false;
                }

                var parameterValue = tempValueTuple.Value;
                VariantParameterInfo otherTupleValue;
                if (!otherParameters.TryGetValue(propertyPair.Key, out otherTupleValue))
                {
                    return false;
                }

                var otherParameterValue = otherTupleValue.Value;

                // Only Value is compared, so two parameters that differ only in UnitType count as
                // equal.
                if (!parameterValue.ObjectsAreEqual(otherParameterValue)) { return false; }
            }

            return true;
        }

        #endregion Comparison methods
    }
}
