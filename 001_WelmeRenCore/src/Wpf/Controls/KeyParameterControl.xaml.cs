/*
 * Code-behind for a WPF user control that lists key parameters in a DataGrid and lets the user put
 * each one in a named group and edit its factory name. ViewModel must be set before most handlers
 * run, since they read it and its setter supplies both the DataContext and the grid's items. The
 * combo box handlers find a parameter whose ParameterName equals the box's SelectedValuePath. When
 * no group has exactly the typed name, they create a Group from the text, then call
 * PostKeyParameterUpdateAction and often RefreshPropertiesAction. Factory name edits are checked
 * with IsFactoryNameUnique, and column sorting cycles through ascending, descending and unsorted.
 */
using WelmeRen.Core.Properties;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for KeyParameterControl.xaml
    /// </summary>
    public partial class KeyParameterControl : UserControl
    {
        KeyParameterPaletteViewModel m_viewModel;
        public KeyParameterControl()
        {
            InitializeComponent();
        }
        public KeyParameterPaletteViewModel ViewModel
        {
            get { return m_viewModel; }
            // Assigning null throws, because KeyParameters is read from the new value. ItemsSource
            // is set directly rather than bound, so OnSorting's default view is over this
            // collection.
            set
            {
                m_viewModel = value;
                DataContext = m_viewModel;
                datagrid.ItemsSource = m_viewModel.KeyParameters;
            }
        }

        private void comboBox_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbx = (ComboBox)sender;
            if (cbx == null) return;
            Group g = (Group)cbx.SelectedItem;
            // Only a real selection goes on. Copying GroupName into Text keeps the editable text
            // in step with the picked group.
            if (g != null)
            {
                cbx.Text = g.GroupName;
            }
            else return;
            KeyParameter kp = ViewModel.KeyParameters.Where(k => k.ParameterName == cbx.SelectedValuePath).FirstOrDefault();
            // The update is posted only when the group actually changes, so closing the drop-down
            // without a new pick does nothing.
            if (kp != null && kp.ParameterGroup != g)
            {
                kp.ParameterGroup = g;
                ViewModel.PostKeyParameterUpdateAction();
            }
        }

        private void comboBox_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox cbx = (ComboBox)sender;
            if (cbx != null)
            {
                // Records which parameter this box belongs to, so a group created below can be
                // attached to it.
                ViewModel.ActiveKeyParameter = ViewModel.KeyParameters.ToList().FindAll(kp => kp.ParameterName == cbx.SelectedValuePath).FirstOrDefault();
                // Blank or whitespace text never creates a group. Names are compared with
                // string.Equals, which is exact and case-sensitive, so "A" and "a" make two
                // groups.
                if (!string.IsNullOrEmpty(cbx.Text) && !string.IsNullOrWhiteSpace(cbx.Text))
                {
                    var groups = ViewModel.Groups.ToList().FindAll(g => string.Equals(g.GroupName, cbx.Text));
                    if (groups.Count == 0)
                    {
                        Group g = new Group
                        {
                            GroupName = cbx.Text
                        };
                        ViewModel.AddGroup(g);
                        cbx.SelectedItem = g;
                        ViewModel.ActiveKeyParameter.ParameterGroup = g;

                        ViewModel.PostKeyParameterUpdateAction();
                        ViewModel.RefreshPropertiesAction();
                    }
                    else
                    {
                        // When the name already exists, the first matching group is selected
                        // instead of adding another one.
                        cbx.SelectedItem = groups.FirstOrDefault();
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same creation path as opening the drop-down, so text typed before tabbing away
        /// still becomes a group. Unlike that path, it neither selects the new group nor reselects
        /// an existing one.
        /// </summary>
        private void comboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cbx = (ComboBox)sender;
            if (cbx != null)
            {
                ViewModel.ActiveKeyParameter = ViewModel.KeyParameters.ToList().FindAll(kp => kp.ParameterName == cbx.SelectedValuePath).FirstOrDefault();
                if (!string.IsNullOrEmpty(cbx.Text) && !string.IsNullOrWhiteSpace(cbx.Text))
                {
                    var groups = ViewModel.Groups.ToList().FindAll(g => string.Equals(g.GroupName, cbx.Text));
                    if (groups.Count == 0)
                    {
                        Group g = new Group
                        {
                            GroupName = cbx.Text
                        };
                        ViewModel.AddGroup(g);
                        ViewModel.ActiveKeyParameter.ParameterGroup = g;

                        ViewModel.PostKeyParameterUpdateAction();
                        ViewModel.RefreshPropertiesAction();
                    }
                }
            }
        }

        private void comboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var c = (ComboBox)e.OriginalSource;
            if (string.IsNullOrEmpty(c.Text))
            {
                // An empty box defaults to the group whose name is null or empty, if there is one.
                // Setting both SelectedItem and SelectedIndex points the box at that same entry.
                var nullOrEmptyGroup = ViewModel.Groups.ToList().Find(g => string.IsNullOrEmpty(g.GroupName));
                if (nullOrEmptyGroup != null)
                {
                    c.SelectedItem = nullOrEmptyGroup;
                    c.SelectedIndex = ViewModel.Groups.IndexOf(nullOrEmptyGroup);
                }
            }
        }

        private void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            CheckBox cbx = sender as CheckBox;

            if (cbx == null) return;

            // The checkbox's DataContext is expected to be the row's KeyParameter. Any other
            // context is ignored.
            KeyParameter keyParameter = cbx.DataContext as KeyParameter;
            if (keyParameter == null) return;

            ViewModel.ActiveKeyParameter = keyParameter;
            ViewModel.PostKeyParameterUpdateAction();
            ViewModel.RefreshPropertiesAction();
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var cbx = e.Row.Item as KeyParameter;
            // A duplicate only raises the flag. The update is posted only for a unique name.
            if (!this.ViewModel.IsFactoryNameUnique(cbx.FactoryName, cbx))
            {
                cbx.IsFactoryNameDuplicate = true;
            }
            else
            {
                cbx.IsFactoryNameDuplicate = false;
                ViewModel.ActiveKeyParameter = cbx;
                ViewModel.PostKeyParameterUpdateAction();
            }
        }
        private void TextBox_LostFocus_1(object sender, RoutedEventArgs e)
        {
            var cbx = sender as TextBox;
            KeyParameter keyParameter = cbx.DataContext as KeyParameter;
            if (!this.ViewModel.IsFactoryNameUnique(cbx.Text, keyParameter))
            {
                keyParameter.IsFactoryNameDuplicate = true;
                if (!cbx.IsKeyboardFocused)//this is to prevent untrigger event of losinng keyboard focus
                {
                    MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Resource.Parameters_Duplicate_Names_Message, cbx.Text), Resource.Parameters_Duplicate_Names_Title);
                    cbx.Foreground = Brushes.Red;
                    cbx.ToolTip = Resource.Parameters_Duplicate_Names_Tooltip;
                    // Focus returns to the box so the user has to correct the name before moving
                    // on.
                    cbx.Focus();
                }
            }
            else
            {
                cbx.Foreground = Brushes.Black;
                cbx.ToolTip = string.Empty;
                keyParameter.IsFactoryNameDuplicate = false;
                // The text is copied into FactoryName only after it passes the check, and the row
                // becomes active before the view model is told.
                keyParameter.FactoryName = cbx.Text;
                ViewModel.ActiveKeyParameter = keyParameter;
                ViewModel.PostKeyParameterUpdateAction();
                ViewModel.RefreshPropertiesAction();
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.RefreshPropertiesAction();
        }

        void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;
            // Marking the event handled stops the DataGrid's built-in sorting, so only the cycle
            // below applies.
            e.Handled = true; // handles the event
            string sortBy = column.SortMemberPath; //e.g. Name

            if (string.IsNullOrEmpty(sortBy)) return;

            // The cast needs a list-based ItemsSource, whose default view is a ListCollectionView.
            // Any other source makes it throw.
            ListCollectionView collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(datagrid.ItemsSource);
            if (collectionView.SortDescriptions.Count == 0)
            {
                collectionView.SortDescriptions.Clear();
                collectionView.SortDescriptions.Add(new SortDescription(sortBy, ListSortDirection.Ascending));
                column.SortDirection = ListSortDirection.Ascending;
                return;
            }

            // The next state follows the direction of the current first description, not which
            // column it belongs to. For example, if column A is ascending and column B is clicked,
            // B is sorted descending. From descending, all sorting is cleared and the column shows
            // no arrow.
            if (collectionView.SortDescriptions.First().Direction == ListSortDirection.Ascending)
            {
                collectionView.SortDescriptions.Clear();
                collectionView.SortDescriptions.Add(new SortDescription(sortBy, ListSortDirection.Descending));
                column.SortDirection = ListSortDirection.Descending;
            }
            else
            {
                collectionView.SortDescriptions.Clear();
                column.SortDirection = null;

            }
        }
    }
}
