using System;

namespace WelmeRen.Interop
{
    /// <summary>
    /// Values equal the release number, so a version compares directly to an integer. Current is an
    /// alias of Inventor24 and must be moved when a newer release is added; Max is Int16.MaxValue
    /// and acts as an upper bound above every release.
    /// </summary>
    public enum EInventorVersion
    {
        /// <summary>
        /// Unknown (Use default)
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Inventor 15
        /// </summary>
        Inventor15 = 15,

        /// <summary>
        /// Inventor 16
        /// </summary>
        Inventor16 = 16,

        /// <summary>
        /// Inventor 17
        /// </summary>
        Inventor17 = 17,

        /// <summary>
        /// Inventor 18
        /// </summary>
        Inventor18 = 18,

        /// <summary>
        /// Inventor 19
        /// </summary>
        Inventor19 = 19,

        /// <summary>
        /// Inventor 20
        /// </summary>
        Inventor20 = 20,

        /// <summary>
        /// Inventor 21
        /// </summary>
        Inventor21 = 21,

        /// <summary>
        /// Inventor 22
        /// </summary>
        Inventor22 = 22,

        /// <summary>
        /// Inventor 23
        /// </summary>
        Inventor23 = 23,

        /// <summary>
        /// Inventor 24
        /// </summary>
        Inventor24 = 24,

        /// <summary>
        /// All future versions of Inventor
        /// </summary>
        Current = Inventor24,

        /// <summary>
        /// Max
        /// </summary>
        Max = Int16.MaxValue
    }
}
