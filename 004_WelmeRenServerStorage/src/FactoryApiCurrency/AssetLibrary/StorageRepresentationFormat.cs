namespace WelmeRen.FactoryApiCurrency.AssetLibrary
{
    /// <summary>
    /// The stored representation an asset instance is generated from (AssetInstanceOptions.InstanceType).
    /// No caller names a member yet; None is the value a new options object saves.
    /// </summary>
    public enum StorageRepresentationFormat
    {
        None = 0
    }
}
