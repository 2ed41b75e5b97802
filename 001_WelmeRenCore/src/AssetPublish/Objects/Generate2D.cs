/*
 * Four options for producing 2D output, with FromViewProjection as the zero default.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public enum Generate2D
    {
        FromViewProjection = 0,
        FromSketch = 1,
        FromFile = 2,
        PreserveExisting = 3
    }
}
