// Stands in for the CAD host's side of the core: the conversions between a layout document of the
// host (stubs/Inventor) and the factory data model. Entities live in the document's factory model
// (LayoutStore); their native objects are LayoutEntity handles into that document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Inventor;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Data.Interfaces;

namespace CadHost
{
    public class FactoryModelUtility : IFactoryModelUtility
    {
        public event EventHandler<SyncProgressArgs> OnSyncProgressChanged;

        public FactoryModel GetFactoryModelFromCADLayout(object documentEntity, DomainType domains = DomainType.Layout)
        {
            var document = (Document)documentEntity;
            FactoryModel stored = LayoutStore.Model(document);
            if (stored == null)
                return null;
            FactoryModel model = LayoutStore.Copy(stored);
            model.Domains.RemoveAll(d => Enum.TryParse(d.Name, out DomainType type) && !domains.HasFlag(type));
            FactoryLayoutModel layout = model.GetLayoutModel();
            if (layout != null)
            {
                layout.NativeObject = document;
                foreach (FactoryEntity entity in Entities(layout))
                    entity.NativeObject = new LayoutEntity(document, entity.EntityId);
            }
            return model;
        }

        /// <summary>The stand-in writes one schema only, so a layout it holds is always up to date.</summary>
        public bool EnsureLayoutDocumentFactoryDataModelSchemaIsUpToDate(object documentEntity)
        {
            return LayoutStore.Model((Document)documentEntity) != null;
        }

        /// <summary>The stand-in's instances carry no versioned CAD representation; nothing is to update.</summary>
        public bool UpdateAssetInstanceToLatestVersion(FactoryAssetInstanceModel instance)
        {
            return Find(instance.NativeObject) != null;
        }

        public bool UpdateAssetInstanceLayer(FactoryAssetInstanceModel instance)
        {
            return Change(instance.NativeObject, stored => stored.LayerName = instance.LayerName);
        }

        public FactoryAssetInstanceModel GetAssetInstanceModel(object nativeCADInstanceEntity)
        {
            FactoryAssetInstanceModel stored = Find(nativeCADInstanceEntity);
            return stored == null ? null : new FactoryAssetInstanceModel(stored) { NativeObject = nativeCADInstanceEntity };
        }

        public IList<FactoryAssetInstanceModel> GetAssetInstanceModels(IList<object> nativeCADInstanceEntities)
        {
            return nativeCADInstanceEntities.Select(GetAssetInstanceModel).ToList();
        }

        public FactoryAssetInstanceModel UpgradeNativeObjectToFactoryInstance(object nativeCADInstanceEntity, string familyId)
        {
            var entity = (LayoutEntity)nativeCADInstanceEntity;
            if (Find(entity) == null)
                AddAssetInstances(entity.Document, new[] { new FactoryAssetInstanceModel { EntityId = entity.EntityId } });
            Change(entity, stored => stored.Recipe = new RecipeDefinition { AssetID = familyId });
            return GetAssetInstanceModel(entity);
        }

        public bool NeedToUpdateFromDataModel(object documentEntity, FactoryModel factoryModel)
        {
            FactoryModel stored = LayoutStore.Model((Document)documentEntity);
            return stored == null || WelmeRen.Utils.SerializableUtil.SerializeToString(stored) != WelmeRen.Utils.SerializableUtil.SerializeToString(factoryModel);
        }

        public void UpdateFromDataModel(object documentEntity, FactoryModel factoryMode)
        {
            LayoutStore.Bound(factoryMode);
            LayoutStore.Save((Document)documentEntity, LayoutStore.Copy(factoryMode));
        }

        public void UpdateNonFactoryModel(object documentEntity, string filePath)
        {
            var document = (Document)documentEntity;
            if (LayoutStore.Model(document) == null)
                LayoutStore.Save(document, LayoutStore.NewModel(document, filePath));
        }

        public void DeleteAssetInstances(object targetDocumentEntity, IList<FactoryAssetInstanceModel> instances, Action progressTicker = null)
        {
            Edit(targetDocumentEntity, layout =>
            {
                foreach (FactoryAssetInstanceModel instance in instances)
                {
                    layout.AssetInstanceList.RemoveAll(i => i.EntityId == instance.EntityId);
                    progressTicker?.Invoke();
                }
            });
        }

