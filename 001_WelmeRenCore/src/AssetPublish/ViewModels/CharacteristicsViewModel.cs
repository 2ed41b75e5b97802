/*
 * Defines the shared base for the characteristics view models and the selectable output-routing
 * rules they offer. Each subclass supplies a concrete CategoryProperty in Data, exposes its fields
 * as notifying properties, and implements Clone and CollectPropertyItem. The base copies Data,
 * keeps DefaultName in step with Data, and hands out unit name lists taken from FactoryUnits.
 * ScheduleRule pairs a display name with an OutputRoutingType and a tooltip picked from that type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Properties;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    /// <summary>
    /// One entry in the routing rule list; ToString returns RuleName, so list controls without a
    /// template show the name.
    /// </summary>
    public class ScheduleRule
    {
        public string RuleName { get; set; }

        public OutputRoutingType RuleType { get; set; }

        public bool IgnoreWhenUnavailable { get; set; }

        public string RuleNameTooltip
        {
            get
            {
                // Each of the six listed routing types maps to its own tooltip resource; any other
                // value falls through to an empty string.
                switch (RuleType)
                {
                    case OutputRoutingType.FirstAvailable:
                        return Resource.Scheduling_Rules_Fix_Priority_Tooltip;
                    case OutputRoutingType.ShortestQueue:
                        return Resource.Scheduling_Rules_QueueLengthShortest_Tooltip;
                    case OutputRoutingType.LongestQueue:
                        return Resource.Scheduling_Rules_QueueLengthLongest_Tooltip;
                    case OutputRoutingType.Random:
                        return Resource.Scheduling_Rules_Random_ToolTip;
                    case OutputRoutingType.RoundRobin:
                        return Resource.Scheduling_Rules_Round_Robin_Tooltip;
                    case OutputRoutingType.Percentage:
                        return Resource.Scheduling_Rules_Percentage_ToolTip;
                }
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return RuleName;
        }
    }

    public abstract class CharacteristicsViewModel : ObservableObject
    {
        #region Constructors / Destructor
        /// <summary>
        /// Leaves Data null, so subclasses using this constructor must assign Data before any
        /// property that reads it is used.
        /// </summary>
        protected CharacteristicsViewModel()
        {
        }

        protected CharacteristicsViewModel(CategoryProperty data)
        {
            // Stores what data.Clone() returns instead of the passed object, so edits go to that
            // result and not to the caller's reference.
            Data = data.Clone();
        }

        protected CharacteristicsViewModel(CharacteristicsViewModel other)
        {
            // DefaultName is set after Data is cloned so that the setter writes the name into the
            // new Data; this also raises a change notification during construction.
            Data = other.Data.Clone();
            DefaultName = other.DefaultName;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Only mirrors Data.DefaultName: the getter overwrites it from Data on every read, so Data
        /// holds the value that counts.
        /// </summary>
        private string m_strDefaultName;

        public CategoryProperty Data { get; set; }

        public string DefaultName
        {
            get
            {
                m_strDefaultName = Data.DefaultName;
                return m_strDefaultName;
            }
            set
            {
                m_strDefaultName = value;
                Data.DefaultName = m_strDefaultName;
                OnPropertyChanged("DefaultName");
            }
        }

        public IList<string> DefaultPerTimeUnits
        {
            get { return FactoryUnits.CostRateUnitStringCollection; }
        }

        public IList<string> DefaultSpeedUnits
        {
            get { return FactoryUnits.SpeedUnitStringCollection; }
        }

        public IList<string> DefaultTimeUnits
        {
            get { return FactoryUnits.TimeUnitStringCollection; }
        }

        public IList<string> DefaultVolumeUnits
        {
            get { return FactoryUnits.VolumeUnitStringInShortCollection; }
        }
        
        public IList<string> DefaultEngeryConsumptionRateUnits
        {
            get { return FactoryUnits.EnergyConsumptionRateUnitStringCollection; }
        }
        private ObservableCollection<ScheduleRule> m_scheduleRules;
        /// <summary>
        /// Built on first read and then kept for the life of the view model, so every binding sees
        /// the same collection instance.
        /// </summary>
        public ObservableCollection<ScheduleRule> ScheduleRules
        {
            get
            {
                if (m_scheduleRules == null)
                {
                    InitializeScheduleRules();
                }
                return m_scheduleRules;
            }

        }

        protected void InitializeScheduleRules()
        {
            // The null check makes repeated calls harmless: a list already created, and any
            // changes made to it, are kept.
            if (m_scheduleRules == null)
            {
                // Six rules in this fixed order, all with IgnoreWhenUnavailable set to true.
                m_scheduleRules = new ObservableCollection<ScheduleRule>
                {
                    new ScheduleRule{RuleName = Resource.Scheduling_Rules_Fix_Priority,RuleType = OutputRoutingType.FirstAvailable, IgnoreWhenUnavailable = true},
                    new ScheduleRule{RuleName = Resource.Scheduling_Rules_Queue_Length_Shortest,RuleType = OutputRoutingType.ShortestQueue, IgnoreWhenUnavailable = true},
                    new ScheduleRule{RuleName = Resource.Scheduling_Rules_Queue_Length_Longest,RuleType = OutputRoutingType.LongestQueue, IgnoreWhenUnavailable = true},
                    new ScheduleRule{RuleName = Resource.Scheduling_Rules_Round_Robin,RuleType = OutputRoutingType.RoundRobin, IgnoreWhenUnavailable = true},
                    new ScheduleRule{RuleName = Resource.Scheduling_Rules_Random,RuleType = OutputRoutingType.Random, IgnoreWhenUnavailable = true},
                    new ScheduleRule{RuleName = Resource.Scheduling_Rules_Percentage,RuleType = OutputRoutingType.Percentage, IgnoreWhenUnavailable = true}
                };
            }
        }
        #endregion

        public abstract CharacteristicsViewModel Clone();

        public abstract PropertyItem CollectPropertyItem();
    }
}
