/*
 * When process simulation integration is turned off in settings, the constructor returns before
 * InitializeComponent, so the control shows none of its XAML content.
 */
using WelmeRen.Core.Main;
using System.Windows.Controls;

namespace WelmeRen.Core.AssetPublish.Views
{
    /// <summary>
    /// Interaction logic for SimulationView.xaml
    /// </summary>
    public sealed partial class SimulationView : UserControl
    {
        public SimulationView()
        {
            if (!FactoryCoreSettings.EnableProcessSimulationIntegration)
            {
                return;
            }
            InitializeComponent();
        }
    }
}
