/*
 * A Button that opens a drop-down ContextMenu below itself when clicked, with its menu entries
 * given as the control's XAML content. Reading Items creates the menu on first use and hooks its
 * Opened and Closed events so that IsContextMenuOpen mirrors the menu's state, and OnClick then
 * reads that flag to toggle the menu.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;


namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// Represents a Button Control which has a ContextMenu display next to the button when it is clicked.
    /// </summary>
    [ContentProperty("Items")]
    [DefaultProperty("Items")]
    public class PaletteMenuButton : Button
    {
        static PaletteMenuButton()
        {
            IsContextMenuOpenProperty = DependencyProperty.Register("IsContextMenuOpen", typeof(bool), typeof(PaletteMenuButton));
            // Overriding the default style key makes WPF look up the theme style keyed by
            // PaletteMenuButton rather than the one for Button.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PaletteMenuButton), new FrameworkPropertyMetadata(typeof(PaletteMenuButton)));
        }

        #region Appearances

        #region IsContextMenuOpen
        public static readonly DependencyProperty IsContextMenuOpenProperty;

        /// <summary>
        /// Defaults to false and changes only through the Opened and Closed handlers that
        /// EnsureContextMenuIsValid attaches.
        /// </summary>
        public bool IsContextMenuOpen
        {
            get { return (bool)GetValue(IsContextMenuOpenProperty); }
            set { SetValue(IsContextMenuOpenProperty, value); }
        }
        #endregion

        #endregion

        #region Fucntions

        #region Override

        /// <summary>
        /// Takes over click handling without calling base.OnClick, and does nothing when there is
        /// no menu or the menu has no items.
        /// </summary>
        protected override void OnClick()
        {
            if (ContextMenu == null || !ContextMenu.HasItems)
                return;
            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            ContextMenu.IsOpen = !IsContextMenuOpen;
        }

        #endregion

        public ItemCollection Items
        {
            get
            {
                EnsureContextMenuIsValid();
                return ContextMenu.Items;
            }
        }

        private void EnsureContextMenuIsValid()
        {
            if (ContextMenu == null)
            {
                ContextMenu = new ContextMenu();
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.Opened +=
                  (sender, routedEventArgs) => IsContextMenuOpen = true;
                ContextMenu.Closed +=
                  (sender, routedEventArgs) => IsContextMenuOpen = false;
            }
        }
        #endregion
    }
}
