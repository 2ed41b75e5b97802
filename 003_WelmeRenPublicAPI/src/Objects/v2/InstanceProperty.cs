namespace WelmeRen.PublicAPI.Objects.v2
{
   /// <summary>
   /// Implements the v2 interface, so every member is settable, unlike the read-only v1
   /// IInstanceProperty. Value is always a string whatever DataType says; a Number or Boolean must
   /// be parsed by the reader.
   /// </summary>
   public class InstanceProperty : Currency.v2.IInstanceProperty
    {
        /// <summary>
        /// The category to which the property belongs
        /// </summary>
        public string Category { get;  set; }

        /// <summary>
        /// The type of data represented by the Property Datatype
        /// </summary>
        public Currency.PropertyDataType DataType { get;  set; }

        /// <summary>
        /// A boolean value indicating whether or not the property can be edited in the Factory Design Utility UI
        /// </summary>
        public bool EditableByUser { get; set; }

        /// <summary>
        /// The property name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value of the property, represented as a string
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Wether the property should be made visible in the AutoCAD object or not.
        /// </summary>
        public bool DisplayInCAD { get; set; }
    }
}
