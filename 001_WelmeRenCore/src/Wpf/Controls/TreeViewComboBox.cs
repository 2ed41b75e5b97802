/*
 * A TreeView styled as a drop-down, whose template provides a toggle button, a popup and a label
 * panel that shows the chosen item. SelectedTreeItem and the tree's own selection feed each other.
 * A value set from outside marks items selected and expanded. A pick in the tree writes
 * SelectedTreeItem back while _bFromOutside is false, so the change callback skips its work. Both
 * paths end in LoadLabelContents, which rebuilds the label. The toggle-button and popup handlers
 * keep those two parts in step, and they rely on the fields found in OnApplyTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WelmeRen.Core.Wpf.Controls
{
    [TemplatePart(Name = "PART_toggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_labelContentPanel", Type = typeof(Panel))]
    public class TreeViewComboBox : TreeView
    {
        static TreeViewComboBox()
        {
            IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(TreeViewComboBox));
            SelectedTreeItemProperty = DependencyProperty.Register("SelectedTreeItem", typeof(ISelectableExpandable), typeof(TreeViewComboBox), new PropertyMetadata(OnSelectedTreeItemChanged));
            // Null metadata leaves the default at false, so the popup stays open after a pick
            // unless this is set.
            ClosePopupWhenSelectedProperty = DependencyProperty.Register("ClosePopupWhenSelected", typeof(bool), typeof(TreeViewComboBox), null);

            // The control looks up its style by this type, and that style's template must supply
            // the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeViewComboBox), new FrameworkPropertyMetadata(typeof(TreeViewComboBox)));
        }

        #region fields

        private Panel _labelPanel;
        private Popup _popup;
        private ToggleButton _toggleButton;
        /// <summary>
        /// True only while the Checked handler opens the popup, so a selection change raised during
        /// that opening does not close it again.
        /// </summary>
        private bool _bPopupOpening = false;

        #endregion

        #region properties

        #region IsDropDownOpen

        public static readonly DependencyProperty IsDropDownOpenProperty;

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        #endregion

        #region SelectedTreeItem

        public static readonly DependencyProperty SelectedTreeItemProperty;

        /// <summary>
        /// False only while OnSelectedItemChanged writes SelectedTreeItem, so the callback does not
        /// redo selection for a value the tree already chose.
        /// </summary>
        private bool _bFromOutside = true;

        public ISelectableExpandable SelectedTreeItem
        {
            get { return (ISelectableExpandable)GetValue(SelectedTreeItemProperty); }
            set { SetValue(SelectedTreeItemProperty, value); }
        }

        protected static void OnSelectedTreeItemChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var treeViewComboBox = (TreeViewComboBox)dependencyObject;

            if (treeViewComboBox._bFromOutside)
            {
                // For example, setting B from outside after A clears A.IsSelected, sets
                // B.IsSelected and B.IsExpanded, and then shows B in the label.
                if (e.OldValue != null)
                {
                    ((ISelectableExpandable)e.OldValue).IsSelected = false;
                }
                if (treeViewComboBox.SelectedTreeItem != null)
                {
                    treeViewComboBox.SelectedTreeItem.IsSelected = true;
                    treeViewComboBox.SelectedTreeItem.IsExpanded = true;
                }
                treeViewComboBox.LoadLabelContents();
            }
        }

        #endregion

        #region ClosePopupWhenSelected

        public static readonly DependencyProperty ClosePopupWhenSelectedProperty;

        public bool ClosePopupWhenSelected
        {
            get { return (bool)GetValue(ClosePopupWhenSelectedProperty); }
            set { SetValue(ClosePopupWhenSelectedProperty, value); }
        }

        #endregion

        #endregion

        #region methods

        #region [public/protected] Override methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The toggle button and popup are dereferenced without checks, so the template must
            // include both. The label panel may be missing, because LoadLabelContents tests for
            // null.
            _labelPanel = Template.FindName("PART_labelContentPanel", this) as Panel;
            _popup = Template.FindName("PART_popup", this) as Popup;
            _toggleButton = Template.FindName("PART_toggleButton", this) as ToggleButton;
            _toggleButton.Checked += _toggleButton_Checked;
            _toggleButton.Unchecked += _toggleButton_Unchecked;
            _popup.Closed += _popup_Closed;

            // IsDropDownOpen is read once here to set the starting state of both parts.
            _popup.IsOpen = IsDropDownOpen;
            _toggleButton.IsChecked = IsDropDownOpen;

            LoadLabelContents();
        }

        void _popup_Closed(object sender, System.EventArgs e)
        {
            // If the pointer is over the button, the click that closed the popup unchecks it.
            // Unchecking here first would let that click check it and reopen the popup.
            if (_toggleButton.IsChecked == true && !_toggleButton.IsMouseOver)
            {
                _toggleButton.IsChecked = false;
            }
        }

        void _toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!_popup.IsOpen)
            {
                _bPopupOpening = true;
                _popup.IsOpen = true;
                _bPopupOpening = false;
            }
        }

        void _toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_popup.IsOpen)
            {
                _popup.IsOpen = false;
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            try
            {
                // The finally block restores the flag even if a property callback throws, so later
                // outside sets are still handled.
                _bFromOutside = false;
                // A null selection, or an item without ISelectableExpandable, leaves
                // SelectedTreeItem as it was, but the label is still reloaded.
                if (SelectedItem != null && SelectedItem is ISelectableExpandable)
                {
                    var selectedNodeViewModel = (ISelectableExpandable)SelectedItem;

                    SelectedTreeItem = selectedNodeViewModel;
                }
            }
            finally
            {
                _bFromOutside = true;
            }

            LoadLabelContents();

            if (ClosePopupWhenSelected && !_bPopupOpening)
            {
                _popup.IsOpen = false;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            //Skip the key stroke Enter
            if (e != null && e.Key == Key.Return)
            {
                // Enter flips IsDropDownOpen and is marked handled, so the base TreeView never
                // receives it.
                IsDropDownOpen = !IsDropDownOpen;
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        #endregion

        #region [private] Helper methods

        private void LoadLabelContents()
        {
            // This returns early before the template is applied or when the template has no label
            // panel.
            if (_labelPanel == null) return;

            _labelPanel.Children.Clear();
            // A new ContentControl holds the item itself, so data templates for its type render
            // it. It takes no tab stop, and it follows the panel's vertical alignment.
            var labelContent = new ContentControl { IsTabStop = false, Content = SelectedTreeItem, VerticalContentAlignment = _labelPanel.VerticalAlignment };
            _labelPanel.Children.Add(labelContent);
        }
        #endregion
        #endregion
    }
}
