/*
 * Code-behind for the source characteristics view; it only loads its XAML layout and adds no
 * logic.
 */
using System.Windows.Controls;

namespace WelmeRen.Core.AssetPublish.Views
{
    /// <summary>
    /// Interaction logic for SourceCharacteristicsView.xaml
    /// </summary>
    internal sealed partial class SourceCharacteristicsView
    {
        public SourceCharacteristicsView()
        {
            InitializeComponent();
        }
    }
}
