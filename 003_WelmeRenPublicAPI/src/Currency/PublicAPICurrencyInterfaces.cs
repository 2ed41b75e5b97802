using System;
using System.Linq;

namespace WelmeRen.PublicAPI.Currency
{
    /// <summary>
    /// Interface for the Factory API
    /// </summary>
    public interface IFactoryAPI
    {
        /// <summary>
        /// Retrieves an array of Asset Instances based on a passed in Layout Objectd
        /// </summary>
        /// <param name="layout">The AutoCAD Layout by which to retrieve instances from</param>
        /// <returns>An array of AssetInstances found on the passed in layout</returns>
        IAssetInstance[] GetAssetInstancesFromLayout(object layout);

        /// <summary>
        /// Sets a property of an instance. By default, the CommandArguments property of all instances is inherited from
        /// the CommandArguments of the parent Asset.
        /// </summary>
        /// <param name="assetInstance">The Asset Instance on which you'd like to set the property</param>
        /// <param name="propertyName">The name by which the property can be referenced</param>
        /// <param name="propertyValue">The value of the property</param>
        /// <param name="propertyCategory">Logical grouping by which the property can be referenced</param>
        /// <param name="editableByUser">Should the user be allowed to modify this property in the Factory Design Utility Creation UI.</param>
        /// <param name="propertyDatatype">Optional datatype hint used to identify data represented by the Property. If not specified the interface will attempt to discover the type</param>
        /// <returns>The property of the instance that was set</returns>
        IInstanceProperty SetInstanceProperty(IAssetInstance assetInstance, string propertyName, object propertyValue, string propertyCategory = null, PropertyDataType propertyDatatype = PropertyDataType.Unspecified, bool? editableByUser = default(bool?));

        /// <summary>
        /// Removes a specific property from an Asset Instance based on the Name of the property and AssetInstance
        /// </summary>
        /// <param name="assetInstance">AssetInstance to remove the property from</param>
        /// <param name="propertyName">Name of the property to remove</param>
        /// <returns>true when the parameter is successfully removed, false when not</returns>
        bool DeleteInstanceProperty(IAssetInstance assetInstance, string propertyName);

    }

    #region DataContracts

    /// <summary>
    /// Interface to represent a singular Asset Instance present on an AutoCAD layout.
    /// </summary>
    public interface IAssetInstance
    {
        /// <summary>
        /// The unique ID of this instance.(GUID)
        /// </summary>
        string InstanceID { get; }

        /// <summary>
        /// AKA FriendlyName. The name of the object as found on the layout.
        /// </summary>
        string InstanceName { get; }

        /// <summary>
        /// An array of IInstanceProperty objects representing the properties available on this instance.
        /// </summary>
        IInstanceProperty[] InstanceProperties { get; }

        /// <summary>
        /// The underlying AutoCAD or Inventor representation of the Asset Instance. This is where all of the data for the object is represented, and can be relied upon to access the geometry and layer.
        /// </summary>
        object NativeObject { get; }
    }

    /// <summary>
    /// A property that can be assigned to a particular Asset instance
    /// </summary>
    public interface IInstanceProperty
    {
        /// <summary>
        /// The property name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The category to which the property belongs
        /// </summary>
        string Category { get; }

        /// <summary>
        /// The value of the property, represented as a string
        /// </summary>
        string Value { get; }

        /// <summary>
        /// A boolean value indicating whether or not the property can be edited in the Factory Design Utility UI
        /// </summary>
        bool EditableByUser { get; }

        /// <summary>
        /// The type of data represented by the Property Datatype
        /// </summary>
        PropertyDataType DataType { get; }
    }

    /// <summary>
    /// Supported datatypes for properties
    /// </summary>
    public enum PropertyDataType
    {
        /// <summary>
        /// Unspecified Property Datatype
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// String Property Datatype
        /// </summary>
        String = 10,

        /// <summary>
        /// Number Property Datatype
        /// </summary>
        Number = 20,

        /// <summary>
        /// Date Property Datatype. DateTime values passed in will be converted to the standard ISO 8601 time format. ("O")
        /// </summary>
        Date = 30,

        /// <summary>
        /// Boolean Property Datatype
        /// </summary>
        Boolean = 40
    }

    #endregion DataContracts
}
