/*
 * Lists length units; singular and plural names such as Millimeter and Millimeters share one
 * value.
 */
namespace WelmeRen.Core.Utilities
{
    public enum LengthUnit
    {
        Millimeters,
        Millimeter = Millimeters,
        Centimeters,
        Meters,
        Kilometers,
        Inch,
        Inches = Inch,
        Feet,
        Yards,
        Miles,
        Micron,
        Decimeters,
        Unknown
    }
}
