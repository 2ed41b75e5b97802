/*
 * Four asset kinds with fixed values, Standard being the zero default.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public enum AssetType
    {
        Standard = 0,
        eFloor = 1,
        Pit = 2,
        Platform = 3
    }
}
