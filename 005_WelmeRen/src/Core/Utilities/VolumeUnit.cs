namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// Volume units, imperial first and then metric.
    /// </summary>
    public enum VolumeUnit
    {
        CubicInches,
        CubicFeet,
        CubicYards,
        CubicMeters,
        CubicDecimeters,
        CubicCentimeters,
        CubicMillimeters
    }
}
