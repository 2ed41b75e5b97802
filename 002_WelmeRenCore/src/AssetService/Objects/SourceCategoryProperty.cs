using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;
using System;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// A class to read/write SourceCagegoryProperty in easy-to-use INI files.
    /// </summary>
    public class SourceCategoryProperty : CategoryProperty
    {
        #region Constants

        /// <summary>
        /// LoadDefault pairs this with CostRateUnit.Minute: 60 per minute is 3600 per hour.
        /// </summary>
        private const int DEFAULT_OUTPUTRATE = 60;

        private const int DEFAULT_PART_NUMBER = 100;

        private const int DEFAULT_SCHEDULE = 0;

        private const bool DEFAULT_IGNORESCHEDULEWHENUNAVAILABLE = true;

        private const double DEAULT_OUTPUTRATEVARIBILITY = 0.0;

        private const int DEFAULT_OUTPUTSHPAE = 0;

        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SourceCategoryProperty()
            : this(false)
        {
        }

        /// <summary>
        /// Constructor with a Boolean input argument
        /// </summary>
        /// <param name="loadDefaults">True if load default(parameter), False otherwise.</param>
        public SourceCategoryProperty(bool loadDefaults)
            : base(SimulationCategory.Source)
        {
            // With false nothing is set: IsInfiniteFeed and IgnoreScheduleWhenUnavailable stay
            // false and numbers stay zero. XmlSerializer takes this path, so the defaults apply
            // only through the bool constructor or the fallback in
            // SimulationProperty.LoadFromXmlString.
            if (loadDefaults)
            {
                LoadDefault();
            }
        }

        private void LoadDefault()
        {
            // The OutputRate defaults to 60 objects per Minute.
            // <Factory SQL> The default values for OUTPUTRATE comes from the CPROCESSESPARAMETERS and CPROCESSSCOLUMNPARAMETERS table
            OutputRate = new CostRate(DEFAULT_OUTPUTRATE, CostRateUnit.Minute);

            // The IsInfiniteFeed defaults to true so that the station is specified
            // to provide an unlimited supply as input to the simulation.
            IsInfiniteFeed = true;
            PartNumber = DEFAULT_PART_NUMBER;
            OutputRateDistributionVariability = DEAULT_OUTPUTRATEVARIBILITY;
            Schedule = DEFAULT_SCHEDULE;
            IgnoreScheduleWhenUnavailable = DEFAULT_IGNORESCHEDULEWHENUNAVAILABLE;
            // The default value for OutputShape is "Rectangle".
            OutputShape = DEFAULT_OUTPUTSHPAE;
        }

        /// <summary>
        /// Constructor with copy from another SourceCategoryActionsProperty object.
        /// </summary>
        /// <param name="other"></param>
        public SourceCategoryProperty(SourceCategoryProperty other)
            : base(other)
        {
            // other must not be null; base(other) copies the inherited members first. A property
            // added to this class also belongs in LoadDefault, and in the Equals list if it is
            // compared.
            OutputRate = other.OutputRate;
            IsInfiniteFeed = other.IsInfiniteFeed;
            PartNumber = other.PartNumber;
            OutputRateDistributionVariability = other.OutputRateDistributionVariability;
            Schedule = other.Schedule;
            IgnoreScheduleWhenUnavailable = other.IgnoreScheduleWhenUnavailable;

            // Set the output shape, for AACE in DotNet project.
            OutputShape = other.OutputShape;
        }

        /// <summary>
        /// Clone relies on the copy constructor, so anything that constructor does not copy is
        /// absent in clones.
        /// </summary>
        public override CategoryProperty Clone()
        {
            return new SourceCategoryProperty(this);
        }

        [XmlElement]
        public CostRate OutputRate { get; set; }

        [XmlElement]
        public double OutputRateDistributionVariability
        {
            get;
            set;
        }

        [XmlElement]
        public int PartNumber { get; set; }

        [XmlElement]
        public bool IsInfiniteFeed { get; set; }

        [XmlElement]
        public int Schedule { get; set; }

        /// <summary>
        /// The flag indicates whether to ignore the input schedule when the schedule is not available, or 0 rate.
        /// </summary>
        [XmlElement]
        public bool IgnoreScheduleWhenUnavailable { get; set; }

        /// <summary>
        /// The OutputShape is used to specify the shape of its icon on the main simulation view panel.
        /// </summary>
        [XmlElement]
        public int OutputShape { get; set; }

        public override string SaveToString()
        {
            return SerializableUtil.SerializeToString<SourceCategoryProperty>(this, settings: SerializableUtil.XmlSettings.KeepNullNodes);
        }

        #region Comparison methods

        /// <summary>
        /// This method help brute-force check if two SourceCategoryActionsProperty are equal or not.
        /// </summary>
        /// <param name="otherProp">The SourceCategoryActionsProperty being compared to.</param>
        /// <returns>True if equal, false if not.</returns>
        public override bool Equals(CategoryProperty otherProp)
        {
            // Checked first so ObjectPropertiesEqual only ever sees another Source; otherProp must
            // not be null.
            if (otherProp.Category != SimulationCategory.Source)
            {
                return false;
            }

            // AssetXmlSourceCategoryProperties does not inherit AssetProperties,
            // thus the AssetManagerHelper.ObjectPropertiesEqual function won't recoganize.
            // We have to check all property here. Otherwise, user will get the message,
            // "Source Category has been modified. Do you want to save modifications?".
            string[] exceptionList =
            {
                "DefaultName",
                "OutputRate",
                "IsInfiniteFeed",
                "PartNumber",
                "OutputRateDistributionVariability",
                "Schedule",
                "IgnoreScheduleWhenUnavailable",
                "OutputShape"
            };

            // The names are plain strings, so a renamed property is not caught by the compiler
            // here.
            if (!this.ObjectPropertiesEqual(otherProp, exceptionList))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
