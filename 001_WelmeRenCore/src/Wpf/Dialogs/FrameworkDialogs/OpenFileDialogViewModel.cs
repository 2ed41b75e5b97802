using System.Collections.Generic;

namespace WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs
{
    /// <summary>
    /// Settings and result of an open file dialog (FactoryCore registers it for IOpenFileDialog).
    /// </summary>
    public class OpenFileDialogViewModel : IOpenFileDialog
    {
        public bool AddExtension { get; set; } = true;
        public bool CheckFileExists { get; set; } = true;
        public bool CheckPathExists { get; set; } = true;
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        public IEnumerable<string> FileNames { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public bool Multiselect { get; set; }
    }
}