        public IList<FactoryAssetInstanceModel> AddAssetInstances(object targetDocumentEntity, IList<FactoryAssetInstanceModel> instances, Action progressTicker = null)
        {
            var added = new List<FactoryAssetInstanceModel>();
            Edit(targetDocumentEntity, layout =>
            {
                foreach (FactoryAssetInstanceModel instance in instances)
                {
                    var stored = new FactoryAssetInstanceModel(instance) { EntityId = instance.EntityId ?? Guid.NewGuid().ToString(), NativeObject = null };
                    layout.AssetInstanceList.Add(stored);
                    added.Add(stored);
                    progressTicker?.Invoke();
                }
            });
            return added.Select(i => GetAssetInstanceModel(new LayoutEntity((Document)targetDocumentEntity, i.EntityId))).ToList();
        }

        public IList<FactoryAssetInstanceModel> CopyAssetInstances(object sourceDocumentEntity, object targetDocumentEntity, Matrix3D transform)
        {
            var copies = GetFactoryModelFromCADLayout(sourceDocumentEntity).GetLayoutModel().AssetInstanceList
                .Select(i => new FactoryAssetInstanceModel(i) { EntityId = Guid.NewGuid().ToString(), Position = i.Position * transform }).ToList();
            return AddAssetInstances(targetDocumentEntity, copies);
        }

        public IList<FactoryAssetInstanceModel> UpdateAssetInstances(object targetDocumentEntity, IList<FactoryAssetInstanceModel> sourceInstances, IList<FactoryAssetInstanceModel> targetInstances, Action progressTicker = null)
        {
            Edit(targetDocumentEntity, layout =>
            {
                for (int i = 0; i < sourceInstances.Count; i++)
                {
                    int at = layout.AssetInstanceList.FindIndex(s => s.EntityId == targetInstances[i].EntityId);
                    if (at >= 0)
                        layout.AssetInstanceList[at] = new FactoryAssetInstanceModel(sourceInstances[i]) { EntityId = targetInstances[i].EntityId, NativeObject = null };
                    progressTicker?.Invoke();
                }
            });
            return targetInstances.Select(t => GetAssetInstanceModel(new LayoutEntity((Document)targetDocumentEntity, t.EntityId))).Where(i => i != null).ToList();
        }

        public IList<FactoryLayerModel> AddLayers(object targetDocumentEntity, IList<FactoryLayerModel> layers)
        {
            Edit(targetDocumentEntity, layout =>
            {
                foreach (FactoryLayerModel layer in layers.Where(l => !layout.FactoryLayerList.Exists(e => e.Name == l.Name)))
                    layout.FactoryLayerList.Add(new FactoryLayerModel(layer) { EntityId = layer.EntityId ?? Guid.NewGuid().ToString() });
            });
            return Layout(targetDocumentEntity).FactoryLayerList.Where(l => layers.Any(n => n.Name == l.Name)).ToList();
        }

        public IList<FactoryLayerModel> UpdateLayers(object targetDocumentEntity, IList<FactoryLayerModel> sourceLayers, IList<FactoryLayerModel> targetLayers)
        {
            Edit(targetDocumentEntity, layout =>
            {
                foreach (FactoryLayerModel layer in sourceLayers)
                {
                    int at = layout.FactoryLayerList.FindIndex(l => l.Name == layer.Name);
                    if (at >= 0)
                        layout.FactoryLayerList[at] = new FactoryLayerModel(layer) { EntityId = layout.FactoryLayerList[at].EntityId };
                }
            });
            return Layout(targetDocumentEntity).FactoryLayerList.Where(l => sourceLayers.Any(n => n.Name == l.Name)).ToList();
        }

        public void DeleteLayers(object targetDocumentEntity, IList<FactoryLayerModel> layers)
        {
            Edit(targetDocumentEntity, layout => layout.FactoryLayerList.RemoveAll(l => layers.Any(n => n.Name == l.Name)));
        }

        public bool AddAssetInstanceProperty(object nativeCADInstanceEntity, string groupName, Property property)
        {
            bool added = false;
            Change(nativeCADInstanceEntity, stored =>
            {
                PropertyGroup group = Properties(stored).GetOrCreateGroup(groupName);
                if (group.GetProperty(property.InvariantName) == null)
                {
                    group.AddProperty(new Property(property));
                    added = true;
                }
            });
            return added;
        }

        public bool UpdateAssetInstanceProperty(object nativeCADInstanceEntity, string groupName, Property property)
        {
            return UpdateAssetInstanceProperties(nativeCADInstanceEntity, new Dictionary<string, List<Property>> { { groupName, new List<Property> { property } } });
        }

