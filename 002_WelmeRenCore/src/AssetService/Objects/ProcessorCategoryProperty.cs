/*
 * Holds a processor's simulation settings, such as failure and repair times, cost and energy
 * rates, uptime, schedule, thresholds and a sequencing flag. It also keeps a task list with one
 * task marked as current. The current task is cached and kept in step with the tasks' IsDefault
 * flags: assigning CurrentTask rewrites the flags, reading it with nothing cached searches them,
 * and replacing the list repeats that search. The copy constructor clones each task and picks the
 * current one again by name. Equals compares the settings, then the tasks, then the current task,
 * and static helpers name and append new tasks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.Data.Properties;
using WelmeRen.Core.Utilities;
using WelmeRen.Linq;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class ProcessorCategoryProperty : CategoryProperty
    {
        /// <summary>
        /// Starts with no tasks and type-default settings; Category is set to Processor.
        /// </summary>
        public ProcessorCategoryProperty()
            : this(false)
        {
        }
        #region Constructors
        public ProcessorCategoryProperty(bool loadDefaults)
            : base(SimulationCategory.Processor)
        {
            if (loadDefaults)
                LoadDefault();
        }

        /// <summary>
        /// Replaces any tasks with a single generated task flagged as default; the cached current
        /// task is not set here, and the first read of CurrentTask finds it from that flag.
        /// </summary>
        private void LoadDefault()
        {
            DefaultTasks.Clear();
            AddNewTask(DefaultTasks, true);

            // MTTR is 60 minutes and MTBF 4400 hours; both cost rates are 10 euros per hour and
            // energy use is 10 kilowatts.
            MTTR = new Time(DEFAULT_MTTR, TimeUnit.Minute);
            MTBF = new Time(DEFAULT_MTBF, TimeUnit.Hour);
            SetupCostRate = new CostRate(DEFAULT_SetupCostRate, CostRateUnit.EuroPerHour);
            ProcessingCostRate = new CostRate(DEFAULT_ProcessingCostRate, CostRateUnit.EuroPerHour);
            EnergyConsumptionRate = new EnergyConsumptionRate(DEFAULT_EnergyConsumptionRate, EnergyConsumptionRateUnit.KiloWatt);
            UptimePercentage = DEFAULT_UptimePercentage;
            MTTRVariability = DEAULT_MTTRVARIBILITY;
            MTBFVariability = DEAULT_MTBFVARIBILITY;
            Schedule = DEFAULT_SCHEDULE;
            IgnoreScheduleWhenUnavailable = DEFAULT_IGNORESCHEDULEWHENUNAVAILABLE;
            MaxThreshold = DEFAULT_MAXTHRESHOLD;
            MinThreshold = DEFAULT_MINTHRESHOLD;
            IsSequantial = DEFAULT_ISSEQUANTIAL;
        }

        public ProcessorCategoryProperty(ProcessorCategoryProperty other)
            : base(other)
        {
            Description = other.Description;
            // Each task is copied, so editing a task through the clone leaves the source as it is.
            foreach (var task in other.DefaultTasks)
            {
                DefaultTasks.Add(new ProcessorCategoryTaskProperty(task));
            }

            // When no tasks were copied, the current task is left unset and later reads return
            // null.
            if (!DefaultTasks.IsEmpty())
            {
                if (other.CurrentTask != null)
                {
                    // The task is matched by name rather than by reference because the copied
                    // tasks are new objects. When no copy has that name, CurrentTask stays unset
                    // and the first read searches the IsDefault flags instead.
                    var defautTask = (from p in DefaultTasks
                                      where p.TaskName == other.CurrentTask.TaskName
                                      select p).FirstOrDefault();

                    if ( defautTask != null)
                    { 
                        // The CurrentTask setter rewrites IsDefault on the copied tasks.
                        CurrentTask = defautTask;
                    }
                }
                else
                {
                    CurrentTask = FindCurrentTask();
                }

              
            }

            MTBF = other.MTBF;
            MTTR = other.MTTR;
            SetupCostRate = other.SetupCostRate;
            ProcessingCostRate = other.ProcessingCostRate;
            EnergyConsumptionRate = other.EnergyConsumptionRate;
            UptimePercentage = other.UptimePercentage;
            MTTRVariability = other.MTTRVariability;
            MTBFVariability = other.MTBFVariability;
            Schedule = other.Schedule;
            IgnoreScheduleWhenUnavailable = other.IgnoreScheduleWhenUnavailable;
            MaxThreshold = other.MaxThreshold;
            MinThreshold = other.MinThreshold;
            IsSequantial = other.IsSequantial;
        }

        public override CategoryProperty Clone()
        {
            return new ProcessorCategoryProperty(this);
        }

        #endregion

        #region Properties

        [XmlElement]
        public string Description { get; set; }

        [XmlElement]
        public Time MTTR { get; set; }

        [XmlElement]
        public Time MTBF { get; set; }

        [XmlElement]
        public CostRate SetupCostRate { get; set; }

        [XmlElement]
        public CostRate ProcessingCostRate{ get; set; }

        [XmlElement]
        public double UptimePercentage { get; set; }

        [XmlElement]
        public EnergyConsumptionRate EnergyConsumptionRate { get; set; }

        [XmlElement]
        public double MTTRVariability { get; set; }

        [XmlElement]
        public double MTBFVariability { get; set; }

        [XmlElement]
        public int Schedule { get; set; }

        [XmlElement]
        public bool IgnoreScheduleWhenUnavailable { get; set; }

        [XmlElement]
        public double MaxThreshold { get; set; }

        [XmlElement]
        public double MinThreshold { get; set; }

        [XmlElement]
        public bool IsSequantial { get; set; }

        private ObservableCollection<ProcessorCategoryTaskProperty> m_DefaultTasks;

        [XmlArray("DefaultTasks")]
        [XmlArrayItem("Task")]
        public ObservableCollection<ProcessorCategoryTaskProperty> DefaultTasks
		{
			get 
			{ 
				// The list is created on first read, so the getter never returns null; assigning
				// null just makes the next read start an empty list.
				if (m_DefaultTasks == null)
				{
					m_DefaultTasks = new ObservableCollection<ProcessorCategoryTaskProperty>();
                }
				return m_DefaultTasks;
			}
			set 
			{
				// The current task is looked up again in the new list.
				m_DefaultTasks = value;
				
                //If the tasks changed we need to find the new current task
                m_currentTask = FindCurrentTask();
            }
		}

        /// <summary>
        /// Cache behind CurrentTask. Changes made to the collection itself, such as Add or Remove,
        /// do not clear it; only the DefaultTasks and CurrentTask setters do.
        /// </summary>
        private ProcessorCategoryTaskProperty m_currentTask;

        [XmlIgnore]
        public ProcessorCategoryTaskProperty CurrentTask
        {
            get 
            {
                // A null cache is refilled on every read, so when no task is flagged the search
                // repeats each time.
                if (m_currentTask == null)
                {
                    m_currentTask = FindCurrentTask();
                }
                return m_currentTask; 
            }
            set
            {
                m_currentTask = value;

                // Each task whose name matches the new current task gets IsDefault true and all
                // others get false, so two tasks sharing that name would both be flagged.
                // Assigning null leaves the flags untouched.
                if (m_currentTask != null && m_DefaultTasks != null)
                {
                    foreach (var task in m_DefaultTasks)
                    {
                       task.IsDefault = task.TaskName == m_currentTask.TaskName;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first task flagged IsDefault, or null when there is none; reading
        /// DefaultTasks here creates the list if it was missing.
        /// </summary>
        private ProcessorCategoryTaskProperty FindCurrentTask()
        {
            if (DefaultTasks.Count == 0) 
                return null;

            var currentTask = from p in DefaultTasks
                              where p.IsDefault
                              select p;

            return currentTask.FirstOrDefault();
        }
        #endregion
        #region Constants

        private const int
            DEFAULT_SCHEDULE = 0;

        private const bool
            DEFAULT_IGNORESCHEDULEWHENUNAVAILABLE = true;


        /// <summary>
        /// The maximum threshold default is 100, not the 80 that buffers use.
        /// </summary>
        private const double
            DEAULT_MTTRVARIBILITY = 0,
            DEAULT_MTBFVARIBILITY = 0,
            DEFAULT_MAXTHRESHOLD = 100,
            DEFAULT_MINTHRESHOLD = 20;

        private const bool
            DEFAULT_ISSEQUANTIAL = false;

        private const int
            DEFAULT_MTTR = 60,
            DEFAULT_MTBF = 4400,
            DEFAULT_SetupCostRate = 10,
            DEFAULT_ProcessingCostRate = 10,
            DEFAULT_EnergyConsumptionRate = 10,
            DEFAULT_UptimePercentage = 40;        
        #endregion

        #region Utilities

        public override string SaveToString()
        {
            return SerializableUtil.SerializeToString(this, SerializableUtil.XmlSettings.SkipManifest, null);
        }

        #endregion
        #region Utilities

        /// <summary>
        /// This will compare all of the properties in the class.  
        /// Make sure to do this in a visual inspection to ensure correctness
        /// </summary>
        /// <param name="otherProp">other properties to compare</param>
        /// <returns></returns>
        public override bool Equals(CategoryProperty otherProp)
        {
            if (otherProp.Category != SimulationCategory.Processor)
                return false;

            // The cast assumes that an object with the Processor category is a
            // ProcessorCategoryProperty; another type carrying that category would throw.
            var tempProp = (ProcessorCategoryProperty)otherProp;

            // Description, the setup and processing cost rates, the energy rate and
            // UptimePercentage are not in this list.
            string[] propertyList = new string[]
            {
                "DefaultName",
                "MTBF",
                "MTTR",
                "MTTRVariability",
                "MTBFVariability",
                "Schedule",
                "IgnoreScheduleWhenUnavailable",
                "MaxThreshold",
                "MinThreshold",
                "IsSequantial",
            };

            if (!TestExtensions.ObjectPropertiesEqual(this, tempProp, propertyList))
                return false;

            // Equal counts plus a name match for every task in this list make the comparison
            // independent of order: tasks A, B here and B, A there pass this part.
            if (DefaultTasks.Count != tempProp.DefaultTasks.Count)
                return false;

            foreach (var task in DefaultTasks)
            {
                var found = (from p in tempProp.DefaultTasks
                             where p.TaskName == task.TaskName
                             select p).FirstOrDefault();

                if (found == null)
                    return false;

                if (!task.Equals(found))
                    return false;

            }

            // Two processors without a current task are treated as matching on this point.
            if (CurrentTask == null ? tempProp.CurrentTask != null : !CurrentTask.Equals(tempProp.CurrentTask))
                return false;

            return true;
        }

        /// <summary>
        /// Compares against the bare resource text; generated names carry a number, so that text
        /// followed by 1 returns false.
        /// </summary>
        public static bool IsDefaulNewTaskName(string val)
        {
            return val == Resources.AssetPropertiesSimulationProcessorNewTaskName;
        }

        public static string GenerateNewTaskName(ObservableCollection<ProcessorCategoryTaskProperty> tasks)
        {
            // Counts up from 1 until no task has the resource name plus the counter. With tasks
            // ending in 1 and 2 it returns the name ending in 3; with only the one ending in 2
            // taken, it returns the name ending in 1.
            IEnumerable<ProcessorCategoryTaskProperty> tasksWithSameName;
            int count = 0;
            do
            {
                count++;
                var newTaskName = Resources.AssetPropertiesSimulationProcessorNewTaskName + count;
                tasksWithSameName = from p in tasks
                                    where p.TaskName == newTaskName
                                    select p;
            }
            while ((tasksWithSameName.Count()) > 0);

            return Resources.AssetPropertiesSimulationProcessorNewTaskName + count;
        }

        public static ProcessorCategoryTaskProperty AddNewTask(ObservableCollection<ProcessorCategoryTaskProperty> tasks, bool isDefault = false)
        {
            return AddNewTask(tasks, GenerateNewTaskName(tasks), isDefault);
        }

        /// <summary>
        /// Other tasks keep their IsDefault flags. Passing true on a list that already has a
        /// default leaves two tasks flagged, and FindCurrentTask takes the first of them.
        /// </summary>
        public static ProcessorCategoryTaskProperty AddNewTask(ObservableCollection<ProcessorCategoryTaskProperty> tasks, string taskName, bool isDefault = false)
        {
            var newTask = new ProcessorCategoryTaskProperty(true);

            newTask.IsDefault = isDefault;
            newTask.TaskName = taskName;

            tasks.Add(newTask);
            return newTask;
        }       
        #endregion
    }
}
