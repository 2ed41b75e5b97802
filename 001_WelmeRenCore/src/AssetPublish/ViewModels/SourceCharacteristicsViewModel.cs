/*
 * Presents the source settings of a simulation asset for editing. Each public property reads and
 * writes a field of the SourceCategoryProperty held in the base class's Data, and its setter
 * raises a change notification under its own name. The output-rate unit is stored as a
 * CostRateUnit but edited as a TimeUnit display string, so two private mappings convert between
 * the two enums in both directions. CollectPropertyItem turns the current values into a tree of
 * name/value pairs headed by the source category name.
 */
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Properties;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class SourceCharacteristicsViewModel : CharacteristicsViewModel
    {
        public SourceCharacteristicsViewModel()
        {
            // The parameterless constructor creates its own SourceCategoryProperty, so Property is
            // usable without supplying data.
            Data = new SourceCategoryProperty(true);
        }

        public SourceCharacteristicsViewModel(SourceCategoryProperty data)
            : base(data) { }

        public SourceCharacteristicsViewModel(SourceCharacteristicsViewModel other)
            : base(other) { }

        /// <summary>
        /// Going through the copy constructor makes the clone keep this subclass's type rather than
        /// the base type.
        /// </summary>
        public override CharacteristicsViewModel Clone()
        {
            return new SourceCharacteristicsViewModel(this);
        }

        /// <summary>
        /// Every accessor below relies on Data holding a SourceCategoryProperty, because the as
        /// cast yields null for any other type.
        /// </summary>
        public SourceCategoryProperty Property
        {
            get { return Data as SourceCategoryProperty; }
        }

        public double OutputRate
        {
            get { return Property.OutputRate.Value; }
            set
            {
                Property.OutputRate.Value = value;
                OnPropertyChanged("OutputRate");
            }
        }

        public string CurrentOutputRateUnit
        {
            get { return Property.OutputRate.Unit.ToDisplayString(); }
        }

        /// <summary>
        /// Maps each per-time cost-rate unit to its time unit, for example IpmPerSecond to Second;
        /// any unlisted value falls back to Minute.
        /// </summary>
        private TimeUnit CostRateUnitToTimeUnit(CostRateUnit unit)
        {
            switch (unit)
            {
                case CostRateUnit.IpmPerMinute:
                    return TimeUnit.Minute;
                case CostRateUnit.IpmPerSecond:
                    return TimeUnit.Second;
                case CostRateUnit.IpmPerHour:
                    return TimeUnit.Hour;
                case CostRateUnit.IpmPerDay:
                    return TimeUnit.Day;
                default:
                    return TimeUnit.Minute;
            }
        }

        /// <summary>
        /// This is the inverse of CostRateUnitToTimeUnit for the four listed units, with
        /// IpmPerMinute as the fallback, so Hour maps to IpmPerHour and back to Hour.
        /// </summary>
        private CostRateUnit TimeUnitToCostRateUnit(TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Hour:
                    return CostRateUnit.IpmPerHour;
                case TimeUnit.Minute:
                    return CostRateUnit.IpmPerMinute;
                case TimeUnit.Second:
                    return CostRateUnit.IpmPerSecond;
                case TimeUnit.Day:
                    return CostRateUnit.IpmPerDay;
                default:
                    return CostRateUnit.IpmPerMinute;
            }
        }

        /// <summary>
        /// Unlike CurrentOutputRateUnit, this shows only the time part of the unit. The setter
        /// parses the display string through FactoryUnits.GetTimeUnitEnum and stores the matching
        /// cost-rate unit, so a string that parses to Second ends up stored as IpmPerSecond.
        /// </summary>
        public string CurrentOutputRateUnitInShort
        {
            get { return CostRateUnitToTimeUnit(Property.OutputRate.Unit).ToDisplayString(); }
            set
            {
                Property.OutputRate.Unit = TimeUnitToCostRateUnit(FactoryUnits.GetTimeUnitEnum(value));
                OnPropertyChanged("CurrentOutputRateUnitInShort");
            }
        }

        public string OutputRateExpression
        {
            // Concatenation formats the double with the current culture, giving for example 2.5
            // followed by a space and the unit's display text.
            get { return OutputRate + " " + CurrentOutputRateUnit; }
        }

        public int PartNumber
        {
            get { return Property.PartNumber; }
            set
            {
                Property.PartNumber = value;
                OnPropertyChanged("PartNumber");
            }
        }

        public string PartNumberExpression
        {
            // The piece label comes from the localized resources, giving for example 100 followed
            // by a space and that label.
            get { return PartNumber + " " + Resource.AssetProperties_Simulation_Source_Pieces_Column; }
        }

        public bool IsInfiniteFeed
        {
            get { return Property.IsInfiniteFeed; }
            set
            {
                Property.IsInfiniteFeed = value;
                OnPropertyChanged("IsInfiniteFeed");
            }
        }

        public double OutputRateDistributionVariability
        {
            get { return Property.OutputRateDistributionVariability; }
            set
            {
                Property.OutputRateDistributionVariability = value;
                OnPropertyChanged("OutputRateDistributionVariability");
            }
        }

        public int SelectedRule
        {
            get { return Property.Schedule; }
            set
            {
                Property.Schedule = value;
                OnPropertyChanged("SelectedRule");
            }
        }

        public bool IgnoreScheduleWhenUnavailable
        {
            get { return Property.IgnoreScheduleWhenUnavailable; }
            set
            {
                Property.IgnoreScheduleWhenUnavailable = value;
                OnPropertyChanged("IgnoreScheduleWhenUnavailable");
            }
        }

        /// <summary>
        /// Builds a new tree on each call, with six children in a fixed order. Booleans and numbers
        /// become text by concatenation with an empty string, so IsInfiniteFeed shows as True or
        /// False and SelectedRule shows as its integer value.
        /// </summary>
        public override PropertyItem CollectPropertyItem()
        {
            return new PropertyItem
            {
                PropertyName = Resource.AssetProperties_Simulation_Category_Source,
                Children =
                {
                    new PropertyItem
                    {
                        PropertyName = Resource.AssetPropertiesSimulationOutputRateColumn,
                        PropertyValue = OutputRateExpression
                    },
                    new PropertyItem
                    {
                        PropertyName = Resource.AssetProperties_Simulation_Source_InfiniteFeed_Column,
                        PropertyValue = IsInfiniteFeed+ ""
                    },
                    new PropertyItem
                    {
                        PropertyName = Resource.AssetProperties_Simulation_Source_TotalNumberOfParts_Column,
                        PropertyValue = PartNumberExpression
                    },
                    new PropertyItem
                    {
                        PropertyName = Resource.AssetProperties_Simulation_Variability_Column,
                        PropertyValue = OutputRateDistributionVariability + ""
                    },
                    new PropertyItem
                    {
                        PropertyName = Resource.AssetProperties_Simulation_Schedule_Column,
                        PropertyValue = SelectedRule + ""
                    },
                    new PropertyItem
                    {
                        PropertyName = Resource.Scheduling_Rules_Ignore_When_Unavailable,
                        PropertyValue = IgnoreScheduleWhenUnavailable + ""
                    }
                }
            };
        }
    }
}
