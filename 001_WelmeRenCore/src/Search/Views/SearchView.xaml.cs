using WelmeRen.Core.Search.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Search.Views
{
    /// <summary>
    /// Interaction logic for SearchView.xaml
    /// </summary>
    public partial class SearchView : UserControl
    {
        public SearchView()
        {
            InitializeComponent();
            // The visible button forwards to the hidden button's command, which the XAML binds
            // to the view model's SearchCommand.
            this.btnSearch.Command = new RelayCommand(this.DoExecute, this.CanExecute);
            this.SearchTextBox.Focus();
        }

        private bool CanExecute()
        {
            if (this.btnSearchHidden.Command == null)
            {
                return false;
            }

            return this.btnSearchHidden.Command.CanExecute(null);
        }
        private void DoExecute()
        {
            if (this.btnSearchHidden.Command == null)
            {
                return;
            }
            this.btnSearchHidden.Command.Execute(null);

            GridView view = this.grid.View as GridView;
            // Resizes only the Name column after results load.
            ResizeGridViewColumn(view.Columns[0]);
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Assumes sender is a ListBoxItem; the cast throws otherwise. Leaving clears the
            // highlight.
            SearchHitViewModel hitVm = (sender as ListBoxItem).Content as SearchHitViewModel;
            var layoutVm = this.DataContext as SearchViewModel;
            if (layoutVm != null && hitVm != null)
            {
                layoutVm.HighlightedSearchHit = hitVm;
            }
        }

        private void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            var layoutVm = this.DataContext as SearchViewModel;
            if (layoutVm != null)
            {
                layoutVm.HighlightedSearchHit = null;
            }
        }

        /// <summary>
        /// Setting Width to NaN when it is already NaN raises no change, so it is first pinned to
        /// ActualWidth and then reset to force re-measuring to the new content.
        /// </summary>
        private void ResizeGridViewColumn(GridViewColumn column)
        {
            // To set column width to dynamic size with column header name and item length,
            // firstly we need to set Column.Width property to default value.

            if (double.IsNaN(column.Width))
            {
                column.Width = column.ActualWidth;
            }
            column.Width = double.NaN;
        }
    }
}
