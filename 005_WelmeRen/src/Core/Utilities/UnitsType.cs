/*
 * Lists the kinds of quantity a unit can measure, with alternate spellings given as aliases.
 */
using System.Reflection;

namespace WelmeRen.Core.Utilities
{
    [Obfuscation]
    public enum UnitsType
    {
        /// <summary>
        /// Unknown, String and NIL all equal Other, which is the default value zero.
        /// </summary>
        Other,
        Unknown = Other,
        String = Other,
        NIL = Other,
        CostRate,
        EnergyConsumptionRate,
        Time,
        Speed,
        Distance,
        Cm = Distance,
        Length = Distance,
        LENGTH = Distance,
        /// <summary>
        /// Angle, Deg, Angularity and ANGLE all share this member's value.
        /// </summary>
        Angluar,
        Angle = Angluar,
        Deg = Angluar,
        Angularity = Angluar,
        ANGLE = Angluar,
        NUMBER,
        Unitless = NUMBER,
        Volume,
        VOLUME = Volume
    }
}
