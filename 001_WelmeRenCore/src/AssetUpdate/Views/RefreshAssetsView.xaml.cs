/*
 * Forwards grid interactions to the shared RefreshAssetsViewModel, which it reads and sets through
 * its DataContext. Toggling the refresh-all box selects or clears every family, and hovering a row
 * passes that family's instance paths to the optional DoHighlight callback, with true on enter and
 * false on leave.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WelmeRen.Core.AssetUpdate.ViewModels;

namespace WelmeRen.Core.AssetUpdate.Views
{
    /// <summary>
    /// Interaction logic for RefreshAssetsView.xaml
    /// </summary>
    public partial class RefreshAssetsView : UserControl
    {
        public RefreshAssetsView()
        {
            InitializeComponent();
        }

        public RefreshAssetsViewModel ViewModel 
        {
            // Yields null when the DataContext is not a RefreshAssetsViewModel.
            get { return DataContext as RefreshAssetsViewModel; }
            set { DataContext = value; }
        }


        private void RefreshAll_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectAllFamilies(true);
        }

        private void RefreshAll_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectAllFamilies(false);
        }

        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            // DoHighlight is optional; with no handler set, hovering does nothing.
            if (ViewModel.DoHighlight != null)
            {
                // The event source must be a DataGridRow bound to a RefreshAssetsFamilyViewModel;
                // the paths go out as a deferred LINQ query, not a copied list.
                var listOfStringList = ((RefreshAssetsFamilyViewModel)((DataGridRow)e.Source).DataContext).Instances.Select(x => x.FullPath);

                ViewModel.DoHighlight(true, listOfStringList);
            }
        }
        private void Row_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel.DoHighlight != null)
            {
                var listOfStringList = ((RefreshAssetsFamilyViewModel)((DataGridRow)e.Source).DataContext).Instances.Select(x => x.FullPath);
                ViewModel.DoHighlight(false, listOfStringList);
            }
        }
    }
}
