/*
 * Holds the simulation settings of a connection between elements: load, unload and transport
 * times, speed, lot size, capacity, cost rate, direction and continuity flags, and a variability
 * figure for most of these. An instance starts either with type defaults or with the class's
 * constant defaults. The copy constructor, which Clone uses, carries over all sixteen properties
 * along with the base category and name. SaveToString writes XML, and Equals requires the
 * Connection category before passing the sixteen property names to
 * TestExtensions.ObjectPropertiesEqual.
 */
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class ConnectionCategoryProperty : CategoryProperty
    {
        /// <summary>
        /// Keeps every property at its type default; Category is still set to Connection by the
        /// chained constructor.
        /// </summary>
        public ConnectionCategoryProperty()
            : this(false)
        {
        }

        #region Constructors

        public ConnectionCategoryProperty(bool loadDefaults)
            : base(SimulationCategory.Connection)
        {
            if (loadDefaults)
                LoadDefault();
        }

        /// <summary>
        /// Copies the same sixteen properties that Equals lists, so a property added to the class
        /// has to be added here, in LoadDefault and in that list to keep the three in step.
        /// </summary>
        public ConnectionCategoryProperty(ConnectionCategoryProperty other)
            : base(other)
        {
            LoadTime = other.LoadTime;
            UnloadTime = other.UnloadTime;
            TransportationTime = other.TransportationTime;
            TransportationSpeed = other.TransportationSpeed;
            LotSize = other.LotSize;
            Capacity = other.Capacity;
            CostRate = other.CostRate;
            IsBidirectional = other.IsBidirectional;
            IsContinuous = other.IsContinuous;
            LoadTimeVariability = other.LoadTimeVariability;
            UnLoadTimeVariability = other.UnLoadTimeVariability;
            TransportationTimeVariability = other.TransportationTimeVariability;
            TransportationSpeedVariability = other.TransportationSpeedVariability;
            LotSizeVariability = other.LotSizeVariability;
            CapacityVariability = other.CapacityVariability;
            CostRateVariability = other.CostRateVariability;
        }

        /// <summary>
        /// Defaults are zero-second load and unload, a 10-second transport at 10 meters per second,
        /// a lot size and capacity of 1, and a cost of 200 dollars per second. The connection is
        /// one-way and not continuous, and every variability is 0.
        /// </summary>
        private void LoadDefault()
        {
            LoadTime = new Time(DEFAULT_LOADTIME, TimeUnit.Second);
            UnloadTime = new Time(DEFAULT_UNLOADTIME, TimeUnit.Second);
            TransportationTime = new Time(DEFAULT_TRANSPORTATIONTIME, TimeUnit.Second);
            TransportationSpeed = new Speed(DEFAULT_TRANSPORTATIONSPEED, SpeedUnit.MeterPerSecond);
            LotSize = DEFAULT_LOTSIZE;
            Capacity = DEFAULT_CAPACITY;
            CostRate = new CostRate(DEFAULT_COSTRATE, CostRateUnit.DollarPerSecond);
            IsBidirectional = DEFAULT_ISBIDIRECTIONAL;
            IsContinuous = DEFAULT_ISCONTINUOUS;
            LoadTimeVariability = DEFAULT_LOADTIMEVARIABILITY;
            UnLoadTimeVariability = DEFAULT_UNLOADTIMEVARIABILITY;
            TransportationTimeVariability = DEFAULT_TRANSPORTATIONTIMEVARIABILITY;
            TransportationSpeedVariability = DEFAULT_TRANSPORTATIONSPEEDVARIABILITY;
            LotSizeVariability = DEFAULT_LOTSIZEVARIABILITY;
            CapacityVariability = DEFAULT_CAPACITYVARIABILITY;
            CostRateVariability = DEFAULT_COSTRATEVARIABILITY;
        }

        #endregion
        #region Properties

        [XmlElement]
        public Time LoadTime { get; set; }

        [XmlElement]
        public Time UnloadTime { get; set; }

        [XmlElement]
        public Time TransportationTime { get; set; }

        [XmlElement]
        public Speed TransportationSpeed { get; set; }

        [XmlElement]
        public double LotSize { get; set; }

        /// <summary>
        /// Stored as a double while its default constant is an int; the 1 is widened on assignment.
        /// </summary>
        [XmlElement]
        public double Capacity { get; set; }

        [XmlElement]
        public CostRate CostRate { get; set; }

        [XmlElement]
        public bool IsBidirectional { get; set; }

        [XmlElement]
        public bool IsContinuous { get; set; }

        [XmlElement]
        public double LoadTimeVariability { get; set; }

        [XmlElement]
        public double UnLoadTimeVariability { get; set; }

        [XmlElement]
        public double TransportationTimeVariability { get; set; }

        [XmlElement]
        public double TransportationSpeedVariability { get; set; }

        [XmlElement]
        public double LotSizeVariability { get; set; }

        [XmlElement]
        public double CapacityVariability { get; set; }

        [XmlElement]
        public double CostRateVariability { get; set; }

        #endregion

        #region Constant

        /// <summary>
        /// Whole-number defaults that LoadDefault wraps in Time, Speed and CostRate values, with
        /// seconds, meters per second and dollars per second as units.
        /// </summary>
        private const int
            DEFAULT_LOADTIME = 0,
            DEFAULT_UNLOADTIME = 0,
            DEFAULT_TRANSPORTATIONTIME = 10,
            DEFAULT_TRANSPORTATIONSPEED = 10;

        private const double
            DEFAULT_LOTSIZE = 1;

        private const int
            DEFAULT_CAPACITY = 1,
            DEFAULT_COSTRATE = 200;

        private const bool
            DEFAULT_ISBIDIRECTIONAL = false,
            DEFAULT_ISCONTINUOUS = false;

        private const double
            DEFAULT_LOADTIMEVARIABILITY = 0,
            DEFAULT_UNLOADTIMEVARIABILITY = 0,
            DEFAULT_TRANSPORTATIONTIMEVARIABILITY = 0,
            DEFAULT_TRANSPORTATIONSPEEDVARIABILITY = 0,
            DEFAULT_LOTSIZEVARIABILITY = 0,
            DEFAULT_CAPACITYVARIABILITY = 0,
            DEFAULT_COSTRATEVARIABILITY = 0;

        #endregion

        #region Utilities

        public override CategoryProperty Clone()
        {
            return new ConnectionCategoryProperty(this);
        }

        public override string SaveToString()
        {
            // Category carries XmlIgnore, so its value is left out of the XML.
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
            // Checking the category first keeps objects of other kinds away from the name-based
            // comparison.
            if (otherProp.Category != SimulationCategory.Connection)
                return false;

            // The list holds only properties declared in this class; DefaultName from the base is
            // not among them, so this list does not tell apart two connections that differ only in
            // name.
            string[] propertyList = new string[]
                {
                    "LoadTime",
                    "UnloadTime",
                    "TransportationTime",
                    "TransportationSpeed",
                    "LotSize",
                    "Capacity",
                    "CostRate",
                    "IsBidirectional",
                    "IsContinuous",
                    "LoadTimeVariability",
                    "UnLoadTimeVariability",
                    "TransportationTimeVariability",
                    "TransportationSpeedVariability",
                    "LotSizeVariability",
                    "CapacityVariability",
                    "CostRateVariability"
                };

            if (!TestExtensions.ObjectPropertiesEqual(this, otherProp, propertyList))
                return false;
           
            return true;
        }
        #endregion
    }
}
