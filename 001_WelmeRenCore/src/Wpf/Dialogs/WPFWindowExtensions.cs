using System;
using System.Windows;
using System.Windows.Interop;
using WelmeRen.Core.Misc;
using static WelmeRen.FactoryHost.Host;

namespace WelmeRen.Core.Wpf.Dialogs
{
    public static class WPFWindowExtensions
    {
        /// <summary>
        /// Ensures that dialog always is shown within the main window.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>The same result as ShowDialog.</returns>
        public static bool? ShowDialogWithinMainWindow(this Window window)
        {
            if (window == null)
            {
                // A null window gives null, the same value ShowDialog returns for no result.
                return null;
            }

            System.Windows.Forms.Application.DoEvents(); // needed for launching from Inventor IApplication

            InventorFontUtil.UpdateWindowWithInventorDisplayFont(window);

            WindowInteropHelper helper = new WindowInteropHelper(window);

            IntPtr handler = HostApplicationUtility.MainWindowHandle;

            // The owner is set through the native handle because the host's main window is not a
            // WPF Window. The dialog is then modal to the host and stays above it.
            helper.Owner = handler;

            return window.ShowDialog();
        }
    }
}
