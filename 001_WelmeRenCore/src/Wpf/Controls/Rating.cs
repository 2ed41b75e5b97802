/*
 * Turns an ItemsControl into a rating bar: each item is wrapped in a RatingItem, and highlighting
 * lights every container up to a given index. HighlightItems, SelectItems and DeselectItems take a
 * container and turn its index into a highlight or a Value. Any change of Value, and the mouse
 * leaving, redraws the highlight from Value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// A star-style rating: its items are RatingItems, Value is the number of selected items.
    /// Hovering highlights the items up to the one under the mouse; leaving shows Value again.
    /// </summary>
    public class Rating : ItemsControl
    {
        /// <summary>
        /// Value binds two-way by default, so a chosen rating reaches the bound source. Its change
        /// callback lights items 0 to Value-1: Value 3 lights indices 0, 1 and 2, and 0 lights
        /// none.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int), typeof(Rating),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((Rating)d).HighlightUpTo((int)e.NewValue - 1)));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RatingItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RatingItem;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            HighlightUpTo(Value - 1);
            base.OnMouseLeave(e);
        }

        internal void HighlightItems(RatingItem item)
        {
            // IndexFromContainer gives -1 for a container this control does not own, which clears
            // every highlight.
            HighlightUpTo(ItemContainerGenerator.IndexFromContainer(item));
        }

        internal void SelectItems(RatingItem item)
        {
            // Indices start at 0, so choosing the third item sets Value to 3.
            Value = ItemContainerGenerator.IndexFromContainer(item) + 1;
        }

        internal void DeselectItems(RatingItem item)
        {
            Value = 0;
        }

        private void HighlightUpTo(int lastIndex)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Containers not yet generated are null and are skipped.
                var container = ItemContainerGenerator.ContainerFromIndex(i) as RatingItem;
                if (container != null)
                    container.Highlight(i <= lastIndex);
            }
        }
    }
}
