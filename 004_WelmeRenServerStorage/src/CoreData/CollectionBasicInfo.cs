using System;

namespace WelmeRen.Server.CoreData
{
    /// <summary>
    /// A user's collection of assets, shown as a category of the private library.
    /// </summary>
    public class CollectionBasicInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string OwnerID { get; set; }

        public DateTime CreatedUTC { get; set; }

        public DateTime UpdatedUTC { get; set; }
    }
}
