using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Utils.Properties;

namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// Unit names as shown to the user: the short names come from the Units_*_Short resources.
    /// </summary>
    public static class FactoryUnits
    {
        #region Short names

        private static Dictionary<LengthUnit, string> LengthShortNames => new Dictionary<LengthUnit, string>
        {
            { LengthUnit.Millimeters, Resources.Units_Millimeters_Short },
            { LengthUnit.Centimeters, Resources.Units_Centimeters_Short },
            { LengthUnit.Meters, Resources.Units_Meters_Short },
            { LengthUnit.Kilometers, Resources.Units_Kilometers_Short },
            { LengthUnit.Inches, Resources.Units_Inches_Short },
            { LengthUnit.Feet, Resources.Units_Feet_Short },
            { LengthUnit.Yards, Resources.Units_Yards_Short },
            { LengthUnit.Miles, Resources.Units_Miles_Short },
            { LengthUnit.Micron, Resources.Units_Micron_Short },
            { LengthUnit.Decimeters, Resources.Units_Decimeters_Short },
        };

        private static Dictionary<AngularityUnit, string> AngularityShortNames => new Dictionary<AngularityUnit, string>
        {
            { AngularityUnit.Radians, Resources.Units_Radians_Short },
            { AngularityUnit.Degree, Resources.Units_Degree_Short },
            { AngularityUnit.Grad, Resources.Units_Grad_Short },
            { AngularityUnit.Steradian, Resources.Units_Steradian_Short },
        };

        private static Dictionary<TimeUnit, string> TimeShortNames => new Dictionary<TimeUnit, string>
        {
            { TimeUnit.Minute, Resources.Units_Minute_Short },
            { TimeUnit.Hour, Resources.Units_Hour_Short },
            { TimeUnit.Day, Resources.Units_Day_Long },
            { TimeUnit.Second, Resources.Units_Second_Short },
        };

        private static Dictionary<CostRateUnit, string> CostRateShortNames => new Dictionary<CostRateUnit, string>
        {
            { CostRateUnit.PerDay, Resources.Units_CostRate_PerDay_Short },
            { CostRateUnit.PerHour, Resources.Units_CostRate_PerHour_Short },
            { CostRateUnit.PerMinute, Resources.Units_CostRate_PerMinute_Short },
            { CostRateUnit.PerSecond, Resources.Units_CostRate_PerSecond_Short },
        };

        private static Dictionary<SpeedUnit, string> SpeedShortNames => new Dictionary<SpeedUnit, string>
        {
            { SpeedUnit.FeetPerHour, Resources.Units_FeetPerHour_Short },
            { SpeedUnit.FeetPerMin, Resources.Units_FeetPerMin_Short },
            { SpeedUnit.FeetPerSecond, Resources.Units_FeetPerSecond_Short },
            { SpeedUnit.InchPerHour, Resources.Units_InchPerHour_Short },
            { SpeedUnit.InchPerMin, Resources.Units_InchPerMin_Short },
            { SpeedUnit.InchPerSecond, Resources.Units_InchPerSecond_Short },
            { SpeedUnit.CentimeterPerHour, Resources.Units_CentimeterPerHour_Short },
            { SpeedUnit.CentimeterPerMin, Resources.Units_CentimeterPerMin_Short },
            { SpeedUnit.CentimeterPerSecond, Resources.Units_CentimeterPerSecond_Short },
            { SpeedUnit.MeterPerHour, Resources.Units_MeterPerHour_Short },
            { SpeedUnit.MeterPerMin, Resources.Units_MeterPerMin_Short },
            { SpeedUnit.MeterPerSecond, Resources.Units_MeterPerSecond_Short },
            { SpeedUnit.MillimeterPerSecond, Resources.Units_Millimeters_Short + "/" + Resources.Units_Second_Short },
        };

        private static Dictionary<VolumeUnit, string> VolumeShortNames => new Dictionary<VolumeUnit, string>
        {
            { VolumeUnit.CubicInches, Resources.Units_CuIn_Short },
            { VolumeUnit.CubicFeet, Resources.Units_CuFt_Short },
            { VolumeUnit.CubicYards, Resources.Units_CuYd_Short },
            { VolumeUnit.CubicMeters, Resources.Units_CuMe_Short },
            { VolumeUnit.CubicDecimeters, Resources.Units_CuDe_Short },
            { VolumeUnit.CubicCentimeters, Resources.Units_CuCe_Short },
            { VolumeUnit.CubicMillimeters, Resources.Units_Millimeters_Short + "^3" },
        };

        private static Dictionary<EnergyConsumptionRateUnit, string> EnergyConsumptionRateShortNames => new Dictionary<EnergyConsumptionRateUnit, string>
        {
            { EnergyConsumptionRateUnit.kW, Resources.Units_PowerConsumptionRate_kW_Short },
            { EnergyConsumptionRateUnit.JoulePerHour, Resources.Units_PowerConsumptionRate_JoulePerHour_Short },
            { EnergyConsumptionRateUnit.JoulePerMin, Resources.Units_PowerConsumptionRate_JoulePerMinute_Short },
            { EnergyConsumptionRateUnit.JoulePerSecond, Resources.Units_PowerConsumptionRate_JoulePerSecond_Short },
        };

        private static TUnit GetUnitByName<TUnit>(Dictionary<TUnit, string> names, string name, TUnit notFound)
        {
            foreach (var pair in names)
            {
                if (string.Equals(pair.Value, name, StringComparison.Ordinal))
                    return pair.Key;
            }
            return notFound;
        }

        #endregion

        #region Display strings

        public static string ToDisplayString(this TimeUnit unit)
        {
            return TimeShortNames[unit];
        }

        public static string ToDisplayString(this CostRateUnit unit)
        {
            return CostRateShortNames[unit];
        }

        public static IList<string> CostRateUnitStringCollection => CostRateShortNames.Values.ToList();

        public static IList<string> SpeedUnitStringCollection => SpeedShortNames.Values.ToList();

        public static IList<string> TimeUnitStringCollection => TimeShortNames.Values.ToList();

        public static IList<string> VolumeUnitStringInShortCollection => VolumeShortNames.Values.ToList();

        public static IList<string> EnergyConsumptionRateUnitStringCollection => EnergyConsumptionRateShortNames.Values.ToList();

        #endregion

        #region Lookups

        /// <summary>
        /// The time unit whose display string is given; an unknown string gives minutes.
        /// </summary>
        public static TimeUnit GetTimeUnitEnum(this string displayString)
        {
            return GetUnitByName(TimeShortNames, displayString, TimeUnit.Minute);
        }

        public static LengthUnit GetLengthUnitByShortName(string shortName)
        {
            return GetUnitByName(LengthShortNames, shortName, LengthUnit.Unknown);
        }

        public static AngularityUnit GetAngularityUnitByShortName(string shortName)
        {
            return GetUnitByName(AngularityShortNames, shortName, AngularityUnit.Unknown);
        }

        /// <summary>
        /// Parses a unit type name such as "Length" or "angularity" (any case); anything else is Unknown.
        /// </summary>
        public static UnitsType GetUnitsTypeFromTypeString(string typeString)
        {
            UnitsType result;
            if (!string.IsNullOrEmpty(typeString) && Enum.TryParse(typeString, true, out result) && Enum.IsDefined(typeof(UnitsType), result))
                return result;
            return UnitsType.Unknown;
        }

        /// <summary>
        /// Short names of every unit of the given type, longest first, so that replacing them one by
        /// one in a text never cuts a longer name ("mm" goes before "m").
        /// </summary>
        public static IEnumerable<string> GetUnitStringsInShort(UnitsType unitsType)
        {
            IEnumerable<string> names;
            switch (unitsType)
            {
                case UnitsType.Length: names = LengthShortNames.Values; break;
                case UnitsType.Angularity: names = AngularityShortNames.Values; break;
                case UnitsType.Time: names = TimeShortNames.Values; break;
                case UnitsType.CostRate: names = CostRateShortNames.Values; break;
                case UnitsType.Speed: names = SpeedShortNames.Values; break;
                case UnitsType.Volume: names = VolumeShortNames.Values; break;
                case UnitsType.EnergyConsumptionRate: names = EnergyConsumptionRateShortNames.Values; break;
                default: names = Enumerable.Empty<string>(); break;
            }
            return names.OrderByDescending(n => n.Length).ToList();
        }

        /// <summary>
        /// The CAD host's database units: centimeters for lengths, radians for angles.
        /// </summary>
        public static string GetInventorInternalUnitString(UnitsType unitsType)
        {
            switch (unitsType)
            {
                case UnitsType.Length: return Resources.Units_Centimeters_Short;
                case UnitsType.Angularity: return Resources.Units_Radians_Short;
                default: return string.Empty;
            }
        }

        #endregion
    }
}
