using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// Defines the methods the Drag/Drop helper uses to decide if a Drag action is to start.
    /// </summary>
    [ComImport, Guid("DE5BF786-477A-11D2-839D-00C04FD918D0"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDragSourceHelper
    {
        /// <summary>
        /// Initializes the helper from a bitmap.
        /// </summary>
        /// <param name="dragImage">The drag image to use.</param>
        /// <param name="dataObject">The associated IDataObject.</param>
        void InitializeFromBitmap([In, MarshalAs(UnmanagedType.Struct)] ref ShDragImage dragImage, [In, MarshalAs(UnmanagedType.Interface)] IDataObject dataObject);

        /// <summary>
        /// Initializes the helper from a Window.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        /// <param name="pt">The location with that window.</param>
        /// <param name="dataObject">The associated IDataObject.</param>
        void InitializeFromWindow([In] IntPtr hwnd, [In] ref Win32Point pt, [In, MarshalAs(UnmanagedType.Interface)] IDataObject dataObject);
    }

    /// <summary>
    /// Contains information about the size of a Win32 window.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Size
    {
        /// <summary>
        /// The x value of the size.
        /// </summary>
        public int cx;

        /// <summary>
        /// The y value of the size.
        /// </summary>
        public int cy;
    }

    /// <summary>
    /// Contains information about the point where the mouse was clicked.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ShDragImage
    {
        /// <summary>
        /// The size of the bitmap containing the drag image.
        /// </summary>
        public Win32Size sizeDragImage;

        /// <summary>
        /// The location of the mouse click relative to the cursor.
        /// </summary>
        public Win32Point ptOffset;

        /// <summary>
        /// The bitmap containing the image to drag.
        /// </summary>
        public IntPtr hbmpDragImage;

        /// <summary>
        /// The color key.
        /// </summary>
        public int crColorKey;
    }

    /// <summary>
    /// Contains information about a window point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Point
    {
        /// <summary>
        /// The x value.
        /// </summary>
        public int x;

        /// <summary>
        /// The y value.
        /// </summary>
        public int y;
    }
}
