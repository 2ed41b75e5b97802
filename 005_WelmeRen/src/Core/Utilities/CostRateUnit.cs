/*
 * Lists cost rate units by time span; every other name is an alias that shares one of the four
 * base members' values.
 */
using System.Reflection;

namespace WelmeRen.Core.Utilities
{
    [Obfuscation]
    public enum CostRateUnit
    {
        PerDay,
        IpmPerDay = PerDay,
        PerHour,
        EuroPerHour = PerHour,
        IpmPerHour = PerHour,
        PerMinute,
        Minute = PerMinute,
        IpmPerMinute = PerMinute,
        PerSecond,
        DollarPerSecond = PerSecond,
        IpmPerSecond = PerSecond
    }
}
