/*
 * Lists speed units grouped by length, with millimeters having only a per-second member; every
 * member has its own value.
 */
namespace WelmeRen.Core.Utilities
{
    public enum SpeedUnit
    {
        FeetPerHour,
        FeetPerMin,
        FeetPerSecond,

        InchPerHour,
        InchPerMin,
        InchPerSecond,

        CentimeterPerHour,
        CentimeterPerMin,
        CentimeterPerSecond,

        MeterPerHour,
        MeterPerMin,
        MeterPerSecond,

        MillimeterPerSecond
    }
}
