/*
 * Backs a search panel over one layout model. The constructor wraps each search provider in a
 * SearchProviderViewModel and preselects the first. SearchCommand runs the selected provider over
 * SearchText and refills SearchHits. Setting HighlightedSearchHit moves the CAD highlight from the
 * old hit's instance key to the new one. The layout given to the constructor is kept and used for
 * every search.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Search.Interfaces;
using WelmeRen.Core.Search.Providers;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using static WelmeRen.FactoryHost.Host;

namespace WelmeRen.Core.Search.ViewModels
{
    /// <summary>
    /// View model of SearchView: searches the asset instances of a layout with the selected
    /// provider and highlights in the CAD view the instance of the hit under the mouse.
    /// </summary>
    internal class SearchViewModel : ObservableObject
    {
        private readonly FactoryLayoutModel layoutModel;
        private string searchText;
        private SearchProviderViewModel selectedProvider;
        private SearchHitViewModel highlightedSearchHit;

        /// <summary>
        /// The public constructor offers a single provider, which searches instance properties.
        /// </summary>
        public SearchViewModel(FactoryLayoutModel layoutModel)
            : this(layoutModel, new InstancePropertySearchProvider())
        {
        }

        internal SearchViewModel(FactoryLayoutModel layoutModel, params ISearchProvider[] providers)
        {
            this.layoutModel = layoutModel;
            Providers = new ObservableCollection<SearchProviderViewModel>(providers.Select(p => new SearchProviderViewModel(p)));
            // With no providers, SelectedProvider starts null.
            selectedProvider = Providers.FirstOrDefault();
            SearchHits = new ObservableCollection<SearchHitViewModel>();
            // DoSearch reads SelectedProvider without a null check, so this can-execute guard is
            // what keeps a null provider or empty text away from it.
            SearchCommand = new RelayCommand(DoSearch, () => !string.IsNullOrEmpty(SearchText) && SelectedProvider != null);
        }

        public ObservableCollection<SearchProviderViewModel> Providers { get; private set; }

        public SearchProviderViewModel SelectedProvider
        {
            get { return selectedProvider; }
            set { selectedProvider = value; OnPropertyChanged("SelectedProvider"); }
        }

        public string SearchText
        {
            get { return searchText; }
            set { searchText = value; OnPropertyChanged("SearchText"); }
        }

        public ObservableCollection<SearchHitViewModel> SearchHits { get; private set; }

        public ICommand SearchCommand { get; private set; }

        /// <summary>
        /// The hit under the mouse; its instance is highlighted and the previous one is not.
        /// </summary>
        public SearchHitViewModel HighlightedSearchHit
        {
            get { return highlightedSearchHit; }
            set
            {
                // Removing the old highlight first keeps each hovered hit from staying lit after
                // the mouse moves on; setting null just clears the current highlight.
                if (highlightedSearchHit != null)
                    HostApplicationUtility.RemoveHighlight(highlightedSearchHit.InstanceKey);
                highlightedSearchHit = value;
                if (highlightedSearchHit != null)
                    HostApplicationUtility.Highlight(highlightedSearchHit.InstanceKey);
                OnPropertyChanged("HighlightedSearchHit");
            }
        }

        private void DoSearch()
        {
            // Hits of the previous search are dropped before the new ones are added, so the list
            // shows only the latest results.
            SearchHits.Clear();
            foreach (ISearchHit hit in SelectedProvider.DoSearch(SearchText, layoutModel))
                SearchHits.Add(new SearchHitViewModel(hit));
        }
    }
}
