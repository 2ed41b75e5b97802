/*
 * A WPF dialog that binds to its edit view model and applies that model's instance updates when
 * the user confirms, reporting the outcome through DialogResult. Focus moves to the NameCB control
 * of customView once content has rendered.
 */
using System;
using System.Windows;

namespace WelmeRen.Core.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for EditAssetInstancePropertyView.xaml
    /// </summary>
    public partial class EditAssetInstancePropertyView : Window
    {
        private EditAssetInstancePropertyViewModel m_viewModel;
        public EditAssetInstancePropertyView(EditAssetInstancePropertyViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        public EditAssetInstancePropertyViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            set
            {
                m_viewModel = value;
                // Assigning here keeps DataContext in step with the model, so the XAML bindings
                // follow any replacement.
                this.DataContext = m_viewModel;
            }
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // Updates run before DialogResult is set, because setting it closes a window opened
            // with ShowDialog.
            m_viewModel.UpdateInstances();
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Focus is given after rendering, since a control that is not yet shown may not accept
            // it.
            customView.NameCB.Focus();
        }
    }
}
