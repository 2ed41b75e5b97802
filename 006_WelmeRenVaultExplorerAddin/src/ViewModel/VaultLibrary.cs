/*
 * A plain data holder pairing a library name with its folder path.
 */
using WelmeRen.VaultExplorer.Addin.Properties;

namespace WelmeRen.VaultExplorer.Addin.ViewModel
{
    public class VaultLibrary
    {
        public string LibraryName { get; set; }
        public string FolderPath { get; set; }
    }
}
