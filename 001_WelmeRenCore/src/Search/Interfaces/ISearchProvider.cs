using WelmeRen.Core.Data.FactoryDataModel;
using System.Collections.Generic;

namespace WelmeRen.Core.Search.Interfaces
{
    /// <summary>
    /// A search provider to allow for searching the data model
    ///     Optionally, providers may subclass from <see cref="ISearchProviderGroup"/>
    ///     to allow for logically grouping serach operations.
    /// </summary>
    internal interface ISearchProvider
    {
        /// <summary>
        /// A friendly description of the provider
        /// </summary>
        string Name { get;}
        /// <summary>
        /// Performs the actual search
        /// </summary>
        /// <param name="searchString">The text to search for</param>
        /// <param name="assetInstanceModel">The factory instance model</param>
        IEnumerable<ISearchHit> DoSearch(string searchString, FactoryAssetInstanceModel assetInstanceModel);
    }
}
