/*
 * Holds the single unit for values that carry no unit.
 */
namespace WelmeRen.Core.Utilities
{
    public enum UnitlessUnit
    {
        Unitless
    }
}
