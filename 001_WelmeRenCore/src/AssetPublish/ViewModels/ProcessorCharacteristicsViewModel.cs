/*
 * Presents a processor's simulation settings, held in a ProcessorCategoryProperty, for binding:
 * failure and repair times with their units and variability, a schedule rule, a work-in-process
 * threshold range, and a list of tasks with one current task. Most properties read and write
 * straight through Property and raise a change notification under their own name. Time units
 * travel as display strings and are turned back into the enum through
 * FactoryUnits.GetTimeUnitEnum. CollectPropertyItem turns the current values into a tree of name
 * and value rows for a preview, taking the task rows from CurrentTask.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;
using System.Globalization;
using WelmeRen.Core.Settings;
using WelmeRen.Core.Properties;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class ProcessorCharacteristicsViewModel : CharacteristicsViewModel
    {
        /// <summary>
        /// Starts from a new ProcessorCategoryProperty; the other two constructors take existing
        /// data or copy another view model through the base class.
        /// </summary>
        public ProcessorCharacteristicsViewModel()
        {
            Data = new ProcessorCategoryProperty(true);
        }

        public ProcessorCharacteristicsViewModel(ProcessorCategoryProperty data) : base(data)
        {
        }

        public ProcessorCharacteristicsViewModel(ProcessorCharacteristicsViewModel other) : base(other)
        {
        }

        /// <summary>
        /// Goes through the copy constructor, so what gets copied is decided by the base
        /// CharacteristicsViewModel copy constructor.
        /// </summary>
        public override CharacteristicsViewModel Clone()
        {
            return new ProcessorCharacteristicsViewModel(this);
        }

        public ProcessorCategoryProperty Property
        {
            // Null when Data is not a ProcessorCategoryProperty; the properties below read and
            // write through it.
            get { return this.Data as ProcessorCategoryProperty; }
        }

        /// <summary>
        /// Current spin-dial selected MTTR time unit
        /// </summary>
        public string CurrentMTTRUnit
        {
            get { return Property.MTTR.Unit.ToDisplayString(); }
            // Stores the unit parsed from the display string; the MTTR number is not touched here,
            // and no notification is raised for MTTRExpression.
            set
            {
                Property.MTTR.Unit = FactoryUnits.GetTimeUnitEnum(value);
                this.OnPropertyChanged("CurrentMTTRUnit");
            }
        }

        public string MTTRExpression
        {
            get
            {
                // Joins the number, formatted in the current culture, with the unit display
                // string, so 2.5 reads "2,5" under a culture that uses comma decimals;
                // CollectPropertyItem uses it for the MTTR row.
                return MTTR.ToString(CultureInfo.CurrentCulture) + " " + CurrentMTTRUnit;
            }
        }

        /// <summary>
        /// Current spin-dial selected MTBF time unit
        /// </summary>
        public string CurrentMTBFUnit
        {
            get { return Property.MTBF.Unit.ToDisplayString(); }
            set
            {
                Property.MTBF.Unit = FactoryUnits.GetTimeUnitEnum(value);
                this.OnPropertyChanged("CurrentMTBFUnit");
            }
        }

        public string MTBFExpression
        {
            get
            {
                // Built the same way as MTTRExpression, for the MTBF row of the preview.
                return MTBF.ToString(CultureInfo.CurrentCulture) + " " + CurrentMTBFUnit;
            }
        }

        /// <summary>
        /// Mean Time Between Failures
        /// </summary>
        public double MTBF
        {
            get { return Property.MTBF.Value; }
            set
            {
                // Writes into Property.MTBF.Value and notifies MTBF only; MTBFExpression is
                // recomputed on each read.
                Property.MTBF.Value = value; this.OnPropertyChanged("MTBF");
            }
        }

        public double MTBFVariability
        {
            get { return Property.MTBFVariability; }
            set
            {
                Property.MTBFVariability = value; this.OnPropertyChanged("MTBFVariability");
            }
        }

        /// <summary>
        /// Mean Time To Repair
        /// </summary>
        public double MTTR
        {
            get { return Property.MTTR.Value; }
            set
            {
                Property.MTTR.Value = value; this.OnPropertyChanged("MTTR");
            }
        }

        /// <summary>
        /// Variability for Mean Time To Repair
        /// </summary>
        public double MTTRVariability
        {
            get { return Property.MTTRVariability; }
            set
            {
                Property.MTTRVariability = value; this.OnPropertyChanged("MTTRVariability");
            }
        }

        /// <summary>
        /// The selected schedule rule for processor.
        /// </summary>
        public int SelectedRule
        {
            // The rule is kept as the integer Property.Schedule, which the preview prints as a
            // plain number.
            get
            {
                return Property.Schedule;
            }
            set
            {
                Property.Schedule = value;
                this.OnPropertyChanged("SelectedRule");
            }
        }

        public bool IgnoreScheduleWhenUnavailable
        {
            get
            {
                return Property.IgnoreScheduleWhenUnavailable;
            }
            set
            {
                Property.IgnoreScheduleWhenUnavailable = value;
                this.OnPropertyChanged("IgnoreScheduleWhenUnavailable");
            }
        }

        /// <summary>
        /// Processor work in process threshold minimum value
        /// </summary>
        public double MinThreshold
        {
            get
            {
                return Property.MinThreshold;
            }
            set
            {
                // A minimum that LargerOrEqual reports as not below MaxThreshold is dropped
                // without storing or notifying. With Min 2 and Max 10, moving the range to 12..20
                // needs MaxThreshold set first; setting MinThreshold to 12 first is ignored.
                if (value.LargerOrEqual(MaxThreshold))
                {
                    return;
                }
                Property.MinThreshold = value;
                this.OnPropertyChanged("MinThreshold");
            }
        }

        /// <summary>
        /// Processor work in process threshold maximum value
        /// </summary>
        public double MaxThreshold
        {
            get { return Property.MaxThreshold; }
            set
            {
                // The mirror check: a maximum not above MinThreshold is dropped, so with Min 2,
                // values of 2 or 1 leave MaxThreshold unchanged.
                if (value.SmallerOrEqual(MinThreshold))
                {
                    return;
                }

                Property.MaxThreshold = value;
                this.OnPropertyChanged("MaxThreshold");
            }
        }

        /// <summary>
        /// Whether to sequentially go through the tasks if multitask pate is engaged.
        /// </summary>
        public bool IsSequential
        {
            // Maps onto Property.IsSequantial; bindings and notifications use the public name
            // IsSequential.
            get { return Property.IsSequantial; }
            set
            {
                Property.IsSequantial = value;
                this.OnPropertyChanged("IsSequential");
            }
        }

        /// <summary>
        /// A collection of processor tasks
        /// </summary>
        public ObservableCollection<ProcessorCategoryTaskProperty> DefaultTasks
        {
            get { return Property.DefaultTasks; }
        }

        /// <summary>
        /// Current selected task
        /// </summary>
        public ProcessorCategoryTaskProperty CurrentTask
        {
            get { return Property.CurrentTask; }
            // Notifications, including the two task unit strings, are raised only for a non-null
            // task; the name and time values of the new task get no notification here.
            set
            {
                Property.CurrentTask = value;

                if (Property.CurrentTask != null)
                {
                    this.OnPropertyChanged("CurrentTask");
                    this.OnPropertyChanged("CurrentTaskProcessingTimeUnit");
                    this.OnPropertyChanged("CurrentTaskSetUpTimeUnit");
                }
            }
        }

        public string CurrentTaskName
        {
            // This and the other CurrentTask properties read Property.CurrentTask directly, so
            // they need a current task to be set.
            get { return Property.CurrentTask.TaskName; }
            set
            {
                Property.CurrentTask.TaskName = value;
                this.OnPropertyChanged("CurrentTaskName");
            }
        }

        public double CurrentTaskProcessingTime
        {
            get { return Property.CurrentTask.ProcessingTime.Value; }
            set
            {
                Property.CurrentTask.ProcessingTime.Value = value;
                this.OnPropertyChanged("CurrentTaskProcessingTime");
            }
        }

        public string CurrentTaskProcessingTimeUnit
        {
            get { return Property.CurrentTask.ProcessingTime.Unit.ToDisplayString(); }
            set
            {
                // Stores the parsed unit on the current task's processing time and leaves its
                // number unchanged.
                Property.CurrentTask.ProcessingTime.Unit = FactoryUnits.GetTimeUnitEnum(value);
                this.OnPropertyChanged("CurrentTaskProcessingTimeUnit");
            }
        }

        public string CurrentTaskProcessingTimeExpression
        {
            get
            {
                // Combines the current task's processing time with its unit string, so 5 and a
                // unit string of "min" give "5 min".
                return CurrentTask.ProcessingTime.Value.ToString(CultureInfo.CurrentCulture) + " " +
                    CurrentTaskProcessingTimeUnit;
            }
        }

        public string CurrentTaskSetupTimeExpression
        {
            get
            {
                // Same format for the setup time and its unit.
                return CurrentTask.SetupTime.Value.ToString(CultureInfo.CurrentCulture) + " " +
                    CurrentTaskSetUpTimeUnit;
            }
        }

        public double CurrentTaskSetupTime
        {
            get { return Property.CurrentTask.SetupTime.Value; }
            set
            {
                Property.CurrentTask.SetupTime.Value = value;
                this.OnPropertyChanged("CurrentTaskSetupTime");
            }
        }

        public string CurrentTaskSetUpTimeUnit
        {
            get { return Property.CurrentTask.SetupTime.Unit.ToDisplayString(); }
            set
            {
                Property.CurrentTask.SetupTime.Unit = FactoryUnits.GetTimeUnitEnum(value);
                this.OnPropertyChanged("CurrentTaskSetUpTimeUnit");
            }
        }

        public ICommand AddTaskCommand
        {
            // A new RelayCommand is created on each read, here and for RemoveTaskCommand.
            get { return new RelayCommand(DoAdd); }
        }

        private void DoAdd()
        {
            AddDefaultNewTask();
        }

        public ICommand RemoveTaskCommand
        {
            get { return new RelayCommand(DoRemove); }
        }

        private void DoRemove()
        {
            // Removal needs a selected task and at least two tasks, so the list never drops below
            // one.
            if (CurrentTask != null && DefaultTasks.Count > 1)
            {
                int index = DefaultTasks.IndexOf(CurrentTask);
                // Picks the task to select after removal: an index above 1 steps back by one,
                // anything else gives 0. In [A,B,C,D], removing C (2) selects B, removing B (1)
                // selects A, and removing A (0) selects B, which has moved to index 0; a task not
                // found (-1) also gives 0.
                if (index > 1)
                {
                    index--;
                }
                else
                {
                    index = 0;
                }
                DefaultTasks.Remove(CurrentTask);
                this.CurrentTask = DefaultTasks[index];
            }
        }

        public void AddDefaultNewTask()
        {
            // Passes DefaultTasks to the static AddNewTask and makes the returned task current,
            // which raises the CurrentTask notifications when it is not null.
            ProcessorCategoryTaskProperty task = ProcessorCategoryProperty.AddNewTask(this.DefaultTasks, false);

            CurrentTask = task;
        }

        /// <summary>
        /// Builds the processor node with nine value rows, then a default-task node whose six rows
        /// come from CurrentTask, so CurrentTask must not be null. Doubles are formatted in the
        /// current culture; booleans use ToString and give "True" or "False".
        /// </summary>
        public override PropertyItem CollectPropertyItem()
        {
            PropertyItem processorItem = new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_Category_Processor
            };
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetPropertiesSimulationMTBFColumn,
                PropertyValue = this.MTBFExpression
            });
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetPropertiesSimulationMTTRColumn,
                PropertyValue = this.MTTRExpression
            });
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_MTBFVariability,
                PropertyValue = this.MTBFVariability.ToString(CultureInfo.CurrentCulture)
            });
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_MTTRVariability,
                PropertyValue = this.MTTRVariability.ToString(CultureInfo.CurrentCulture)
            });

            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_Schedule_Column,
                PropertyValue = this.SelectedRule.ToString(CultureInfo.CurrentCulture)
            });
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.Scheduling_Rules_Ignore_When_Unavailable,
                PropertyValue = this.IgnoreScheduleWhenUnavailable.ToString()
            });
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_MinThreshold,
                PropertyValue = this.MinThreshold.ToString(CultureInfo.CurrentCulture)
            });
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_MaxThreshold,
                PropertyValue = this.MaxThreshold.ToString(CultureInfo.CurrentCulture)
            });
            processorItem.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetPropertiesSimulationProcessorSequentialColumn,
                PropertyValue = this.IsSequential.ToString()
            });

            // This node describes whichever task is current, which need not be the first one in
            // DefaultTasks.
            PropertyItem defaultTask = new PropertyItem()
            {
                PropertyName = Resource.PublishPreivew_Simulation_Processor_DefaultTask
            };

            defaultTask.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.PublishPreivew_Simulation_Processor_DefaultTask_Name,
                PropertyValue = this.CurrentTask.TaskName
            });
            defaultTask.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetPropertiesSimulation_Processor_ProcessingTime_Column,
                PropertyValue = this.CurrentTaskProcessingTimeExpression
            });
            defaultTask.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetPropertiesSimulation_Processor_SetUpTime_Column,
                PropertyValue = this.CurrentTaskSetupTimeExpression
            });
            defaultTask.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_ProcessingTimeVariability,
                PropertyValue = this.CurrentTask.ProcessingTimeVaribility.ToString(CultureInfo.CurrentCulture)
            });
            defaultTask.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_SetupTimeVariability,
                PropertyValue = this.CurrentTask.SetupTimeVaribility.ToString(CultureInfo.CurrentCulture)
            });
            defaultTask.Children.Add(new PropertyItem()
            {
                PropertyName = Resource.AssetPropertiesSimulation_Processor_MinimumQuantity_Column,
                PropertyValue = this.CurrentTask.MinimumQuantity.ToString(CultureInfo.CurrentCulture)
            });

            // The task node is added last, after the nine value rows.
            processorItem.Children.Add(defaultTask);

            return processorItem;
        }
    }
}
