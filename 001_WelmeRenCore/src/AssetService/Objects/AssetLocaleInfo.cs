/*
 * XML shape of one asset component: DisplayName as an attribute and its parameters as a
 * ParametersMap array, which XmlSerializer fills through the getter-only Parameters collection.
 */
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    [XmlType("AssetComponent")]
    public class AssetLocaleInfo
    {
        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlArray("ParametersMap")]
        public AssetParameters Parameters
        {
            get
            {
                return m_assetParameters;
            }
        }

        AssetParameters m_assetParameters = new AssetParameters();
    }
}
