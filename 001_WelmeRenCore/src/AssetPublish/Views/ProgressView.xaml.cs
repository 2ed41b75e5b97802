/*
 * Code-behind for the progress view; each instance builds its own ProgressViewModel and uses it as
 * its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using WelmeRen.Core.AssetPublish.ViewModels;

namespace WelmeRen.Core.AssetPublish.Views
{
    /// <summary>
    /// Interaction logic for PublishProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
            // A value set here takes the place of any DataContext the control would inherit from a
            // parent.
            DataContext = new ProgressViewModel();
        }
    }
}
