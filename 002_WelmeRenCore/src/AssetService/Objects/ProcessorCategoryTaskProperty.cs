#region Imports

using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;
using System;
using System.Xml.Serialization;

using WelmeRen.Utils.Wpf.MvvmFoundation;

#endregion Imports

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// A class to read/write ProcessorCategoryProperty in easy-to-use INI files
    /// All properties should have default values.
    /// </summary>
    public class ProcessorCategoryTaskProperty : ObservableObject
    {
        #region Private members

        /// <summary>
        /// Unitless here; LoadDefault pairs it with TimeUnit.Minute, so changing it changes the
        /// default number of minutes.
        /// </summary>
        private const int DEFULT_PROCESSING_TIME = 10;

        private const int DEFAULT_SETUP_TIME = 0;

        private const double DEFULT_PROCESSING_TIME_VARIABILITY = 0.0;

        private const double DEFAULT_SETUP_TIME_VARIABILITY = 0.0;

        /// <summary>
        /// Only LoadDefault applies this; an object built without defaults, or read from XML
        /// without this element, has 0 instead.
        /// </summary>
        private const double DEFAULT_MIN_QUANTITY = 1.0;

        private const TimeUnit DEFAULT_PRODUCTION_RATE_UNIT = TimeUnit.Hour;

        private const int DEFAULT_ACTION_TYPE = 2;

        private const int DEFAULT_OUTPUTSHPAE = 0;

        /// <summary>
        /// Only TaskName has a backing field, because only its setter raises a change notification.
        /// </summary>
        private string m_taskName;

        #endregion Private members

        #region Methods

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProcessorCategoryTaskProperty()
            : this(false)
        {
        }

        /// <summary>
        /// With false nothing is set: TaskName stays null and numeric members stay zero.
        /// XmlSerializer uses the parameterless path, so only elements present in the XML get
        /// filled.
        /// </summary>
        public ProcessorCategoryTaskProperty(bool bLoadDefault)
        {
            if (bLoadDefault)
            {
                LoadDefault();
            }
        }

        private void LoadDefault()
        {
            // Comes from the resource table, not a literal.
            TaskName = Data.Properties.Resources.AssetProperties_Simulation_Processor_Category_Default_Task_Name;

            // The ProcessingTime defaults to 10 minutes
            ProcessingTime = new Time(DEFULT_PROCESSING_TIME, TimeUnit.Minute);

            // The SetupTime defaults to 0 minutes.
            SetupTime = new Time(DEFAULT_SETUP_TIME, TimeUnit.Minute);

            ProcessingTimeVaribility = DEFULT_PROCESSING_TIME_VARIABILITY;
            SetupTimeVaribility = DEFAULT_SETUP_TIME_VARIABILITY;

            ProductionRateUnit = DEFAULT_PRODUCTION_RATE_UNIT;
            MinimumQuantity = DEFAULT_MIN_QUANTITY;
            ActionType = DEFAULT_ACTION_TYPE;
            IsDefault = false;

            // The default value for OutputShape is "Rectangle".
            OutputShape = DEFAULT_OUTPUTSHPAE;
        }

        /// <summary>
        /// Constructor with copy from another ProcessorCategoryActionsProperty object.
        /// </summary>
        /// <param name="other"></param>
        public ProcessorCategoryTaskProperty(ProcessorCategoryTaskProperty other)
        {
            // Every property is copied from other, which must not be null; the times are new
            // objects, so editing a copy's times leaves other as it is. A property added to this
            // class must also be added here, or copies start without it.
            TaskName = other.TaskName;
            ProcessingTime = other.ProcessingTime == null ? null : new Time(other.ProcessingTime.Value, other.ProcessingTime.Unit);
            SetupTime = other.SetupTime == null ? null : new Time(other.SetupTime.Value, other.SetupTime.Unit);
            IsDefault = other.IsDefault;
            ProcessingTimeVaribility = other.ProcessingTimeVaribility;
            SetupTimeVaribility = other.SetupTimeVaribility;
            ActionType = other.ActionType;
            MinimumQuantity = other.MinimumQuantity;
            ProductionRateUnit = other.ProductionRateUnit;
            OutputShape = other.OutputShape;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        ///  This property was used to keep tack of the task name.
        /// </summary>
        [XmlAttribute]
        public string TaskName
        {
            get { return m_taskName; }
            set
            {
                m_taskName = value;
                // Raised after the field is set so handlers read the new value, and raised even
                // when the value did not change. No other property here raises a notification when
                // set.
                OnPropertyChanged("TaskName");
            }
        }

        /// <summary>
        ///  This property was used to distinguish the default, user-created, and imported PD entries.
        /// </summary>
        [XmlAttribute]
        public bool IsDefault
        {
            get;
            set;
        }

        /// <summary>
        /// The average processing time.
        /// </summary>
        [XmlElement]
        public Time ProcessingTime
        {
            get;
            set;
        }

        /// <summary>
        /// The average set up time.
        /// </summary>
        [XmlElement]
        public Time SetupTime
        {
            get;
            set;
        }

        /// <summary>
        /// The distribution variability of procssing time.
        /// </summary>
        [XmlElement]
        public double ProcessingTimeVaribility
        {
            get;
            set;
        }

        /// <summary>
        /// The distribution variability of set up time.
        /// </summary>
        [XmlElement]
        public double SetupTimeVaribility
        {
            get;
            set;
        }

        [XmlElement]
        public TimeUnit ProductionRateUnit
        {
            get;
            set;
        }

        /// <summary>
        /// This property is used to specify the minimum quantity required at the processor to start action upon in a simulation.
        /// </summary>
        [XmlElement]
        public double MinimumQuantity
        {
            get;
            set;
        }

        /// <summary>
        /// This property is used to specify the type of operation this processor will run on the upstream quantity.
        /// </summary>
        [XmlElement]
        public int ActionType
        {
            get;
            set;
        }

        /// <summary>
        /// The OutputShape is used to specify the shape of its icon on the main simulation view panel.
        /// </summary>
        [XmlElement]
        public int OutputShape
        {
            get;
            set;
        }

        #endregion Properties

        #region Comparison methods

        /// <summary>
        /// This method help brute-force check if two ProcessorCategoryTaskProperty are equal or not.
        /// </summary>
        /// <param name="otherProp">The ProcessorCategoryTaskProperty being compared to.</param>
        /// <returns>True if equal, false if not.</returns>
        public bool Equals(ProcessorCategoryTaskProperty otherProp)
        {
            // AssetXmlProcesserCategoryProperties does not inherit AssetProperties,
            // thus the AssetManagerHelper.ObjectPropertiesEqual function won't recoganize.
            // We have to check all property here. Otherwise, user will get the message,
            // "Processor Category has been modified. Do you want to save modifications?".
            string[] exceptionList =
            {
                "ProcessingTime",
                "SetupTime",
                "IsDefault",
                "ProcessingTimeVaribility",
                "SetupTimeVaribility",
                "ProductionRateUnit",
                "MinimumQuantity",
                "ActionType",
                "OutputShape"
            };

            // The names are plain strings, so renaming any of these properties is not caught by
            // the compiler; the list must be updated by hand.
            if (!this.ObjectPropertiesEqual(otherProp, exceptionList))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This generate the Display Name attribute of the ListViewItem which holds this ProcessorCategoryTaskProperty instance.
        /// </summary>
        /// <returns>The string to be displayed.</returns>
        public override string ToString()
        {
            // Null for an instance built without defaults whose TaskName was never set.
            return TaskName;
        }

        #endregion Comparison methods
    }
}
