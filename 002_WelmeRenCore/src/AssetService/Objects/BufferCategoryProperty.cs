/*
 * Holds the simulation settings of a buffer: capacity, volume, fill thresholds, schedule choice
 * and an operation name, on top of the shared category and default name. An instance starts either
 * with type defaults, with the class's constant defaults, or as a copy of another buffer, and
 * Clone goes through the copy constructor. SaveToString writes the properties to XML. Equals
 * checks the category and then hands a list of property names to
 * TestExtensions.ObjectPropertiesEqual.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class BufferCategoryProperty : CategoryProperty
    {
        /// <summary>
        /// Leaves every property at its type default, so OperationName is null rather than empty;
        /// the base constructor still sets Category to Buffer, which matters because Category is
        /// not written to the XML.
        /// </summary>
        public BufferCategoryProperty()
            : this(false)
        {
        }

        #region Constuctors

        public BufferCategoryProperty(bool loadDefaults) : base(SimulationCategory.Buffer)
        {
            if (loadDefaults)
                LoadDefault();
        }

        public BufferCategoryProperty(BufferCategoryProperty other) : base(other)
        {
            Capacity = other.Capacity;
            Volume = other.Volume;
            Schedule = other.Schedule;
            IgnoreScheduleWhenUnavailable = other.IgnoreScheduleWhenUnavailable;
            MaxThreshold = other.MaxThreshold;
            MinThreshold = other.MinThreshold;
            OperationName = other.OperationName;
        }

        /// <summary>
        /// Gives a new buffer 200 units of capacity, 600 cubic meters of volume, thresholds of 80
        /// and 20, and schedule 0 with the schedule ignored when unavailable, plus an empty
        /// operation name.
        /// </summary>
        private void LoadDefault()
        {
            Capacity = DEFAULT_CAPICITY;
            Volume = new Volume(DEFAULT_VOLUME, VolumeUnit.CubicMeter);
            Schedule = DEFAULT_SCHEDULE;
            IgnoreScheduleWhenUnavailable = DEFAULT_IGNORESCHEDULEWHENUNAVAILABLE;
            MaxThreshold = DEFAULT_MAXTHRESHOLD;
            MinThreshold = DEFAULT_MINTHRESHOLD;
            OperationName = string.Empty;
        }

        public override CategoryProperty Clone()
        {
            return new BufferCategoryProperty(this);
        }

        #endregion

        #region Properties

        [XmlElement]
        public int Capacity { get; set; }

        /// <summary>
        /// Excluded from the XML, so SaveToString drops the volume even though Equals lists it by
        /// name.
        /// </summary>
        [XmlIgnore]
        public Volume Volume { get; set; }

        [XmlElement]
        public double MaxThreshold { get; set; }

        [XmlElement]
        public double MinThreshold { get; set; }

        [XmlElement]
        public int Schedule { get; set; }

        [XmlElement]
        public bool IgnoreScheduleWhenUnavailable { get; set; }

        [XmlElement]
        public string OperationName { get; set; }
        #endregion

        #region Constants

        private const int
            DEFAULT_CAPICITY = 200,
            DEFAULT_VOLUME = 600;

        private const double
            DEFAULT_MAXTHRESHOLD = 80,
            DEFAULT_MINTHRESHOLD = 20;

        private const int
            DEFAULT_SCHEDULE = 0;

        private const bool
            DEFAULT_IGNORESCHEDULEWHENUNAVAILABLE = true;
        #endregion


        #region Properties
       
        public override string SaveToString()
        {
            return SerializableUtil.SerializeToString(this, SerializableUtil.XmlSettings.SkipManifest,null);
        }

        /// <summary>
        /// This will compare all of the properties in the class.  
        /// Make sure to do this in a visual inspection to ensure correctness
        /// </summary>
        /// <param name="otherProp">other properties to compare</param>
        /// <returns></returns>
        public override bool Equals(CategoryProperty otherProp)
        {
            // A null argument throws here, when its Category is read.
            if (otherProp.Category != SimulationCategory.Buffer)
                return false;

            // Category is not in the list because the check above has already settled it.
            string[] propertyList = new string[]
                {
                    "DefaultName",
                    "Volume",
                    "Capacity",
                    "Schedule",
                    "IgnoreScheduleWhenUnavailable",
                    "MinThreshold",
                    "MaxThreshold",
                    "OperationName"

                };

            if (!TestExtensions.ObjectPropertiesEqual(this, otherProp, propertyList))
                return false;

            return true;
        }
        #endregion

    }
}
