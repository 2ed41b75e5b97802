using System;

namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// A user's comment on an asset.
    /// </summary>
    public class AssetComment
    {
        public string OwnerID { get; set; }

        public string OwnerName { get; set; }

        public string Comment { get; set; }

        public DateTime CreatedUTC { get; set; }

        public DateTime UpdatedUTC { get; set; }
    }
}
