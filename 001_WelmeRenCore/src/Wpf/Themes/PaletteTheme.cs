/*
 * Supplies a light palette through IPaletteTheme. Fixed ARGB colors are turned into brushes once
 * in the constructor and handed out by read-only properties. Other properties return system
 * brushes, stock brushes or images from the resources. Several properties return the same brush
 * instance, so changing a brush obtained from one of them changes the others too. PaletteThemes
 * holds the theme in use for the whole process and starts with a new PaletteTheme.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Media;
using WelmeRen.Core.Properties;
using Image = System.Drawing.Image;
using WinMedia = System.Windows.Media;

#endregion

namespace WelmeRen.Core.Wpf.Themes
{
    public class PaletteTheme : IPaletteTheme
    {
        /// <summary>
        /// Top stop of the selected-item gradient, paired with backgroundBlue at the bottom.
        /// </summary>
        private readonly Color backgroundLineBlue = new Color { A = 255, R = 240, G = 248, B = 253 };
        private readonly Color backgroundBlue = new Color { A = 255, R = 212, G = 222, B = 232 };
        private readonly Color selectedBorderColor = new Color { A = 255, R = 154, G = 223, B = 254 };
        /// <summary>
        /// Same values as selectedBorderColor, but turned into a brush of its own.
        /// </summary>
        private readonly Color killFocusBorderColor = new Color { A = 255, R = 154, G = 223, B = 254 };
        private readonly Color grayForgroundColor = new Color { A = 255, R = 189, G = 189, B = 189 };
        private readonly Color boldGrayForgroundColor = new Color { A = 255, R = 102, G = 102, B = 102 };
        private readonly Color paletteBackgroundColor = new Color { A = 255, R = 240, G = 240, B = 240 };
        /// <summary>
        /// Same values as paletteBackgroundColor; used only as the first stop of the combo box
        /// gradient.
        /// </summary>
        private readonly Color backgroundLineGray = new Color { A = 255, R = 240, G = 240, B = 240 };
        private readonly Color backgroundGray = new Color { A = 255, R = 229, G = 229, B = 229 };

        public event EventHandler ThemeChanged;
        
        public bool IsDark
        {
            // Always false for this palette.
            get { return false; }
        }

        private LinearGradientBrush selectedItemBackgroundBrush;
        private Brush selectedItemBorderBrush;
        private Brush killFocusBorderBrush;
        private Brush grayForgroundBrush;
        private Brush boldGrayForgroundBrush;
        private Brush paletteBackgroundBrush;
        private LinearGradientBrush comboBoxBackgroundBrush;

        public PaletteTheme()
        {
            // Vertical gradient running down the middle of the fill area, from backgroundLineBlue
            // at the top to backgroundBlue at the bottom.
            selectedItemBackgroundBrush = new LinearGradientBrush();
            selectedItemBackgroundBrush.StartPoint = new Point(0.5, 0);
            selectedItemBackgroundBrush.EndPoint = new Point(0.5, 1);
            selectedItemBackgroundBrush.GradientStops.Add(new GradientStop(backgroundLineBlue, 0));
            selectedItemBackgroundBrush.GradientStops.Add(new GradientStop(backgroundBlue, 1));

            // Vertical gradient that reaches backgroundGray a tenth of the way down. With the
            // default Pad spread the rest of the area stays that gray, so only a thin top band is
            // lighter.
            comboBoxBackgroundBrush = new LinearGradientBrush();
            comboBoxBackgroundBrush.EndPoint = new Point(0, 1);
            comboBoxBackgroundBrush.StartPoint = new Point(0, 0);
            comboBoxBackgroundBrush.GradientStops.Add(new GradientStop(backgroundLineGray, 0));
            comboBoxBackgroundBrush.GradientStops.Add(new GradientStop(backgroundGray, 0.1));

            // Each solid brush wraps one of the colors above and is created once per theme
            // instance.
            selectedItemBorderBrush = new SolidColorBrush(selectedBorderColor);
            killFocusBorderBrush = new SolidColorBrush(killFocusBorderColor);
            grayForgroundBrush = new SolidColorBrush(grayForgroundColor);
            boldGrayForgroundBrush = new SolidColorBrush(boldGrayForgroundColor);
            paletteBackgroundBrush = new SolidColorBrush(paletteBackgroundColor);
        }

        public WinMedia.Brush ActiveTextBrush
        {
            get { return Brushes.Black; }
        }

        public Brush ComboBoxBackgroundBrush
        {
            get { return comboBoxBackgroundBrush; }
        }

        public Brush PaletteBackgroundBrush
        {
            get { return paletteBackgroundBrush; }
        }

        public Brush SelectedItemBackgroundBrush
        {
            get { return selectedItemBackgroundBrush; }
        }

        public Brush SelectedItemBorderBrush
        {
            get { return selectedItemBorderBrush; }
        }

        public Brush KillFocusBackgroundBrush
        {
            // Returns the selected-item gradient instance, as does ComboBoxHoverBackgroundBrush.
            get { return selectedItemBackgroundBrush; }
        }

        public Brush KillFocusBorderBrush
        {
            get { return killFocusBorderBrush; }
        }

        public Brush ControlBorderBrush
        {
            // Builds a new brush on each read, so two reads never return the same instance;
            // ExpandablePropertyCtrlGridlineColor uses the same color.
            get { return new SolidColorBrush(new Color { A = 255, R = 180, G = 180, B = 180 }); }
        }

        public Brush ExpandablePropertyCtrlBackgroundBrush
        {
            // SystemColors brushes follow the operating system's colors rather than the fixed
            // values above.
            get { return SystemColors.ControlBrush; }
        }

        public Brush ExpandablePropertyCtrlToggleButtonStroke
        {
            // Follows ActiveTextBrush, so it is black.
            get { return ActiveTextBrush; }
        }

        public Color ExpandablePropertyCtrlGridlineColor
        {
            get { return new Color { A = 255, R = 180, G = 180, B = 180 }; }
        }

        public Brush GreyForgroundBrush
        {
            get { return grayForgroundBrush; }
        }

        public Brush TableHeaderBackgroundBrush
        {
            // Same instance as PaletteBackgroundBrush.
            get { return paletteBackgroundBrush; }
        }

        public Brush ButtonHoverBorderBrush
        {
            get { return SystemColors.HighlightBrush; }
        }

        public Brush ButtonBackgroundHoverBrush
        {
            get { return SystemColors.ControlBrush; }
        }

        public Brush ComboBoxArrowBrush
        {
            get { return WinMedia.Brushes.Black; }
        }

        public Brush ComboBoxHoverBackgroundBrush
        {
            get { return selectedItemBackgroundBrush; }
        }

        public Image AlphabeticalButtonPicture
        {
            // Images come from the assembly's resource class.
            get { return Resource.alphabetical_sort; }
        }

        public Image RevertButtonPicture
        {
            get { return Resource.revert; }
        }

        public Image RefreshButtonPicture
        {
            get { return Resource.refreshIcon; }
        }

        public Image UpdateButtonPicture
        {
            get { return Resource.updateIcon; }
        }

        public Image UpdateAllButtonPicture
        {
            get { return Resource.update_all; }
        }

        public Image EnableVariantButtonPicture
        {
            get { return Resource.enable_variant; }
        }

        public Image MeasureButtonPicture
        {
            get { return Resource.measure; }
        }

        public Brush ExpanderHeaderBrush
        {
            // Uses the darker of the two gray foreground brushes.
            get { return boldGrayForgroundBrush; }
        }

        public WinMedia.Brush DataGridCellBackground
        {
            get { return WinMedia.Brushes.White; }
        }

        public WinMedia.Brush PaletteScrollBarThumBrush
        {
            get { return SystemColors.ScrollBarBrush; }
        }

        public Style ScrollViewerStyle
        {
            // No style is supplied, so consumers keep their default ScrollViewer look.
            get { return null; }
        }
    }

    public static class PaletteThemes
    {
        
        /// <summary>
        /// Starts as the light theme. The setter stores any value as given, null included, and does
        /// not raise ThemeChanged.
        /// </summary>
        private static IPaletteTheme currentTheme = new PaletteTheme();

        public static IPaletteTheme CurrentTheme
        {
            get { return currentTheme; }
            set { currentTheme = value; }
        }
    }
}
