using System.Collections.ObjectModel;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Browser
{
    /// <summary>
    /// A browser tree: its id and its root nodes (made by an IBrowserViewModelFactory).
    /// </summary>
    public class BrowserViewModel : ObservableObject
    {
        public BrowserViewModel(string id)
        {
            Id = id;
            Nodes = new ObservableCollection<BrowserNodeViewModel>();
        }

        public string Id { get; private set; }

        public ObservableCollection<BrowserNodeViewModel> Nodes { get; private set; }
    }
}
