/*
 * Defines a named parameter with a display name, and an ordered, list-backed collection of them
 * that serializes as ParametersMap. Add and AddRange append without checking for duplicates.
 * Lookups by name scan the collection linearly through its own enumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    [XmlType("Param")]
    public class AssetParameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }
    }

    [XmlType("ParametersMap")]
    public class AssetParameters : IEnumerable<AssetParameter>
    {
        List<AssetParameter> m_assetParameters = new List<AssetParameter>();

        /// <summary>
        /// XmlSerializer fills this IEnumerable type by calling this Add(AssetParameter) method
        /// when reading XML.
        /// </summary>
        public void Add(AssetParameter param)
        {
            m_assetParameters.Add(param);
        }

        public void AddRange(IEnumerable<AssetParameter> paramsToAdd)
        {
            m_assetParameters.AddRange(paramsToAdd);
        }

        /// <summary>
        /// Indexes follow insertion order; an index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public AssetParameter this[int index]
        {
            get
            {
                return m_assetParameters[index];
            }
        }

        // AssetParameter names are compared without case
        public AssetParameter FindByName(string paramName)
        {
            // SingleOrDefault throws InvalidOperationException when two names match ignoring case,
            // for example "Width" and "WIDTH", and returns null when none match.
            return this.SingleOrDefault(it => it.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase));
        }

        public string GetDisplayName(string paramName)
        {
            AssetParameter assetParameter = FindByName(paramName);
            if (assetParameter != null)
                return assetParameter.DisplayName;
            return null;
        }


        public IEnumerator<AssetParameter> GetEnumerator()
        {
            return m_assetParameters.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_assetParameters.GetEnumerator();
        }
    }
}
