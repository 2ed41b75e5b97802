/*
 * Adapts a FolderBrowserDialogViewModel to the Windows Forms folder dialog. The view model's
 * settings seed the dialog, and only an OK result copies the chosen folder back, so a cancel
 * leaves SelectedPath as it was.
 */
using System.Windows.Forms;

namespace WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs
{
    /// <summary>
    /// Shows the Windows Forms folder dialog for a FolderBrowserDialogViewModel and writes the
    /// chosen folder back to it.
    /// </summary>
    public class FolderBrowserDialog
    {
        private readonly FolderBrowserDialogViewModel m_viewModel;

        public FolderBrowserDialog(FolderBrowserDialogViewModel viewModel)
        {
            m_viewModel = viewModel;
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            // The using block disposes the Windows Forms dialog after it closes, also when
            // ShowDialog throws.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = m_viewModel.Description,
                SelectedPath = m_viewModel.SelectedPath,
                ShowNewFolderButton = m_viewModel.ShowNewFolderButton
            })
            {
                var result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                    m_viewModel.SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
