using WelmeRen.Core.AssetService.Utility;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    ///     Asset Type
    /// </summary>
    internal enum AssetSourceLocation
    {
        /// <summary>
        ///     Local
        /// </summary>
        LOCAL,

        /// <summary>
        ///     Cloud
        /// </summary>
        CLOUD
    }
}
