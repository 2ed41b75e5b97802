using WelmeRen.PublicAPI.Currency.v2;

namespace WelmeRen.PublicAPI.Objects.v2
{
    /// <summary>
    /// Null Color is not replaced by this class; it holds whatever the caller assigns.
    /// </summary>
    public class Layer : ILayer
    {
        /// <summary>
        /// Layer name
        /// </summary>
        public string Name { get; set; }
        public ILayerColor Color { get; set; }

        /// <summary>
        /// Layer is displayed or not
        /// </summary>
        public bool LayerOn { get; set; }

        /// <summary>
        /// Only meaningful together with Color, which it applies to 3D assets on the layer.
        /// </summary>
        public bool ApplyColorTo3DAssets { get; set; }
    }
}
