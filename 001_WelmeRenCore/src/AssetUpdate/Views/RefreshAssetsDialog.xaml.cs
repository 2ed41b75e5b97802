using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



using WelmeRen.Core.AssetUpdate.ViewModels;

namespace WelmeRen.Core.AssetUpdate.Views
{
    /// <summary>
    /// Interaction logic for RefreshAssetsDialog.xaml
    /// </summary>
    public partial class RefreshAssetsDialog : Window
    {
        public RefreshAssetsDialog()
        {
            InitializeComponent();
        }
        
        public RefreshAssetsViewModel ViewModel
        {
            get { return DataContext as RefreshAssetsViewModel; }
            // The inner view gets the same view model explicitly, so its own ViewModel property
            // resolves even if inheritance is overridden.
            // With no update action from the host, Update runs the view model's own OnExecute.
            set { DataContext = value; this.View.DataContext = value; if (value != null && value.DoUpdate == null) value.DoUpdate = value.OnExecute; }
        }

        void OnCancel(object sender, RoutedEventArgs e)
        {
            // While updating, Cancel only raises the flag and leaves the dialog open; otherwise it
            // closes with a true result.
            if (this.ViewModel.Status == RefreshAssetsViewModel.StatusEnum.eUpdating)
            {
                this.ViewModel.IsCanceled = true; // just stop the async update
            }
            else
            {
                DialogResult = true;
            }
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.HelpCommand.Execute(null);

        }
    }
}
