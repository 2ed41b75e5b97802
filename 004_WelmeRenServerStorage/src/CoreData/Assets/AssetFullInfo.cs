namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// An asset as the server holds it, with the server's own data about it.
    /// </summary>
    public class AssetFullInfo : AssetCreateInfo
    {
        public AssetExtraInfo ExtraInfo { get; set; }
    }

    public class AssetExtraInfo
    {
        /// <summary>
        /// Whether anyone may read the asset (it was created with "x-ads-acl-allow: public get").
        /// </summary>
        public bool IsPublic { get; set; }
    }
}
