namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// A user's rating of an asset.
    /// </summary>
    public class AssetRating
    {
        public string AssetID { get; set; }

        public string OwnerID { get; set; }

        public string OwnerName { get; set; }

        public double Value { get; set; }
    }
}
