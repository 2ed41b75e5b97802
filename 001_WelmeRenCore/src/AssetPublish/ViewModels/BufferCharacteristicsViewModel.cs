/*
 * Wraps a BufferCategoryProperty held in the base class's Data for data binding. Each property
 * reads and writes one field of that object and raises a change notification under its own name.
 * CollectPropertyItem turns the current values into a labeled tree for display. The two thresholds
 * guard each other, so neither setter accepts a value that would cross the other. Clone goes
 * through the copy constructor, which leaves the base class to copy Data and DefaultName.
 */
using System.Globalization;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Properties;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class BufferCharacteristicsViewModel : CharacteristicsViewModel
    {
        public BufferCharacteristicsViewModel()
        {
            // The base parameterless constructor leaves Data unset, so this line is what gives a
            // new buffer a property object to edit.
            Data = new BufferCategoryProperty(true);
        }

        public BufferCharacteristicsViewModel(BufferCategoryProperty data) : base(data)
        {
        }

        public BufferCharacteristicsViewModel(BufferCharacteristicsViewModel other) : base(other)
        {
        }

        public override CharacteristicsViewModel Clone()
        {
            return new BufferCharacteristicsViewModel(this);
        }

        /// <summary>
        /// Uses an as cast, so if Data holds some other CategoryProperty this returns null and
        /// every accessor below throws NullReferenceException.
        /// </summary>
        public BufferCategoryProperty Property
        {
            get { return Data as BufferCategoryProperty; }
        }

        public int Capacity
        {
            get { return Property.Capacity; }
            set
            {
                Property.Capacity = value;
                OnPropertyChanged("Capacity");
            }
        }

        public double MinThreshold
        {
            get { return Property.MinThreshold; }
            set
            {
                // A value that does not stay below MaxThreshold is dropped silently, with no
                // notification, so a bound editor keeps showing the rejected text. Because of
                // this, raising both thresholds needs MaxThreshold set first, and lowering both
                // needs MinThreshold set first.
                if (value.LargerOrEqual(MaxThreshold))
                    return;
                Property.MinThreshold = value;
                OnPropertyChanged("MinThreshold");
            }
        }

        public double MaxThreshold
        {
            get { return Property.MaxThreshold; }
            set
            {
                // Mirror of the MinThreshold check: a value not above MinThreshold is ignored
                // without notification.
                if (value.SmallerOrEqual(MinThreshold))
                    return;
                Property.MaxThreshold = value;
                OnPropertyChanged("MaxThreshold");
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

        public string OperationName
        {
            get { return Property.OperationName; }
            set
            {
                Property.OperationName = value;
                OnPropertyChanged("OperationName");
            }
        }

        /// <summary>
        /// Builds one category node with a child per value. Numbers use the current culture,
        /// capacity gets a space and the pieces unit appended, and the flag shows bool.ToString
        /// text. Unlike the connector and undefined versions, no DefaultName row is added.
        /// </summary>
        public override PropertyItem CollectPropertyItem()
        {
            return new PropertyItem
            {
                PropertyName = Resource.AssetProperties_Simulation_Category_Buffer,
                Children =
                {
                    new PropertyItem {PropertyName = Resource.AssetProperties_Simulation_Buffer_Capacity, PropertyValue = Capacity.ToString(CultureInfo.CurrentCulture) + " " +Resource.AssetPropertiesSimulationBufferCapacityUnitPieces},
                    new PropertyItem { PropertyName = Resource.AssetProperties_Simulation_MinThreshold , PropertyValue = MinThreshold.ToString(CultureInfo.CurrentCulture) },
                    new PropertyItem { PropertyName = Resource.AssetProperties_Simulation_MaxThreshold , PropertyValue = MaxThreshold.ToString(CultureInfo.CurrentCulture) },
                    new PropertyItem { PropertyName = Resource.AssetProperties_Simulation_Schedule_Column , PropertyValue = SelectedRule.ToString(CultureInfo.CurrentCulture) },
                    new PropertyItem { PropertyName = Resource.Scheduling_Rules_Ignore_When_Unavailable , PropertyValue = IgnoreScheduleWhenUnavailable.ToString() },
                    new PropertyItem { PropertyName = Resource.AssetProperties_Simulation_OperationName_Column , PropertyValue = OperationName }
                }
            };
        }
    }
}
