/*
 * A plain mutable data holder for the v2 asset instance contract with no logic of its own. Every
 * reference-typed property starts null until a caller assigns it.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace WelmeRen.PublicAPI.Objects.v2
{
    /// <summary>
    /// Representation of a 3D Factory Placeable Asset Instance on a layout
    /// </summary>
    public class AssetInstance : Currency.v2.IAssetInstance
    {
        public string AssetID { get; set; }
        public string AssetVersionID { get; set; }
        public string InstanceID { get; set; }
        public string InstanceName { get; set; }
        /// <summary>
        /// The interface exposes only a getter. This public setter is reachable only through the
        /// concrete type.
        /// </summary>
        public object NativeObject { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        public Matrix3D Position { get; set; }
        public Currency.v2.IInstancePropertyGroup[] PropertyGroups { get; set; }
        public string LayerName { get; set; }
    }
}
