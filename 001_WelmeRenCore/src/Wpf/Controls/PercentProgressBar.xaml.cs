using System.Windows.Controls;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for PercentProgressBar.xaml
    /// </summary>
    public partial class PercentProgressBar : UserControl
    {
        /// <summary>
        /// Hosts a single ProgressBar named progressbar, declared in the XAML.
        /// </summary>
        public PercentProgressBar()
        {
            InitializeComponent();
        }
    }
}
