using Autodesk.ConsumerHelpers.Storage;
using Autodesk.ConsumerHelpers.Storage.Response.XML;
using System.Collections.Generic;

namespace WelmeRen.Web.Storage.IO
{
	/// <summary>
	/// Upload progress callback; ratio is the share done, customData is the caller's own value
	/// passed through.
	/// </summary>
	public delegate void UploadRatioDelegate(double ratio, string itemName, object customData);

	public class PublishProcessArgument
	{
		public PublishProcessArgument()
		{
			// Defaults to the whole span, 1.0, so a single upload reports its progress across the
			// full range.
			CurrentFraction = 1.0;
		}

		public UploadRatioDelegate PublishRatioHandler { get; set; }

		public object CallbackData { get; set; }

		public double Ratio { get; set; }

		public double CurrentFraction { get; set;}

		/// <summary>
		/// Optional hook that receives a record of storage changes made while publishing.
		/// </summary>
		public IStorageChangeRecorder StorageChangeRecorder { get; set; }
	}

    public interface IWriter
    {
        /// <summary>
        /// Throws when the name already exists and replaceIfExists is false; an unchanged CRC
        /// returns the existing record.
        /// </summary>
        File UploadFile(string localPath, ResourceId parentFolderId, bool replaceIfExists, bool makePublic);

        File UploadFile(string localPath, string serverParentFolder, bool replaceIfExists, bool makePublic);

        File UpdateFile(string localPath, ResourceId parentFolderId, ResourceId fileId, string format, Dictionary<string, string> metaData, bool makePublic);

        File UpdateFile(string localPath, string serverPath, string format, Dictionary<string, string> metaData, bool makePublic);

        ResourceId NewFolder(ResourceId parentFolderId, string newFolderName, ref StoredItem folderItem);

        ResourceId NewFolder(string parentFolder, string newFolderName, ref StoredItem folderItem);

        /// <summary>
        /// With asChild a folder named after localFolder is created or reused under the parent
        /// first.
        /// </summary>
        ResourceId UploadFolder(string localFolder, ResourceId parentFolderId, bool forceReplace, bool makePublic, bool asChild, string[] filteredNames);

        ResourceId UploadFolder(string localFolder, string parentServerFolderPath, bool forceReplace, bool makePublic, bool asChild, string[] filteredNames);

        void DeleteFile(ResourceId parentFolderId, ResourceId fileId);

        void DeleteFile(string serverFilePath);

        /// <summary>
        /// Deletes all contents depth-first, then the folder itself.
        /// </summary>
        void DeleteFolder(ResourceId folderId);

        void DeleteFolder(string serverPath);

        void RenameFolder(ResourceId folderId, string newFolderName);

        void RenameFolder(string serverPath, string newFolderName);

        void MoveStoredItems(ResourceId folderId, IEnumerable<KeyValuePair<StoredItemType, ResourceId>> movedItems);

        /// <summary>
        /// Path-based methods throw while this is null.
        /// </summary>
        IPathIdConverter PathIdConverter { get; set; }
    }
}
