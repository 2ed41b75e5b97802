/*
 * Publish destinations: LocalAssets is 0, and CloudAssets and DMAssets implicitly take 1 and 2.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public enum PublishTargetType
    {
        LocalAssets = 0,
        CloudAssets,
        DMAssets

    }
}
