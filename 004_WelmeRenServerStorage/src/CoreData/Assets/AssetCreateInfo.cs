using System.Collections.Generic;

namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// The body of a request that creates or updates an asset.
    /// </summary>
    public class AssetCreateInfo : AssetBasicInfo
    {
        /// <summary>
        /// The uploaded files the asset is made of.
        /// </summary>
        public RepresentationData AssetRecipe { get; set; }

        public List<PropertySet> CustomPropertySets { get; set; }
    }
}
