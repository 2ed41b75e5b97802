/*
 * A combo-box item that forwards mouse and keyboard input to the Rating control that hosts it,
 * passing itself each time. Hovering calls HighlightItems, a left click or Space/Enter calls
 * SelectItems, and a double click or Escape calls DeselectItems. The parent is looked up again on
 * every event, so an item that is not inside a Rating still marks the input handled but does
 * nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace WelmeRen.Core.Wpf.Controls
{
    [ContentProperty("Content")]
    public class RatingItem : ComboBoxItem
    {

        /// <summary>
        /// Ties the default style to this type, so a theme style keyed on RatingItem is used
        /// instead of the ComboBoxItem one.
        /// </summary>
        static RatingItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RatingItem), new FrameworkPropertyMetadata(typeof(RatingItem)));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            e.Handled = true;
            Rating parentRating = ItemsControl.ItemsControlFromItemContainer(this) as Rating;
            if (null != parentRating)
            {
                parentRating.HighlightItems(this);
            }
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Each click of a double click reaches this handler before OnMouseDoubleClick, so a double
        /// click selects first and then ends in DeselectItems.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            Rating parentRating = ItemsControl.ItemsControlFromItemContainer(this) as Rating;
            if (null != parentRating)
            {
                parentRating.SelectItems(this);
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            e.Handled = true;
            Rating parentRating = ItemsControl.ItemsControlFromItemContainer(this) as Rating;
            if (null != parentRating)
            {
                parentRating.DeselectItems(this);
            }
            base.OnMouseDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only unmodified keys count, so Shift+Space or Ctrl+Enter fall through to the base
            // handler untouched.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                bool select = e.Key == Key.Space || e.Key == Key.Enter || e.Key == Key.Return;
                bool deselect = e.Key == Key.Escape;

                // Handled stays unchanged for any other key, leaving normal ComboBoxItem keyboard
                // handling in place.
                e.Handled = select || deselect;

                if (e.Handled)
                {
                    Rating parentRating = ItemsControl.ItemsControlFromItemContainer(this) as Rating;
                    if (null != parentRating)
                    {
                        if (select)
                        {
                            parentRating.SelectItems(this);
                        }
                        else
                        {
                            parentRating.DeselectItems(this);
                        }
                    }
                }
            }

            base.OnKeyDown(e);
        }

        internal void Highlight(bool p)
        {
            this.IsHighlighted = p;
        }
    }
}
