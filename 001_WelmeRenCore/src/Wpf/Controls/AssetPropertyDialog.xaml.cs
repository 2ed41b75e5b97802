/*
 * Provides a modal editor for one asset property value, with a grid of key parameters that can be
 * inserted into the text as <name> tokens. ShowAssetPropertyDialog builds the view model, shows
 * the window over the main window, and returns the edited value, or null when the dialog is not
 * confirmed. Inserting a token also turns plain text into an expression through
 * ExpressionParseUtils.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelmeRen.Core.Wpf.Dialogs;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for AssetPropertyDialog.xaml
    /// </summary>
    public partial class AssetPropertyDialog : Window
    {
        public AssetPropertyDialog()
        {
            InitializeComponent();
            KeyDown += HandleEsc;
        }

        private void HandleEsc(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes the window and marks the key handled so it does not travel
                // further.
                Close();
                e.Handled = true;
            }
        }

        public AssetPropertyDialogViewModel ViewModel
        {
            get { return DataContext as AssetPropertyDialogViewModel; }
            set { DataContext = value; }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, and ShowDialog returns this value.
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // Focus goes to the value box with the caret at the end of the text, so typing adds to
            // the existing value.
            assetPropertyValue.Focus();
            assetPropertyValue.CaretIndex = assetPropertyValue.Text.Length;
        }

        private void AddSelectedItem()
        {
            if (!(DataContext is AssetPropertyDialogViewModel))
                return;

            var selectRow = KeyParamterGrid.SelectedItem as System.Data.DataRowView;
            if (null == selectRow)
                return;
            // The token replaces the current selection; the "ParameterName" column comes from the
            // view model's KeyParameters table.
            assetPropertyValue.SelectedText = '<' + selectRow["ParameterName"].ToString() + '>';
            // Moves the selection start past the token just inserted; for example, with the caret
            // at 2 in "ab", inserting "<P>" gives "ab<P>" with the start at 5.
            assetPropertyValue.SelectionStart = assetPropertyValue.SelectionStart + assetPropertyValue.SelectedText.Length;
            int stringLength = assetPropertyValue.SelectionStart;
            if (!ExpressionParseUtils.IsExpression(assetPropertyValue.Text))
            {
                assetPropertyValue.Text = ExpressionParseUtils.ConvertToExpression(assetPropertyValue.Text);
                // Conversion rewrites the whole text, so the caret is set again, one "=" length
                // further on; in the example it ends at 6.
                assetPropertyValue.SelectionStart = stringLength + "=".Length;
            }
            // Collapses the selection to a caret at that position so the next insert does not
            // overwrite the token.
            assetPropertyValue.Select(assetPropertyValue.SelectionStart, 0);
            assetPropertyValue.Focus();
        }

        private void OnInsert(object sender, RoutedEventArgs e)
        {
            AddSelectedItem();
        }

        private void OnMouseDownClickCount(object sender ,System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double click on the grid inserts the clicked parameter, the same as the Insert
            // button.
            if (2 == e.ClickCount)
            {
                AddSelectedItem();
            }
        }

        private void SwitchParametersBtn(object sender ,RoutedEventArgs e )
        {
            ViewModel.IsParameterExpanded = !ViewModel.IsParameterExpanded;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.HelpCommand.Execute(null);
        }


        public static string ShowAssetPropertyDialog(string propertyName,string propertyVlaue,Dictionary<string, FactoryParameter> parameterDicts)
        {
            var viewModel = new AssetPropertyDialogViewModel(propertyName,propertyVlaue,parameterDicts);
            var dlg = new AssetPropertyDialog { ViewModel = viewModel };
            // Only a true result counts as confirmed; false or null both return null.
            if (dlg.ShowDialogWithinMainWindow() != true)
                return null;

            return viewModel.AssetPropertyValue;
        }

    }
}
