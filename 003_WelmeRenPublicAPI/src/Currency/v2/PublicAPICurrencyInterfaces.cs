using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using WelmeRen.PublicAPI.Currency;


namespace WelmeRen.PublicAPI.Currency.v2
{
    /// <summary>
    /// Interface for the Public API
    /// </summary>
    public interface IFactoryAPI
    {
        /// <summary>
        /// Gets the Asset Instances for a given Layout.
        /// </summary>
        /// <param name="layout">AutoCAD Layout</param>
        /// <returns>Array of Asset Instances</returns>
        IAssetInstance[] GetAssetInstances(object layout);

        /// <summary>
        /// Adds the specified Asset Instances to the layout.
        /// </summary>
        /// <param name="layout">Autocad Layout</param>
        /// <param name="instances">Array of Asset Instances</param>
        /// <returns>Array of added Asset Instances</returns>
        IAssetInstance[] AddAssetInstances(object layout, IAssetInstance[] instances);

        /// <summary>
        /// Updates the Asset Instances for a given layout.
        /// </summary>
        /// <param name="layout">AutoCAD Layout</param>
        /// <param name="instances">Array of Asset Instances</param>
        /// <returns>Updated Asset Instances</returns>
        IAssetInstance[] UpdateAssetInstances(object layout, IAssetInstance[] instances);

        /// <summary>
        /// Deletes the specified Asset Instances for a given layout.
        /// </summary>
        /// <param name="layout">AutoCAD Layout</param>
        /// <param name="instances">Array of Asset Instances</param>
        void DeleteAssetInstances(object layout, IAssetInstance[] instances);

        /// <summary>
        /// Infers the connections that exist in the passed in Layout.
        /// </summary>
        /// <param name="layout">Autocad Layout</param>
        void InferConnections(object layout);

        /// <summary>
        /// Gets the Factory Floor in the given AutoCAD Layout.
        /// </summary>
        /// <param name="layout">Autocad Layout</param>
        /// <returns>Factory Floor</returns>
        IFactoryFloor GetFloor(object layout);

        /// <summary>
        /// Updates the Factory Floor in the given AutoCAD Layout.
        /// </summary>
        /// <param name="layout">AutoCAD Layout</param>
        /// <param name="floor">Factory Floor</param>
        /// <returns>Updated Factory Floor</returns>
        IFactoryFloor UpdateFloor(object layout, IFactoryFloor floor);

        /// <summary>
        /// Gets the layers in an Autocad layout.
        /// </summary>
        /// <param name="layout">Autocad Layout</param>
        /// <returns>Array of Layers</returns>
        ILayer[] GetLayers(object layout);

        /// <summary>
        /// Adds the specified layers to an Autocad Layout.
        /// </summary>
        /// <param name="layout">Autocad Layout</param>
        /// <param name="layers">Array of Layers</param>
        /// <returns>Added Layers</returns>
        ILayer[] AddLayers(object layout, ILayer[] layers);

        /// <summary>
        /// Updates the specified layers in an Autocad Layout.
        /// </summary>
        /// <param name="layout">Autocad Layout</param>
        /// <param name="layers">Array of Layers</param>
        /// <returns>Updated Layers</returns>
        ILayer[] UpdateLayers(object layout, ILayer[] layers);

        /// <summary>
        /// Deletes the specified layers in an Autocad Layout.
        /// </summary>
        /// <param name="layout">Autocad Layout</param>
        /// <param name="layers">Array of Layers</param>
        void DeleteLayers(object layout, ILayer[] layers);
    }

    #region DataContracts

    /// <summary>
    /// Represents an Asset Instance within the AutoCAD Layout.
    /// </summary>
    public interface IAssetInstance
    {
        /// <summary>
        /// The unique ID of this instance.
        /// </summary>
        string InstanceID { get; set; }

        /// <summary>
        /// The Asset ID of the instance.
        /// </summary>
        string AssetID { get; set; }

