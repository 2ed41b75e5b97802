/*
 * Unit system for downloads: Metric is 0 and Imperial is 1.
 */
namespace WelmeRen.Core.AssetService.Objects
{
    public enum DownloadMeasureType
    {
        Metric = 0,
        Imperial = 1
    }
}
