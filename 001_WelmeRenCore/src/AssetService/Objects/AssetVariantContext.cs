/*
 * Pairs a family with the name of its active variant.
 */
namespace WelmeRen.Core.AssetService.Objects
{
    public class AssetVariantContext
    {
        public string ActiveVariantName { get; set; }

        public Family Family { get; set; }
    }
}
