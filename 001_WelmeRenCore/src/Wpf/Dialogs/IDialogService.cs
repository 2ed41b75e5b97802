/*
 * Dialog abstraction that lets view models show windows, message boxes, and file or folder dialogs
 * without holding view objects. Views are registered and unregistered as FrameworkElements. Each
 * show or create call names its owner by view model rather than by window. IOpenFileDialog adds
 * multiselect to the file settings that IFileDialog has in common.
 */
using WelmeRen.Core.Events;
using WelmeRen.Core.Wpf.Themes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Action = System.Action;

namespace WelmeRen.Core.Wpf.Dialogs
{
    public interface IDialogService
    {
        void Register(FrameworkElement view);
        void Unregister(FrameworkElement view);

        T CreateDialog<T>(object ownerViewModel, object viewModel) where T: Window;
        /// <summary>
        /// The optional parameters default to an empty caption, an OK button, no icon and no
        /// default result.
        /// </summary>
        MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None);

        MessageBoxResult ShowErrorMessage(object  ownerViewModel, Exception ex, string extraMessage, string caption = "",
            MessageBoxImage icon = MessageBoxImage.Error);

        /// <summary>
        /// The file and folder dialogs return a WinForms DialogResult, while the message box
        /// methods return the WPF MessageBoxResult.
        /// </summary>
        System.Windows.Forms.DialogResult ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog);

        System.Windows.Forms.DialogResult ShowFolderBrowserDialog(object ownerViewModel, FolderBrowserDialogViewModel folderBrowserDialog);

    }

    public interface IFileDialog
    {
        bool AddExtension { get; set; }
        bool CheckFileExists { get; set; }
        bool CheckPathExists { get; set; }
        string DefaultExt { get; set; }
        string FileName { get; set; }
        IEnumerable<string> FileNames { get; set; }
        string Filter { get; set; }
        string InitialDirectory { get; set; }
        string Title { get; set; }
    }

    public interface IOpenFileDialog : IFileDialog
    {
        bool Multiselect { get; set; }
    }
}
