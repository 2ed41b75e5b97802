using System.ComponentModel;
using System.Xml.Serialization;

namespace WelmeRen.Utils.Wpf.MvvmFoundation
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged while UseNotifyPropertyChanged is true
    /// (UseNotifyPropertyChangedSwitcher turns it off for a block).
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [XmlIgnore]
        public bool UseNotifyPropertyChanged { get; set; } = true;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (UseNotifyPropertyChanged)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
