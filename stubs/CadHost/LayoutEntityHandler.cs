// Stands in for the CAD host's entity handlers, the registry a host assigns to
// EntityHandlerRegistry.CurrentHostHandlerRegistry: the core syncs a layout into the host's document
// through them (FactoryAPI.UpdateLayout) and reads the instances placed in it (InsertAssetGroupUtils).
// The stand-in's documents keep their entities in their factory model (LayoutStore), so each handler
// does the core's in-memory handler's work for its entity type on that model and saves it; the
// entities it hands out are copies whose native objects are LayoutEntity handles.
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.DataModel;

namespace CadHost
{
    public class LayoutEntityHandler : IEntityHandler
    {
        private readonly IEntityHandler _modelHandler;

        public LayoutEntityHandler(IEntityHandler modelHandler)
        {
            _modelHandler = modelHandler;
        }

        /// <summary>The host's registry: a handler for each entity type the core's in-memory registry holds.</summary>
        public static EntityHandlerRegistry CreateRegistry()
        {
            var registry = new EntityHandlerRegistry();
            foreach (Type type in new[] { typeof(FactoryLayerModel), typeof(FactoryAssetInstanceModel), typeof(PointCloudEntity), typeof(DWGUnderlayEntity), typeof(FactorySublayoutInstanceModel), typeof(FactoryFloor) })
                registry.AddHandler(type, new LayoutEntityHandler(EntityHandlerRegistry.InMemoryHandlerRegistry.GetHandler(type)));
            return registry;
        }

        /// <summary>None for a document that is no factory layout.</summary>
        public IList<FactoryEntity> GetAllEntities(object nativeDocument)
        {
            var document = (Document)nativeDocument;
            FactoryModel stored = LayoutStore.Model(document);
            if (stored?.GetLayoutModel() == null)
                return new List<FactoryEntity>();
            IList<FactoryEntity> entities = _modelHandler.GetAllEntities(Layout(LayoutStore.Copy(stored)));
            foreach (FactoryEntity entity in entities)
                entity.NativeObject = new LayoutEntity(document, entity.EntityId);
            return entities;
        }

        public IList<FactoryEntity> GetEntities(IList<object> nativeEntities)
        {
            return nativeEntities.OfType<LayoutEntity>()
                .SelectMany(native => GetAllEntities(native.Document).Where(e => e.EntityId == native.EntityId)).ToList();
        }

        public IList<FactoryEntity> AddEntities(object nativeDocument, IList<FactoryEntity> entitiesToAdd)
        {
            return Edit(nativeDocument, layout => _modelHandler.AddEntities(layout, entitiesToAdd));
        }

        public IList<FactoryEntity> UpdateEntities(object nativeDocument, IList<FactoryEntity> currentEntities, IList<FactoryEntity> updatedEntities)
        {
            return Edit(nativeDocument, layout => _modelHandler.UpdateEntities(layout, currentEntities, updatedEntities));
        }

        public void DeleteEntities(object nativeDocument, IList<FactoryEntity> entitiesToDelete)
        {
            Edit(nativeDocument, layout =>
            {
                _modelHandler.DeleteEntities(layout, entitiesToDelete);
                return new List<FactoryEntity>();
            });
        }

        /// <summary>Edits the document's layout and saves a copy of it, so the store holds none of the caller's entities; gives the stored entities the edit names.</summary>
        private IList<FactoryEntity> Edit(object nativeDocument, Func<FactoryLayoutModel, IList<FactoryEntity>> edit)
        {
            var document = (Document)nativeDocument;
            FactoryModel model = LayoutStore.Model(document) ?? LayoutStore.NewModel(document, document.FullFileName);
            var ids = new HashSet<string>(edit(Layout(model)).Select(e => e.EntityId));
            LayoutStore.Save(document, LayoutStore.Copy(model));
            return GetAllEntities(document).Where(e => ids.Contains(e.EntityId)).ToList();
        }

        /// <summary>The layout with every entity list the core's handlers work on.</summary>
        private static FactoryLayoutModel Layout(FactoryModel model)
        {
            FactoryLayoutModel layout = model.GetLayoutModel();
            layout.FactoryLayerList = layout.FactoryLayerList ?? new List<FactoryLayerModel>();
            layout.AssetInstanceList = layout.AssetInstanceList ?? new List<FactoryAssetInstanceModel>();
            layout.PointCloudInstanceList = layout.PointCloudInstanceList ?? new List<PointCloudEntity>();
            layout.DWGUnderlayInstanceList = layout.DWGUnderlayInstanceList ?? new List<DWGUnderlayEntity>();
            layout.SublayoutInstanceList = layout.SublayoutInstanceList ?? new List<FactorySublayoutInstanceModel>();
            layout.FactoryFloorList = layout.FactoryFloorList ?? new List<FactoryFloor>();
            return layout;
        }
    }
}
