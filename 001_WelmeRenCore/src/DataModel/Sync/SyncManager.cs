/*
 * Compares two documents by entity id and brings the target into line with the source. Each side
 * is collected into an id-keyed dictionary by asking every handler in its registry for all
 * entities. Source ids missing from the target are adds, and target ids missing from the source
 * are deletes. Shared ids whose deep comparison differs are updates, but only when the target
 * entity has a native object. Each set is grouped by exact runtime type and sent to the target
 * registry's handler for that type; types without a handler are skipped. SyncEntities applies
 * adds, updates and deletes, then re-adds target entities that lack a native object.
 * NeedToUpdateDocument only tests whether any of the three sets is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Server.CoreData;

namespace WelmeRen.Core.DataModel.Sync
{
	public class SyncManager
	{
		/// <summary>
		/// Checks if sync needed
		/// </summary>
		/// <param name="sourceDocument">source document</param>
		/// <param name="sourceHandlerRegistry">source handler registry</param>
		/// <param name="targetDocument">target document</param>
		/// <param name="targetHandlerRegistry">target handler registry</param>
		public bool NeedToUpdateDocument(object sourceDocument, EntityHandlerRegistry sourceHandlerRegistry,
			object targetDocument, EntityHandlerRegistry targetHandlerRegistry
		)
		{
			var sourceEntities = new Dictionary<string, FactoryEntity>();
			CollectEntities(sourceDocument, sourceHandlerRegistry, sourceEntities);

			var targetEntities = new Dictionary<string, FactoryEntity>();
			CollectEntities(targetDocument, targetHandlerRegistry, targetEntities);
			
			// The checks stop at the first non-empty set, so later sets are not computed once one
			// is found.
			if (FindEntitiesToAdd(targetEntities, sourceEntities).Count() > 0)
				return true;

			if (FindEntitiesToDelete(targetEntities, sourceEntities).Count() > 0)
				return true;
			
			// The source entity is cast to IDeepComparable, so a shared-id source entity that does
			// not implement it throws InvalidCastException here.
			if (FindEntitiesToUpdate(targetEntities, sourceEntities).Count() > 0)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Synchronizes entities
		/// </summary>
		/// <param name="sourceDocument">source document</param>
		/// <param name="sourceHandlerRegistry">source handler registry</param>
		/// <param name="targetDocument">target document</param>
		/// <param name="targetHandlerRegistry">target handler registry</param>
		/// <param name="closeSourceDocumentAction">place hodler action to close the source document(if it has been open in SyncComponentsAction)</param>
		public void SyncEntities(
			object sourceDocument,
			EntityHandlerRegistry sourceHandlerRegistry,
			object targetDocument,
			EntityHandlerRegistry targetHandlerRegistry,
			Action closeSourceDocumentAction = null
			)
		{
			// sourceEntities, targetEntitites
			var sourceEntities = new Dictionary<string, FactoryEntity>();
			CollectEntities(sourceDocument, sourceHandlerRegistry, sourceEntities);

			// Called only after the source entities are collected, so the source document itself
			// is not read after this point.
			closeSourceDocumentAction?.Invoke();
			  
			var targetEntities = new Dictionary<string, FactoryEntity>();
			CollectEntities(targetDocument, targetHandlerRegistry, targetEntities);

			// Added entities are not inserted into targetEntities, so the update, delete and
			// re-add steps work only on what was collected from the target.
			AddEntities(targetDocument, targetEntities, sourceEntities, targetHandlerRegistry);

			UpdateEntities(targetDocument, targetEntities, sourceEntities, targetHandlerRegistry);

			DeleteEntities(targetDocument, targetEntities, sourceEntities, targetHandlerRegistry);
			// Runs after DeleteEntities has removed deleted ids from targetEntities, so those
			// entities are not re-added.
			TryReAddEntities(targetDocument, targetEntities, targetHandlerRegistry);
		}

		private void AddEntities(object targetDocument, Dictionary<string, FactoryEntity> targetEntities, Dictionary<string, FactoryEntity> sourceEntities, EntityHandlerRegistry targetHandlerRegistry)
		{
			var toAdd = FindEntitiesToAdd(targetEntities, sourceEntities);

			foreach (var pair in BreakUpByType(toAdd))
			{
				var handler = targetHandlerRegistry.GetHandler(pair.Key);
				if (handler != null)
				{
					// The entities the handler returns are discarded.
					handler.AddEntities(targetDocument, pair.Value);
				}
			}
		}

		private static IEnumerable<FactoryEntity> FindEntitiesToAdd(Dictionary<string, FactoryEntity> targetEntities, Dictionary<string, FactoryEntity> sourceEntities)
		{
			return sourceEntities
				.Where(x => !targetEntities.Keys.Contains(x.Value.EntityId))
				.Select(x => x.Value);
		}

		private void UpdateEntities(object targetDocument, Dictionary<string, FactoryEntity> targetEntities, Dictionary<string, FactoryEntity> sourceEntities, EntityHandlerRegistry targetHandlerRegistry)
		{
			var toUpdate = FindEntitiesToUpdate(targetEntities, sourceEntities);

			foreach (var pair in BreakUpByType(toUpdate))
			{
				var handler = targetHandlerRegistry.GetHandler(pair.Key);
				if (handler != null)
				{
					var updated = pair.Value;
					// Collects the ids of the target entities in this type group so the matching
					// source entities can be picked out.
					var ids = new HashSet<string>(); updated.ForEach(x => ids.Add(x.EntityId));
					var current = sourceEntities
						.Where(x => ids.Contains(x.Key))
						.Select(x => x.Value)
						.ToList();
					// Target entities go in as currentEntities and the matching source entities as
					// updatedEntities; the two lists are built separately, each in its own
					// dictionary's order.
					handler.UpdateEntities(targetDocument, updated, current);
				}
			}
		}

		private static IEnumerable<FactoryEntity> FindEntitiesToUpdate(Dictionary<string, FactoryEntity> targetEntities, Dictionary<string, FactoryEntity> sourceEntities)
		{
			return targetEntities.Join(
					sourceEntities, 
					target => target.Key, 
					source => source.Key, 
					(target, source) => new
					{
						target,
						source
					}
				)
				.Where(x =>
				{
					var uSource = (IDeepComparable)x.source.Value;
					// Target entities without a native object are left out here; TryReAddEntities
					// handles them by deleting and re-adding them.
					return !uSource.EqualsByDeepComparison(x.target.Value) && x.target.Value.NativeObject != null;
				})
				.Select(x => x.target.Value);
		}

		private void DeleteEntities(object targetDocument, Dictionary<string, FactoryEntity> targetEntities, Dictionary<string, FactoryEntity> sourceEntities, EntityHandlerRegistry targetHandlerRegistry)
		{
			var toDelete = FindEntitiesToDelete(targetEntities, sourceEntities);

			foreach (var pair in BreakUpByType(toDelete))
			{
				var handler = targetHandlerRegistry.GetHandler(pair.Key);
				if (handler != null)
				{
					handler.DeleteEntities(targetDocument, pair.Value);
				}
			}

			// Enumerable.Reverse buffers targetEntities before it yields anything, so removing
			// keys inside this loop does not disturb the re-run query.
			foreach (var entity in toDelete)
			{
				// Dropping the ids keeps TryReAddEntities from recreating entities that were just
				// deleted.
				targetEntities.Remove(entity.EntityId);
			}
		}

		private static IEnumerable<FactoryEntity> FindEntitiesToDelete(Dictionary<string, FactoryEntity> targetEntities, Dictionary<string, FactoryEntity> sourceEntities)
		{
			// The result is lazy and lists target entities in the reverse of the dictionary's
			// enumeration order.
			return targetEntities
				.Reverse()
				.Where(x => !sourceEntities.Keys.Contains(x.Value.EntityId))
				.Select(x => x.Value);
		}
		
		/// <summary>
		/// Removes and adds all entities which native objects are null.
		/// </summary>
		private void TryReAddEntities(object targetDocument, Dictionary<string, FactoryEntity> entities, EntityHandlerRegistry targetHandlerRegistry)
		{
			var emptyNativeObjectEntities = entities
				.Where(x => x.Value.NativeObject == null)
				.Select(x => x.Value);

			foreach (var pair in BreakUpByType(emptyNativeObjectEntities))
			{
				var handler = targetHandlerRegistry.GetHandler(pair.Key);
				if (handler != null)
				{
					// The same entity objects are deleted and then added again, so the handler can
					// rebuild each one's native counterpart.
					handler.DeleteEntities(targetDocument, pair.Value);
					handler.AddEntities(targetDocument, pair.Value);
				}
			}
		}

		/// <summary>
		/// Groups entities by exact runtime type, matching the exact type test in
		/// EntityHandlerBase. For example, [layer A, asset B, layer C] becomes {FactoryLayerModel:
		/// [A, C], FactoryAssetInstanceModel: [B]}.
		/// </summary>
		private Dictionary<Type, List<FactoryEntity>> BreakUpByType(IEnumerable<FactoryEntity> entities)
		{
			var res = new Dictionary<Type, List<FactoryEntity>>();

			foreach (var entity in entities)
			{
				if (!res.ContainsKey(entity.GetType()))
				{
					res[entity.GetType()] = new List<FactoryEntity>();
				}

				res[entity.GetType()].Add(entity);
			}

			return res;
		}

		private void CollectEntities(object document, EntityHandlerRegistry handlerRegistry, Dictionary<string, FactoryEntity> entities)
		{
			foreach (var handler in handlerRegistry)
			{
				foreach (var entity in handler.GetAllEntities(document))
				{
					// The first entity collected with a given id wins, even across different
					// handlers; each later duplicate is traced and left out of the comparison.
					if (entities.ContainsKey(entity.EntityId))
					{
						// log! 
						var message = string.Format(CultureInfo.InvariantCulture, "Duplicated entity id: {0}, entity name: {1} ", entity.EntityId,
							entity.Name);
						
						Trace.WriteLine(message);
						continue;
					}
					entities.Add(entity.EntityId, entity);
				}
			}
		}
	}
}
