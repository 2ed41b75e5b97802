using System;
using System.Reflection;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    ///     Data Source Type
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum DataSourceType
    {
        /// <summary>
        /// Local sources use the low nibble and server sources use 0x10 to 0x80, so masking with
        /// 0x0F tests for any local source.
        /// </summary>
        None = 0x00,

        /// <summary>
        ///     System Local
        /// </summary>
        DST_SYSTEM = 0x01,

        /// <summary>
        ///     User Local
        /// </summary>
        DST_USER = 0x02,

        /// <summary>
        ///     Project Local
        /// </summary>
        DST_PROJECT = 0x04,

        /// <summary>
        ///     System Cloud
        /// </summary>
        DST_SERVER_SYSTEM = 0x10,

        /// <summary>
        ///     Server Only; Private
        /// </summary>
        DST_SERVER_PRIVATE = 0x20,

        /// <summary>
        ///     Public
        /// </summary>
        DST_SERVER_PUBLIC = 0x40,

        /// <summary>
        /// DM Server
        /// </summary>
        DST_SERVER_DM = 0x80
    }
}
