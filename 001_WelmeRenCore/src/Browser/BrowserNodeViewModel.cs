using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Browser
{
    /// <summary>
    /// A node of a browser tree: its name, its expansion/selection/active states and the in-place
    /// rename that EditableTextBlock drives.
    /// </summary>
    public class BrowserNodeViewModel : ObservableObject
    {
        private BrowserNodeStates states;
        private string name;
        private bool nameEditMode;

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public bool IsExpanded
        {
            get { return states.IsExpanded; }
            set { states.IsExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return states.IsSelected; }
            set { states.IsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsActive
        {
            get { return states.IsActive; }
            set { states.IsActive = value; OnPropertyChanged("IsActive"); }
        }

        /// <summary>
        /// Whether the name may be edited in place.
        /// </summary>
        public bool NameEditable { get; set; }

        public bool NameEditMode
        {
            get { return nameEditMode; }
            set { nameEditMode = value; OnPropertyChanged("NameEditMode"); }
        }

        /// <summary>
        /// Commits a new name; nodes that own a renamable object override it to rename that too.
        /// </summary>
        public virtual void Rename(string newName)
        {
            Name = newName;
        }
    }
}
