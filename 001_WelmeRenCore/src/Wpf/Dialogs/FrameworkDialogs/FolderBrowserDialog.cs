using System.Windows.Forms;

namespace WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs
{
    /// <summary>
    /// Shows the Windows Forms folder browser for a FolderBrowserDialogViewModel and writes the
    /// chosen folder back to it when the user presses OK.
    /// </summary>
    internal class FolderBrowserDialog
    {
        private readonly FolderBrowserDialogViewModel viewModel;

        public FolderBrowserDialog(FolderBrowserDialogViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = viewModel.Description;
                dialog.SelectedPath = viewModel.SelectedPath;
                dialog.ShowNewFolderButton = viewModel.ShowNewFolderButton;

                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                    viewModel.SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
