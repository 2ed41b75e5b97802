namespace WelmeRen.Core.Search.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// A grouping structure to combine multiply providers
    ///     and query over each of the subleafs
    /// </summary>
    internal interface ISearchProviderGroup : ISearchProvider
    {
        /// <summary>
        /// The providers that are to be searched within this group
        /// </summary>
        IList<ISearchProvider> SubSearchProviders { get; }
    }
}
