using WelmeRen.Utils;
using WelmeRen.Utils.Misc;
using System;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// A data class that saves user defined variant data. <see cref="Variant"/> is serializable and can be saved to an
    /// xml string for persistence. When saving to xml, only user user data are saved so upon deserialize, it is only
    /// necessary to load user data and all info is present to update a Factory Mechanical instance.
    /// </summary>
    public class Variant
    {
        /// <summary>
        /// Starts empty, so Parameters is null only if the setter assigns null.
        /// </summary>
        private ParameterDictionary m_parameters = new ParameterDictionary();

        #region Constructors

        /// <summary>
        /// Default constructor that generates a new (random) GUID.
        /// </summary>
        public Variant()
        {
            // VariantName and BlockName stay null and both flags stay false.
            ID = System.Guid.NewGuid();
        }

        /// <summary>
        /// Constructor that takes a unique identifier and a name. <see cref="ID"/> must be unique within a container.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public Variant(Guid id, string name)
        {
            // Nothing here checks that id is unique; that rests with the caller.
            ID = id;
            VariantName = name;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom"></param>
        internal Variant(Variant copyFrom)
        {
            // Parameters is shared with copyFrom: entries added, removed or changed through either
            // variant show in both. Assigning a new ParameterDictionary separates them.
            ID = copyFrom.ID;
            VariantName = copyFrom.VariantName;
            IsDefault = copyFrom.IsDefault;
            IsVerified = copyFrom.IsVerified;
            BlockName = copyFrom.BlockName;

            //This assignment will result in a shallow member copy (copy-by-reference)
            Parameters = copyFrom.Parameters;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The unique identifier of the variant.
        /// </summary>
        [XmlAttribute]
        public Guid ID
        {
            get;
            set;
        }

        /// <summary>
        /// String name of the variant.
        /// </summary>
        [XmlAttribute("Name")]
        public string VariantName
        {
            get;
            set;
        }

        /// <summary>
        /// Flagged when a variant is set as a factory owned variant. These variants have special properties and protocols
        /// for handling.
        /// </summary>
        [XmlAttribute]
        public bool IsDefault
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if a variant as been verified by the Factory UI to have valid property values and modifications.
        /// </summary>
        [XmlAttribute]
        public bool IsVerified
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the block reference that a variant should apply to. The active block reference will be updated in
        /// Autodesk Inventor asembly family to match variant block.
        /// </summary>
        [XmlElement("Block")]
        public string BlockName
        {
            get;
            set;
        }

        /// <summary>
        /// Dictionary map of parameter name to a key-value pair of StockUnitType and value.
        /// </summary>
        public ParameterDictionary Parameters
        {
            // Has no Xml attribute, so XmlSerializer writes it as a Parameters element through
            // ParameterDictionary's own IXmlSerializable.
            get
            {
                return m_parameters;
            }
            set
            {
                m_parameters = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns a string xml version of the <see cref="Variant"/> object.
        /// </summary>
        /// <returns>A xml formatted string of the variant object.</returns>
        public string SaveToString()
        {
            return SerializableUtil.SerializeToString(this, settings: SerializableUtil.XmlSettings.KeepNullNodes);
        }

        #region Comparison methods

        /// <summary>
        /// This method help brute-force check if two <see cref="Variant">Variants</see> are equal or not.
        /// </summary>
        /// <param name="otherVariant">The variant being compared to.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public bool Equals(Variant otherVariant)
        {
            // AssetVariantProperties does not inherit AssetProperties,
            // thus the AssetManagerHelper.ObjectPropertiesEqual function won't recognize.
            // We have to check all property here. Otherwise, user will get the message,
            // "Variant has been modified. Do you want to save modifications?".
            string[] exceptionList = { "ID", "VariantName", "IsDefault", "IsVerified" };

            // BlockName and Parameters are compared separately below. otherVariant must not be
            // null.
            if (!this.ObjectPropertiesEqual(otherVariant, exceptionList))
            {
                return false;
            }

            // BlockName matches regardless of case; null matches only null.
            if (BlockName != null)
            {
                if (!BlockName.Equals(otherVariant.BlockName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            else if (otherVariant.BlockName != null)
            {
                return false;
            }

            // Parameters must be non-null on both sides.
            if (!Parameters.Equals(otherVariant.Parameters))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
