namespace WelmeRen.Core.Wpf.Dialogs
{
    /// <summary>
    /// Folder dialog settings for view models; SelectedPath holds the choice after the dialog.
    /// </summary>
    public class FolderBrowserDialogViewModel
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; }
    }
}
