using System.Windows.Forms;

namespace WelmeRen.Core.Misc
{
    public static class ErrorReporter
    {
        /// <summary>
        /// Shows the error to the user in a message box.
        /// </summary>
        public static void ReportError(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
