using System.Windows.Forms;

namespace WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs
{
    /// <summary>
    /// Shows the Windows Forms open file dialog for an IOpenFileDialog and writes the chosen
    /// file names back to it when the user presses OK.
    /// </summary>
    internal class OpenFileDialog
    {
        private readonly IOpenFileDialog openFileDialog;

        public OpenFileDialog(IOpenFileDialog openFileDialog)
        {
            this.openFileDialog = openFileDialog;
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (var dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.AddExtension = openFileDialog.AddExtension;
                dialog.CheckFileExists = openFileDialog.CheckFileExists;
                dialog.CheckPathExists = openFileDialog.CheckPathExists;
                dialog.DefaultExt = openFileDialog.DefaultExt;
                dialog.FileName = openFileDialog.FileName;
                dialog.Filter = openFileDialog.Filter;
                dialog.InitialDirectory = openFileDialog.InitialDirectory;
                dialog.Title = openFileDialog.Title;
                dialog.Multiselect = openFileDialog.Multiselect;

                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    openFileDialog.FileName = dialog.FileName;
                    openFileDialog.FileNames = dialog.FileNames;
                }
                return result;
            }
        }
    }
}
