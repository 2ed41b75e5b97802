using System.Collections.Generic;

namespace WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs
{
    /// <summary>
    /// The open-file settings a view model fills in and reads back after the dialog.
    /// </summary>
    public class OpenFileDialogViewModel : IOpenFileDialog
    {
        public bool AddExtension { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        public IEnumerable<string> FileNames { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public bool Multiselect { get; set; }
    }
}
