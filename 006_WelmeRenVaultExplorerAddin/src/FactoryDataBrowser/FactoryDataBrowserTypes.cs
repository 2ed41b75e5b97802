namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    /// <summary>
    /// Kind of a data node; DataNode.CompareTo sorts by this order.
    /// </summary>
    public enum DataNodeType
    {
        Layout,
        Asset,
        AssetInstance
    }

    /// <summary>
    /// Kind of a view node; ViewNodeToViewVaultTabConvertor picks the node image from it.
    /// </summary>
    public enum ViewNodeType
    {
        Layout,
        Asset,
        AssetConfig,
        AssetInstance
    }

    /// <summary>
    /// Direction of a node tree: a layout uses its children, an asset is used by its parents.
    /// </summary>
    public enum RelationType
    {
        Uses,
        WhereUsed
    }

    /// <summary>
    /// Values match the level combo box indexes; the name is formatted into the layout file name.
    /// </summary>
    public enum DisplayLevel
    {
        Asset = 0,
        Config = 1,
        Instance = 2
    }
}
