using System.Collections.Generic;

namespace WelmeRen.Server.CoreData
{
    /// <summary>
    /// A collection with the ids of the assets it holds.
    /// </summary>
    public class CollectionFullInfo : CollectionBasicInfo
    {
        public List<string> AssetIDs { get; set; }
    }
}
