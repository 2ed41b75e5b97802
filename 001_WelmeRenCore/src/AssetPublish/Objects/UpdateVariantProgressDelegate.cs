namespace WelmeRen.Core.AssetPublish.Objects
{
    /// <summary>
    /// the class is used to update the publish variant progress.
    /// </summary>
    public delegate void UpdateVariantProgressDelegate();
}
