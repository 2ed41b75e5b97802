/*
 * WPF window that binds the view model passed in by the caller as its DataContext. The OK and
 * Cancel buttons both just close the window, so the code-behind applies nothing itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Timers;
using System.Windows.Media.TextFormatting;
using WelmeRen.VaultExplorer.Addin.ViewModel;

namespace WelmeRen.VaultExplorer.Addin
{
    /// <summary>
    /// Interaction logic for FactoryLirariesView.xaml
    /// </summary>
    public partial class FactoryLibrariesView : Window
    {
        public FactoryLibrariesView(FactoryLibrariesViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }



        /// <summary>
        /// This handler does the same as Cancel, so any effect of the window comes from the bound
        /// view model.
        /// </summary>
        void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
