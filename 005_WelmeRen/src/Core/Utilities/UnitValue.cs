using System.Collections.Generic;

namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// A number with its unit; two values are equal when both the number and the unit are equal.
    /// </summary>
    public abstract class UnitValue<TUnit> where TUnit : struct
    {
        /// <summary>
        /// Leaves Value at 0 and Unit at default(TUnit).
        /// </summary>
        protected UnitValue()
        {
        }

        protected UnitValue(double value, TUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        /// <summary>
        /// Value and Unit are settable and both feed GetHashCode, so an instance must not change
        /// while it sits in a hash-based collection.
        /// </summary>
        public double Value { get; set; }

        public TUnit Unit { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as UnitValue<TUnit>;
            // The runtime types must match exactly, so two subclasses with the same unit type
            // never compare equal. double.Equals treats NaN as equal to NaN.
            return other != null && other.GetType() == GetType()
                && other.Value.Equals(Value) && EqualityComparer<TUnit>.Default.Equals(other.Unit, Unit);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() ^ Unit.GetHashCode();
        }
    }

    public class Time : UnitValue<TimeUnit>
    {
        public Time() { }

        public Time(double value, TimeUnit unit) : base(value, unit) { }
    }

    public class Speed : UnitValue<SpeedUnit>
    {
        public Speed() { }

        public Speed(double value, SpeedUnit unit) : base(value, unit) { }
    }

    public class CostRate : UnitValue<CostRateUnit>
    {
        public CostRate() { }

        public CostRate(double value, CostRateUnit unit) : base(value, unit) { }
    }

    public class EnergyConsumptionRate : UnitValue<EnergyConsumptionRateUnit>
    {
        public EnergyConsumptionRate() { }

        public EnergyConsumptionRate(double value, EnergyConsumptionRateUnit unit) : base(value, unit) { }
    }

    public class Volume : UnitValue<VolumeUnit>
    {
        public Volume() { }

        public Volume(double value, VolumeUnit unit) : base(value, unit) { }
    }
}
