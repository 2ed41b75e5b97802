/*
 * Maps entity types to IEntityHandler instances and keeps named registries in a static,
 * case-insensitive cache. The static constructor fills the "InMemory" registry with six handlers
 * before any member is used. The "CurrentHost" registry exists only after code assigns it through
 * the setter; reading it earlier throws. Enumerating a registry yields its handlers, which is how
 * SyncManager visits every handler when it collects a document's entities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.DataModel.InMemoryEntityHandlers;

namespace WelmeRen.Core.DataModel
{
    public class EntityHandlerRegistry : IEnumerable<IEntityHandler>
    {
        private const string IN_MEMORY_HANDLERS_REGISTRY_NAME = "InMemory";
        private const string CURRENT_HOST_HANDLERS_REGISTRY_NAME = "CurrentHost";

        #region -- Constructors & static --
        static EntityHandlerRegistry()
        {
            // With an ordinal case-insensitive comparer, "inmemory" and "InMemory" resolve to the
            // same entry.
            RegistryCache = new Dictionary<string, EntityHandlerRegistry>(StringComparer.OrdinalIgnoreCase);

            var inMemoryHandlersRegistry = new EntityHandlerRegistry();
            inMemoryHandlersRegistry.AddHandler(typeof(FactoryLayerModel), new LayerHandler());
            inMemoryHandlersRegistry.AddHandler(typeof(FactoryAssetInstanceModel), new AssetInstanceHandler());
            inMemoryHandlersRegistry.AddHandler(typeof(PointCloudEntity), new PointCloudHandler());
            inMemoryHandlersRegistry.AddHandler(typeof(DWGUnderlayEntity), new DWGUnderlayHandler());
            inMemoryHandlersRegistry.AddHandler(typeof(FactorySublayoutInstanceModel), new SublayoutInstanceHandler());
            inMemoryHandlersRegistry.AddHandler(typeof(FactoryFloor), new FloorHandler());

            RegistryCache[IN_MEMORY_HANDLERS_REGISTRY_NAME] = inMemoryHandlersRegistry;
        }

        public EntityHandlerRegistry()
        {
        }
        #endregion

        #region -- Properties --

        /// <summary>
        /// This is a public, writable field: replacing the dictionary or clearing it also drops the
        /// in-memory registry built above, and later reads of either property then throw.
        /// </summary>
        public static Dictionary<string, EntityHandlerRegistry> RegistryCache;

        public static EntityHandlerRegistry InMemoryHandlerRegistry
        {
            get
            {
                // TryGetValue leaves result null when the key is missing, so a missing entry and a
                // stored null both lead to the exception.
                RegistryCache.TryGetValue(IN_MEMORY_HANDLERS_REGISTRY_NAME, out var result);
                if (result == null)
                {
                    throw new InvalidOperationException("'In-memory' registry isn't registered!");
                }
                
                return result;
            }
        }

        public static EntityHandlerRegistry CurrentHostHandlerRegistry
        {
            get
            {
                RegistryCache.TryGetValue(CURRENT_HOST_HANDLERS_REGISTRY_NAME, out var result);
                if (result == null)
                {
                    throw new InvalidOperationException("'Current host' registry isn't registered!");
                }

                return result;
            }
            // Overwrites any registry set earlier. Assigning null makes the getter throw
            // afterwards.
            set => RegistryCache[CURRENT_HOST_HANDLERS_REGISTRY_NAME] = value;
        }
        #endregion

        public void AddHandler(Type handledType, IEntityHandler handler)
        {
            // The indexer replaces an existing handler for the same type instead of throwing the
            // way Dictionary.Add would.
            _reg[handledType] = handler;
        }

        public IEntityHandler GetHandler(Type handledType)
        {
            // An unregistered type yields null, not an exception; SyncManager checks for this and
            // skips entities of such types.
            if (!_reg.ContainsKey(handledType))
                return null;

            return _reg[handledType];
        }

        public void RemoveHandler(Type handledType)
        {
            // Removing a type that has no handler does nothing.
            _reg.Remove(handledType);
        }

        #region -- Implementation of IEnumerable<IEntityHandler> interface --
        public IEnumerator<IEntityHandler> GetEnumerator()
        {
            return _reg.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region -- Properties --
        private Dictionary<Type, IEntityHandler> _reg =
            new Dictionary<Type, IEntityHandler>();
        #endregion
    }
}
