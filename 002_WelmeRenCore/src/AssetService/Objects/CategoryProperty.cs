/*
 * Abstract base for the per-category simulation settings: it holds the category and a default
 * name, and requires each subclass to clone, serialize and compare itself.
 */
using System;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// The XmlInclude list lets XML serialization through this base type read and write the seven
    /// derived kinds.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ProcessorCategoryProperty))]
    [XmlInclude(typeof(SourceCategoryProperty))]
    [XmlInclude(typeof(BufferCategoryProperty))]
    [XmlInclude(typeof(OperatorCategoryProperty))]
    [XmlInclude(typeof(EndProductCategoryProperty))]
    [XmlInclude(typeof(UndefinedCategoryProperty))]
    [XmlInclude(typeof(ConnectionCategoryProperty))]
    public abstract class CategoryProperty
    {
        /// <summary>
        /// Not written to XML, so a deserialized object gets its category from the subclass
        /// constructor instead.
        /// </summary>
        [XmlIgnore]
        public SimulationCategory Category { get; set; }

        [XmlElement]
        public string DefaultName { get; set; }

        public abstract CategoryProperty Clone();

        public abstract string SaveToString();

        public abstract bool Equals(CategoryProperty otherProp);

        protected CategoryProperty(SimulationCategory type)
        {
            Category = type;
        }

        protected CategoryProperty(CategoryProperty other)
        {
            Category = other.Category;
            DefaultName = other.DefaultName;
        }
    }
}
