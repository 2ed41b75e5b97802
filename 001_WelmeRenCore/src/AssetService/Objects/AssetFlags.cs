using System;
using System.Reflection;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Flags for Asset
    /// </summary>
    [Flags]
    [Obfuscation]
    public enum AssetFlags
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Chain
        /// </summary>
        AssetChain = 0x02
    }
}
