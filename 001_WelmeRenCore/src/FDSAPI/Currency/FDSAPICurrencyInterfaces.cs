/*
 * Interfaces for exchanging a factory layout with a CAD document, where the document is passed as
 * a plain object. A layout has a file path and a list of asset instances. Each instance names its
 * asset id and version, its layer and a Matrix3D placement, and carries its instance properties
 * and parameters as name/value pairs.
 */
using System.Windows.Media.Media3D;
using WelmeRen.PublicAPI.Currency;

namespace WelmeRen.FDSAPI.Currency
{
    /// <summary>
    /// The FDS layout API: a whole layout is read from, or written into, a CAD document.
    /// </summary>
    public interface IFactoryFDSAPI
    {
        /// <summary>
        /// The bool result reports whether the document was updated.
        /// </summary>
        bool UpdateLayout(IFDSLayout interfaceLayout, object cadDocument);

        IFDSLayout GetLayoutModel(object cadDocument);
    }

    public interface IFDSLayout
    {
        IFDSAssetInstance[] AssetInstanceList { get; set; }

        string LayoutFilePath { get; set; }
    }

    public interface IFDSAssetInstance
    {
        string InstanceID { get; set; }

        string AssetID { get; set; }

        string AssetVersion { get; set; }

        string LayerName { get; set; }

        /// <summary>
        /// The placement is a full 3D transform matrix rather than a single point.
        /// </summary>
        Matrix3D Position { get; set; }

        IFDSInstanceProperty[] InstancePropertyList { get; set; }

        IFDSAssetParameter[] ParameterList { get; set; }
    }

    public interface IFDSInstanceProperty
    {
        string Name { get; set; }

        string Value { get; set; }

        string Category { get; set; }

        /// <summary>
        /// DataType says how Value, which is kept as a string, is to be read.
        /// </summary>
        PropertyDataType DataType { get; set; }

        bool EditableByUser { get; set; }

        bool DisplayInCAD { get; set; }
    }

    public interface IFDSAssetParameter
    {
        string Name { get; set; }

        string Value { get; set; }
    }
}
