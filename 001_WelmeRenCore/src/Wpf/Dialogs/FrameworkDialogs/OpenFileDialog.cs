/*
 * Adapts an IOpenFileDialog to the Windows Forms open-file dialog: the settings fill the dialog,
 * it is shown modally over the owner, and its result is returned unchanged.
 */
using System.Windows.Forms;

namespace WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs
{
    /// <summary>
    /// Shows the Windows Forms open-file dialog with the settings of an IOpenFileDialog and
    /// writes the chosen files back to it.
    /// </summary>
    public class OpenFileDialog
    {
        private readonly IOpenFileDialog m_settings;

        public OpenFileDialog(IOpenFileDialog settings)
        {
            m_settings = settings;
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (var dialog = new System.Windows.Forms.OpenFileDialog
            {
                AddExtension = m_settings.AddExtension,
                CheckFileExists = m_settings.CheckFileExists,
                CheckPathExists = m_settings.CheckPathExists,
                DefaultExt = m_settings.DefaultExt,
                FileName = m_settings.FileName,
                Filter = m_settings.Filter,
                InitialDirectory = m_settings.InitialDirectory,
                Title = m_settings.Title,
                Multiselect = m_settings.Multiselect
            })
            {
                var result = dialog.ShowDialog(owner);
                // Only OK writes back, and a cancel leaves both settings as they were. FileName
                // gets the first selected file and FileNames all of them, which is a single item
                // when Multiselect is off.
                if (result == DialogResult.OK)
                {
                    m_settings.FileName = dialog.FileName;
                    m_settings.FileNames = dialog.FileNames;
                }
                return result;
            }
        }
    }
}
