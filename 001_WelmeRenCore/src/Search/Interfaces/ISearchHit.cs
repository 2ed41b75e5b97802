namespace WelmeRen.Core.Search.Interfaces
{
    /// <summary>
    /// A search hit
    /// </summary>
    internal interface ISearchHit
    {
        /// <summary>
        /// The parmater name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The description
        /// </summary>
        string MatchingText { get; }

        /// <summary>
        /// An instance key for the item that was found
        /// </summary>
        object InstanceKey { get; }
    }
}
