using WelmeRen.Core.AssetService.Objects;
using System;

namespace WelmeRen.Core.AssetService.Adapters
{
    /// <summary>
    /// Single connection state; its members are not flags and must not be combined.
    /// </summary>
    public enum CloudContentConnectionStatus

    {
        Initializing = 0,
        Connected = 1,
        Disconnected = 2,
        Disabled = 3
    }

    /// <summary>
    /// need to OR all of these for cloud to be up and running
    /// </summary>
    [Flags]
    public enum CloudContentStatus
    {
        /// <summary>
        /// Bits start at 1 &lt;&lt; 1, so the value 1 is never used; a fully working cloud has all
        /// three bits set, 14.
        /// </summary>
        None = 0,
        CloudContentInitializing = 1 << 1,
        CloudContentEnabled = 1 << 2,
        CloudContentConnected = 1 << 3
    }
}
