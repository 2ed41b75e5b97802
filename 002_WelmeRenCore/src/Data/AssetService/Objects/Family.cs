using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.Properties;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Utilities;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using WelmeRen.Utils;


/// <summary>
/// Contains all the Objects defined with Asset Service
/// </summary>
namespace WelmeRen.Core.Data.AssetService.Objects
{
    /// <summary>
    /// This class represents a Factory Layer Color
    /// </summary>
    public class FactoryLayerColor
    {
        /// <summary>
        /// 7 is the fallback index. The setter ignores values outside 1–255, so the field must
        /// start with a valid value.
        /// </summary>
        private short m_colorIndex = 7;

        /// <summary>
        /// Default Constructor for FactoryLayerColor
        /// </summary>
        public FactoryLayerColor()
        {
            // The colour mode is chosen by the ByACI and ByName flags together. The RGB
            // constructor clears both flags.
            this.ByACI = true;
            this.ColorIndex = 7;
            this.ByName = false;
            this.Red = 0;
            this.Green = 0;
            this.Blue = 0;
        }

        /// <summary>
        /// Constructor with ColorIndex parameter for FactoryLayerColor
        /// </summary>
        /// <param name="colorIndex">A valid AutoCAD color index 1 to 255</param>
        public FactoryLayerColor(short colorIndex)
        {
            this.ByACI = true;
            this.ColorIndex = colorIndex;
            this.ByName = false;
            this.Red = 0;
            this.Green = 0;
            this.Blue = 0;
        }

        /// <summary>
        /// Constructor with bookName and colorName parameter for FactoryLayerColor
        /// </summary>
        /// <param name="bookName">Book name</param>
        /// <param name="colorName">Color name</param>
        public FactoryLayerColor(string bookName, string colorName)
        {
            this.ByACI = false;
            // Kept at 7 even when the colour is chosen by name, so ColorIndex always holds a valid
            // index.
            this.ColorIndex = 7;
            this.ByName = true;
            this.BookName = bookName;
            this.ColorName = colorName;
            this.Red = 0;
            this.Green = 0;
            this.Blue = 0;
        }

        /// <summary>
        /// Constructor with RGB parameters for FactoryLayerColor
        /// </summary>
        /// <param name="red">Red component value, 0 to 255</param>
        /// <param name="green">Green component value,0 to 255</param>
        /// <param name="blue">Blue component value,0 to 255</param>
        public FactoryLayerColor(byte red, byte green, byte blue)
        {
            this.ByACI = false;
            this.ColorIndex = 7;
            this.ByName = false;
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }

        /// <summary>
        /// Copy Constructor for FactoryLayerColor
        /// </summary>
        /// <param name="other">Other FactoryLayerColor Object</param>
        public FactoryLayerColor(FactoryLayerColor other)
        {
            this.ByACI = other.ByACI;
            this.ColorIndex = other.ColorIndex;
            this.ByName = other.ByName;
            this.BookName = other.BookName;
            this.ColorName = other.ColorName;
            this.Red = other.Red;
            this.Green = other.Green;
            this.Blue = other.Blue;
        }

        /// <summary>
        /// Gets or sets whether this color should be defined using ColorIndex
        /// </summary>
        [XmlElement]
        public bool ByACI { get; set; }

