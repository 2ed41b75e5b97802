using System.Collections.Generic;

namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// A named set of asset metadata sent with an asset.
    /// </summary>
    public class PropertySet
    {
        public string Name { get; set; }

        public List<Property> Properties { get; set; }
    }

    public class Property
    {
        public string Key { get; set; }

        public string[] Value { get; set; }

        /// <summary>
        /// Whether the server indexes the value for search.
        /// </summary>
        public bool IsIndexed { get; set; }
    }
}
