/*
 * A TreeView whose containers are TreeListViewItem at every depth, exposing a
 * GridViewColumnCollection that templates can use to draw each row as grid columns. Each item
 * reports its nesting depth through Level. A ToggleButton subclass with its own default style key
 * is declared alongside it.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace WelmeRen.Core.Wpf.Controls
{
    public class TreeListView : TreeView
    {
        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        /// <summary>
        /// The column collection is created on first access to Columns, so a tree that never reads
        /// it never builds one.
        /// </summary>
        private readonly System.Lazy<GridViewColumnCollection> _columns = new System.Lazy<GridViewColumnCollection>();
        public TreeListView()
            : base()
        {
        }

        public GridViewColumnCollection Columns
        {
            get { return _columns.Value; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a TreeListViewItem is used as is; anything else, a plain
            // TreeViewItem included, gets wrapped in a new TreeListViewItem.
            return (item is TreeListViewItem);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }
    }

    public class TreeListViewItem : TreeViewItem
    {
        static TreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
        }

        /// <summary>
        /// -1 means not yet computed; real depths start at 0.
        /// </summary>
        private int _level = -1;

        public int Level
        {
            get
            {
                // A top-level item's owner is the TreeListView, not a TreeListViewItem, so it gets
                // 0 and its child gets 1. The value is fixed at the first read, so one read before
                // the item has an owner stays 0.
                if (_level == -1)
                {
                    TreeListViewItem parent = ItemsControl.ItemsControlFromItemContainer(this) as TreeListViewItem;
                    _level = (parent != null) ? parent.Level + 1 : 0;
                }

                return _level;
            }
        }

        /// <summary>
        /// Repeating the overrides here makes nested levels produce TreeListViewItem too, not plain
        /// TreeViewItem.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TreeListViewItem);
        }
    }

    public class TreeViewComboBoxToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        static TreeViewComboBoxToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeViewComboBoxToggleButton), new FrameworkPropertyMetadata(typeof(TreeViewComboBoxToggleButton)));
        }
    }
}