        public bool UpdateAssetInstanceProperties(object nativeCADInstanceEntity, Dictionary<string, List<Property>> groupsAndProperties)
        {
            return Change(nativeCADInstanceEntity, stored =>
            {
                foreach (KeyValuePair<string, List<Property>> group in groupsAndProperties)
                {
                    PropertyGroup target = Properties(stored).GetOrCreateGroup(group.Key);
                    foreach (Property property in group.Value)
                    {
                        target.RemoveProperty(property.InvariantName);
                        target.AddProperty(new Property(property));
                    }
                }
            });
        }

        public bool DeleteAssetInstanceProperty(object nativeCADInstanceEntity, string groupName, string propertyName)
        {
            bool deleted = false;
            Change(nativeCADInstanceEntity, stored =>
            {
                PropertyGroup group = stored.InstanceProperties?.GetGroup(groupName);
                deleted = group?.GetProperty(propertyName) != null;
                group?.RemoveProperty(propertyName);
            });
            return deleted;
        }

        /// <summary>The stand-in's documents hold no connector geometry, so there is nothing to infer connections from.</summary>
        public void InferConnections(object targetDocumentEntity)
        {
        }

        public IList<FactoryFloor> AddFloors(object targetDocumentEntity, IList<FactoryFloor> sourceFloors)
        {
            List<FactoryFloor> added = sourceFloors.Select(Stored).ToList();
            Edit(targetDocumentEntity, layout => layout.FactoryFloorList.AddRange(added));
            return Floors(targetDocumentEntity, added);
        }

        public IList<FactoryFloor> UpdateFloors(object targetDocumentEntity, IList<FactoryFloor> sourceFloors, IList<FactoryFloor> targetFloors)
        {
            Edit(targetDocumentEntity, layout =>
            {
                for (int i = 0; i < sourceFloors.Count; i++)
                {
                    int at = layout.FactoryFloorList.FindIndex(f => f.EntityId == targetFloors[i].EntityId);
                    if (at >= 0)
                        layout.FactoryFloorList[at] = Stored(sourceFloors[i]);
                }
            });
            return Floors(targetDocumentEntity, sourceFloors);
        }

        public void RaiseProgressChangedEvent(double ratio, string msg)
        {
            OnSyncProgressChanged?.Invoke(this, new SyncProgressArgs(ratio, msg));
        }

        private static IEnumerable<FactoryEntity> Entities(FactoryLayoutModel layout)
        {
            return new IEnumerable<FactoryEntity>[] { layout.AssetInstanceList, layout.FactoryLayerList, layout.FactoryFloorList, layout.SublayoutInstanceList }
                .Where(list => list != null).SelectMany(list => list);
        }

        private static FactoryModel Model(object native)
        {
            return native is LayoutEntity entity ? LayoutStore.Model(entity.Document) : null;
        }

        private static FactoryAssetInstanceModel Find(object native)
        {
            return Model(native)?.GetLayoutModel()?.AssetInstanceList.FirstOrDefault(i => i.EntityId == ((LayoutEntity)native).EntityId);
        }

        private static FactoryAssetInstancePropertyModel Properties(FactoryAssetInstanceModel stored)
        {
            return stored.InstanceProperties ?? (stored.InstanceProperties = FactoryAssetInstancePropertyModel.Create());
        }

        private static FactoryFloor Stored(FactoryFloor floor)
        {
            FactoryFloor copy = WelmeRen.Utils.SerializableUtil.DeserializeFromString<FactoryFloor>(WelmeRen.Utils.SerializableUtil.SerializeToString(floor));
            copy.EntityId = floor.EntityId ?? Guid.NewGuid().ToString();
            return copy;
        }

        private IList<FactoryFloor> Floors(object documentEntity, IList<FactoryFloor> floors)
        {
            return Layout(documentEntity).FactoryFloorList.Where(f => floors.Any(s => s.EntityId == f.EntityId)).ToList();
        }

        private FactoryLayoutModel Layout(object documentEntity)
        {
            return GetFactoryModelFromCADLayout(documentEntity).GetLayoutModel();
        }

        /// <summary>Changes the stored instance behind a handle and saves its document; false when there is none.</summary>
        private static bool Change(object native, Action<FactoryAssetInstanceModel> change)
        {
            FactoryAssetInstanceModel stored = Find(native);
            if (stored == null)
                return false;
            Edit(((LayoutEntity)native).Document, layout => change(stored));
            return true;
        }

        private static void Edit(object documentEntity, Action<FactoryLayoutModel> edit)
        {
            var document = (Document)documentEntity;
            FactoryModel model = LayoutStore.Model(document) ?? LayoutStore.NewModel(document, document.FullFileName);
            edit(model.GetLayoutModel());
            LayoutStore.Save(document, model);
        }
    }
}
