/*
 * Code-behind for the summary properties view; it only loads its XAML layout and sets no
 * DataContext, so its data comes from outside this class.
 */
using System.Windows;
using System.Windows.Controls;
using WelmeRen.Core.AssetPublish.ViewModels;

namespace WelmeRen.Core.AssetPublish.Views
{
    /// <summary>
    /// Interaction logic for SummaryPropertiesView.xaml
    /// </summary>
    public sealed partial class SummaryPropertiesView
    {
        public SummaryPropertiesView()
        {
            InitializeComponent();
        }
    }
}
