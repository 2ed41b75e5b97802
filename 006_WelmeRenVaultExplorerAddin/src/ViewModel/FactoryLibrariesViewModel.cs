namespace WelmeRen.VaultExplorer.Addin.ViewModel {
    using Autodesk.Connectivity.WebServices;
    using WelmeRen.Core.Wpf.Controls;
    using WelmeRen.Utils.Wpf.MvvmFoundation;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    /// <summary>
    /// Edits are staged. The list drives the view, and the folder-to-flag map holds what OK writes
    /// back: true keeps or adds a root, false removes it.
    /// </summary>
    public class FactoryLibrariesViewModel : ObservableObject {
        private readonly ObservableCollection<VaultLibrary> _rootLibraries = new ObservableCollection<VaultLibrary>(); // Used for initial state of installed libraries.
        private Dictionary<Folder, bool> _affectedRootLibraries = new Dictionary<Folder, bool>();                       // Used to record changes of installed libraries.

        public ObservableCollection<VaultLibrary> RootLibraries { get { return this._rootLibraries; } }

        /// <summary>
        /// Every existing root also goes into the map as true, so OK re-applies it even if the user
        /// changed nothing.
        /// </summary>
        public FactoryLibrariesViewModel() {
            foreach (var folder in VaultLibraryMgr.AllFactoryLibraryRoots) {
                this.AddFactoryRootLibrary(folder);
            }
        }

        private void AddFactoryRootLibrary(Folder folder) {
            // The path match is ordinal and case-sensitive. A repeated path returns before
            // anything is recorded in the map.
            foreach (var root in this.RootLibraries) {
                // Vault folder full name start by "$", such as "$/Libraries/AutoCAD LT Standard"
                if (root.FolderPath == folder.FullName) { // Duplicate adding ?
                    return;
                }
            }

            this._affectedRootLibraries[folder] = true;

            this.RootLibraries.Add(new VaultLibrary() { LibraryName = folder.Name, FolderPath = folder.FullName });
        }

        #region commands
        public ICommand RemoveLibraryCommand { get { return new RelayCommand<string>(this.RemoveSelectedLibrary); } }

        public ICommand AddFactoryLibraryCommand { get { return new RelayCommand(this.AddFactoryLibrary); } }

        public ICommand OKCommand { get { return new RelayCommand(this.ClickOKButton); } }

        public ICommand CancelCommand { get { return new RelayCommand(this.ClickCancelButton); } }

        #endregion

        private void ClickOKButton() {
            foreach (var item in this._affectedRootLibraries) {
                VaultLibraryMgr.SetFactoryAssetLlibraryRoot(item.Key, item.Value);
            }
        }

        private void ClickCancelButton() {      // Do not do any changes. 
        }

        private void AddFactoryLibrary() {
            Folder folder = VaultLibraryMgr.SelectVaultFolder();
            // With no folder chosen, neither collection changes.
            if (folder == null) {
                return;
            }

            this.AddFactoryRootLibrary(folder);
        }

        private void RemoveSelectedLibrary(string folderPath) {
            // This match ignores case. A path never recorded in the map is only dropped from the
            // list. Every matching entry is flagged, and the loop runs over a copy of the keys,
            // because assigning through the indexer invalidates the dictionary's enumerator.
            foreach (var folder in new List<Folder>(this._affectedRootLibraries.Keys)) {
                if (String.Compare(folderPath, folder.FullName, StringComparison.OrdinalIgnoreCase) == 0) {
                    this._affectedRootLibraries[folder] = false;
                }
            }

            // This match is case-sensitive. The break leaves the loop before the removal can
            // invalidate the enumerator.
            foreach (var root in this._rootLibraries) {
                if (root.FolderPath == folderPath) {
                    this._rootLibraries.Remove(root);
                    break;
                }
            }
        }
    }
}
