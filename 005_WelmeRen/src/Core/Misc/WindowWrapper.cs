using System;
using System.Windows;
using System.Windows.Interop;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// A WinForms owner (IWin32Window) for a native window handle or a WPF window.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public WindowWrapper(Window window)
            : this(window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle)
        {
        }

        public IntPtr Handle { get; }
    }
}
