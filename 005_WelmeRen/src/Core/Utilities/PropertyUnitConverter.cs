using System;
using System.Collections.Generic;

namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// Converts lengths and angles between units. The internal units of the chaining model are feet
    /// for lengths and radians for angles; an Unknown unit means the value is already internal.
    /// </summary>
    public static class PropertyUnitConverter
    {
        /// <summary>
        /// Each factor is the unit's length in meters, so any two units convert through meters.
        /// </summary>
        private static readonly Dictionary<LengthUnit, double> MetersPerUnit = new Dictionary<LengthUnit, double>
        {
            { LengthUnit.Millimeters, 0.001 },
            { LengthUnit.Centimeters, 0.01 },
            { LengthUnit.Meters, 1.0 },
            { LengthUnit.Kilometers, 1000.0 },
            { LengthUnit.Inches, 0.0254 },
            { LengthUnit.Feet, 0.3048 },
            { LengthUnit.Yards, 0.9144 },
            { LengthUnit.Miles, 1609.344 },
            { LengthUnit.Micron, 0.000001 },
            { LengthUnit.Decimeters, 0.1 },
        };

        /// <summary>
        /// Each factor is the number of radians in one unit; Degree is π/180, so 180 degrees is π
        /// radians.
        /// </summary>
        private static readonly Dictionary<AngularityUnit, double> RadiansPerUnit = new Dictionary<AngularityUnit, double>
        {
            { AngularityUnit.Radians, 1.0 },
            { AngularityUnit.Degree, Math.PI / 180.0 },
            { AngularityUnit.Grad, Math.PI / 200.0 },
            { AngularityUnit.Steradian, 1.0 },
        };

        internal const LengthUnit InternalLengthUnit = LengthUnit.Feet;

        internal const AngularityUnit InternalAngularityUnit = AngularityUnit.Radians;

        public static double Convert(double value, LengthUnit fromUnit, LengthUnit toUnit)
        {
            // A unit missing from the table, on either side, returns the value unchanged instead
            // of throwing.
            if (!MetersPerUnit.ContainsKey(fromUnit) || !MetersPerUnit.ContainsKey(toUnit))
                return value;
            // Example: 12 inches to feet is 12 * 0.0254 / 0.3048 = 1.0.
            return value * MetersPerUnit[fromUnit] / MetersPerUnit[toUnit];
        }

        public static double Convert(double value, AngularityUnit fromUnit, AngularityUnit toUnit)
        {
            if (!RadiansPerUnit.ContainsKey(fromUnit) || !RadiansPerUnit.ContainsKey(toUnit))
                return value;
            // Example: 90 degrees to Grad is 90 * (π/180) / (π/200) = 100.
            return value * RadiansPerUnit[fromUnit] / RadiansPerUnit[toUnit];
        }

        public static double ConvertToInternalValue(double value, LengthUnit unit)
        {
            return Convert(value, unit, InternalLengthUnit);
        }

        public static double ConvertToInternalValue(double value, AngularityUnit unit)
        {
            return Convert(value, unit, InternalAngularityUnit);
        }
    }
}
