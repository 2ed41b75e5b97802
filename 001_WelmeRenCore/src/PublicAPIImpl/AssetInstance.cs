/*
 * Plain mutable holder for IAssetInstance: identifier and name strings, an untyped native object,
 * and a property array.
 */
using WelmeRen.PublicAPI.Currency;

namespace WelmeRen.Core.PublicAPIImpl
{
    public class AssetInstance : IAssetInstance
    {
        public string InstanceID { get; set; }

        public string InstanceName { get; set; }

        public object NativeObject { get; set; }

        public IInstanceProperty[] InstanceProperties { get; set; }
    }
}
