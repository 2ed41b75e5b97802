/*
 * Lists measurement systems; English aliases Imperial and MilliMeter aliases Metric.
 */
namespace WelmeRen.Core.Utilities
{
    public enum UnitType
    {
        Imperial,
        English = Imperial,
        Metric,
        MilliMeter = Metric,
        Unknown
    }
}
