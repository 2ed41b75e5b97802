/*
 * Extension methods that report file and folder operations on storage to an
 * IStorageChangeRecorder. Each operation can be marked as begun, ended or aborted, and the
 * recorder can later be asked whether it ended. Each kind of operation uses a fixed change name
 * such as UploadFile or DeleteFolder, and one private helper builds its identity parameters, so
 * the Before, After, Abort and Is calls for one operation send identical identities. With a null
 * recorder the Is methods answer false.
 */
using System.Collections.Generic;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.Log
{
    /// <summary>
    /// Internal, so these extensions are visible only inside this assembly.
    /// </summary>
    internal static class UploadAssetLogUtils
    {
        /// <summary>
        /// An upload is identified by its local path alone. The Before and Abort methods take no
        /// resource ids, and no return parameters are sent at the start.
        /// </summary>
        public static void OnBeforeUploadFile(this IStorageChangeRecorder storageChangeRecorder, string localFilePath)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateUploadFileIdentityParams(localFilePath);
            storageChangeRecorder.OnChangeBegin("UploadFile", identityParams, null);
        }

        /// <summary>
        /// Sends the same path identity as OnBeforeUploadFile, plus the ids from the upload as
        /// return parameters. For example, path docs/a.png with parent p1 and new file f9 gives
        /// identity {LocalFilePath=docs/a.png} and return values {ParentId=p1, Id=f9}.
        /// </summary>
        public static void OnAfterUploadFile(this IStorageChangeRecorder storageChangeRecorder, string localFilePath,
            ResourceId parentId, ResourceId fileId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateUploadFileIdentityParams(localFilePath);

            var returnParams = new Dictionary<string, string>
            {
                {"ParentId", parentId.Value},
                {"Id", fileId.Value}
            };

            storageChangeRecorder.OnChangeEnd("UploadFile", identityParams, returnParams);
        }

        /// <summary>
        /// The abort reuses the path-only identity and sends no return values, so it carries the
        /// same identity as the begin call for that path.
        /// </summary>
        public static void OnAbortUploadFile(this IStorageChangeRecorder storageChangeRecorder, string localFilePath)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateUploadFileIdentityParams(localFilePath);
            storageChangeRecorder.OnChangeAbort("UploadFile", identityParams, null);
        }

        /// <summary>
        /// The answer comes entirely from the recorder's IsChangeEnd for the UploadFile change with
        /// this path identity; the storage itself is not checked.
        /// </summary>
        public static bool IsFileUploadedLastTime(this IStorageChangeRecorder storageChangeRecorder, string localFilePath)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return false;

            var identityParams = CreateUploadFileIdentityParams(localFilePath);
            return storageChangeRecorder.IsChangeEnd("UploadFile", identityParams);
        }

        /// <summary>
        /// The identity of an update holds the local path and both ids, so the same path with a
        /// different file id forms a different identity. The ids are turned into strings with a
        /// cast, where the other helpers read the Value property.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> CreateUpdateFileIdentityParams(string localFilePath,
            ResourceId parentId, ResourceId fileId)
        {
            return new Dictionary<string, string>
            {
                {"LocalFilePath", localFilePath},
                {"ParentId", (string)parentId},
                {"Id", (string)fileId}
            };
        }

        /// <summary>
        /// Takes the ids of an existing file, which OnBeforeUploadFile does not, and puts them into
        /// the identity sent when UpdateFile begins.
        /// </summary>
        public static void OnBeforeUpdateFile(this IStorageChangeRecorder storageChangeRecorder, string localFilePath,
            ResourceId parentId,
            ResourceId fileId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateUpdateFileIdentityParams(localFilePath, parentId, fileId);
            storageChangeRecorder.OnChangeBegin("UpdateFile", identityParams, null);
        }

        /// <summary>
        /// Unlike an ended upload, an ended update sends no return parameters; everything it
        /// records is already in the identity.
        /// </summary>
        public static void OnAfterUpdateFile(this IStorageChangeRecorder storageChangeRecorder, string localFilePath,
            ResourceId parentId,
            ResourceId fileId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateUpdateFileIdentityParams(localFilePath, parentId, fileId);
            storageChangeRecorder.OnChangeEnd("UpdateFile", identityParams, null);
        }

        public static void OnAbortUpdateFile(this IStorageChangeRecorder storageChangeRecorder, string localFilePath,
            ResourceId parentId,
            ResourceId fileId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateUpdateFileIdentityParams(localFilePath, parentId, fileId);
            storageChangeRecorder.OnChangeAbort("UpdateFile", identityParams, null);
        }

        /// <summary>
        /// Needs the same path and both ids as the earlier calls to form the same identity.
        /// </summary>
        public static bool IsFileUpdatedLastTime(this IStorageChangeRecorder storageChangeRecorder,
            string localFilePath,
            ResourceId parentId, ResourceId fileId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return false;

            var identityParams = CreateUpdateFileIdentityParams(localFilePath, parentId, fileId);
            return storageChangeRecorder.IsChangeEnd("UpdateFile", identityParams);
        }

        /// <summary>
        /// A file delete is identified by its parent and file id only, with no local path.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> CreateDeleteFileIdentityParams(ResourceId parentId,
            ResourceId fileId)
        {
            return new Dictionary<string, string>
            {
                {"ParentId", parentId.Value},
                {"Id", fileId.Value}
            };
        }

        public static void OnBeforeDeleteFile(this IStorageChangeRecorder storageChangeRecorder, ResourceId parentId,
            ResourceId fileId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateDeleteFileIdentityParams(parentId, fileId);
            storageChangeRecorder.OnChangeBegin("DeleteFile", identityParams, null);
        }

        public static void OnAfterDeleteFile(this IStorageChangeRecorder storageChangeHandler, ResourceId parentId,
            ResourceId fileId)
        {
            if (storageChangeHandler == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateDeleteFileIdentityParams(parentId, fileId);
            storageChangeHandler.OnChangeEnd("DeleteFile", identityParams, null);
        }

        public static void OnAbortDeleteFile(this IStorageChangeRecorder storageChangeHandler, ResourceId parentId,
            ResourceId fileId)
        {
            if (storageChangeHandler == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateDeleteFileIdentityParams(parentId, fileId);
            storageChangeHandler.OnChangeAbort("DeleteFile", identityParams, null);
        }

        /// <summary>
        /// Uses the same two ids as the begin call; if either id differs, the identity differs.
        /// </summary>
        public static bool IsFileDeletedLastTime(this IStorageChangeRecorder storageChangeHandler,
            ResourceId parentId,
            ResourceId fileId)
        {
            if (storageChangeHandler == null) // allow nulls for no log initialize
                return false;

            var identityParams = CreateDeleteFileIdentityParams(parentId, fileId);
            return storageChangeHandler.IsChangeEnd("DeleteFile", identityParams);
        }

        /// <summary>
        /// A new folder is identified by its name under a parent, because the folder id is not an
        /// argument until OnAfterAddFolder, which sends it as a return parameter.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> CreateAddFolderIdentityParams(
            string newFolderName, ResourceId parentId)
        {
            return new Dictionary<string, string>
            {
                {"FolderName", newFolderName},
                {"ParentId", (string)parentId}
            };
        }

        /// <summary>
        /// A single-key identity shared by all four UploadFile methods; a null path is stored as a
        /// null value, which Dictionary allows.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> CreateUploadFileIdentityParams(string localFilePath)
        {
            return new Dictionary<string, string>
            {
                {"LocalFilePath", localFilePath},
            };
        }

        public static void OnBeforeAddFolder(this IStorageChangeRecorder storageChangeRecorder, string newFolderName,
            ResourceId parentId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateAddFolderIdentityParams(newFolderName, parentId);
            storageChangeRecorder.OnChangeBegin("AddFolder", identityParams, null);
        }

        /// <summary>
        /// The name and parent form the identity, and folderId, taken only here, goes into the
        /// return parameters as Id. For example, folder Images under parent p1 that gets id d7
        /// gives identity {FolderName=Images, ParentId=p1} and return values {Id=d7}.
        /// </summary>
        public static void OnAfterAddFolder(this IStorageChangeRecorder storageChangeRecorder, string newFolderName,
            ResourceId parentId,
            ResourceId folderId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateAddFolderIdentityParams(newFolderName, parentId);

            var returnParams = new Dictionary<string, string>
            {
                {"Id", folderId.Value}
            };

            storageChangeRecorder.OnChangeEnd("AddFolder", identityParams, returnParams);
        }

        /// <summary>
        /// The abort passes only the name and parent, the same identity as the begin call, since
        /// this method takes no folder id.
        /// </summary>
        public static void OnAbortAddFolder(this IStorageChangeRecorder storageChangeRecorder, string newFolderName,
            ResourceId parentId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateAddFolderIdentityParams(newFolderName, parentId);
            storageChangeRecorder.OnChangeAbort("AddFolder", identityParams, null);
        }

        /// <summary>
        /// Checked by folder name and parent, so the question is whether a folder with this name
        /// was added under this parent, not which id it received.
        /// </summary>
        public static bool IsFolderAddedLastTime(this IStorageChangeRecorder storageChangeRecorder,
            string newFolderName,
            ResourceId parentId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return false;

            var identityParams = CreateAddFolderIdentityParams(newFolderName, parentId);
            return storageChangeRecorder.IsChangeEnd("AddFolder", identityParams);
        }

        /// <summary>
        /// A folder delete is identified by the folder id alone, without its parent, unlike a file
        /// delete.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> CreateDeleteFolderIdentityParams(
            ResourceId folderId)
        {
            return new Dictionary<string, string>
            {
                {"Id", folderId.Value}
            };
        }

        public static void OnBeforeDeleteFolder(this IStorageChangeRecorder storageChangeRecorder, ResourceId folderId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateDeleteFolderIdentityParams(folderId);
            storageChangeRecorder.OnChangeBegin("DeleteFolder", identityParams, null);
        }

        /// <summary>
        /// Ending and aborting a folder delete send no return values, so the id identity is all
        /// that is passed.
        /// </summary>
        public static void OnAfterDeleteFolder(this IStorageChangeRecorder storageChangeRecorder, ResourceId folderId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateDeleteFolderIdentityParams(folderId);
            storageChangeRecorder.OnChangeEnd("DeleteFolder", identityParams, null);
        }

        public static void OnAbortDeleteFolder(this IStorageChangeRecorder storageChangeRecorder, ResourceId folderId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;

            var identityParams = CreateDeleteFolderIdentityParams(folderId);
            storageChangeRecorder.OnChangeAbort("DeleteFolder", identityParams, null);
        }

        /// <summary>
        /// Asks about the DeleteFolder change for this id alone.
        /// </summary>
        public static bool IsFolderDeletedLastTime(this IStorageChangeRecorder storageChangeRecorder,
            ResourceId folderId)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return false;

            var identityParams = CreateDeleteFolderIdentityParams(folderId);
            return storageChangeRecorder.IsChangeEnd("DeleteFolder", identityParams);
        }

        /// <summary>
        /// IndexAsset, UpdateList and UpdateToc carry no parameters, so the change name is all the
        /// recorder receives to tell these steps apart.
        /// </summary>
        public static void OnBeforeIndexAsset(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeBegin("IndexAsset", null, null);
        }

        public static void OnAfterIndexAsset(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeEnd("IndexAsset", null, null);
        }

        public static void OnAbortIndexAsset(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeAbort("IndexAsset", null, null);
        }

        public static bool IsAssetIndexedLastTime(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return false;

            return storageChangeRecorder.IsChangeEnd("IndexAsset", null);
        }

        public static void OnBeforeUpdateList(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeBegin("UpdateList", null, null);
        }

        public static void OnAfterUpdateList(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeEnd("UpdateList", null, null);
        }

        public static void OnAbortUpdateList(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeAbort("UpdateList", null, null);
        }

        public static bool IsListUpdatedLastTime(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return false;

            return storageChangeRecorder.IsChangeEnd("UpdateList", null);
        }

        /// <summary>
        /// UpdateToc follows the same parameterless pattern as IndexAsset and UpdateList, and
        /// differs only in its change name.
        /// </summary>
        public static void OnBeforeUpdateToc(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeBegin("UpdateToc", null, null);
        }

        public static void OnAfterUpdateToc(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeEnd("UpdateToc", null, null);
        }

        public static void OnAbortUpdateToc(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return;
            storageChangeRecorder.OnChangeAbort("UpdateToc", null, null);
        }

        public static bool IsTocUpdatedLastTime(this IStorageChangeRecorder storageChangeRecorder)
        {
            if (storageChangeRecorder == null) // allow nulls for no log initialize
                return false;

            return storageChangeRecorder.IsChangeEnd("UpdateToc", null);
        }
    }
}
