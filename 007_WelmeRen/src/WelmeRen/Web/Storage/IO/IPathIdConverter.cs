using WelmeRen.Utils;
using WelmeRen.Web.Storage.Data;
using static WelmeRen.Web.Storage.Data.StorageEnums;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Response.XML;

using StoredItem = ConsumerHelpers.Storage.Response.XML.StoredItem;
using File = ConsumerHelpers.Storage.Response.XML.File;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// Converts between server paths and resource ids. With throwNotFound false, a missing item
    /// gives an empty ResourceId instead of an exception.
    /// </summary>
    public interface IPathIdConverter
    {
        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <param name="folderFileId">The folder file id.</param>
        /// <returns></returns>
        string GetPath(ResourceId folderFileId);

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="throwNotFound">if set to <c>true</c> [throw not found].  If the document does not exist and
        /// this flag is set to TRUE a DocumentNotFoundException will be thrown.  Otherwise
        /// and empty ResourceId is returned </param>
        /// <returns></returns>
        ResourceId GetId(string path, bool throwNotFound = true);

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="storedItem">The stored item.</param>
        /// <param name="throwNotFound">if set to <c>true</c> [throw not found].  If the document does not exist and
        /// this flag is set to TRUE a DocumentNotFoundException will be thrown.  Otherwise
        /// and empty ResourceId is returned </param>
        /// <returns></returns>
        ResourceId GetId(string path, out StoredItem storedItem, bool throwNotFound = true);

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="storedItem">The stored item.</param>
        /// <param name="throwNotFound">if set to <c>true</c> [throw not found].  If the document does not exist and
        /// this flag is set to TRUE a DocumentNotFoundException will be thrown.  Otherwise
        /// and empty ResourceId is returned </param>
        /// <returns></returns>
        ResourceId GetId(string path, out SimpleStoredItem storedItem, bool throwNotFound = true);

        /// <summary>
        /// Gets the folder id.
        /// </summary>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="storedItem">The stored item.</param>
        /// <returns></returns>
        ResourceId GetFolderId(ResourceId parentFolderId, string folderName, out ConsumerHelpers.Storage.Response.XML.Folder storedItem, bool throwNotFound = true);

        /// <summary>
        /// Gets the folder id.
        /// </summary>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="throwNotFound">if set to <c>true</c> [throw not found].</param>
        /// <returns></returns>
        ResourceId GetFolderId(ResourceId parentFolderId, string folderName, bool throwNotFound = true);

        /// <summary>
        /// Gets the file id.
        /// </summary>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileItem">The stored item.</param>
        /// <returns></returns>
        ResourceId GetFileId(ResourceId parentFolderId, string fileName, out ConsumerHelpers.Storage.Response.XML.File fileItem, bool throwNotFound = true);

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        ResourceId GetFileId(ResourceId parentFolderId, string fileName, bool throwNotFound = true);
    }
}
