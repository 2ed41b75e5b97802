using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.Data;
using static WelmeRen.Web.Storage.Data.StorageEnums;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Response.XML;
using File = ConsumerHelpers.Storage.Response.XML.File;
using Folder = ConsumerHelpers.Storage.Response.XML.Folder;
using StoredItem = ConsumerHelpers.Storage.Response.XML.StoredItem;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// Flag values; Both is Folder plus File (1 + 2 = 3).
    /// </summary>
    [Flags]
    public enum ListType
    {
        Folder = 1,
        File = 2,
        Both = 3,
    }

    /// <summary>
    /// Reads folders and files from the warehouse, by id or by server path.
    /// </summary>
    public interface IReader
    {        
        /// <summary>
        /// GET /{CloudId}/T/Folders/{FolderId}
        /// Note: Use GetFileHeaders for a detailed file listing in flat hierarchies
        /// DevelopmentLevelType: 2
        /// Flags: YYYY
        /// TT.ANBS.Nitrogen.IO.FolderContentReader.List
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="listType">Type of the file.</param>
        /// <returns></returns>
        IEnumerable<StoredItem> List(ResourceId folderId, ListType listType);

        /// <summary>
        /// Lists the specified parent folder path.
        /// </summary>
        /// <param name="parentFolderPath">The parent folder path.</param>
        /// <param name="listType">Type of the list.</param>
        /// <returns></returns>
        IEnumerable<StoredItem> List(string parentFolderPath, ListType listType);

        /// <summary>
        /// List the all storage items in the specified folder.
        /// </summary>
        /// <param name="parentFolderId">The id of the parent folder specified to list.</param>
        /// <param name="recursive">True if recursively listing items in sub-folders.</param>
        /// <returns>A <see cref="IDictionary{TKey,TValue}"/> containing the ids (<see cref="String"/>) of all the listed items as keys and the
        /// <see cref="StoredItem"/> as values in the listed folder.</returns>
        /// <exception cref="ArgumentNullException">Throws when <paramref name="parentFolderId"/> is null.</exception>
        IDictionary<string, StoredItem> List(ResourceId parentFolderId, bool recursive);

        /// <summary>
        /// List the all storage items in the specified folder.
        /// </summary>
        /// <param name="basePath">Base server path.</param>
        /// <param name="recursive">True if recursively listing items in sub-folders.</param>
        /// <returns>A <see cref="IDictionary{TKey,TValue}"/> containing the ids (<see cref="String"/>) of all the listed items as keys and the
        /// <see cref="StoredItem"/> as values in the listed folder.</returns>
        /// <exception cref="FileNotFoundException">Throws when basePath does not exist.</exception>
        IDictionary<string, StoredItem> List(string basePath, bool recursive);

        /// <summary>
        /// Gets file headers from the Factory Warehouse
        /// Rest server metadata is included.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="fileId">The file id.</param>
        /// <returns></returns>
        WebHeaderCollection GetFileHeaders(ResourceId folderId, ResourceId fileId);

        /// <summary>
        /// Gets file headers from the Factory Warehouse
        /// Rest server metadata is included.
        /// </summary>
        /// <param name="serverFilePath">The folder id.</param>
        /// <returns></returns>
        WebHeaderCollection GetFileHeaders(string serverFilePath);

        /// <summary>
        /// Gets the specified resource id from the Factory Warehouse and
        /// persists its contents to the declared local file path.
        /// If file already exists it will be overwritten.
        /// 
        /// Api Details:
        /// GET /Resources/{ResourceId}/Asset
        /// DevelopmentLevelType: 2
        /// Flags: XXXX
        /// TT.ANBS.Nitrogen.IO.FileContentReader.Save
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="fileId">The file id.</param>
        /// <param name="localFilePath">The local file path.</param>
        /// <returns>The local file path if successful, else IsNullOrEmpty</returns>
        string GetFile(ResourceId folderId, ResourceId fileId, string localFilePath);

        /// <summary>
        /// Gets the specified resource id from the Factory Warehouse and
        /// persists its contents to the declared local file path.
        /// If file already exists it will be overwritten.
        /// 
        /// Api Details:
        /// GET /Resources/{ResourceId}/Asset
        /// DevelopmentLevelType: 2
        /// Flags: XXXX
        /// TT.ANBS.Nitrogen.IO.FileContentReader.Save
        /// </summary>
        /// <param name="serverPath">The server file path.</param>
        /// <param name="localFilePath">The local file path.</param>
        /// <returns>Local file path if successful, else IsNullOrEmpty</returns>
        string GetFile(string serverPath, string localFilePath);

        /// <summary>
        /// Gets the specified resource id from the Factory Warehouse and
        /// persists its contents to the declared outputstream.
        /// </summary>
        /// <param name="folderId">Folder id as defind by the Factory Warehosue</param>
        /// <param name="fileId">Resource id as defined by the Factory Warehouse</param>
        /// <param name="outputStream">Strations the content will be written out to</param>
        /// <exception cref="ArgumentNullException">Throws if the output stream is null.</exception>
        void GetFile(ResourceId folderId, ResourceId fileId, System.IO.Stream outputStream);

        /// <summary>
        /// Gets the specified resource id from the Factory Warehouse and
        /// persists its contents to the declared outputstream.
        /// </summary>
        /// <param name="serverPath">Server Path as defind by the Factory Warehosue</param>
        /// <param name="outputStream">Strations the content will be written out to</param>
        /// <exception cref="ArgumentNullException">Throws if the output stream is null.</exception>
        void GetFile(string serverPath, System.IO.Stream outputStream);

        /// <summary>
        /// Gets the file stream.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="fileId">The file id.</param>
        /// <param name="startPosition">The start position.</param>
        /// <returns>HttpWebResponse stream</returns>
        Stream GetFileStream(ResourceId folderId, ResourceId fileId, long startPosition);

        /// <summary>
        /// Gets the file stream.
        /// </summary>
        /// <param name="serverPath">the full server path to the file</param>
        /// <param name="startPosition">the start position</param>
        /// <returns>HttpWebResponse stream</returns>
        Stream GetFileStream(string serverPath, long startPosition);

        /// <summary>
        /// Downloads the contents of a folder recursively.
        /// </summary>
        /// <param name="folderId">The Warehouse id of the folder to download.</param>
        /// <param name="localFolder">The local folder to write downloaded data.</param>
        /// <returns>If successful folder contents were returned.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argment is null.</exception>
        /// <exception cref="ArgumentException">Throws if the localFolder path is a file.</exception>
        bool DownloadFolder(ResourceId folderId, string localFolder);

        /// <summary>
        /// Downloads the contents of a folder recursively.
        /// </summary>
        /// <param name="serverPath">The server based path to the folder to download.</param>
        /// <param name="localFolder">The local folder to write downloaded data.</param>
        /// <returns>If successful folder contents were returned.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argment is null.</exception>
        /// <exception cref="ArgumentException">Throws if the localFolder path is a file.</exception>
        bool DownloadFolder(string serverPath, string localFolder);

        /// <summary>
        /// Downloads the contents of a folder recursively.
        /// </summary>
        /// <param name="folderId">The Warehouse id of the folder to download.</param>
        /// <param name="serverFolderPath">The server based path to the folder (Used for generating local path).</param>
        /// <param name="localFolder">The local folder to write downloaded data.</param>
        /// <returns>If successful folder contents were returned.</returns>
        /// <exception cref="ArgumentNullException">Throws if an argment is null.</exception>
        /// <exception cref="ArgumentException">Throws if the localFolder path is a file.</exception>
        bool DownloadFolder(ResourceId folderId, string serverFolderPath, string localFolder);
    }
}
