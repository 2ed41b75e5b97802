/*
 * Lists volume units, imperial first then metric; CubicMeter is an alias of CubicMeters.
 */
namespace WelmeRen.Core.Utilities
{
    public enum VolumeUnit
    {
        CubicInches,
        CubicFeet,
        CubicYards,
        CubicMeters,
        CubicMeter = CubicMeters,
        CubicDecimeters,
        CubicCentimeters,
        CubicMillimeters
    }
}
