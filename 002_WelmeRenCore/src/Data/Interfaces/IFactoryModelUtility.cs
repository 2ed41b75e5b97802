using System.Collections.Generic;
using System.Windows.Media.Media3D;

using FactoryDataModel = WelmeRen.Core.Data.FactoryDataModel;

using WelmeRen.Core.Data.FactoryDataModel;
using System;

namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// An interface which provides conversions to and from the FactoryDataModel
    /// </summary>
    public interface IFactoryModelUtility
    {
        /// <summary>
        /// Extract the Factory Data Model from the native CAD document e.g. Autodesk.AutoCAD.Database.Document or Autodesk.Inventor.InventorDocument
        /// <param name="layoutDocumentEntity">nativeDocument - not null</param>
        /// <returns>FactoryDataModel.FactoryModel or null if the CAD Document does not contain a Factory Data Model</returns>
        /// </summary>
        FactoryDataModel.FactoryModel GetFactoryModelFromCADLayout(object documentEntity, FactoryDataModel.DomainType domains = FactoryDataModel.DomainType.Layout);

        /// <summary>
        /// Ensures the Layout component of the CAD Document contains a version of the DataModel schema which is either the
        /// latest version, a compatible version or can be upgraded to compatible version. The version is in the
        /// upgraded if it can't be upgraded
        /// </summary>
        /// <param name="layoutDocumentEntity"></param>
        /// <returns>'true' if the schema is compatible after the function returns</returns>
        bool EnsureLayoutDocumentFactoryDataModelSchemaIsUpToDate(object documentEntity);

        /// <summary>
        /// Updates the CAD representation of a CAD Object for a FactoryDataModel instance if it supports versioning,
        /// i. e. the asset is created by AssetCreator and has the version number. 
        /// The reason we provide this facility is that we might add new properties to the asset blocks across versions
        /// of the SDK. If we don't support this then older PowerPacks will stop working against newer 
        /// version of assets delivered by UPE.
        /// </summary>
        /// <param name="instanceModel"></param>
        /// <returns>'true' if the ASSET_VERSION is successfully updated to the latest version</returns>
        bool UpdateAssetInstanceToLatestVersion(FactoryDataModel.FactoryAssetInstanceModel instance);

        /// <summary>
        /// Updates the CAD layer based on instance.ACLayer.
        /// </summary>
        bool UpdateAssetInstanceLayer(FactoryDataModel.FactoryAssetInstanceModel instance);
        /// <summary>
        /// Extracts the Factory Asset Instance Model from the native CAD instance e.g. Autodesk.AutoCAD.Database.BlockReference or Autodesk.Inventor.Occurrence
        /// </summary>
        /// <param name="nativeCADInstanceEntity"></param>
        /// <returns>FactoryInstace containing the Asset_ID as well as the Abstract Instance Properties e.g. symbol, Rotation and Origins</returns>
        FactoryDataModel.FactoryAssetInstanceModel GetAssetInstanceModel(object nativeCADInstanceEntity);

        /// <summary>
        /// Extracts the Factory Asset Instance Model from the native CAD instance e.g. Autodesk.AutoCAD.Database.BlockReference or Autodesk.Inventor.Occurrence
        /// </summary>
        /// <param name="nativeCADInstanceEntity"></param>
        /// <returns>FactoryInstace containing the Asset_ID as well as the Abstract Instance Properties e.g. symbol, Rotation and Origins</returns>
        IList<FactoryDataModel.FactoryAssetInstanceModel> GetAssetInstanceModels(IList<object> nativeCADInstanceEntities);
        /// <summary>
        /// Allows an asset instance CAD object originally authored in CAD and not a Factory Instance e.g. Autodesk.AutoCAD.Database.BlockReference 
        /// or Autodesk.Inventor.Occurrence to be upgraded to a Factory Asset Instance
        /// </summary>
        /// <param name="nativeCADInstanceEntity"></param>
        /// <param name="familyName"></param>
        /// <returns></returns>
        FactoryDataModel.FactoryAssetInstanceModel UpgradeNativeObjectToFactoryInstance(object nativeCADInstanceEntity, string familyId);

        /// <summary>
        /// Determines if the VaultPublishList of a given Layout Document needs to be updated given a FactoryModel
        /// </summary>
        /// <param name="layoutDocumentEntity">The document entity which the data in factoryModel represents</param>
        /// <param name="factoryMode">The factoryModel from which to compare against the documentEntity</param>
        /// <returns>'true' if the VaultPublishList of a document is different from the Factory Data Model representation</returns>
        bool NeedToUpdateFromDataModel(object documentEntity, FactoryModel factoryModel);

        /// <summary>
        /// Updates a Document with the information contained in the Factory Data Model.This should be done after pulling information into CAD 
        /// from Vault to ensure the information available to CAD and Vault correspond identically i.e. the version of the layout file
        /// in Vault's VaultPublish list corresponds with the local version after a vault pull, etc.
        /// </summary>
        /// <param name="layoutDocumentEntity"></param>
        /// <param name="FactoryModel"></param>
        void UpdateFromDataModel(object documentEntity, FactoryModel factoryMode);

        /// <summary>
        /// For Layout non-factory file, createFactoryModel
        /// </summary>
        /// <param name="layoutDocumentEntity"></param>
        void UpdateNonFactoryModel(object documentEntity, string filePath);

        /// <summary>
        /// Delete asset instance(s) given the instance(s) to be deleted.
        /// Note: if the asset instance has side effect(according to Repository.xml) while deleted, the effect 
        /// will also do on this asset.
        /// </summary>
        /// <param name="targetDocumentEntity">Asset instance(s) are going to be deleted from this document</param>
        /// <param name="instance">FactoryDataModel.FactoryAssetInstanceModel we want to delete</param>
        void DeleteAssetInstances(object targetDocumentEntity, IList<FactoryDataModel.FactoryAssetInstanceModel> instances, Action progressTicker = null);

        /// <summary>
        /// Add asset instance(s) with the instance(s) to be added.
        /// </summary>
        /// <param name="targetDocumentEntity">Asset instance(s) are going to be added to this document</param>
        /// <param name="instance">FactoryDataModel.FactoryAssetInstanceModel we want to add. It is required instance object in instances can be mapped to database</param>
        IList<FactoryDataModel.FactoryAssetInstanceModel> AddAssetInstances(object targetDocumentEntity, IList<FactoryDataModel.FactoryAssetInstanceModel> instances, Action progressTicker = null);

        /// <summary>
        /// Add asset instance(s) with the instance(s) to be added.
        /// </summary>
        /// <param name="targetDocumentEntity">Asset instance(s) are going to be added to this document</param>
        /// <param name="instance">FactoryDataModel.FactoryAssetInstanceModel we want to add with a Matrix3D Transform applied</param>
        IList<FactoryDataModel.FactoryAssetInstanceModel> CopyAssetInstances(object sourceDocumentEntity, object targetDocumentEntity, Matrix3D transform);

        /// <summary>
        /// Update asset instance to the instance given.
        /// </summary>
        /// <param name="targetDocumentEntity">The Asset Instance in this document will be updated</param>
        /// <param name="instance">FactoryDataModel.FactoryAssetInstanceModel we want to update to</param>
        IList<FactoryDataModel.FactoryAssetInstanceModel> UpdateAssetInstances(object targetDocumentEntity, IList<FactoryDataModel.FactoryAssetInstanceModel> sourceInstances, IList<FactoryDataModel.FactoryAssetInstanceModel> targetInstances, Action progressTicker = null);

        /// <summary>
        /// Adds a list of new FactoryLayerModels to the Layout Entity Document
        /// </summary>
        /// <param name="targetDocumentEntity">the Layout entity Document where layer instances are going to be added</param>
        /// <param name="layers">the list of FactoryLayerModel we want to add</param>
        IList<FactoryDataModel.FactoryLayerModel> AddLayers(object targetDocumentEntity, IList<FactoryDataModel.FactoryLayerModel> layers);

        /// <summary>
        /// Updates a list of new FactoryLayerModels to the Layout Entity Document
        /// </summary>
        /// <param name="targetDocumentEntity">the Layout entity Document where layer instances are going to be added</param>
        /// <param name="layers">the list of FactoryLayerModel we want to update</param>
        IList<FactoryDataModel.FactoryLayerModel> UpdateLayers(object targetDocumentEntity, IList<FactoryDataModel.FactoryLayerModel> sourceLayers, IList<FactoryDataModel.FactoryLayerModel> targetLayers);

        /// <summary>
        /// Deletes a list of new FactoryLayerModels from the Layout Entity Document
        /// </summary>
        /// <param name="targetDocumentEntity">the Layout entity Document where layer instances are going to be exist</param>
        /// <param name="layers">the list of FactoryLayerModel we want to delete</param>
        void DeleteLayers(object targetDocumentEntity, IList<FactoryDataModel.FactoryLayerModel> layers);

        /// <summary>
        /// Adds a new Property to a FactoryInstance i.e. a Native CAD Object 
        /// We need to specify the property's parent group name because we can have same 
        /// property name from different group
        /// </summary>
        /// <param name="nativeCADInstanceEntity"></param>
        /// <param name="groupName">the group name containing the property</param>
        /// <param name="property"></param>
        /// <returns>'true' if the property was created</returns>
        bool AddAssetInstanceProperty(object nativeCADInstanceEntity, string groupName, FactoryDataModel.Property property);
        /// <summary>
        /// Updates a Property with a new Property Value to a FactoryInstance i.e. a Native CAD Object
        /// We need to specify the property's parent group name because we can have same 
        /// property name from different group
        /// </summary>
        /// <param name="nativeCADInstanceEntity"></param>
        /// <param name="groupName">the group name containing the property</param>
        /// <param name="property"></param>
        /// <returns>'true' if the property was updated</returns>
        bool UpdateAssetInstanceProperty(object nativeCADInstanceEntity, string groupName, FactoryDataModel.Property property);

        /// <summary>
        /// Updates a list of Property with a new Property Value to a FactoryInstance i.e. a Native CAD Object
        /// We need to specify the property's parent group name because we can have same 
        /// property name from different group
        /// </summary>
        /// <param name="nativeCADInstanceEntity"></param>
        /// <param name="groupName">the group name containing the property</param>
        /// <param name="property"></param>
        /// <returns>'true' if the property was updated</returns>
        bool UpdateAssetInstanceProperties(object nativeCADInstanceEntity, Dictionary<string, List<Property>> groupsAndProperties);

        /// <summary>
        /// Removes a Property with a given Name from a FactoryInstance i.e. a Native CAD Object 
        /// We need to specify the property's parent group name because we can have same 
        /// property name from different group
        /// </summary>
        /// <param name="nativeCADInstanceEntity"></param>
        /// <param name="groupName">the group name containing the property</param>
        /// <param name="propertyName"></param>
        /// <returns>'true' if the property was removed</returns>
        bool DeleteAssetInstanceProperty(object nativeCADInstanceEntity, string groupName, string propertyName);

        /// <summary>
        /// Takes only the target document and returns nothing, so connections are inferred from
        /// what the document already holds. Callers get no result from this call telling them
        /// whether any connection was found.
        /// </summary>
        void InferConnections(object targetDocumentEntity);

        /// <summary>
        /// Adds a list of Floors to the Factory DataModel
        /// </summary>
        /// <param name="targetDocumentEntity">The layout entity document entity to which the floors will be added</param>
        /// <param name="floor">List of floors to be added</param>
        IList<FactoryDataModel.FactoryFloor> AddFloors(object targetDocumentEntity, IList<FactoryDataModel.FactoryFloor> sourceFloors);

        /// <summary>
        /// Updates a list of floors in the Factory DataModel
        /// </summary>
        /// <param name="targetDocumentEntity">The layout entity document entity to which the floors will be added</param>
        /// <param name="floor">List of floors to be updated</param>
        IList<FactoryDataModel.FactoryFloor> UpdateFloors(object targetDocumentEntity, IList<FactoryDataModel.FactoryFloor> sourceFloors, IList<FactoryDataModel.FactoryFloor> targetFloors);

        /// <summary>
        /// Raised while a sync runs, carrying SyncProgressArgs. Subscribers are called on whatever
        /// thread the implementation raises it from.
        /// </summary>
        event EventHandler<SyncProgressArgs> OnSyncProgressChanged;
        /// <summary>
        /// This is public on the interface so code outside the implementation can report progress
        /// through the same OnSyncProgressChanged event. Pass the completed fraction as ratio and a
        /// status text as msg.
        /// </summary>
        void RaiseProgressChangedEvent(double ratio, string msg);
    }    
}
