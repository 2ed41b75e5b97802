/*
 * Implements the public factory API and the FDS layout API on top of the host's factory data
 * model. It converts public asset instances, layers, floors and properties to and from their
 * internal model types, and it hands each read or write to the model handler held by
 * FactoryHost.Host. Asset lookups go through FactoryCore.AssetDataService. An FDS layout update
 * follows a fixed order: validate asset IDs and download live assets, validate the layout and fill
 * in its defaults, convert it into a separate in-memory factory model, then sync that model into
 * the CAD document. The class keeps no state besides its constants, so every call works only on
 * the host objects it fetches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Data;
using WelmeRen.Core.Data.Exceptions;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Core.DataModel;
using WelmeRen.Core.DataModel.Sync;
using WelmeRen.Core.Main;
using WelmeRen.Core.Settings;
using WelmeRen.FactoryHost;
using WelmeRen.FDSAPI.Currency;
using WelmeRen.PublicAPI.Currency;
using IAssetInstance=WelmeRen.PublicAPI.Currency.v2.IAssetInstance;
using IFactoryAPI=WelmeRen.PublicAPI.Currency.v2.IFactoryAPI;
using IFactoryFDSAPI=WelmeRen.FDSAPI.Currency.IFactoryFDSAPI;
using ILayer=WelmeRen.PublicAPI.Currency.v2.ILayer;
using ILayerColor=WelmeRen.PublicAPI.Currency.v2.ILayerColor;
using IFactoryFloor=WelmeRen.PublicAPI.Currency.v2.IFactoryFloor;
using IInstancePropertyGroup=WelmeRen.PublicAPI.Currency.v2.IInstancePropertyGroup;
using IInstanceProperty=WelmeRen.PublicAPI.Currency.v2.IInstanceProperty;
using PropertyDataType=WelmeRen.PublicAPI.Currency.PropertyDataType;

namespace WelmeRen.Core.PublicAPIImpl
{
    /// <summary>
    /// Every interface member is an explicit implementation, so callers reach these methods only
    /// through an IFactoryAPI (either version) or an IFactoryFDSAPI reference. The private helpers
    /// are shared across all three interfaces.
    /// </summary>
    internal class FactoryAPI: IFactoryAPI, WelmeRen.PublicAPI.Currency.IFactoryAPI, IFactoryFDSAPI
    {
        private const double FloorDefault_Extent = 2540.0; // 100 inches in mm
        /// <summary>
        /// Height given to a floor that UpdateFloor creates when the layout has none.
        /// ConvertFloorToInternal also puts it on every converted floor, but UpdateFloor overwrites
        /// it with the existing floor's height when a floor is already present.
        /// </summary>
        private const double FloorDefault_Height = 20.0;
        /// <summary>
        /// Grid face offset factor used on the same paths as FloorDefault_Height. It is replaced by
        /// the existing floor's value when a floor is already present.
        /// </summary>
        private const double FloorDefault_GridFaceOffsetFactor = 0.01;
        /// <summary>
        /// Strip count used on the same paths as FloorDefault_Height. It is replaced by the
        /// existing floor's value when a floor is already present.
        /// </summary>
        private const long FloorDefault_StripCountOnEdge = 50;

        /// <summary>
        /// Reads the Factory-domain layout model for the given layout and converts each of its
        /// asset instances, keeping the order of AssetInstanceList.
        /// </summary>
        IAssetInstance[] IFactoryAPI.GetAssetInstances(object layout)
        {
            NullCheckAndThrow(layout, "layout");
            
            var model = GetModelHandler().GetFactoryModelFromCADLayout(layout, DomainType.Factory).GetLayoutModel();
            return model.AssetInstanceList.Select(i => ConvertInstanceToExternal(i)).ToArray();
        }

        /// <summary>
        /// Converts each public instance and gives it a freshly generated EntityId, so any
        /// InstanceID the caller passed is discarded. Automatic layering can fill in the layer of
        /// instances that have no layer name. Layers collected that way are added to the layout
        /// before the instances, and the result is the handler's list of added instances converted
        /// back to the public form.
        /// </summary>
        IAssetInstance[] IFactoryAPI.AddAssetInstances(object layout, IAssetInstance[] instances)
        {
            NullCheckAndThrow(layout, "layout");
            NullCheckAndThrow(instances, "instances");

            var handler = GetModelHandler();

            // The automatic layering setting is read once, so the whole batch follows the same
            // choice.
            var needAutoAssign = LayerSettings.CurrentSettings.EnableAutomaticLayering;
            // Caches the layer lookup result per AssetID for this call. An empty string means the
            // asset was already looked up and gave no layer, so every AssetID is searched at most
            // once. Example: three instances sharing an AssetID whose asset has layer "Conveyors"
            // cause one SearchResult call and one layer entry, and all three get "Conveyors".
            var assetIDToLayerName = new Dictionary<string, string>();
            var layersNeedToAdd = new List<FactoryLayerModel>();
            // Marks the layout as a factory document before any instance is added. If no document
            // handler is registered, the null-conditional call does nothing.
            FactoryHost.Host.FactoryDocumentHandler?.MarkDocumentAsFactoryDocument(layout);
            var modelInstances = new List<FactoryAssetInstanceModel>();
            foreach (var instance in instances)
            {
                var modelInstance = ConvertInstanceToInternal(instance);
                // Each added instance gets a new GUID string as its identity, whatever InstanceID
                // the input carried.
                modelInstance.EntityId = Guid.NewGuid().ToString();
                modelInstances.Add(modelInstance);

                // ConvertInstanceToInternal has already set a blank layer name to "0". This branch
                // can replace that with the asset's layer name; if no layer is found, the instance
                // stays on "0".
                if(string.IsNullOrWhiteSpace(instance.LayerName) && needAutoAssign)
                {
                    // The AssetID was seen earlier in this batch. Only a cached non-empty name is
                    // applied, and no further layer entry is queued.
                    if(assetIDToLayerName.ContainsKey(instance.AssetID))
                    {
                        if(!string.IsNullOrEmpty(assetIDToLayerName[instance.AssetID]))
                        {
                            modelInstance.LayerName = assetIDToLayerName[instance.AssetID];
                        }
                    }
                    else
                    {
                        // Stores the empty marker before the lookup, so an unparsable ID or an
                        // asset without a layer property is still recorded as looked up.
                        assetIDToLayerName[instance.AssetID] = string.Empty;
                        Guid assetIDGuid;
                        if(Guid.TryParse(instance.AssetID, out assetIDGuid))
                        {
                            var asset = FactoryCore.AssetDataService.SearchResult(assetIDGuid);
                            if(asset != null && asset.HasLayerProperty)
                            {
                                assetIDToLayerName[instance.AssetID] = asset.LayerProperty.LayerName;
                                modelInstance.LayerName = (asset.LayerProperty.LayerName);
                                // One layer entry is queued per distinct AssetID whose asset has a
                                // layer property. Its color comes from the asset, and the layer is
                                // switched on.
                                layersNeedToAdd.Add(new FactoryLayerModel()
                                        {
                                            LayerName = asset.LayerProperty.LayerName,
                                            LayerColor = asset.LayerProperty.LayerColor,
                                            LayerOn = true
                                        });
                            }
                        }
                    }
                }
            }

            // Layers are sent to the handler only when at least one asset supplied a layer in this
            // batch.
            if(needAutoAssign && layersNeedToAdd.Any())
            {
                handler.AddLayers(layout, layersNeedToAdd);
            }

            // The handler's returned models, not the locally built ones, are converted for the
            // caller.
            return handler.AddAssetInstances(layout, modelInstances, null).Select(i => ConvertInstanceToExternal(i)).ToArray();
        }

        /// <summary>
        /// Finds the model instances through each input's NativeObject, so every input must have
        /// one, or GetNativeObjects throws. The models are fetched twice. The first list goes to
        /// the handler as the third argument. The second list receives the caller's data through
        /// CopyExternalData and is passed as the list to update.
        /// </summary>
        IAssetInstance[] IFactoryAPI.UpdateAssetInstances(object layout, IAssetInstance[] instances)
        {
            NullCheckAndThrow(layout, "layout");
            NullCheckAndThrow(instances, "instances");

            var handler = GetModelHandler();

            var nativeObjectsForUpdate = GetNativeObjects(instances);
            var allModelInstances = handler.GetAssetInstanceModels(nativeObjectsForUpdate);
            var modelInstancesForUpdate = handler.GetAssetInstanceModels(nativeObjectsForUpdate);
            // CopyExternalData pairs inputs and models by index. It depends on
            // GetAssetInstanceModels returning one model per native object, in the same order as
            // the inputs.
            this.CopyExternalData(instances, modelInstancesForUpdate.ToArray());
            return handler.UpdateAssetInstances(layout, modelInstancesForUpdate, allModelInstances, null).Select(i => ConvertInstanceToExternal(i)).ToArray();
        }

        /// <summary>
        /// Deletes instances found through their native objects. An instance without a NativeObject
        /// throws ArgumentException before anything is deleted.
        /// </summary>
        void IFactoryAPI.DeleteAssetInstances(object layout, IAssetInstance[] instances)
        {
            NullCheckAndThrow(instances, "instances");

            var handler = GetModelHandler();

            var nativeObjectsForDelete = GetNativeObjects(instances);
            var modelInstancesForDelete = handler.GetAssetInstanceModels(nativeObjectsForDelete);
            handler.DeleteAssetInstances(layout, modelInstancesForDelete, null);
        }

        /// <summary>
        /// Passes the layout straight to the handler's connection inference; nothing is checked or
        /// converted here.
        /// </summary>
        void IFactoryAPI.InferConnections(object layout)
        {
            GetModelHandler().InferConnections(layout);
        }

        /// <summary>
        /// Only the first floor of the layout is returned. When the layout has no floor, a default
        /// floor is built in memory and not stored; it spans 2540 mm on each side of the origin,
        /// 5080 mm along each axis.
        /// </summary>
        IFactoryFloor IFactoryAPI.GetFloor(object layout)
        {
            NullCheckAndThrow(layout, "layout");

            var model = GetModelHandler().GetFactoryModelFromCADLayout(layout, DomainType.Factory).GetLayoutModel();
            var floors = model.FactoryFloorList;
            if (floors.Count != 0)
            {
                 return ConvertFloorToExternal(floors[0]);    
            }
            else
            {
                return DefaultFloor();
            }
        }

        /// <summary>
        /// Only position and extents come from the caller, because the public floor carries nothing
        /// else. With no existing floor, a new one is added with a new GUID and the default height,
        /// grid offset and strip count. Otherwise the first existing floor is updated and keeps its
        /// EntityId, height, grid offset and strip count. Any result count other than one throws
        /// FactoryDataModelException.
        /// </summary>
        IFactoryFloor IFactoryAPI.UpdateFloor(object layout, IFactoryFloor sourceFloor)
        {
            NullCheckAndThrow(layout, "layout");
            NullCheckAndThrow(sourceFloor, "sourceFloor");

            var handler = GetModelHandler();
            // ConvertFloorToInternal also sets the autosize minimums from the caller's extents,
            // and those values are passed on in both branches below.
            var updatedFloor = new List<FactoryFloor>() { ConvertFloorToInternal(layout, sourceFloor) };

            // Get existing floors.
            var model = handler.GetFactoryModelFromCADLayout(layout, DomainType.Factory).GetLayoutModel();
            var existingFloors = model.FactoryFloorList;

            IList<FactoryFloor> resultFloors = null;

            // Verify existing floors is populated.
            if (existingFloors.Count == 0)
            {
                updatedFloor[0].EntityId = Guid.NewGuid().ToString();
                updatedFloor[0].Height = FloorDefault_Height;
                updatedFloor[0].GridFaceOffsetFactor = FloorDefault_GridFaceOffsetFactor;
                updatedFloor[0].StripCountOnEdge = FloorDefault_StripCountOnEdge;
                resultFloors = handler.AddFloors(layout, updatedFloor);
            }
            else
            {
                // Taking the existing floor's EntityId ties this update to that floor. The three
                // copied values stop the defaults from ConvertFloorToInternal from replacing what
                // the floor already stores.
                updatedFloor[0].EntityId = existingFloors[0].EntityId;
                updatedFloor[0].Height = existingFloors[0].Height;
                updatedFloor[0].GridFaceOffsetFactor = existingFloors[0].GridFaceOffsetFactor;
                updatedFloor[0].StripCountOnEdge = existingFloors[0].StripCountOnEdge;

                resultFloors = handler.UpdateFloors(layout, updatedFloor, existingFloors);
            }

            // Verify update results.
            if (resultFloors.Count != 1)
                throw new FactoryDataModelException("IFactoryAPI.UpdateFloor - layout does not contain floor data.");

            // Returns the floor as the handler reports it after the add or update.
            return ConvertFloorToExternal(resultFloors[0]);
        }

        /// <summary>
        /// Converts every layer in the layout's FactoryLayerList to its public form, in list order.
        /// </summary>
        ILayer[] IFactoryAPI.GetLayers(object layout)
        {
            NullCheckAndThrow(layout, "layout");

            var model = GetModelHandler().GetFactoryModelFromCADLayout(layout, DomainType.Factory).GetLayoutModel();
            return model.FactoryLayerList.Select(i => ConvertLayerToExternal(i)).ToArray();
        }

        /// <summary>
        /// Each public layer becomes a model layer tied to this layout through NativeLayoutObject.
        /// The handler's returned layers are converted back for the caller.
        /// </summary>
        ILayer[] IFactoryAPI.AddLayers(object layout, ILayer[] layers)
        {
            NullCheckAndThrow(layout, "layout");
            NullCheckAndThrow(layers, "layers");

            var handler = GetModelHandler();
            var layersForAdd = layers.Select(i => ConvertLayerToInternal(layout, i)).ToList();
            return handler.AddLayers(layout, layersForAdd).Select(i => ConvertLayerToExternal(i)).ToArray();
        }

        /// <summary>
        /// Sends the converted caller layers, together with the existing layers that share their
        /// names, to the handler's update, and returns the handler's result.
        /// </summary>
        ILayer[] IFactoryAPI.UpdateLayers(object layout, ILayer[] layers)
        {
            NullCheckAndThrow(layout, "layout");
            NullCheckAndThrow(layers, "layers");

            var handler = GetModelHandler();
            var sourceLayers = layers.Select(i => ConvertLayerToInternal(layout, i)).ToList();

            var model = handler.GetFactoryModelFromCADLayout(layout, DomainType.Factory).GetLayoutModel();
            var existingLayers = model.FactoryLayerList;

            // Drops every existing layer whose Name matches none of the caller's layers. Example:
            // existing A, B, C and caller layers B, D leave only B as the existing set for the
            // update.
            existingLayers.RemoveAll(i => { return sourceLayers.Exists(j => { return i.Name == j.Name; }) == false; });

            return handler.UpdateLayers(layout, sourceLayers, existingLayers).Select(i => ConvertLayerToExternal(i)).ToArray();
        }

        /// <summary>
        /// Builds model layers from the public ones, with name, color, visibility and color flag,
        /// and hands them to the handler for deletion.
        /// </summary>
        void IFactoryAPI.DeleteLayers(object layout, ILayer[] layers)
        {
            NullCheckAndThrow(layout, "layout");
            NullCheckAndThrow(layers, "layers");

            var handler = GetModelHandler();
            var layersForDelete = layers.Select(i => ConvertLayerToInternal(layout, i)).ToList();
            handler.DeleteLayers(layout, layersForDelete);
        }

        /// <summary>
        /// A null color maps to a null public color; otherwise the red, green and blue parts are
        /// copied one for one.
        /// </summary>
        private ILayerColor ConvertColorToExternal(WelmeRen.Core.Data.AssetService.Objects.FactoryLayerColor sourceColor)
        {
            var result = default(ILayerColor);
            if (sourceColor != null)
            {
                result = new WelmeRen.PublicAPI.Objects.v2.LayerColor()
                          {
                              Red = sourceColor.Red,
                              Green = sourceColor.Green,
                              Blue = sourceColor.Blue
                          };
            }
            return result;
        }

        /// <summary>
        /// Mirrors ConvertColorToExternal: null stays null, and otherwise a model color is built
        /// from the three channel values.
        /// </summary>
        private WelmeRen.Core.Data.AssetService.Objects.FactoryLayerColor ConvertColorToInternal(ILayerColor sourceColor)
        {
            var result = default(WelmeRen.Core.Data.AssetService.Objects.FactoryLayerColor);
            if (sourceColor != null)
            {
                result = new WelmeRen.Core.Data.AssetService.Objects.FactoryLayerColor(sourceColor.Red, sourceColor.Green, sourceColor.Blue);
            }
            return result;
        }

        /// <summary>
        /// Copies name, color, visibility and the apply-to-3D flag into a public layer. A null
        /// model layer throws ArgumentNullException.
        /// </summary>
        private ILayer ConvertLayerToExternal(FactoryLayerModel sourceLayer)
        {
            NullCheckAndThrow(sourceLayer, "sourceLayer");
            return new WelmeRen.PublicAPI.Objects.v2.Layer()
                      {
                          Name = sourceLayer.Name,
                          Color = ConvertColorToExternal(sourceLayer.LayerColor),
                          LayerOn = sourceLayer.LayerOn,
                          ApplyColorTo3DAssets = sourceLayer.ApplyColorTo3DAssets
                      };
        }

        /// <summary>
        /// The layout object is stored on the model layer so the handler knows which layout the
        /// layer belongs to.
        /// </summary>
        private FactoryLayerModel ConvertLayerToInternal(Object layout, ILayer sourceLayer)
        {
            NullCheckAndThrow(sourceLayer, "sourceLayer");
            var result = new FactoryLayerModel();
            result.Name = sourceLayer.Name;
            result.NativeLayoutObject = layout;
            result.LayerColor = ConvertColorToInternal(sourceLayer.Color);
            result.LayerOn = sourceLayer.LayerOn;
            result.ApplyColorTo3DAssets = sourceLayer.ApplyColorTo3DAssets;
            return result;
        }

        /// <summary>
        /// Builds a floor centred at the origin. With the 2540 mm extent, X and Y each run from
        /// -2540 to 2540.
        /// </summary>
        private IFactoryFloor DefaultFloor()
        {
            return new WelmeRen.PublicAPI.Objects.v2.FactoryFloor()
                      {
                          Position = new Point3D(0.0, 0.0, 0.0),
                          XPlus = FloorDefault_Extent,
                          XMinus = -FloorDefault_Extent,
                          YPlus = FloorDefault_Extent,
                          YMinus = -FloorDefault_Extent
                      };
        }

        /// <summary>
        /// Only position and the four extents are exposed; height, grid and autosize values stay
        /// internal.
        /// </summary>
        private IFactoryFloor ConvertFloorToExternal(FactoryFloor sourceFloor)
        {
            NullCheckAndThrow(sourceFloor, "sourceFloor");
            return new WelmeRen.PublicAPI.Objects.v2.FactoryFloor()
                      {
                          Position = sourceFloor.Position,
                          XPlus = sourceFloor.XPlus,
                          XMinus = sourceFloor.XMinus,
                          YPlus = sourceFloor.YPlus,
                          YMinus = sourceFloor.YMinus
                      };
        }

        /// <summary>
        /// The autosize minimums mirror the caller's extents: left from XMinus, right from XPlus,
        /// top from YPlus, bottom from YMinus. Example: XMinus -1000 gives AutosizeMinimalLeft
        /// -1000. The height, grid offset and strip count defaults may be replaced later by
        /// UpdateFloor.
        /// </summary>
        private FactoryFloor ConvertFloorToInternal(object layout, IFactoryFloor sourceFloor)
        {
            NullCheckAndThrow(sourceFloor, "sourceFloor");
            return new FactoryFloor
            {
                NativeLayoutObject = layout,
                Position = sourceFloor.Position,
                XPlus = sourceFloor.XPlus,
                XMinus = sourceFloor.XMinus,
                YPlus = sourceFloor.YPlus,
                YMinus = sourceFloor.YMinus,

                // additional floor properties
                Height = FloorDefault_Height,
                GridFaceOffsetFactor = FloorDefault_GridFaceOffsetFactor,
                StripCountOnEdge = FloorDefault_StripCountOnEdge,
                AutosizeMinimalLeft = sourceFloor.XMinus,
                AutosizeMinimalRight = sourceFloor.XPlus,
                AutosizeMinimalTop = sourceFloor.YPlus,
                AutosizeMinimalBottom = sourceFloor.YMinus
            };
        }

        /// <summary>
        /// Builds a public instance from a model instance. Recipe must be non-null, since AssetID
        /// and version are read from it. Key parameters are flattened into a name-to-value
        /// dictionary, where a repeated name keeps its last value, and non-key parameters are not
        /// exported. Every property group and every property in it is copied, with the data type
        /// mapped to the public enum.
        /// </summary>
        private IAssetInstance ConvertInstanceToExternal(FactoryAssetInstanceModel modelInstance)
        {
            NullCheckAndThrow(modelInstance, "modelInstance");

            var result = new WelmeRen.PublicAPI.Objects.v2.AssetInstance()
            {
                InstanceID = modelInstance.EntityId,
                InstanceName = modelInstance.InstanceName,
                AssetID = modelInstance.Recipe.AssetID,
                AssetVersionID = modelInstance.Recipe.Version,
                NativeObject = modelInstance.NativeObject,
                Parameters = new Dictionary<String, String>(),
                Position = modelInstance.Position,
                PropertyGroups = new IInstancePropertyGroup[] { },
                LayerName = modelInstance.LayerName
            };

            foreach (AssetKeyParameter parameter in modelInstance.KeyParameterList)
            {
                // The indexer assignment overwrites on a duplicate name instead of throwing as
                // Dictionary.Add would.
                result.Parameters[parameter.Name] = parameter.Value;
            }

            var propertyGroups = new List<IInstancePropertyGroup>();
            foreach (WelmeRen.Core.Data.FactoryDataModel.PropertyGroup propertyGroup in modelInstance.InstanceProperties.InstancePropertyGroups)
            {
                var clientPropertyGroup = new WelmeRen.PublicAPI.Objects.v2.InstancePropertyGroup();
                // Groups and properties are exposed by their invariant names, which
                // CopyInstanceData later uses to match them back.
                clientPropertyGroup.Name = propertyGroup.InvariantName;

                var properties = new List<IInstanceProperty>();
                foreach (WelmeRen.Core.Data.FactoryDataModel.Property property in propertyGroup.Properties)
                {
                    var clientInstanceProperty = new WelmeRen.PublicAPI.Objects.v2.InstanceProperty
                    {
                        Name = property.InvariantName,
                        Category = property.Category,
                        EditableByUser = property.ValueEditable,
                        Value = property.Value,
                        DataType = InternalPropDatatypeToPublicDatatype(property.DataType),
                        DisplayInCAD = property.DisplayInCAD
                    };
                    properties.Add(clientInstanceProperty);
                }
                clientPropertyGroup.Properties = properties.ToArray();

                propertyGroups.Add(clientPropertyGroup);
            }
            result.PropertyGroups = propertyGroups.ToArray();

            return result;
        }

        /// <summary>
        /// Starts from an empty property model and an empty key parameter list. CopyInstanceData
        /// then runs with isNewInstance true, so every caller parameter is appended instead of
        /// matched. A blank layer name becomes "0".
        /// </summary>
        private FactoryAssetInstanceModel ConvertInstanceToInternal(IAssetInstance eInstance)
        {
            NullCheckAndThrow(eInstance, "eInstance");

            FactoryAssetInstanceModel result = new FactoryAssetInstanceModel()
            {
                EntityId = eInstance.InstanceID,
                InstanceName = eInstance.InstanceName,
                NativeObject = eInstance.NativeObject,
                InstanceProperties = FactoryAssetInstancePropertyModel.Create(),
                Position = eInstance.Position,
                Recipe = new RecipeDefinition()
                {
                    AssetID = eInstance.AssetID,
                    Version = eInstance.AssetVersionID
                },
                KeyParameterList = new List<AssetKeyParameter>(),
                LayerName = string.IsNullOrWhiteSpace(eInstance.LayerName) ? "0" : eInstance.LayerName
            };
            // Also applies the caller's property groups. Custom and user-defined groups are
            // rebuilt from the input, so a property value that does not fit its data type throws
            // FormatException here.
            this.CopyInstanceData(eInstance, result, isNewInstance: true);
            
            return result;
        }

        /// <summary>
        /// Every v2 method that uses the handler gets it here. If the host has not been
        /// initialized, the call throws InvalidOperationException with the host-not-initialized
        /// resource message.
        /// </summary>
        private IFactoryModelUtility GetModelHandler()
        {
            var handler = FactoryHost.Host.FactoryDataModelHandler;
            if (handler == null)
            {
                throw new InvalidOperationException(Resource.FactoryHost_Not_Initialized);
            }
            return handler;
        }

        /// <summary>
        /// Pairs the arrays by position only. If the internal array is shorter than the external
        /// one, the index lookup throws. Extra internal entries are left untouched.
        /// </summary>
        private void CopyExternalData(IAssetInstance[] externalInstances, FactoryAssetInstanceModel[] internalInstances)
        {
            NullCheckAndThrow(externalInstances, "externalInstances");
            NullCheckAndThrow(internalInstances, "internalInstances");
            for (int i = 0; i < externalInstances.Length; i++)
            {
                IAssetInstance eInstance = externalInstances[i];
                FactoryAssetInstanceModel iInstance = internalInstances[i];
                
                this.CopyInstanceData(eInstance, iInstance);
            }
        }

        /// <summary>
        /// Copy properties from the public instance to an internal instance.
        /// </summary>
        /// <param name="eInstance">The external instance to copy from.</param>
        /// <param name="iInstance">The internal instance to copy to.</param>
        /// <param name="isNewInstance">A value indicating if the <paramref name="iInstance"/> is new.</param>
        private void CopyInstanceData(IAssetInstance eInstance, FactoryAssetInstanceModel iInstance, bool isNewInstance = false)
        {
            // Applies an external instance to a model instance in three steps. First it copies
            // position, layer and key parameters. Next it removes user-defined groups that the
            // caller no longer sends. Last it applies each of the caller's groups by its name's
            // rules.
            NullCheckAndThrow(eInstance, "eInstance");
            NullCheckAndThrow(iInstance, "iInstance");

            // Position is always taken from the caller. The layer name changes only when the
            // caller gives a non-blank one, so a blank name keeps the model's current layer.
            iInstance.Position = eInstance.Position;
            iInstance.LayerName = string.IsNullOrWhiteSpace(eInstance.LayerName) ? iInstance.LayerName : eInstance.LayerName;

            // copy parameters
            if (eInstance.Parameters != null)
            {
                foreach (var item in eInstance.Parameters)
                {
                    // A new instance gets every caller parameter appended. An existing instance
                    // only has the values of parameters it already holds updated. Example: model
                    // parameters Width and Height, caller Width and Depth: Width is updated and
                    // Depth is ignored.
                    if (isNewInstance)
                    {
                        iInstance.KeyParameterList.Add(new AssetKeyParameter()
                        {
                            Name = item.Key,
                            Value = item.Value
                        });
                    }
                    else
                    {
                        AssetKeyParameter keyParameter = iInstance.KeyParameterList.FirstOrDefault(p => p.Name == item.Key);
                        if (keyParameter != null)
                        {
                            keyParameter.Value = item.Value;
                        }
                    }
                }
            }

            // copy instance properties
            var toRemove = new List<PropertyGroup>();
            // Only groups whose names are not known group names can be removed here. Such a group
            // is dropped when no caller group has the same name.
            var groups = iInstance?.InstanceProperties?.InstancePropertyGroups;
            if (groups != null)
            {
                foreach (var item in groups)
                {
                    if (!InstancePropertiesConstants.IsKnownGroupName(item.InvariantName))
                    {
                        var group = eInstance.PropertyGroups.Where(pG => pG.Name == item.InvariantName);
                        if (!group.Any())
                        {
                            toRemove.Add(item);
                        }
                    }
                }
                // Removal happens in a second loop so the group collection is not changed while
                // the first loop is enumerating it.
                foreach (var item in toRemove)
                {
                    iInstance.InstanceProperties.InstancePropertyGroups.Remove(item);
                }
            }
            if (eInstance.PropertyGroups != null)
            {
                foreach (IInstancePropertyGroup eGroup in eInstance.PropertyGroups)
                {
                    // Looks up the model group with the caller group's name; null means the model
                    // has no such group yet.
                    PropertyGroup iGroup = iInstance.InstanceProperties.InstancePropertyGroups.FirstOrDefault(g => g.InvariantName == eGroup.Name);
                    // Known groups are never created here. When the model lacks a known group, the
                    // caller's group is ignored.
                    if (InstancePropertiesConstants.IsKnownGroupName(eGroup.Name))
                    {
                        if (iGroup != null)
                        {
                            // For AssetTag, value and DisplayInCAD are copied only onto properties
                            // the model already has; caller properties with other names are
                            // ignored.
                            if (iGroup.InvariantName == "AssetTag")
                            {
                                // get only: they may differ for value
                                foreach (IInstanceProperty eProp in eGroup.Properties)
                                {
                                    Property iProp = iGroup.Properties.FirstOrDefault(p => p.InvariantName == eProp.Name);
                                    if (iProp != null)
                                    {
                                        iProp.Value = eProp.Value;
                                        iProp.DisplayInCAD = eProp.DisplayInCAD;
                                    }
                                }
                            }
                            else if (iGroup.InvariantName == "Project" ||
                                    iGroup.InvariantName == "Summary" ||
                                    iGroup.InvariantName == "Descriptor")
                            {
                                // only visibility is updated
                                foreach (IInstanceProperty eProp in eGroup.Properties)
                                {
                                    // For Project, Summary and Descriptor, only DisplayInCAD
                                    // changes, and only for properties the model already has.
                                    Property iProp = iGroup.Properties.FirstOrDefault(p => p.InvariantName == eProp.Name);
                                    if (iProp != null)
                                    {
                                        iProp.DisplayInCAD = eProp.DisplayInCAD;
                                    }
                                }
                            }
                            else if (iGroup.InvariantName == "Process")
                            {
                                // read-only
                            }
                            else if (iGroup.InvariantName == "Custom")
                            {
                                // remove all properties
                                iGroup.Properties.Clear();

                                // rebuild properties
                                foreach (IInstanceProperty eProp in eGroup.Properties)
                                {
                                    // Each property is converted with the culture and data type
                                    // check. A FormatException here leaves the cleared group
                                    // holding only the properties converted before the failing
                                    // one.
                                    Property iProp = ConvertExternalPropertyToInternalProperty(eProp);
                                    iGroup.AddProperty(iProp);
                                }
                            }
                        }
                    }
                    else
                    {
                        // non-known property group, could be user defined
                        if (iGroup == null)
                        {
                            // add group
                            iGroup = new PropertyGroup
                            {
                                InvariantName = eGroup.Name,
                                PropertySetEditable = true,
                                Properties = new System.Collections.ObjectModel.Collection<Property>()
                            };
                            // A user-defined group the model lacks is created with an editable
                            // property set and then filled below.
                            iInstance.InstanceProperties.InstancePropertyGroups.Add(iGroup);
                        }
                        else
                        {
                            // An existing user-defined group is emptied, so the caller's list
                            // replaces it completely, including removing properties the caller
                            // left out.
                            iGroup.Properties.Clear();
                        }

                        // rebuild properties
                        foreach (IInstanceProperty eProp in eGroup.Properties)
                        {
                            // Uses the same conversion as the Custom group, so type mismatches
                            // throw FormatException here as well.
                            Property iProp = ConvertExternalPropertyToInternalProperty(eProp);
                            iGroup.AddProperty(iProp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes the caller's value to its invariant culture form for the mapped data type;
        /// Unspecified is treated as Number. A null result means the value does not fit the type,
        /// and a FormatException is thrown naming the property, the type and the value.
        /// </summary>
        private Property ConvertExternalPropertyToInternalProperty(IInstanceProperty eProp)
        {
            NullCheckAndThrow(eProp, "eProp");
            var cultureInvariantValue = Property.ConvertToInvariantCultureRepresentation(
                expressionValue: eProp.Value, 
                type: this.PublicPropDatatypeToInternalDatatype(eProp.DataType));
            if (cultureInvariantValue == null)
            {
                throw new System.FormatException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resource.Factory_Instance_PropertyValue_DoesNotMatchDatatype, 
                        eProp.Name, 
                        eProp.DataType, 
                        eProp.Value));
            }

            // The data type is mapped again for the stored property, so the stored type matches
            // the one used for the conversion above.
            var prop = new Property()
            {
                Category = eProp.Category,
                DataType = PublicPropDatatypeToInternalDatatype(eProp.DataType),
                DisplayInCAD = eProp.DisplayInCAD,
                InvariantName = eProp.Name,
                Value = cultureInvariantValue,
                ValueEditable = eProp.EditableByUser
            };

            // custom properties with boolean data type are represented like 
            // dropdown with fixed values: 0 or 1
            if (prop.DataType == WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Boolean)
            {
                prop.ValueCollection = new System.Collections.ObjectModel.Collection<string>() { "0", "1" };
            }

            return prop;
        }

        /// <summary>
        /// Collects native objects in input order, which CopyExternalData's index pairing depends
        /// on. The first instance without a NativeObject throws ArgumentException.
        /// </summary>
        private List<object> GetNativeObjects(IAssetInstance[] instances)
        {
            NullCheckAndThrow(instances, "instances");

            var nativeObjects = new List<object>();
            foreach (var instance in instances)
            {
                if (instance.NativeObject == null)
                    throw new ArgumentException("instance.NativeObject is null");
                nativeObjects.Add(instance.NativeObject);
            }
            return nativeObjects;
        }

        /// <summary>
        /// Throws ArgumentNullException carrying the given parameter name; any non-null value
        /// passes.
        /// </summary>
        private void NullCheckAndThrow(object obj, string name)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        #region IFactoryAPI Members

        /// <summary>
        /// Older interface version. Each instance exports only its ID, name and native object, plus
        /// the properties of its Custom group. No asset ID, position, parameters or layer are
        /// exported. The handler is checked here directly, with the same exception as
        /// GetModelHandler.
        /// </summary>
        WelmeRen.PublicAPI.Currency.IAssetInstance[] WelmeRen.PublicAPI.Currency.IFactoryAPI.GetAssetInstancesFromLayout(object cadDocument)
        {
            var handler = FactoryHost.Host.FactoryDataModelHandler;
            if (handler == null)
            {
                throw new InvalidOperationException(Resource.FactoryHost_Not_Initialized);
            }

            //get the internal asset instances
            var model = handler.GetFactoryModelFromCADLayout(cadDocument, DomainType.Factory).GetLayoutModel();
            var modelInstances = model.AssetInstanceList;

            //we will return an array of the external asset instances
            List<WelmeRen.PublicAPI.Currency.IAssetInstance> externalInstances = new List<WelmeRen.PublicAPI.Currency.IAssetInstance>();

            //for each internal asset instance, create the matching external one and add to array
            foreach (FactoryAssetInstanceModel modelInstance in modelInstances)
            {
                // AssetInstance here is the older public type, not the v2 object built by
                // ConvertInstanceToExternal.
                AssetInstance eInstance = new AssetInstance()
                {
                    InstanceID = modelInstance.EntityId,
                    InstanceName = modelInstance.InstanceName,
                    NativeObject = modelInstance.NativeObject
                };

                FactoryAssetInstancePropertyModel customPropsList = modelInstance.InstanceProperties;

                // If the model has no property data, InstanceProperties is left unset. If it has
                // data but no Custom group, an empty array is set.
                if (customPropsList != null)
                {
                    WelmeRen.Core.Data.FactoryDataModel.PropertyGroup propertiesGroup =
                        customPropsList.InstancePropertyGroups.FirstOrDefault(pg => pg.InvariantName == "Custom");
                    List<WelmeRen.PublicAPI.Currency.IInstanceProperty> clientInstProperties = new List<WelmeRen.PublicAPI.Currency.IInstanceProperty>();

                    if (propertiesGroup != null)
                    {
                        foreach (Property prop in propertiesGroup.Properties)
                        {
                            AssetInstanceProperty newclientInstProp = new AssetInstanceProperty()
                                                                          {
                                                                              Name = prop.InvariantName,
                                                                              Category = prop.Category,
                                                                              Value = prop.Value
                                                                          };

                            // Properties whose type is not one of the four mapped types throw
                            // ArgumentOutOfRangeException and abort the whole listing.
                            newclientInstProp.DataType = InternalPropDatatypeToPublicDatatype(prop.DataType);
                            clientInstProperties.Add(newclientInstProp);
                        }
                    }

                    eInstance.InstanceProperties = clientInstProperties.ToArray();
                }
                externalInstances.Add(eInstance);
            }

            return externalInstances.ToArray();
        }

        /// <summary>
        /// Maps the four internal property types one for one. Any other value throws
        /// ArgumentOutOfRangeException, so a public result never contains Unspecified.
        /// </summary>
        private PropertyDataType InternalPropDatatypeToPublicDatatype(WelmeRen.Core.Data.FactoryDataModel.PropertyDataType value)
        {
            switch (value)
            {
                case WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Number:
                    return PropertyDataType.Number;
                case WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Date:
                    return PropertyDataType.Date;
                case WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.String:
                    return PropertyDataType.String;
                case WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Boolean:
                    return PropertyDataType.Boolean;
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Maps public types to internal ones. Unspecified and Number both map to Number, and an
        /// undefined enum value, such as a cast integer, throws ArgumentOutOfRangeException.
        /// </summary>
        private WelmeRen.Core.Data.FactoryDataModel.PropertyDataType PublicPropDatatypeToInternalDatatype(PropertyDataType value)
        {
            switch (value)
            {
                // An unspecified public type is treated as Number.
                case PropertyDataType.Unspecified:
                case PropertyDataType.Number:
                    return WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Number;
                case PropertyDataType.Date:
                    return WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Date;
                case PropertyDataType.String:
                    return WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.String;
                case PropertyDataType.Boolean:
                    return WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Boolean;
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Creates or updates one property in the Custom group of the instance found through its
        /// native object. Checks run in order: host handler, instance, native object, then a
        /// non-blank property name. The value is normalized to invariant culture before the model
        /// is read, so a mismatched value throws FormatException and nothing is changed.
        /// </summary>
        WelmeRen.PublicAPI.Currency.IInstanceProperty WelmeRen.PublicAPI.Currency.IFactoryAPI.SetInstanceProperty(WelmeRen.PublicAPI.Currency.IAssetInstance assetInstance, string propertyName, object propertyValue, string category, PropertyDataType datatype, bool? editableByUser)
        {
            var handler = FactoryHost.Host.FactoryDataModelHandler;
            if (handler == null)
            {
                throw new InvalidOperationException(Resource.FactoryHost_Not_Initialized);
            }
            if (assetInstance == null)
            {
                throw new ArgumentNullException("assetInstance");
            }
            if (assetInstance.NativeObject == null)
            {
                throw new ArgumentException(String.Empty, "assetInstance");
            }
            if (String.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            // Convert from a presentation culture to invariant culture.
            var cultureInvariantValue = Property.ConvertToInvariantCultureRepresentation(
                propertyValue.ToString(),
                this.PublicPropDatatypeToInternalDatatype(datatype));
            if (cultureInvariantValue == null)
            {
                throw new System.FormatException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resource.Factory_Instance_PropertyValue_DoesNotMatchDatatype,
                        propertyName,
                        datatype,
                        propertyValue.ToString()));
            }

            // The model is read fresh from the handler for the instance's native object; the
            // caller's instance object is used only for that lookup.
            var model = handler.GetAssetInstanceModel(assetInstance.NativeObject);
            var customGroup = model.InstanceProperties.CustomPropertiesGroup(true);
            var prop = customGroup.GetProperty(propertyName);
            if (prop == null)
            {
                // New property defaults: a null category becomes empty, a null editable flag
                // becomes true, and Unspecified becomes Number. Example: ("Speed", 5, null,
                // Unspecified, null) creates a Number property "Speed" with empty category that
                // users can edit.
                prop = new Property()
                {
                    InvariantName = propertyName,
                    Value = cultureInvariantValue,
                    DataType = this.PublicPropDatatypeToInternalDatatype(datatype),
                    Category = category ?? string.Empty,
                    ValueEditable = editableByUser ?? true
                };
                // Boolean properties get the "0" and "1" value list before the handler stores
                // them.
                SetBooleanValueCollection(prop);
                handler.AddAssetInstanceProperty(assetInstance.NativeObject, "Custom", prop);
            }
            else
            {
                // The value is always replaced. Category, data type and the editable flag change
                // only when the caller supplies them.
                prop.Value = cultureInvariantValue;
                if (category != null)
                {
                    prop.Category = category;
                }
                // An Unspecified data type leaves the existing type unchanged, unlike a new
                // property, where it becomes Number.
                if (datatype != PropertyDataType.Unspecified)
                {
                    prop.DataType = this.PublicPropDatatypeToInternalDatatype(datatype);
                }
                if (editableByUser != null)
                {
                    prop.ValueEditable = editableByUser.Value;
                }
                SetBooleanValueCollection(prop);
                // The property is written back through the handler under the Custom group.
                handler.UpdateAssetInstanceProperty(assetInstance.NativeObject, "Custom", prop);
            }

            // The model is read again after the write, so the returned property shows what the
            // handler stored rather than the locally edited object.
            var modelAfter = handler.GetAssetInstanceModel(assetInstance.NativeObject);
            var customGroupAfter = modelAfter.InstanceProperties.CustomPropertiesGroup(true);
            var propAfter = customGroupAfter.GetProperty(propertyName);
            return new AssetInstanceProperty()
            {
                Name = propAfter.InvariantName,
                Category = propAfter.Category,
                Value = propAfter.Value,
                EditableByUser = propAfter.ValueEditable,
                DataType = InternalPropDatatypeToPublicDatatype(propAfter.DataType)
            };
        }

        /// <summary>
        /// Resets the value list of a Boolean property to exactly "0" and "1". Other types are left
        /// alone, so a property changed away from Boolean keeps its old list.
        /// </summary>
        private void SetBooleanValueCollection(Property prop)
        {
            if (prop.DataType == WelmeRen.Core.Data.FactoryDataModel.PropertyDataType.Boolean)
            {
                prop.ValueCollection.Clear();
                prop.ValueCollection.Add("0");
                prop.ValueCollection.Add("1");
            }
        }

        /// <summary>
        /// Runs the same checks as SetInstanceProperty, then returns the handler's result for
        /// removing the named property from the Custom group.
        /// </summary>
        bool WelmeRen.PublicAPI.Currency.IFactoryAPI.DeleteInstanceProperty(WelmeRen.PublicAPI.Currency.IAssetInstance assetInstance, string propertyName)
        {
            var handler = FactoryHost.Host.FactoryDataModelHandler;
            if (handler == null)
            {
                throw new InvalidOperationException(Resource.FactoryHost_Not_Initialized);
            }
            if (assetInstance == null)
            {
                throw new ArgumentNullException("assetInstance");
            }
            if (assetInstance.NativeObject == null)
            {
                throw new ArgumentException(String.Empty, "assetInstance");
            }
            if (String.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            return handler.DeleteAssetInstanceProperty(assetInstance.NativeObject, "Custom", propertyName);
        }

        /// <summary>
        /// Returns false for null inputs, a missing CAD data container or a missing target model.
        /// Validation errors throw InvalidOperationException carrying the collected messages. Asset
        /// validation and download run first, then layout validation, which fills in defaults that
        /// the conversion below relies on. With any validation error, conversion never runs.
        /// </summary>
        bool IFactoryFDSAPI.UpdateLayout(IFDSLayout interfaceLayout, object cadDocument)
        {
            // Validate FDS layout and download assets.
            if (interfaceLayout == null || cadDocument == null)
            {
                return false;
            }

            // The returned string joins one message per problem, each ending in a newline; an
            // empty string means no problem was found.
            var error = ValidateAssetIdsAndDownloadAssets(interfaceLayout);
            if (error.Length > 0)
            {
                throw new InvalidOperationException(error);
            }

            // Fills null instance IDs, layer names and lists in the caller's layout, besides
            // checking it.
            error = ValidateInterfaceLayout(interfaceLayout);
            if (error.Length > 0)
            {
                throw new InvalidOperationException(error);
            }

            // Convert input to model types.
            var nativeLayout = FactoryHost.Host.FactoryDocumentHandler.GetCADDataContainer(cadDocument);
            if (nativeLayout == null)
            {
                return false;
            }

            var targetModel = FactoryHost.Host.FactoryDataModelHandler.GetFactoryModelFromCADLayout(nativeLayout, DomainType.Factory);
            if (targetModel == null)
            {
                return false;
            }
            // Ties the target layout model to the container fetched above before the conversion
            // reads that model's layer list.
            targetModel.GetLayoutModel().NativeObject = nativeLayout;

            // The source model is a separate model holding only the caller's instances and the
            // layers the target lacks.
            var sourceModel = this.ConvertFDSLayoutModelToFactoryModel(interfaceLayout, targetModel);
            if (sourceModel == null)
            {
                return false;
            }

            // Entities move from the in-memory source model into the CAD container, using the
            // in-memory handlers to read and the current host's handlers to write. No close action
            // runs for the source.
            var syncManager = new SyncManager();
            syncManager.SyncEntities(
                sourceDocument: sourceModel.GetLayoutModel(),
                sourceHandlerRegistry: EntityHandlerRegistry.InMemoryHandlerRegistry,
                targetDocument: nativeLayout,
                targetHandlerRegistry: EntityHandlerRegistry.CurrentHostHandlerRegistry,
                closeSourceDocumentAction: null);
            return true;
        }

        /// <summary>
        /// Returns null for a null document. Otherwise the Factory-domain layout model of the
        /// document is converted to the FDS form.
        /// </summary>
        IFDSLayout IFactoryFDSAPI.GetLayoutModel(object cadDocument)
        {
            if (cadDocument == null)
            {
                return null;
            }
            var factoryModel = FactoryHost.Host.FactoryDataModelHandler.GetFactoryModelFromCADLayout(cadDocument, DomainType.Factory);
            var factoryLayoutModel = factoryModel.GetLayoutModel();
            return this.ConvertFactoryLayoutModelToFDSLayoutModel(factoryLayoutModel);
        }
        
        #endregion IFactoryAPI Members

        #region FDS API

        // Download AssetService.Objects.Family from server.
        private void DownloadServerAssets(List<Family> families)
        {
            // Keeps only server families; other family types in the list are not downloaded.
            var serverFamilyList = from n in families
                                   where n is ServerFamily
                                   select (ServerFamily)n;
            DownloadServerAssets(serverFamilyList);
        }

        /// <summary>
        /// Starts the asynchronous download and then waits for it, so callers continue only after
        /// it has finished. A null or empty list returns at once.
        /// </summary>
        private void DownloadServerAssets(IEnumerable<ServerFamily> assetsToDownload)
        {
            if (assetsToDownload == null || !assetsToDownload.Any())
                return;

            var downloader = new FamiliesDownloader(assetsToDownload,true);
            downloader.DownloadAsync();
            downloader.WaitDownloadAsyncComplete();
        }

        //Provide asset by ID from Asset Service
        private string ValidateAssetIdsAndDownloadAssets(IFDSLayout interfaceLayout)
        {
            // Collects one error line per problem while gathering live assets that need
            // downloading. A live asset is queued when it is neither Ready nor Updated, or when it
            // is Updated and its version equals the instance's AssetVersion. After the download,
            // each queued family whose LiveState is not Ready adds a download failure line.
            var errorString = "";
            var listToDownload = new List<Family>();

            //Verify the asset id belongs to Asset Service
            foreach (var assetInstance in interfaceLayout.AssetInstanceList)
            {
                Guid assetIDguid;

                // A null AssetID is reported and the instance is skipped, so no asset search is
                // made for it.
                if (assetInstance.AssetID == null)
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_Null_AssetD + "\n";
                    continue;
                }
                if (!Guid.TryParse(assetInstance.AssetID, out assetIDguid))
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_Invalid_AssetID + "\n";
                }

                //use FactoryCore asset data here otherwise FactoryHost.Host.FactoryAssetDataService returns null
                var currAsset = FactoryCore.AssetDataService.SearchResult(assetIDguid);
                // An asset unknown to the asset service is reported, and the instance is not
                // considered for download.
                if (currAsset == null)
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_No_Matched_Asset + "\n";
                    continue;
                }

                // Only live families can be queued; other family types are never downloaded here.
                if (currAsset.FamilyType == FamilyType.Live)
                {//check if live, check state/version and re-download
                    if (currAsset.LiveState != LiveState.Ready &&
                        currAsset.LiveState != LiveState.Updated)
                    {
                        // Several instances of one asset queue its family once, matched by family
                        // Id.
                        if (listToDownload.Where(f => f.Id == assetIDguid).Count() == 0)
                        {//asset not yet in updating list, retrieve it
                            listToDownload.Add(currAsset);
                        }
                    }
                    else
                    {
                        // Example: a live family in state Updated at version 3, used by an
                        // instance with AssetVersion 3, is queued. The same family with the
                        // instance at version 2 is not queued.
                        if (currAsset.Version == assetInstance.AssetVersion && currAsset.LiveState == LiveState.Updated &&
                        listToDownload.Where(f => f.Id == assetIDguid).Count() == 0)
                        {
                            listToDownload.Add(currAsset);
                        }
                    }
                }
            }

            //Download assets from Asset Service
            if (listToDownload.Any())
                DownloadServerAssets(listToDownload);

            // Reads LiveState on the same family objects after the download; a queued family that
            // is still not Ready is reported by its Id.
            foreach (var family in listToDownload)
            {
                if (family.LiveState != LiveState.Ready)
                {
                    errorString = errorString + Resource.Factory_Asset_Downloading_Failed + family.Id +  "\n";
                }
            }

            return errorString;
        }

        /// <summary>
        /// Checks each FDS instance and fills in defaults on the caller's objects as it goes. Null
        /// instance lists become empty, a null InstanceID gets a new GUID, and a null layer becomes
        /// "0". It checks instance ID uniqueness and format, asset ID presence and format, asset
        /// availability, property data types and duplicates, and parameter names against the
        /// asset's family.
        /// </summary>
        private string ValidateInterfaceLayout(IFDSLayout interfaceLayout)
        {
            var errorString = "";

            if (interfaceLayout.AssetInstanceList == null)
                interfaceLayout.AssetInstanceList = new IFDSAssetInstance[0];

            foreach (IFDSAssetInstance assetInstance in interfaceLayout.AssetInstanceList)
            {
                // The generated GUID is set before the duplicate check, so an instance that
                // arrived without an ID is compared by its new ID.
                if (assetInstance.InstanceID == null)
                    assetInstance.InstanceID = Guid.NewGuid().ToString();

                // Every instance sharing an ID reports it. Example: IDs A, A, B give two duplicate
                // lines for A.
                if (interfaceLayout.AssetInstanceList.Where(assetInst => assetInst.InstanceID == assetInstance.InstanceID).Count() > 1)
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_Duplicated_InstanceID + "\n";
                }

                Guid internalInstanceID;
                if (!Guid.TryParse(assetInstance.InstanceID, out internalInstanceID))
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_Invalid_InstanceID + "\n";
                }

                Guid internalAssetID;
                if (assetInstance.AssetID == null)
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_Null_AssetD + "\n";
                    // Skipping here also skips the layer and list defaults for this instance. Its
                    // error makes UpdateLayout throw, so the conversion never reads those unset
                    // fields.
                    continue;
                }

                if (!Guid.TryParse(assetInstance.AssetID, out internalAssetID))
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_Invalid_AssetID + "\n";
                }

                var memoryAssetFamily = FactoryCore.AssetDataService.SearchResult(internalAssetID);
                // Reports assets that are unknown, or live but neither Ready nor Updated.
                if (memoryAssetFamily == null ||
                    ((memoryAssetFamily.FamilyType == FamilyType.Live) &&
                     memoryAssetFamily.LiveState != LiveState.Ready &&
                     memoryAssetFamily.LiveState != LiveState.Updated))
                {
                    errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Asset_No_Matched_Asset + "\n";
                }

                // Instances without a layer name are put on layer "0".
                if (assetInstance.LayerName == null)
                
                    assetInstance.LayerName = "0";
                

                if (assetInstance.InstancePropertyList == null)
                    assetInstance.InstancePropertyList = new IFDSInstanceProperty[0];

                foreach (IFDSInstanceProperty instProp in assetInstance.InstancePropertyList)
                {
                    // Rejects data type values not defined in the public enum. Unspecified is
                    // defined, so it passes and later maps to Number.
                    if (!Enum.IsDefined(typeof(PropertyDataType), instProp.DataType))
                    {
                        errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Invalid_Instance_Property_DataType + instProp.Name + "\n";

                    }
                    // Each occurrence of a repeated property name adds its own line, so two
                    // properties named "Cost" give two lines.
                    if (assetInstance.InstancePropertyList.Where(assetInstProp => assetInstProp.Name == instProp.Name).Count() > 1)
                    {
                        errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Instance_Property_Duplcated_Name + instProp.Name + "\n";
                    }
                }

                if (assetInstance.ParameterList == null)
                    assetInstance.ParameterList = new IFDSAssetParameter[0];

                foreach (IFDSAssetParameter keyPara in assetInstance.ParameterList)
                {
                    // Each given parameter name must match exactly one family parameter; no match,
                    // or several matches, is reported.
                    if (memoryAssetFamily.FamilyParameters.Where(
                        familyKeyParam => familyKeyParam.ParameterName == keyPara.Name).Count() != 1)
                    {
                        errorString = errorString + Resource.Factory_Asset_Instance_Start + assetInstance.InstanceID + Resource.Factory_Invalid_Parameter_Name + keyPara.Name + "\n";
                    }
                }
            }
            return errorString;
        }

        /// <summary>
        /// Builds a separate factory model with one layout domain from the validated FDS layout.
        /// Every FDS instance becomes a model instance with its recipe, layer, position, parameters
        /// and Custom properties. A new layer model is created for each instance whose layer name
        /// is missing from the target layout. Null inputs return null.
        /// </summary>
        private FactoryModel ConvertFDSLayoutModelToFactoryModel(IFDSLayout interfaceLayout, FactoryModel targetModel)
        {
            if(interfaceLayout == null)
            {
                return null;
            }

            if(targetModel == null)
            {
                return null;
            }

            var extractedModel = new FactoryModel()
            {
                Domains = new List<FactoryDomain>()
            };

            var extractedLayoutModel = new FactoryLayoutModel()
            {
                AssetInstanceList = new List<FactoryAssetInstanceModel>(),
                LayoutFilePath = interfaceLayout.LayoutFilePath,
                SublayoutInstanceList = new List<FactorySublayoutInstanceModel>(),
                DWGUnderlayInstanceList = new List<DWGUnderlayEntity>(),
                PointCloudInstanceList = new List<PointCloudEntity>()
            };

            // Holds only layers the target lacks. These become the source model's whole layer
            // list, so existing target layers are not sent to the sync.
            var newLayerModels = new HashSet<FactoryLayerModel>();
            
            foreach (IFDSAssetInstance fdsAssetInstance in interfaceLayout.AssetInstanceList)
            {
                //make Recipe
                RecipeDefinition currRecipe = new RecipeDefinition()
                {
                    AssetID = fdsAssetInstance.AssetID,
                    Version = fdsAssetInstance.AssetVersion
                };

                // The layer name is looked up in the target layout's layer list. A miss creates a
                // switched-on layer with a default color, whose NativeObject is the layer name
                // string.
                if (targetModel.GetLayoutModel().FactoryLayerList.Find(layer => layer.LayerName == fdsAssetInstance.LayerName) == null)
                {
                    var newLayerModel = new FactoryLayerModel()
                        {
                            LayerName = fdsAssetInstance.LayerName,
                            LayerOn = true,
                            LayerColor = new Core.Data.AssetService.Objects.FactoryLayerColor()
                        };

                    newLayerModel.NativeObject = fdsAssetInstance.LayerName;

                    newLayerModels.Add(newLayerModel);
                }
                    
                // Starts with empty parameter lists and an empty property model; VariantID is set
                // to an empty string.
                var currModelInstance = new FactoryAssetInstanceModel()
                {
                    EntityId = fdsAssetInstance.InstanceID,
                    Recipe = currRecipe,
                    LayerName = fdsAssetInstance.LayerName,
                    Position = fdsAssetInstance.Position,
                    KeyParameterList = new List<AssetKeyParameter>(),
                    NonKeyParameterList = new List<AssetKeyParameter>(),
                    InstanceProperties = FactoryAssetInstancePropertyModel.Create(),
                    VariantID = ""
                };

                //Check parameters, if empty, go to Asset DB
                var currFamily = FactoryCore.AssetDataService.SearchResult(new Guid(fdsAssetInstance.AssetID));
                //if asset is still empty (damaged db or wrong id passed) then leave it as is, parameters will probably
                //be resolved later on revit host, if not then error. not our problem now.
                if (currFamily != null)
                {
                    // Given parameters must each match exactly one family parameter, otherwise
                    // InvalidOperationException is thrown. Their data type comes from the family's
                    // parameter type, and their units type is copied. With no parameters given,
                    // every family parameter is copied with the family's value and sorted into key
                    // and non-key lists by IsKey.
                    if (fdsAssetInstance.ParameterList.Count() != 0)
                    {
                        foreach (IFDSAssetParameter keyP in fdsAssetInstance.ParameterList)
                        {
                            var keyPara = new AssetKeyParameter()
                            {
                                Name = keyP.Name,
                                Value = keyP.Value
                            };

                            var familyKeyParam = currFamily.FamilyParameters.Where(
                                familyKeyParem => familyKeyParem.ParameterName == keyP.Name);
                            if (familyKeyParam.Count() != 1)
                            {
                                throw new InvalidOperationException(Resource.Factory_Parameter_Multiple_Matches);
                            }
                            var potentialMatchKeyPara = familyKeyParam.First();

                            keyPara.UnitsType = potentialMatchKeyPara.ParameterUnitsType;

                            // Type mapping: "Boolean" gives Boolean, "Text" gives String, and any
                            // other parameter type string gives Number.
                            if (potentialMatchKeyPara.ParameterType == "Boolean")
                            {
                                keyPara.Type = Core.Data.FactoryDataModel.PropertyDataType.Boolean;
                            }
                            else if (potentialMatchKeyPara.ParameterType == "Text")
                            {
                                keyPara.Type = Core.Data.FactoryDataModel.PropertyDataType.String;
                            }
                            else
                            {
                                keyPara.Type = Core.Data.FactoryDataModel.PropertyDataType.Number;
                            }
                            
                            currModelInstance.KeyParameterList.Add(keyPara);
                        }
                    }
                    else
                    {
                        // The family's current values serve as the instance's parameter values
                        // when the caller supplies none.
                        foreach (var paramFromFamily in currFamily.FamilyParameters)
                        {
                            var currNewKeyParam = new AssetKeyParameter
                            {
                                Name = paramFromFamily.ParameterName,
                                Value = paramFromFamily.ParameterValue
                            };
                            if (paramFromFamily.IsKey)
                            {
                                currModelInstance.KeyParameterList.Add(currNewKeyParam);
                            }
                            else
                            {
                                currModelInstance.NonKeyParameterList.Add(currNewKeyParam);
                            }
                        }
                    }
                }

                // Every FDS property lands in the instance's Custom group, which is created on
                // first use as an editable set.
                foreach (IFDSInstanceProperty instProp in fdsAssetInstance.InstancePropertyList)
                {
                    var cPropGroup = currModelInstance.InstanceProperties.InstancePropertyGroups.FirstOrDefault(g => g.InvariantName == "Custom");
                    if (cPropGroup == null)
                    {
                        currModelInstance.InstanceProperties.InstancePropertyGroups.Add(
                            new WelmeRen.Core.Data.FactoryDataModel.PropertyGroup()
                            {
                                InvariantName = "Custom",
                                PropertySetEditable = true
                            });
                        // The group is looked up again after Add to get the group object as held
                        // in the collection.
                        cPropGroup = currModelInstance.InstanceProperties.InstancePropertyGroups.FirstOrDefault(g => g.InvariantName == "Custom");
                    }

                    // A property already in the group with the same name is updated instead of
                    // added twice.
                    var existingProperty = cPropGroup.Properties.FirstOrDefault(p => p.InvariantName == instProp.Name);

                    // A null category becomes an empty string, and the value is stored as given,
                    // without culture conversion.
                    var currProperty = new WelmeRen.Core.Data.FactoryDataModel.Property()
                        {
                            InvariantName = instProp.Name,
                            DataType = PublicPropDatatypeToInternalDatatype(instProp.DataType),
                            Value = instProp.Value,
                            ValueEditable = instProp.EditableByUser,
                            Category = instProp.Category == null ? String.Empty : instProp.Category,
                            ValueCollection = new System.Collections.ObjectModel.Collection<string>(),
                            DisplayInCAD = instProp.DisplayInCAD
                        };

                    // Boolean properties get the "0" and "1" value list, matching the other
                    // conversion paths.
                    if (instProp.DataType == PropertyDataType.Boolean)
                    {
                        currProperty.ValueCollection.Add("0");
                        currProperty.ValueCollection.Add("1");
                    }

                    if (existingProperty == null)
                    {
                        cPropGroup.AddProperty(currProperty);
                    }
                    else
                    {
                        // The existing property is overwritten only when it differs from the new
                        // one.
                        if (!existingProperty.Equals(currProperty))
                        {
                            existingProperty.CopyFrom(currProperty, false);
                        }
                    }
                }
                extractedLayoutModel.AssetInstanceList.Add(currModelInstance);
            }

            // The source model's layer list holds only the new layer models collected above.
            extractedLayoutModel.FactoryLayerList = newLayerModels.ToList();

            extractedModel.Domains.Add(extractedLayoutModel);

            return extractedModel;
        }

        /// <summary>
        /// Converts a factory layout model to the FDS form. Parameters come from the instance's key
        /// parameters or, when it has none, from the family's key parameters with their family
        /// values. Properties come from the Custom group only, and the native CAD object is passed
        /// through. A null model returns null.
        /// </summary>
        private IFDSLayout ConvertFactoryLayoutModelToFDSLayoutModel(FactoryLayoutModel factoryLayoutModel)
        {
            if (factoryLayoutModel == null)
            {
                return null;
            }

            var interfaceLayout = new FDSLayout();
            var fdsAssetInstances = new List<FDSAssetInstance>();

            foreach (FactoryAssetInstanceModel factoryAssetInst in factoryLayoutModel.AssetInstanceList)
            {
                var assetParameters = new List<FDSAssetParameter>();

                // When the instance has no key parameters, Recipe.AssetID must parse as a GUID, or
                // the Guid constructor throws FormatException.
                if (factoryAssetInst.KeyParameterList.Count() != 0)
                {
                    foreach (var keyP in factoryAssetInst.KeyParameterList)
                    {
                        var parMember = new FDSAssetParameter()
                        {
                            Name = keyP.Name,
                            Value = keyP.Value
                        };
                        assetParameters.Add(parMember);
                    }
                }
                else
                {
                    var family = FactoryCore.AssetDataService.SearchResult(new Guid(factoryAssetInst.Recipe.AssetID));
                    if (family != null)
                    {
                        foreach (var keyP in family.FamilyParameters)
                        {
                            // Only key parameters of the family are exported; non-key ones are
                            // skipped.
                            if (!keyP.IsKey)
                            {
                                continue;
                            }

                            var currKeyParam = new FDSAssetParameter
                            {
                                Name = keyP.ParameterName,
                                Value = keyP.ParameterValue
                            };
                            assetParameters.Add(currKeyParam);
                        }
                    }
                }
                var instanceProperties = new List<FDSAssetInstanceProperty>();

                // Instances without a Custom group export an empty property list.
                var customGroup = factoryAssetInst.InstanceProperties.InstancePropertyGroups.FirstOrDefault(g => g.InvariantName == "Custom");
                if (customGroup != null)
                {
                    foreach (var instProp in customGroup.Properties)
                    {
                        var currInstanceProperty = new FDSAssetInstanceProperty()
                        {
                            Name = instProp.InvariantName,
                            DataType = InternalPropDatatypeToPublicDatatype(instProp.DataType),
                            Value = instProp.Value,
                            Category = instProp.Category,
                            EditableByUser = instProp.ValueEditable,
                            DisplayInCAD = instProp.DisplayInCAD
                        };
                        instanceProperties.Add(currInstanceProperty);
                    }
                }

                // Layer, position and version are passed through unchanged, so a later
                // UpdateLayout with this object keeps the same values.
                var fdsAssetInstance = new FDSAssetInstance()
                    {
                        InstanceID = factoryAssetInst.EntityId,
                        AssetID = factoryAssetInst.Recipe.AssetID,
                        AssetVersion = factoryAssetInst.Recipe.Version,
                        LayerName = factoryAssetInst.LayerName,
                        Position = factoryAssetInst.Position,
                        ParameterList = assetParameters.ToArray(),
                        InstancePropertyList = instanceProperties.ToArray(),
                        NativeCADObject = factoryAssetInst.NativeObject
                    };

                fdsAssetInstances.Add(fdsAssetInstance);
            }
            // Instance order follows the model's AssetInstanceList.
            interfaceLayout.AssetInstanceList = fdsAssetInstances.ToArray();

            return interfaceLayout;
        }
        #endregion FDS API
    }
}
