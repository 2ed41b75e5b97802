/*
 * WPF user control whose view model also serves as its data binding source.
 */
using System.Windows.Controls;

namespace WelmeRen.Core.Wpf.Controls
{
	public partial class AssetInstancePropertyControl : UserControl
	{
    private InstancePropertyPaletteViewModel m_viewModel;
		public AssetInstancePropertyControl()
		{
			InitializeComponent();
		}
    public InstancePropertyPaletteViewModel ViewModel {
      get {
        return m_viewModel;
      }
      set {
        m_viewModel = value;
        // Markup bindings resolve against DataContext, so they follow whichever view model was
        // assigned last.
        this.DataContext = m_viewModel;
      }
    }
	}
}