        /// <summary>
        /// Gets or sets the ACI index for this color
        /// </summary>
        [XmlElement]
        public short ColorIndex
        {
            get
            {
                return m_colorIndex;
            }

            set
            {
                // Values outside 1–255 are silently ignored. For example, setting 0 or 300 leaves
                // the previous index in place, and nothing is thrown.
                if (value > 0 && value < 256)
                {
                    m_colorIndex = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this color should be defined using bookName*colorName
        /// </summary>
        [XmlElement]
        public bool ByName { get; set; }

        /// <summary>
        /// Gets or sets the book name for the Colo
        /// </summary>
        [XmlElement]
        public string BookName { get; set; }

        /// <summary>
        /// Gets or sets the color name
        /// </summary>
        [XmlElement]
        public string ColorName { get; set; }

        /// <summary>
        /// Gets or sets red one byte component value of the Color
        /// </summary>
        [XmlElement]
        public byte Red { get; set; }

        /// <summary>
        /// Gets or sets green one byte component value of the Color
        /// </summary>
        [XmlElement]
        public byte Green { get; set; }

        /// <summary>
        /// Gets or sets blue one byte component of the color
        /// </summary>
        [XmlElement]
        public byte Blue { get; set; }

        /// <summary>
        /// Sets value for Red,Green & blue properties
        /// </summary>
        /// <param name="red">Value for Red component of the Color</param>
        /// <param name="green">Value for Green component of the Color</param>
        /// <param name="blue">Value for Blue component of the Color</param>
        /// <param name="bChangeColorType">Whether to change the ByACI and ByName value to false</param>
        public void SetRGB(byte red, byte green, byte blue, bool bChangeColorType)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
            // When false, only the RGB components change, and the flags still choose index or name
            // mode.
            if (bChangeColorType)
            {
                this.ByACI = false;
                this.ByName = false;
            }
        }

        /// <summary>
        /// Method to serialize current FactoryLayerColor object to string representation
        /// </summary>
        /// <returns>String representation of current FactoryLayerColor object</returns>
        public string SaveToString()
        {
            return Utils.SerializableUtil.SerializeToString(this, SerializableUtil.XmlSettings.NoIndentation | SerializableUtil.XmlSettings.NoNameSpace);
        }

        /// <summary>
        /// Method to Determine whether Current FactoryLayerColor object equals another FactoryLayerColor object
        /// </summary>
        /// <param name="otherColor">Another FactoryLayerColor object</param>
        /// <returns>True if two objects have same value for all members else false</returns>
        public bool Equals(FactoryLayerColor otherColor)
        {
            // Compares every stored field, including ones the current mode does not use. Two ACI
            // colours with different leftover RGB values therefore compare unequal. Throws if
            // otherColor is null.
            if (this.ByACI != otherColor.ByACI)
            {
                return false;
            }

            if (this.ColorIndex != otherColor.ColorIndex)
            {
                return false;
            }

            if (this.ByName != otherColor.ByName)
            {
                return false;
            }

            if (this.BookName != otherColor.BookName)
            {
                return false;
            }

            if (this.ColorName != otherColor.ColorName)
            {
                return false;
            }

            if (this.Red != otherColor.Red)
            {
                return false;
            }

            if (this.Green != otherColor.Green)
            {
                return false;
            }

            if (this.Blue != otherColor.Blue)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// This class represents a Factory Layer
    /// </summary>
    public class FactoryLayer
    {
        private FactoryLayerColor m_layerColor;

        /// <summary>
        /// Default Constructor for FactoryLayer Class
        /// </summary>
        public FactoryLayer()
        {
            // A new layer uses layer "0" with the default colour (index 7, RGB 0,0,0).
            this.LayerName = "0";
            this.LayerColor = new FactoryLayerColor();
        }

        /// <summary>
        /// Copy constructor to create a copy of other object
        /// </summary>
        /// <param name="other">The other FactoryLayer object to copy from</param>
        public FactoryLayer(FactoryLayer other)
        {
            LayerName = other.LayerName;
            LayerColor = other.LayerColor != null ? new FactoryLayerColor(other.LayerColor) : null;
        }

        /// <summary>
        /// Gets or sets the name of this Layer
        /// </summary>
        [XmlElement]
        public string LayerName { get; set; }

        /// <summary>
        /// Gets or sets the Color of this Layer
        /// </summary>
        [XmlElement]
        public FactoryLayerColor LayerColor
        {
            get
            {
                return m_layerColor;
            }

            set
            {
                m_layerColor = value;
                if (m_layerColor != null)
                {
                    // The brush is built only from the Red, Green and Blue components. It is
                    // refreshed only when the LayerColor property is assigned, not when fields of
                    // the colour are changed later. A null colour keeps the previous brush.
                    this.LayerColorBrush = new SolidColorBrush(Color.FromRgb(m_layerColor.Red, m_layerColor.Green, m_layerColor.Blue));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Color brush of this Layer
        /// </summary>
        [XmlIgnore]
        public SolidColorBrush LayerColorBrush { get; set;}

        /// <summary>
        /// Method to serialize current FactoryLayer object to string representation
        /// </summary>
        /// <returns>String representation of current FactoryLayer object</returns>
        public string SaveToString()
        {
            return Utils.SerializableUtil.SerializeToString(this, SerializableUtil.XmlSettings.NoIndentation | SerializableUtil.XmlSettings.NoNameSpace);
        }

        /// <summary>
        /// Method to Determine whether Current FactoryLayer object equals another FactoryLayer object
        /// </summary>
        /// <param name="otherLayer">Another FactoryLayer object</param>
        /// <returns>True if two objects have same value for all members else false</returns>
        public bool Equals(FactoryLayer otherLayer)
        {
            if (this.LayerName != otherLayer.LayerName)
            {
                return false;
            }

            // Throws if this layer's LayerColor is null.
            return this.LayerColor.Equals(otherLayer.LayerColor);
        }
    }

    /// <summary>
    /// This class represents the XML serialization of Inventor Families
    /// </summary>
    [XmlRootAttribute("Family")]
    public class FamilyData
    {
        /// <summary>
        /// Variable to hold simulation family property
        /// </summary>
        private SimulationProperty m_SimulationProperty;

        private FactoryLayer m_LayerProperty;

        private FactoryAssetInstancePropertyModel m_instanceProperties;

        /// <summary>
        /// Default Constructor for FamilyData
        /// </summary>
        public FamilyData()
        {
        }

        /// <summary>
        /// Gets or sets the unique identifier of family data
        /// </summary>
        [XmlAttribute("ID")]
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets an integer value representing different flags this family holds
        /// </summary>
        /// <remarks>
        /// This NumericFlags was added
        /// to have a numeric format of all the flags. Users could always add more flags but since
        /// we already have an XML format for it, numeric represantation will be helpful
        /// </remarks>
        [XmlAttribute("Flags")]
        [DefaultValue(0)]
        public int NumericFlags
        {
            // DefaultValue(0) makes the serializer omit the Flags attribute when it is 0, and a
            // missing attribute reads back as 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the asset family
        /// </summary>
        [XmlElement]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the display name of the asset family
        /// </summary>
        [XmlElement]
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the thumbnail file name of the asset family
        /// </summary>
        [XmlElement]
        public string Thumbnail
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the component file name of the asset family
        /// </summary>
        [XmlElement]
        public string Component
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unit type of the asset family
        /// </summary>
        [XmlElement]
        public UnitType Unit
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the version of the asset family data
        /// </summary>
        [XmlElement]
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the saved by version of the asset family data
        /// </summary>
        /// <remarks>
        /// Since there was a bug about choosing the right thumbnail, sometimes a family data with
        /// an old Thumbnail value is being loaded when a new flag is added. This caused the properties to be
        /// loaded but thumbnail did not because of the mismatch of the loaded thumbnail. Thus we need this
        /// to determine which version of the SDK saved this file
        /// </remarks>
        [XmlElement]
        public string SavedByVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the consumable by version of the asset family data
        /// </summary>
        /// <remarks>
        /// Since there was a bug about choosing the right thumbnail, sometimes a family data with
        /// an old Thumbnail value is being loaded when a new flag is added. This caused the properties to be
        /// loaded but thumbnail did not because of the mismatch of the loaded thumbnail. Thus we need this
        /// to indicate which version of the Asset Service API should be able to read this XML file
        /// </remarks>
        [XmlElement]
        public string ConsumableByVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the instace editor of the asset family
        /// </summary>
        [XmlElement]
        public InstanceEditorType InstanceEditor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the properties of the asset family
        /// </summary>
        /// <remarks>
        /// NOTE THAT: Do not use this property name since it can 
        /// cause confusion where it can be serialized by both InstanceProperties and
        /// generic Properties. Use InstanceProperties instead
        /// </remarks>
        [XmlElement("Properties")]
        public SerializableStringDictionary DeprecatedProperties
        {
            // Still mapped to the "Properties" element so older files can be read.
            // ShouldSerializeDeprecatedProperties keeps it from being written again.
            get;
            set;
        }

        /// <summary>
        /// A method to determine whether DepreciatedProperty needs to be serialized
        /// </summary>
        /// <returns>Always returns false</returns>
        public bool ShouldSerializeDeprecatedProperties()
        {
            // The XmlSerializer calls ShouldSerialize{Name} by convention. Returning false means
            // this element is read on load but never written on save.
            return false;
        }

        /// <summary>
        /// Gets or sets the family parameters of the asset family
        /// </summary>
        [XmlArrayItem("FamilyParameter", typeof(InventorParameter))]
        public Collection<InventorParameter> FamilyParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the collection of variant objects
        /// </summary>
        [XmlArrayItem("Variant", typeof(Variant))]
        public Collection<Variant> Variants
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the simulation property of the asset family
        /// </summary>
        [XmlElement]
        public SimulationProperty SimulationProperty
        {
            get
            {
                // Created on first read, so this getter never returns null. The serializer
                // therefore also writes an empty element for a family that has none.
                if (m_SimulationProperty == null)
                {
                    m_SimulationProperty = new SimulationProperty();
                }

                return m_SimulationProperty;
            }
            set
            {
                m_SimulationProperty = value;
            }
        }

        /// <summary>
        /// Gets or sets the Layer properties of the asset family
        /// </summary>
        [XmlElement]
        public FactoryLayer LayerProperty
        {
            get
            {
                // Unlike SimulationProperty, this getter does not create a default value, so it
                // may return null.
                return m_LayerProperty;
            }
            set
            {
                m_LayerProperty = value;
            }
        }

        /// <summary>
        /// Gets or sets the descriptor object of the asset family
        /// </summary>
        /// <remarks>
        /// NOTE THAT: Do not use this property name since it can 
        /// cause confusion where it can be serialized by both InstanceProperties
        /// generic Properties. Use InstanceProperties instead
        /// </remarks>
        [XmlElement("AssetDescriptorText")]
        public string DeprecatedDescriptorText
        {
            get;
            set;
        }

        /// <summary>
        /// A method to determine whether AssetDescriptorText needs to be serialized
        /// </summary>
        /// <returns>Always returns false</returns>
        public bool ShouldSerializeDeprecatedDescriptorText()
        {
            // The element is read on load but never written on save.
            return false;
        }

        /// <summary>
        /// Gets or sets the extended descriptor object of the asset family (for viewer)
        /// </summary>
        /// <remarks>
        /// NOTE THAT: Do not use this property name since it can 
        /// cause confusion where it can be serialized by both InstanceProperties
        /// generic Properties. Use InstanceProperties instead
        /// </remarks>
        [XmlElement("AssetExtendedDescriptorText")]
        public string DeprecatedExtendedDescriptorText
        {
            get;
            set;
        }

        /// <summary>
        /// A method to determine whether AssetExtendedDescriptorText needs to be serialized
        /// </summary>
        /// <returns>Always returns false</returns>
        public bool ShouldSerializeDeprecatedExtendedDescriptorText()
        {
            // The element is read on load but never written on save.
            return false;
        }


        /// <summary>
        /// Gets the asset instance model properties
        /// </summary>
        [XmlElement]
        public FactoryAssetInstancePropertyModel InstanceProperties
        {
            get
            {
                if (m_instanceProperties == null)
                {
                    // Created lazily through the factory method, so callers and the serializer
                    // always get a non-null model.
                    m_instanceProperties = FactoryAssetInstancePropertyModel.Create();
                }
                return m_instanceProperties;
            }
            set
            {
                m_instanceProperties = value;
            }
        }
    }
}
