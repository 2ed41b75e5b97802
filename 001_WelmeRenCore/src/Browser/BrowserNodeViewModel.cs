/*
 * View model of one node in a browser tree, with the name, selection and rename-mode properties
 * bound by the view. Each setter stores the value and then raises PropertyChanged, even when the
 * value is unchanged. NameEditable is a plain property with no notification. Rename is virtual,
 * and here it just assigns Name.
 */
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Browser
{
    /// <summary>
    /// A node of a browser tree: its name, its selection state and the in-place rename.
    /// </summary>
    public class BrowserNodeViewModel : ObservableObject
    {
        private BrowserNodeStates m_states;
        private string m_name;
        private bool m_nameEditMode;

        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsSelected
        {
            get { return m_states.IsSelected; }
            // The selection flag is kept in m_states, not in a field of its own.
            set
            {
                m_states.IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool NameEditable { get; set; }

        public bool NameEditMode
        {
            get { return m_nameEditMode; }
            set
            {
                m_nameEditMode = value;
                OnPropertyChanged("NameEditMode");
            }
        }

        /// <summary>
        /// Overrides can act on a rename; this base version only sets Name, which raises the
        /// change.
        /// </summary>
        public virtual void Rename(string newName)
        {
            Name = newName;
        }
    }
}
