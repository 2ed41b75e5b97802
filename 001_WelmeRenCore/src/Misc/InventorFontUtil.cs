/*
 * Reads the text font name and size from the host server's general options and applies them to a
 * WPF window. The window is left unchanged when there is no server object or the font cannot be
 * built.
 */
using System;
using System.Windows;
using System.Windows.Media;
using WelmeRen.Core.Main;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// Applies the Inventor display font.
    /// </summary>
    public static class InventorFontUtil
    {
        internal static System.Drawing.Font GetInventorDisplayFont()
        {
            if (FactoryCore.InventorServerObject == null)
            {
                return null;
            }
            var options = FactoryCore.InventorServerObject.GeneralOptions;
            var name = options.TextAppearance;
            var size = options.TextSize;
            try
            {
                return new System.Drawing.Font(name, size);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Set font family and size according to Inventor font setting.
        /// </summary>
        /// <param name="window"></param>
        public static void UpdateWindowWithInventorDisplayFont(Window window)
        {
            var font = GetInventorDisplayFont();
            
            if (font != null)
            {
                window.FontFamily = new FontFamily(font.Name);
                // FontSizeConverter turns points into device-independent pixels, so a 12 pt font
                // becomes a FontSize of 16 (12 × 96 / 72).
                window.FontSize = (double)new FontSizeConverter().ConvertFrom(font.SizeInPoints + "pt");
            }
        }
    }
}
