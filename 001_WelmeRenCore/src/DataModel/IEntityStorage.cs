using System.Collections.Generic;

namespace WelmeRen.Core.DataModel
{
    /// <summary>
    /// Persists entities of TEntityType in a native document. StoreEntities is given the list to
    /// write and GetStoredEntities reads it back.
    /// </summary>
    public interface IEntityStorage<TEntityType>
    {
        #region Methods

        /// <summary>
        /// Gets the stored entities.
        /// </summary>
        /// <param name="nativeDocument">The native document.</param>
        /// <returns>IList{TEntityType}.</returns>
        IList<TEntityType> GetStoredEntities(object nativeDocument);

        /// <summary>
        /// Stores the entities.
        /// </summary>
        /// <param name="nativeDocument">The native document.</param>
        /// <param name="entitiesToStore">The entities to store.</param>
        void StoreEntities(object nativeDocument, IList<TEntityType> entitiesToStore);

        #endregion Methods
    }
}
