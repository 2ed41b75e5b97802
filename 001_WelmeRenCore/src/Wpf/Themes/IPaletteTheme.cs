/*
 * Theme contract exposing shared brushes, a color, button images and a scroll viewer style for
 * palette views in dark or light mode. IsDark reports the current mode. Every member is read-only,
 * so consumers learn of a theme switch only through ThemeChanged and must then read the values
 * again.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace WelmeRen.Core.Wpf.Themes
{
    /// <summary>
    /// This class defines common color and styles to be shared by views
    /// Apply this class to a view that can choose Dark or Light theme
    /// </summary>
    public interface IPaletteTheme
    {
        /// <summary>
        /// A plain EventHandler carries no theme details, so handlers have to query IsDark and the
        /// brushes themselves.
        /// </summary>
        event EventHandler ThemeChanged;

        bool IsDark { get; }

        Brush ActiveTextBrush { get; }

        Brush ComboBoxBackgroundBrush { get; }

        Brush PaletteBackgroundBrush { get; }

        Brush SelectedItemBackgroundBrush { get; }

        Brush SelectedItemBorderBrush { get; }

        Brush KillFocusBackgroundBrush { get; }

        Brush KillFocusBorderBrush { get; }

        Brush ControlBorderBrush { get; }

        Brush ExpandablePropertyCtrlBackgroundBrush { get; }

        Brush ExpandablePropertyCtrlToggleButtonStroke { get; }

        /// <summary>
        /// The gridline is exposed as a Color rather than a Brush, unlike its neighbors.
        /// </summary>
        Color ExpandablePropertyCtrlGridlineColor { get; }

        Brush GreyForgroundBrush { get; }

        Brush TableHeaderBackgroundBrush { get; }

        Brush ButtonHoverBorderBrush { get; }

        Brush ButtonBackgroundHoverBrush { get; }

        Brush ComboBoxArrowBrush { get; }

        Brush ComboBoxHoverBackgroundBrush { get; }

        /// <summary>
        /// The button pictures are GDI+ System.Drawing images, not WPF image sources.
        /// </summary>
        System.Drawing.Image AlphabeticalButtonPicture { get; }

        System.Drawing.Image RevertButtonPicture { get; }

        System.Drawing.Image RefreshButtonPicture { get; }

        System.Drawing.Image UpdateButtonPicture { get; }

        System.Drawing.Image UpdateAllButtonPicture { get; }

        System.Drawing.Image EnableVariantButtonPicture { get; }

        System.Drawing.Image MeasureButtonPicture { get; }

        Brush PaletteScrollBarThumBrush { get; }

        Style ScrollViewerStyle { get; }

        Brush ExpanderHeaderBrush { get; }

        Brush DataGridCellBackground { get; }
    }
}
