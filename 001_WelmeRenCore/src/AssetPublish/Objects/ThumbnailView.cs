/*
 * Thumbnail view choice: Default is 0 and Current is 1.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public enum ThumbnailView
    {
        Default = 0,
        Current = 1
    }
}
