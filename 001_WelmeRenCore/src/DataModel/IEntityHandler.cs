using WelmeRen.Core.Data.FactoryDataModel.Entities;
using System.Collections.Generic;

namespace WelmeRen.Core.DataModel
{
   /// <summary>
   /// Translates between native document objects and FactoryEntity lists for reading, adding,
   /// updating and deleting. Add and Update return lists of FactoryEntity.
   /// </summary>
   public interface IEntityHandler
    {
        #region Methods

        /// <summary>
        /// Gets all entities.
        /// </summary>
        /// <param name="nativeDocument">The native document.</param>
        /// <returns>IList{FactoryEntity}.</returns>
        IList<FactoryEntity> GetAllEntities(object nativeDocument);

        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <param name="nativeEntities">The native entities.</param>
        /// <returns>IList{FactoryEntity}.</returns>
        IList<FactoryEntity> GetEntities(IList<object> nativeEntities);

        /// <summary>
        /// Adds the entities.
        /// </summary>
        /// <param name="nativeDocument">The native document.</param>
        /// <param name="entitiesToAdd">The entities to add.</param>
        /// <returns>IList{FactoryEntity}.</returns>
        IList<FactoryEntity> AddEntities(object nativeDocument, IList<FactoryEntity> entitiesToAdd);

        /// <summary>
        /// Updates the entities.
        /// </summary>
        /// <param name="nativeDocument">The native document.</param>
        /// <param name="currentEntities">The current entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <returns>IList{FactoryEntity}.</returns>
        IList<FactoryEntity> UpdateEntities(object nativeDocument, IList<FactoryEntity> currentEntities,
            IList<FactoryEntity> updatedEntities);

        /// <summary>
        /// Deletes the entities.
        /// </summary>
        /// <param name="nativeDocument">The native document.</param>
        /// <param name="entitiesToDelete">The entities to delete.</param>
        void DeleteEntities(object nativeDocument, IList<FactoryEntity> entitiesToDelete);

        #endregion Methods
    }
}
