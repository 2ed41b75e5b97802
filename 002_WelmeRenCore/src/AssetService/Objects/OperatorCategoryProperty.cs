/*
 * Holds an operator's simulation settings, a cost rate, a speed and an uptime percentage, over the
 * base category and name. The constructors give objects with type defaults, with constant defaults
 * or copied from another, and Clone uses the copy. SaveToString writes XML. After checking for the
 * Operator category, Equals compares DefaultName and the three settings by name.
 */
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class OperatorCategoryProperty : CategoryProperty
    {
        /// <summary>
        /// Properties stay at their type defaults, and Category is still set to Operator.
        /// </summary>
        public OperatorCategoryProperty()
            : this(false)
        {
        }

        #region Constructors
        public OperatorCategoryProperty(bool loadDefaults)
            : base(SimulationCategory.Operator)
        {
            if (loadDefaults)
                LoadDefault();
        }

        /// <summary>
        /// Defaults are 200 dollars per second, 200 millimeters per second and 100 percent uptime;
        /// the speed unit differs from the meters per second used for connections.
        /// </summary>
        private void LoadDefault()
        {
            CostRate = new CostRate(DEFAULT_COSTRATE, CostRateUnit.DollarPerSecond);
            Speed = new Speed(DEFAULT_SPEED, SpeedUnit.MillimeterPerSecond);
            UpTimePercentage = DEFAULT_UPTIMEPERCENTAGE;
        }

        public OperatorCategoryProperty(OperatorCategoryProperty other)
            : base(other)
        {
            CostRate = other.CostRate;
            Speed = other.Speed;
            UpTimePercentage = other.UpTimePercentage;
        }

        public override CategoryProperty Clone()
        {
            return new OperatorCategoryProperty(this);
        }

        #endregion

        #region Properties

        [XmlElement]
        public CostRate CostRate { get; set; }

        [XmlElement]
        public Speed Speed { get; set; }

        /// <summary>
        /// An int, unlike the double UptimePercentage of processors, so fractional percentages
        /// cannot be held.
        /// </summary>
        [XmlElement]
        public int UpTimePercentage { get; set; }
        #endregion
        #region Constants
        private const int
            DEFAULT_COSTRATE = 200,
            DEFAULT_SPEED = 200,
            DEFAULT_UPTIMEPERCENTAGE = 100;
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
            // A null argument throws here, when its Category is read.
            if (otherProp.Category != SimulationCategory.Operator)
                return false;



            string[] propertyList = new string[]
            {
                "DefaultName",
                "CostRate",
                "Speed",
                "UpTimePercentage"
            };

            if (!TestExtensions.ObjectPropertiesEqual(this, otherProp, propertyList))
                return false;

            return true;
        }
        #endregion
    }
}
