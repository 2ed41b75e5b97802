/*
 * Holds an end product's simulation settings, a target quantity and the time unit for production
 * rates, along with the base category and name. Objects are built with type defaults, with
 * constant defaults, or as copies, and Clone uses the copy. SaveToString writes XML, and once the
 * category is EndProduct, Equals compares DefaultName and both settings by name.
 */
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class EndProductCategoryProperty : CategoryProperty
    {
        /// <summary>
        /// Leaves TargetQuantities at 0 and ProductionRateUnit at the TimeUnit value 0, with
        /// Category set to EndProduct.
        /// </summary>
        public EndProductCategoryProperty()
            : this(false)
        {
        }

        #region Constructors
        public EndProductCategoryProperty(bool loadDefaults)
            : base(SimulationCategory.EndProduct)
        {
            if (loadDefaults)
                LoadDefault();
        }

        /// <summary>
        /// Sets a target of 200 and hours as the production rate unit; DefaultName is left as it
        /// was.
        /// </summary>
        private void LoadDefault()
        {
            TargetQuantities = DEFAULT_TARGET_QUANTITES;
            ProductionRateUnit = DEFAULT_PRODUCTION_RATE_UNIT;
        }

        public EndProductCategoryProperty(EndProductCategoryProperty other)
            : base(other)
        {
            TargetQuantities = other.TargetQuantities;
            ProductionRateUnit = other.ProductionRateUnit;
        }

        public override CategoryProperty Clone()
        {
            return new EndProductCategoryProperty(this);
        }

        #endregion

        #region Properties

        [XmlElement]
        public int TargetQuantities { get; set; }

        [XmlElement]
        public TimeUnit ProductionRateUnit { get; set; }
        #endregion
        #region Constants

        private const int
            DEFAULT_TARGET_QUANTITES = 200;

        private const TimeUnit
            DEFAULT_PRODUCTION_RATE_UNIT = TimeUnit.Hour;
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
            // Equality needs the EndProduct category before the property list is consulted, and
            // any other kind returns false at once.
            if (otherProp.Category != SimulationCategory.EndProduct)
                return false;

            string[] propertyList = new string[]
                      {
                          "DefaultName",
                          "TargetQuantities",
                          "ProductionRateUnit"
                      };

            if (!TestExtensions.ObjectPropertiesEqual(this, otherProp, propertyList))
                return false;

            return true;
        }
        #endregion
    }
}
