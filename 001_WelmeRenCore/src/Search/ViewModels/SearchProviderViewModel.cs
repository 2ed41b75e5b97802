/*
 * Wraps an ISearchProvider so a view can list it by name and run its search over a whole factory
 * layout. The search merges the hits from every asset instance into one list.
 */
using System.Collections.Generic;

using WelmeRen.Core.Search.Interfaces;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using WelmeRen.Core.Data.FactoryDataModel;


namespace WelmeRen.Core.Search.ViewModels
{
    class SearchProviderViewModel : ObservableObject
    {
        private ISearchProvider prov;

        internal SearchProviderViewModel(ISearchProvider prov)
        {
            this.prov = prov;
        }
         
        public string Name
        {
            get { return prov.Name; }
        }

        public override string ToString()
        {
            // Returning Name lets controls that show the object without a template display the
            // provider name.
            return Name;
        }

        internal IList<ISearchHit> DoSearch(string searchString, FactoryLayoutModel layoutModel)
        {
            List<ISearchHit> results = new List<ISearchHit>();
            // The list is always new and never null; a layout with no asset instances gives an
            // empty list.
            DoSearchInternal(searchString, layoutModel, results);
            return results;
        }

        private void DoSearchInternal(string searchString, FactoryLayoutModel layoutModel, List<ISearchHit> results)
        {
            foreach (FactoryAssetInstanceModel assetInstanceModel in layoutModel.AssetInstanceList)
            {
                // Hits are appended in AssetInstanceList order, so hits from earlier instances
                // come first.
                results.AddRange(prov.DoSearch(searchString, assetInstanceModel));
            }
        }
    }
}
