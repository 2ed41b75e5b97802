using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Web.Storage.Data;
using ConsumerHelpers.Storage;

using ConsumerHelpers.Storage.Response.XML;
using File = ConsumerHelpers.Storage.Response.XML.File;
using StoredItem = ConsumerHelpers.Storage.Response.XML.StoredItem;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// Uploads, updates, deletes and moves files and folders, by id or by path.
    /// </summary>
    public partial interface IWriter
    {
        /// <summary>
        /// Uploads a file with the source file info and parent folder id.
        /// Api Details:
        /// PUT /Folder/{FolderId}/Files
        /// DevelopmentLevelType: 1
        /// Flags: XXYY
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="replaceIfExists">if set to <c>true</c>, forcibly replace storage file if exists already, otherwise throws exception when file exists.</param>
        /// <param name="makePublic">if set to <c>true</c> [makePublic].</param>
        /// <returns></returns>
        File UploadFile(string localPath, ResourceId parentFolderId, bool replaceIfExists, bool makePublic);

        /// <summary>
        /// Uploads a file with the source file info and parent folder server path
        /// </summary>
        /// <param name="localPath">Local file path.</param>
        /// <param name="serverParentFolder">Server path to parent folder</param>
        /// <param name="replaceIfExists">if set to <c>true</c>, forcibly replace storage file if exists already, otherwise throws exception when file exists.</param>
        /// <param name="makePublic">if set to <c>true</c> [makePublic].</param>
        /// <returns></returns>
        File UploadFile(string localPath, string serverParentFolder, bool replaceIfExists, bool makePublic);

        /// <summary>
        /// Replaces the content of an existing file and sets its format and metadata.
        /// </summary>
        File UpdateFile(
            string localPath,
            ResourceId parentFolderId,
            ResourceId fileId,
            string format,
            Dictionary<string, string> metaData,
            bool makePublic);

        /// <summary>
        /// Same as above, with the file located by server path.
        /// </summary>
        File UpdateFile(
            string localPath,
            string serverPath,
            string format,
            Dictionary<string, string> metaData,
            bool makePublic);

        /// <summary>
        /// Removes one file from its parent folder.
        /// </summary>
        void DeleteFile(ResourceId parentFolderId, ResourceId fileId);

        void DeleteFile(string serverFilePath);

        /// <summary>
        /// folderItem is passed by ref so that it can carry back the stored item of the created
        /// folder.
        /// </summary>
        ResourceId NewFolder(ResourceId parentFolderId, string newFolderName, ref StoredItem folderItem);
        ResourceId NewFolder(string parentFolder, string newFolderName, ref StoredItem folderItem);

        /// <summary>
        /// Uploads a local folder.
        /// </summary>
        /// <param name="localFolder">Path to local folder.</param>
        /// <param name="parentFolderId">Parent folder id.</param>
        /// <param name="forceReplace">
        /// If a server side folder with the same name exists and value if true
        /// the folder will be deleted from the server.  If the folder on the
        /// server has an incmplete upload, setting forceReplace to TRUE will
        /// recover the upload form that point.
        /// 
        /// If value is false a DirectoryAlreadyExistsException will be thrown
        /// if the folder exists.
        /// 
        /// Value will true by default to preserve backwards compatability
        /// since most caller methods do not need folder resume functionaliy.
        /// </param>
        /// <param name="makePublic">if set to <c>true</c> [makePublic].</param>
        /// <param name="asChild">if set to <c>true</c> [asChild].</param>
        /// <param name="filteredNames">filteredNames.</param>
        /// <returns>ResourceId of the newly uploaded folder with Warehouse Id and __Item__id from root.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argment is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>
        ResourceId UploadFolder(string localFolder, ResourceId parentFolderId, bool forceReplace, bool makePublic, bool asChild, string[] filteredNames);

        /// <summary>
        /// Same as above, with the parent located by server path.
        /// </summary>
        ResourceId UploadFolder(string localFolder, string parentServerFolder, bool forceReplace, bool makePublic, bool asChild, string[] filteredNames);

        /// <summary>
        /// Deletes the specified folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <exception cref="WarehouseHostException">Throws if an unknown web exception with null response occurs.</exception>
        /// <exception cref="WarehouseBadRequestException">Throws if the folder contains child objects that are not NFS protected</exception>
        void DeleteFolder(ResourceId folderId);

        void DeleteFolder(string serverFolderPath);

        /// <summary>
        /// Renames a folder; its id is unchanged.
        /// </summary>
        void RenameFolder(ResourceId folderId, string newFolderName);

        void RenameFolder(string serverFolderPath, string newFolderName);

        /// <summary>
        /// Moves each listed file or folder into the given folder; the item type says how to treat
        /// each id.
        /// </summary>
        void MoveStoredItems(
            ResourceId folderId,
            IEnumerable<KeyValuePair<StoredItemType, ResourceId>> movedItems);

    }

}
