/*
 * Attaches a bool property to TreeViewItem that scrolls an item into view when it expands. Setting
 * the property to true subscribes a shared static handler to the item's Expanded event, and
 * setting it back to false unsubscribes it, so the handler's work runs only on items where the
 * property is on.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelmeRen.Core.Browser
{
    public static class TreeViewItemBehavior
    {
        public static readonly DependencyProperty IsBroughtIntoViewWhenExpandedProperty =
            DependencyProperty.RegisterAttached("IsBroughtIntoViewWhenExpanded", typeof(bool), typeof(TreeViewItemBehavior),
            new UIPropertyMetadata(false, OnIsBroughtIntoViewWhenExpandedChanged));

        public static bool GetIsBroughtIntoViewWhenExpanded(TreeViewItem item)
        {
            return (bool)item.GetValue(IsBroughtIntoViewWhenExpandedProperty);
        }

        public static void SetIsBroughtIntoViewWhenExpanded(TreeViewItem item, bool value)
        {
            item.SetValue(IsBroughtIntoViewWhenExpandedProperty, value);
        }

        private static void OnIsBroughtIntoViewWhenExpandedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem item = depObj as TreeViewItem;
            if (item == null)
            {
                return;
            }

            // Any non-bool new value is ignored, leaving the current subscription as it is.
            if (e.NewValue is bool == false)
            {
                return;
            }
            
            if ((bool)e.NewValue)
            {
                // The change callback fires only when the value actually changes, so true set
                // twice does not add the handler twice.
                item.Expanded += OnTreeViewItemExpanded;
            }
            else
            {
                item.Expanded -= OnTreeViewItemExpanded;
            }
        }

        private static void OnTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles, so an expanding child also raises it on each subscribed ancestor;
            // this check restricts scrolling to the item that actually expanded.
            if (sender != e.OriginalSource)
            {
                return;
            }
            
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
            }
        }
    }
}
