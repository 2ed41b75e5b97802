/*
 * Code-behind for a WPF user control that only loads its markup layout and holds no logic.
 */
using System.Windows.Controls;

namespace WelmeRen.VaultExplorer.Addin.View
{
    /// <summary>
    /// Interaction logic for VaultPropertyPalette.xaml
    /// </summary>
    public partial class VaultPropertyPalette : UserControl
    {
        
        public VaultPropertyPalette()
        {
            
            // Builds the markup-defined elements, which stay null until this call runs.
            InitializeComponent();
    
        }
    

    }

}
