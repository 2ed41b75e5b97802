using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Value is held as text. These XmlAttribute names do not apply inside ParameterDictionary,
    /// which writes entries through its own extension methods.
    /// </summary>
    public class VariantParameterInfo
    {
        /// <summary>
        /// The AssetDataManager.StockUnitType for this parameter.
        /// </summary>
        [XmlAttribute("UnitsType")]
        public UnitsType UnitType
        {
            get;
            set;
        }

        /// <summary>
        /// The value of this parameter.
        /// </summary>
        [XmlAttribute("Value")]
        public string Value
        {
            get;
            set;
        }
    }
}
