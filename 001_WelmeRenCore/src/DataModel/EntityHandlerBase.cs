/*
 * Adapts the untyped IEntityHandler contract to handlers that each serve one concrete entity type.
 * Each public method checks its input lists, narrows them to TRuntimeEntityType and passes them to
 * the matching abstract ...Method override that a derived class supplies. It then widens the typed
 * result back to a FactoryEntity list. The type test compares exact runtime types, so an instance
 * of a class derived from TRuntimeEntityType is rejected just like an unrelated entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.DataModel
{
	public abstract partial class EntityHandlerBase<TRuntimeEntityType> : IEntityHandler
		where TRuntimeEntityType : FactoryEntity
	{
		public IList<FactoryEntity> AddEntities(object nativeDocument, IList<FactoryEntity> entitiesToAdd)
		{
			// The input is checked before AddEntitiesMethod runs, so the override is never called
			// on a bad list.
			var castedEntities = AddEntitiesMethod(nativeDocument, CheckInputAndConvertToTEntityType(entitiesToAdd, nameof(entitiesToAdd)));
			return ConvertToFactoryEntity(castedEntities);
		}

		public void DeleteEntities(object nativeDocument, IList<FactoryEntity> entitiesToDelete)
		{
			DeleteEntitiesMethod(nativeDocument, CheckInputAndConvertToTEntityType(entitiesToDelete, nameof(entitiesToDelete)));
		}

		public IList<FactoryEntity> GetAllEntities(object nativeDocument)
		{
			var resultEntities = GetAllEntitiesMethod(nativeDocument);
			return ConvertToFactoryEntity(resultEntities);
		}

		public IList<FactoryEntity> GetEntities(IList<object> nativeEntities)
		{
			var resultEntities = GetEntitiesMethod(nativeEntities);
			return ConvertToFactoryEntity(resultEntities);
		}

		public IList<FactoryEntity> UpdateEntities(object nativeDocument, IList<FactoryEntity> currentEntities, IList<FactoryEntity> updatedEntities)
		{
			// Both lists are checked before the override runs; if both are bad, the error names
			// currentEntities because it is checked first.
			var resultEntities = UpdateEntitiesMethod(
				nativeDocument,
				CheckInputAndConvertToTEntityType(currentEntities, nameof(currentEntities)),
				CheckInputAndConvertToTEntityType(updatedEntities, nameof(updatedEntities))
				);
			return ConvertToFactoryEntity(resultEntities);
		}

		/// <summary>
		/// Narrows an input list to the handled type; a null list or an entity of another type is
		/// rejected.
		/// </summary>
		private IList<TRuntimeEntityType> CheckInputAndConvertToTEntityType(IList<FactoryEntity> entities, string paramName)
		{
			if (entities == null)
				throw new ArgumentNullException(paramName);
			// A null element is reported with ArgumentException, not ArgumentNullException. For
			// example, a list holding one valid entity and one null fails here with the entities'
			// parameter name.
			if (entities.Any(entity => entity == null || !IsExpectedEntityType(entity)))
				throw new ArgumentException("Expected entities of type " + HandledType.Name + ".", paramName);
			// ToList builds a new list, so the override receives its own list rather than the
			// caller's.
			return entities.Cast<TRuntimeEntityType>().ToList();
		}

		private bool IsExpectedEntityType(FactoryEntity entity)
		{
			return entity.GetType() == HandledType;
		}

		private IList<FactoryEntity> ConvertToFactoryEntity(IList<TRuntimeEntityType> entities)
		{
			// Enumerable.Cast throws ArgumentNullException on a null sequence, so an override must
			// return a list, even an empty one.
			return entities.Cast<FactoryEntity>().ToList();
		}

		#region -- Properties --
		/// <summary>
		/// Computed once per handler instance and used both for the exact type test and for the
		/// error message.
		/// </summary>
		private Type HandledType = typeof(TRuntimeEntityType);

		#endregion
		#region -- Abstract methods implemented by derived classes --
		protected abstract IList<TRuntimeEntityType> AddEntitiesMethod(object nativeDocument, IList<TRuntimeEntityType> entitiesToAdd);

		protected abstract void DeleteEntitiesMethod(object nativeDocument, IList<TRuntimeEntityType> entitiesToDelete);

		protected abstract IList<TRuntimeEntityType> GetAllEntitiesMethod(object nativeDocument);

		protected abstract IList<TRuntimeEntityType> GetEntitiesMethod(IList<object> nativeEntities);

		protected abstract IList<TRuntimeEntityType> UpdateEntitiesMethod(object nativeDocument, IList<TRuntimeEntityType> currentEntities, IList<TRuntimeEntityType> updatedEntities);
		#endregion
	}
}
