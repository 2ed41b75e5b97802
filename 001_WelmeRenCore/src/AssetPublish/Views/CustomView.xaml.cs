using System.Windows.Controls;

namespace WelmeRen.Core.AssetPublish.Views
{
    /// <summary>
    /// Interaction logic for CustomView.xaml: the editor of a CustomPropertiesViewModel.
    /// </summary>
    public partial class CustomView : UserControl
    {
        public CustomView()
        {
            InitializeComponent();
        }
    }
}
