using System;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// Changes to categories, families and connector classes. Each change reports to the given
    /// change recorder.
    /// </summary>
    public interface IStorageWriter
    {
        /// <summary>
        /// Add a new category.
        /// </summary>
        /// <param name="parentCategoryPath">The server path of the parent category.</param>
        /// <param name="newCategoryName">The name of the new category.</param>
        /// <returns>Whether the new category is added successfully.</returns>
        /// <exception cref="ArgumentNullException">Throws if newCategoryName is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>   
        bool AddCategory(string parentCategoryPath, string newCategoryName, IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Update an existing category.
        /// </summary>
        /// <param name="categoryPath">The server path of the category to be modified.</param>
        /// <param name="newCategoryName">The new name of the category.</param>
        /// <returns>Whether the existing category is successfully modified.</returns>
        /// <exception cref="ArgumentNullException">Throws if newCategoryName is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>        
        bool UpdateCatetory(string categoryPath, string newCategoryName, IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Delete an existing category.
        /// </summary>
        /// <param name="categoryPath">The server path of the specified category.</param>
        /// <returns>Whether the category is successfully deleted.</returns>
        /// <exception cref="ArgumentNullException">Throws if categoryPath is null.</exception>
        /// <exception cref="ArgumentException">Throws if categoryPath is invalid.</exception>       
        bool DeleteCategory(string categoryPath, IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Add a new family.
        /// </summary>
        /// <param name="familyName">The name of the new family.</param>
        /// <param name="assetFolder">The local folder which contains the new family.</param>
        /// <param name="parentCategoryPath">The server path of the parent category.</param>
        /// <returns>Whether the new family is added successfully.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argument is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>       
        bool AddFamily(string familyName, string assetFolder, string parentCategoryPath, PublishProcessArg arg);

        /// <summary>
        /// Update an existing family.
        /// </summary>
        /// <param name="assetFolder">The local folder which contains the family to be unzipped.</param>
        /// <param name="familyId">Guid for the family.</param>
        /// <returns>Whether the existing family is successfully modified.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argument is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>       
        bool UpdateFamily(string assetFolder, Guid familyId, PublishProcessArg arg);

        /// <summary>
        /// Delete an existing family.
        /// </summary>
        /// <param name="familyId">Guid for the family.</param>
        /// <returns>Whether the family is successfully deleted.</returns>
        /// <exception cref="ArgumentException">Throws if familyID is invalid.</exception>        
        bool DeleteFamily(Guid familyId, IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Add a file to the ConnectorClasses folder.
        /// </summary>
        /// <param name="localFilePath">The local file path.</param>
        /// <returns>Whether the file is added successfully.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argument is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>       
        bool AddConnectorClass(string localFilePath, IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Update a file stored in the ConnectorClasses folder.
        /// </summary>
        /// <param name="localFilePath">The local file path.</param>
        /// <param name="serverFileName">The server Filename.</param>
        /// <returns> Whether the file is updated successfully.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argment is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argment is invalid.</exception>        
        bool UpdateConnectorClass(string localFilePath, string serverFileName, IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Delete an existing file stored in the ConnectorClasses folder.
        /// </summary>
        /// <param name="serverFileName">The ContentFile Filename.</param>
        /// <returns>Whether the file is deleted successfully.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argment is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argment is invalid.</exception>        
        bool DeleteConnectorClass(string serverFileName, IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Index all assets and create corresponding TOC files.
        /// TOC files will be stored in the appropriate language sub-folder under Categories.
        /// </summary>
        /// <returns>Whether successful.</returns>
        bool IndexAssets(IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Generate list file and upload to VFS.
        /// </summary>
        /// <returns>Whether successful.</returns>
        bool UpdateListFile(IStorageChangeRecorder storageChangeHandler);

        /// <summary>
        /// Generate toc files and upload to VFS.
        /// </summary>
        /// <returns>Whether successful.</returns>
        bool UpdateTOCFile(IStorageChangeRecorder storageChangeHandler);
    }
}
