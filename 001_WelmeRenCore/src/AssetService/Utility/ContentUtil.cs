/*
 * Clears a cloud library folder after the user confirms a warning dialog. It returns false on
 * cancel, and otherwise returns the result of FileUtil.DeleteDirectory.
 */
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Properties;
using System.Windows;

namespace WelmeRen.Core.AssetService.Utility
{
    public static class ContentUtil
    {
        public static bool ClearCloudLibrary(string libraryPath, object ownerViewModel)
        {
            if (!ConfirmDeletion(ownerViewModel))
            {
                return false;
            }

            return (FileUtil.DeleteDirectory(libraryPath, false, true));
           
        }

        private static bool ConfirmDeletion(object ownerViewModel)
        {
            // Any dialog result other than Cancel counts as confirmation.
            return FactoryCore.DialogService.ShowMessageBox(
                ownerViewModel,
                Resource.IDS_CLEAR_ALERT_DETAILS,
                Resource.IDS_CLEAR_ALERT_CAPTION,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Exclamation) != MessageBoxResult.Cancel;
        }
    }
}
