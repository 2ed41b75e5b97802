using System;
using System.Collections.Generic;
using WelmeRen.Server.Storage;

namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// An asset as listed by a search of the factory server.
    /// </summary>
    public class AssetBasicInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string OwnerID { get; set; }

        public string OwnerName { get; set; }

        /// <summary>
        /// The id of the collection holding the asset; empty when it is in none.
        /// </summary>
        public string Category { get; set; }

        public AssetType AssetType { get; set; }

        /// <summary>
        /// Product versions as their property strings, such as "2020".
        /// </summary>
        public List<string> ProductVersions { get; set; }

        /// <summary>
        /// The URL of the asset; its representations are below it.
        /// </summary>
        public string AbsolutePath { get; set; }

        public List<RepresentationFormat> RepresentationFormats { get; set; }

        public List<FactoryServerMeasureType> UnitTypes { get; set; }

        public DateTime CreatedUTC { get; set; }

        public DateTime UpdatedUTC { get; set; }
    }
}
