/*
 * Implements the IOCommon reader and writer hooks by forwarding each call to a
 * DesktopStorageConsumer built in the constructor. The constructor derives consumer settings from
 * the target environment. It takes the storage location and service id from SERVICE_INFO and the
 * user id from the settings. A non-empty serviceId argument replaces the configured one. Most
 * overrides pass the ResourceId's Value through, so this class adds no caching or path logic of
 * its own.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.IO
{
    public class OpenAuthIO : IOCommon
    {
        private readonly ConsumerHelpers.Storage.DesktopStorageConsumer _storageConsumer;

        /// <summary>
        /// pathIdConverter may be null here and assigned later through the PathIdConverter
        /// property, as OpenAuthStorageIO does.
        /// </summary>
        public OpenAuthIO(WelmeRen.Web.Storage.Data.StorageEnums.NitrogenEnvironment env, IPathIdConverter pathIdConverter, string serviceId = null)
            : base(pathIdConverter)
        {
            var settings = new ConsumerHelpers.Settings(env);

            var consumerSettings = ConsumerHelpers.Identity.ConsumerSettings.CreateFrom(settings);
	        var ss = settings.SERVICE_INFO["storageLocation"];
            // The initializer sets ServiceId and UserId from settings first. The explicit
            // serviceId check below then runs after construction, so it wins.
            _storageConsumer = new ConsumerHelpers.Storage.DesktopStorageConsumer(consumerSettings, ss)
            {
                ServiceId = settings.SERVICE_INFO["serviceId"],
                UserId = settings.FactorySpace_UserId
            };
            // A null or empty argument keeps the settings value.
            if (!String.IsNullOrEmpty(serviceId))
            {
                _storageConsumer.ServiceId = serviceId;
            }
        }

        // IReader implementation
        protected override ConsumerHelpers.Storage.Response.StorageResponse _ListFolder(ResourceId folderId)
        {
            // Lists the contents of the folder by its raw id string; IOCommon supplies the reader
            // surface on top of this.
            return _storageConsumer.List(folderId.Value);
        }

        /// <summary>
        /// startPosition is forwarded so that reads can begin partway into the file.
        /// </summary>
        protected override Stream _GetFileStream(ResourceId folderId, ResourceId fileId, long startPosition)
        {
            return _storageConsumer.GetFileStream(folderId.Value, fileId.Value, startPosition);
        }

        protected override WebHeaderCollection _GetFileHeaders(ResourceId folderId, ResourceId fileId)
        {
            return _storageConsumer.GetFileHeaders(folderId.Value, fileId.Value);
        }

        // IWriter implementation
        protected override ConsumerHelpers.Storage.Response.StorageResponse _PostFile(string localFilePath, ResourceId folderId, Dictionary<string, string> metadata, bool makePublic)
        {
            return _storageConsumer.PostFile(localFilePath, folderId.Value, metadata, makePublic);
        }

        protected override ConsumerHelpers.Storage.Response.StorageResponse _PutFile(string localFilePath, ResourceId folderId, ResourceId fileId, string format, Dictionary<string, string> metadata, bool makePublic)
        {
            return _storageConsumer.PutFile(localFilePath, folderId.Value, fileId.Value, format, metadata, makePublic);
        }

        protected override void _DeleteFile(ResourceId parentFolderId, ResourceId fileId)
        {
            _storageConsumer.DeleteFile(parentFolderId.Value, fileId.Value);
        }

        protected override ConsumerHelpers.Storage.Response.StorageResponse _PostFolder(
            string newFolderName, ResourceId parentFolderId,
            Dictionary<string, string> metadata)
        {
            return _storageConsumer.PostFolder(newFolderName, metadata, parentFolderId);
        }

        protected override void _DeleteEmptyFolder(ResourceId folderId)
        {
            _storageConsumer.DeleteFolder(folderId);
        }

        protected override ConsumerHelpers.Storage.Response.StorageResponse _PutFolder(string newFolderName,
            Dictionary<string, string> metadata,
            ResourceId folderId)
        {
            return _storageConsumer.PutFolder(newFolderName, metadata, folderId);
        }

        protected override ConsumerHelpers.Storage.Response.StorageResponse _MoveStoredItems(ResourceId folderId, IEnumerable<KeyValuePair<ConsumerHelpers.Storage.StoredItemType, ResourceId>> movedItems)
        {
            // Each pair's ResourceId is passed where a String is expected, which relies on
            // ResourceId converting implicitly to string. The item type keys are kept as they are.
            return _storageConsumer.MoveStoredItems(folderId, movedItems.Select(it => new KeyValuePair<ConsumerHelpers.Storage.StoredItemType, String>(it.Key, it.Value)));
        }
    }
}
