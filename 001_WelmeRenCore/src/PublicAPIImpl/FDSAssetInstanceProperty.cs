/*
 * Mutable IFDSInstanceProperty record with no logic; Value stays a string tagged by DataType, as
 * in AssetInstanceProperty.
 */
using WelmeRen.FDSAPI.Currency;
using WelmeRen.PublicAPI.Currency;
using System.Windows.Media.Media3D;

namespace WelmeRen.Core.PublicAPIImpl
{
    /// <summary>   An asset instance property. </summary>
    ///
    /// <seealso cref="T:WelmeRen.FDSAPI.Currency.IFDSInstanceProperty"/>

    public class FDSAssetInstanceProperty : IFDSInstanceProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Category { get; set; }

        public PropertyDataType DataType { get; set; }

        public bool EditableByUser { get; set; }

        /// <summary>
        /// AssetInstanceProperty has no such flag; XmlSerializer writes it along with the other
        /// public settable properties.
        /// </summary>
        public bool DisplayInCAD { get; set; }
    }
}
