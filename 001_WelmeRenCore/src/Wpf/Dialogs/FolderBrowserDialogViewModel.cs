using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Wpf.Dialogs
{
    /// <summary>
    /// Settings and result of a folder browser dialog shown through IDialogService.
    /// </summary>
    public class FolderBrowserDialogViewModel : ObservableObject
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; } = true;
    }
}
