/*
 * Image anchor positions: TopLeft is 0, the corners run clockwise to BottomLeft at 3, and Center
 * is 4.
 */
namespace WelmeRen.Core.AssetService.Utility
{
    public enum ImageCornerEnum
    {
        TopLeft = 0,
        TopRight,
        BottomRight,
        BottomLeft,
        Center
    }
}
