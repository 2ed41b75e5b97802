namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// The kind of an asset on the factory server: a single family, or a chain of assets (Dcp).
    /// </summary>
    public enum AssetType
    {
        RevitFamily = 0,
        Dcp = 1
    }
}
