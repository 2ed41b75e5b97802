/*
 * Measure kinds as bit values; All, which is 3, equals Imperial combined with Metric.
 */
using System.Reflection;

namespace WelmeRen.Web.Storage.CaaS
{
    [Obfuscation]
    public enum CaasMeasureType
    {
        None = 0,
        Imperial = 1,
        Metric = 2,
        All = 3,
        Model3D = 4,
        Model2D = 8,
    }
}
