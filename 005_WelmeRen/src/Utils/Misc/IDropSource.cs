using System;
using System.Runtime.InteropServices;

namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// Defines methods for Drag/Drop to control the source of the Drag drop operation.
    /// </summary>
    [ComImport, Guid("00000121-0000-0000-C000-000000000046"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDropSource
    {
        /// <summary>
        /// Allows the source to end the drag/drop operation.
        /// </summary>
        /// <param name="fEscapePressed">A value indicating whether the ESC key was pressed.</param>
        /// <param name="grfKeyState">The current state of the CTRL, ALT, and SHIFT keys</param>
        /// <returns>A value indicating whether the drag/drop operation should continue.</returns>
        [PreserveSig]
        uint QueryContinueDrag([MarshalAs(UnmanagedType.Bool)] bool fEscapePressed, uint grfKeyState);

        /// <summary>
        /// Called to provide visual feedback to the user at the drop target.
        /// </summary>
        /// <param name="dwEffect">The effect flags describing the state at the drop target.</param>
        /// <returns>A value indicating whether the base implementation was used.</returns>
        [PreserveSig]
        uint GiveFeedback(uint dwEffect);
    }
}
