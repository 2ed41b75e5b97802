/*
 * Signed turn direction values: Clockwise is +1, Anticlockwise is -1, and Any is 0.
 */
namespace WelmeRen.Core.AssetChaining
{
    public enum TurnSegmentRotationDirection
    {
        Clockwise = 1,
        Anticlockwise = -1,
        Any = 0
    }
}
