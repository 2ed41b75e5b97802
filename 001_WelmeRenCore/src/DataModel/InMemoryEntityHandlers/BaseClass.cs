/*
 * Provides add, delete, list and update operations over one kind of entity list held in an
 * in-memory FactoryLayoutModel. Each operation casts the native document to the layout. It then
 * gets the one list that the derived class manages through GetTypedEntityListMethod and changes
 * that list in place. Entities are matched by EntityId. An update deletes the current entities and
 * then adds the updated ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.DataModel.InMemoryEntityHandlers
{
    //This class covers the use case that the native object is a FactoryLayoutModel.
    public abstract class BaseClass<TRuntimeEntityType> : EntityHandlerBase<TRuntimeEntityType> where TRuntimeEntityType : FactoryEntity
    {
        /// <summary>
        /// Adds and deletes change the returned list directly, so they only last if this is the
        /// list the layout keeps.
        /// </summary>
        internal abstract IList<TRuntimeEntityType> GetTypedEntityListMethod(FactoryLayoutModel layout);
        private FactoryLayoutModel GetLayout(object nativeObject)
        {
            // The "as" cast yields null for any object that is not a FactoryLayoutModel, and that
            // case becomes an ArgumentOutOfRangeException naming the actual type.
            var typedObject = nativeObject as FactoryLayoutModel;

            if (typedObject == null)
            {
                var argName = "nativeObject";
                var typeName = nativeObject.GetType().FullName;
                throw new ArgumentOutOfRangeException(argName, $"Expected a FactoryLayoutModel, but { argName } is { typeName }");
            }

            return typedObject;
        }

        private IList<TRuntimeEntityType> GetTypedEntityList(object nativeDocument)
        {
            var layout = GetLayout(nativeDocument);
            return GetTypedEntityListMethod(layout);
        }


        protected override IList<TRuntimeEntityType> AddEntitiesMethod(object nativeDocument, IList<TRuntimeEntityType> entitiesToAdd)
        {
            var entities = GetTypedEntityList(nativeDocument);
            foreach (var entity in entitiesToAdd)
            {
                // An empty or whitespace-only id such as "  " is replaced with a new GUID string.
                // This changes the caller's entity objects, and the same input list is returned.
                if (string.IsNullOrWhiteSpace(entity.EntityId))
                {
                    entity.EntityId = Guid.NewGuid().ToString();
                }
                entities.Add(entity);
            }
            return entitiesToAdd;
        }

        protected override void DeleteEntitiesMethod(object nativeDocument, IList<TRuntimeEntityType> entitiesToDelete)
        {
            var entities = GetTypedEntityList(nativeDocument);
            foreach(var item in entitiesToDelete)
            {
                // Only the first entity whose id matches is removed for each requested item. Items
                // with no match are ignored.
                var foundItem = entities.FirstOrDefault(x => x.EntityId == item.EntityId);
                if (foundItem != null)
                {
                    entities.Remove(foundItem);
                }
            }
        }

        protected override IList<TRuntimeEntityType> GetAllEntitiesMethod(object nativeDocument)
        {
            return GetTypedEntityList(nativeDocument);
        }

        protected override IList<TRuntimeEntityType> UpdateEntitiesMethod(object nativeDocument, IList<TRuntimeEntityType> currentEntities, IList<TRuntimeEntityType> updatedEntities)
        {
            //Most simplest implemetation 
            DeleteEntitiesMethod(nativeDocument, currentEntities);
            // Deleting before adding stops an entity whose id is unchanged from appearing twice in
            // the list.
            AddEntitiesMethod(nativeDocument, updatedEntities);
            return updatedEntities;
        }

        /// <summary>
        /// In memory the native entities are the entities themselves; other objects are skipped.
        /// </summary>
        protected override IList<TRuntimeEntityType> GetEntitiesMethod(IList<object> nativeEntities)
        {
            // OfType also drops null entries, so the result can be shorter than the input.
            return nativeEntities.OfType<TRuntimeEntityType>().ToList();
        }
    }
}
