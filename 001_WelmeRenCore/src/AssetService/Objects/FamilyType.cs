/*
 * Family kinds: Local is 0 and Live is 1.
 */
namespace WelmeRen.Core.AssetService.Objects
{
    public enum FamilyType
    {
        Local = 0,
        Live = 1
    }
}