        /// <summary>
        /// The Asset Version ID of the instance.
        /// </summary>
        string AssetVersionID { get; set; }

        /// <summary>
        /// The name of the object as found on the layout.
        /// </summary>
        string InstanceName { get; set; }

        /// <summary>
        /// The AutoCAD native object of this instance.
        /// </summary>
        object NativeObject { get; }

        /// <summary>
        /// Property groups belonging to the Asset Instance.
        /// </summary>
        IInstancePropertyGroup[] PropertyGroups { get; set; }

        /// <summary>
        /// Parameters belonging to the Asset Instance.
        /// </summary>
        Dictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Position of the Asset Instance.
        /// </summary>
        Matrix3D Position { get; set; }

        /// <summary>
        /// The layer name of the instance.
        /// </summary>
        string LayerName { get; set; }
    }

    /// <summary>
    /// Represents a Factory Floor within the AutoCAD Layout.
    /// </summary>
    public interface IFactoryFloor
    {
        /// <summary>
        /// The point defining the centroid, or center, of the floor.
        /// </summary>
        Point3D Position { get; set; }

        /// <summary>
        /// The outer edge of the floor in the positive X-direction.
        /// </summary>
        double XPlus { get; set; }

        /// <summary>
        /// The outer edge of the floor in the negative X-direction.
        /// </summary>
        double XMinus { get; set; }

        /// <summary>
        /// The outer edge of the floor in the positive Y-direction.
        /// </summary>
        double YPlus { get; set; }

        /// <summary>
        /// The outer edge of the floor in the negative Y-direction.
        /// </summary>
        double YMinus { get; set; }
    }

    /// <summary>
    /// Represents a property within a property group that can be set on an Asset Instance.
    /// </summary>
    public interface IInstanceProperty
    {
        /// <summary>
        /// The name of the property.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The category to which the property belongs.
        /// </summary>
        string Category { get; set; }

        /// <summary>
        /// The value of the property, represented as a string.
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Indicates whether or not the property can be edited in the Factory Design Utility UI.
        /// </summary>
        bool EditableByUser { get; set; }

        /// <summary>
        /// The type of data represented by the property.
        /// </summary>
        PropertyDataType DataType { get; set; }

        /// <summary>
        /// Indicates wether the property should be made visible in the AutoCAD Asset Instance.
        /// </summary>
        bool DisplayInCAD { get; set; }
    }

    /// <summary>
    /// Represents a group of instance properties that are used to appear in one part of the Factory Design Utility UI.
    /// </summary>
    public interface IInstancePropertyGroup
    {
        /// <summary>
        /// The name of the property group.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Grouped instance properties.
        /// </summary>
        IInstanceProperty[] Properties { get; }
    }

    /// <summary>
    /// Represents a layer from the AutoCAD layout.
    /// </summary>
    public interface ILayer
    {
        /// <summary>
        /// Name of the AutoCAD layer.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Color of the AutoCAD Layer.
        /// </summary>
        ILayerColor Color { get; set; }

        /// <summary>
        /// Determines whether the Layer is displayed or not.
        /// </summary>
        bool LayerOn { get; set; }

        /// <summary>
        /// Determines whether the Color applies to 3D assets on the Layer.
        /// </summary>
        bool ApplyColorTo3DAssets { get; set; }
    }

    /// <summary>
    /// An RGB color value that can be applied to a Layer.
    /// </summary>
    public interface ILayerColor
    {
        /// <summary>
        /// RGB Red byte value of the Layer Color.
        /// </summary>
        byte Red { get; set; }

        /// <summary>
        /// RGB Green byte value of the Layer Color.
        /// </summary>
        byte Green { get; set; }

        /// <summary>
        /// RGB Blue byte value of the Layer Color.
        /// </summary>
        byte Blue { get; set; }
    }

    #endregion DataContracts
}
