/*
 * Builds listing, downloading, uploading, deleting and renaming of a remote folder/file store on
 * top of a few abstract raw operations that subclasses provide. Each path-based overload uses
 * PathIdConverter to turn a server path into a ResourceId, and for files also reads the parent
 * folder id from the resolved item, then calls the id-based overload. Recursive work (full
 * listing, folder download, folder upload, folder delete) walks the tree by listing one folder per
 * call to _ListFolder. PathIdConverter is the one piece of shared state, and every path-based
 * overload checks that it is non-null before using it.
 */
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Exceptions;
using ConsumerHelpers.Storage.Response;
using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Core.Misc;
using WelmeRen.Web.Storage.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using File = ConsumerHelpers.Storage.Response.XML.File;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.IO
{
	public abstract class IOCommon : IIO, IReader, IWriter
	{
		/// <summary>
		/// This is settable, so it can become null after construction. That is why each path-based
		/// overload checks it again instead of relying on the constructor.
		/// </summary>
		public IPathIdConverter PathIdConverter { get; set; }

		public IOCommon(IPathIdConverter pathIdConverter)
		{
			// With no converter supplied, a DynamicPathIdConverter is built over this instance. It
			// receives the object before any subclass constructor body has run.
			PathIdConverter = pathIdConverter ?? new DynamicPathIdConverter(this);
		}

		/// <summary>
		/// This is the raw listing of one folder. The Folders and Files collections of its Response
		/// drive every listing, every existence check made before an upload or a new folder, and
		/// recursive deletion.
		/// </summary>
		protected abstract StorageResponse _ListFolder(ResourceId folderId);

		/// <summary>
		/// No paths are built here; items come straight from one listing call. Folders are added
		/// before files, and only the kinds whose flag is set are included: Both (3) gives both,
		/// and File gives files only.
		/// </summary>
		public IEnumerable<StoredItem> List(ResourceId folderId, ListType listType)
		{
			Response response = _ListFolder(folderId).Response;

			List<StoredItem> items = new List<StoredItem>();
			if (listType.HasFlag(ListType.Folder)) items.AddRange(response.Folders);
			if (listType.HasFlag(ListType.File)) items.AddRange(response.Files);

			return items;
		}

		public IEnumerable<StoredItem> List(string parentFolderPath, ListType listType)
		{
			if (PathIdConverter == null) throw new NullReferenceException("PathIdConverter");

			// The path is made to end with a separator, the same form the recursive listing uses
			// for folder keys, before it is resolved.
			ServerPath.EnsureDirectoryTerminated(ref parentFolderPath);

			ResourceId folderId = PathIdConverter.GetId(parentFolderPath, true);

			return List(folderId, listType);
		}

		public IDictionary<string, StoredItem> List(ResourceId baseFolderId, bool recursive)
		{
			if (PathIdConverter == null) throw new NullReferenceException("PathIdConverter");

			// Keys ignore case, so "/a/B.txt" and "/a/b.txt" fall into one entry, and the item
			// listed later replaces the earlier one.
			Dictionary<string, StoredItem> itemMap = new Dictionary<string, StoredItem>(StringComparer.OrdinalIgnoreCase);

			string baseServerPath = PathIdConverter.GetPath(baseFolderId);

			// The base path must end with a separator before the walk starts, because child keys
			// are built by combining it with item names.
			ServerPath.EnsureDirectoryTerminated(ref baseServerPath);

			_ListFolder(baseFolderId, baseServerPath, ref itemMap, recursive);

			return itemMap;
		}

		public IDictionary<string, StoredItem> List(string basePath, bool recursive)
		{
			if (PathIdConverter == null) throw new NullReferenceException("PathIdConverter");

			ServerPath.EnsureDirectoryTerminated(ref basePath);

			Dictionary<string, StoredItem> itemMap = new Dictionary<string, StoredItem>(StringComparer.OrdinalIgnoreCase);

			string folderId = PathIdConverter.GetId(basePath, true);
			_ListFolder(new ResourceId(folderId), basePath, ref itemMap, recursive);

			return itemMap;
		}

		/// <summary>
		/// The absolute path of every stored item in a given folder.
		/// When the "recursive" parameter is set, this includes all the FULL path of every file and
		/// folder under the given folder.
		/// </summary>
		private void _ListFolder(ResourceId folderId, string baseServerPath, ref Dictionary<string, StoredItem> itemMap, bool recursive)
		{
			StorageResponse storageResponse = _ListFolder(folderId);

			Response response = storageResponse.Response;
			// Files are keyed by their full path with no trailing separator. Example: base "/a/"
			// and file "c.txt" give "/a/c.txt".
			foreach (File file in response.Files)
			{
				string filePath = ServerPath.Combine(baseServerPath, file.name);
				// The indexer assigns, so a duplicate key overwrites the earlier entry instead of
				// throwing.
				itemMap[filePath] = file;
			}

			foreach (Folder folder in response.Folders)
			{
				string folderPath = ServerPath.Combine(baseServerPath, folder.name);
				// Folder keys always end with '/'. Example: base "/a/" and folder "b" give
				// "/a/b/". DownloadFolder depends on this trailing separator to tell folders from
				// files.
				ServerPath.EnsureDirectoryTerminated(ref folderPath);

				itemMap[folderPath] = folder;

				// The walk is depth-first in the order the response lists folders, with one server
				// listing per folder visited.
				if (recursive)
					_ListFolder(new ResourceId(folder.id), folderPath, ref itemMap, recursive);
			}
		}

		/// <summary>
		/// Returns the file content starting at the given byte offset. GetFile relies on this to
		/// resume after a stream ends early.
		/// </summary>
		protected abstract Stream _GetFileStream(ResourceId folderId, ResourceId fileId, long startFrom);

		/// <summary>
		/// Returns the headers for the specified file
		/// </summary>
		public WebHeaderCollection GetFileHeaders(ResourceId folderId, ResourceId fileId)
		{
			return _GetFileHeaders(folderId, fileId);
		}

		public WebHeaderCollection GetFileHeaders(string serverFilePath)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			StoredItem item;
			ResourceId fileId = PathIdConverter.GetId(serverFilePath, out item, true);

			// The file's own StoredItem provides the parent folder id that the id-based overload
			// needs.
			return GetFileHeaders(new ResourceId(item.parentId), fileId);
		}

		public string GetFile(ResourceId folderId, ResourceId fileId, string localFilePath)
		{
			// The parent directory is created first. FileMode.Create then truncates any existing
			// file at that path, and the using block closes the stream even if the download
			// throws.
			PathUtilities.EnsureDirectoryExists(Path.GetDirectoryName(localFilePath));

			using (FileStream fileStream = new FileStream(localFilePath, FileMode.Create))
			{
				GetFile(folderId, fileId, fileStream);
			}

			return localFilePath;
		}

		public string GetFile(string serverPath, string localFilePath)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			StoredItem fileItem = null;
			ResourceId fileId = PathIdConverter.GetId(serverPath, out fileItem, true);
			ResourceId folderId = new ResourceId(fileItem.parentId);

			return GetFile(folderId, fileId, localFilePath);
		}

		/// <summary>
		/// Content-Length from the headers sets the target size. A fresh stream is then opened at
		/// the current offset for each pass until that many bytes have been copied. Example: for a
		/// 10,000-byte file where the first stream delivers 6,000 bytes, the second pass requests
		/// from offset 6,000.
		/// </summary>
		public void GetFile(ResourceId folderId, ResourceId fileId, Stream outputStream)
		{
			WebHeaderCollection headers = GetFileHeaders(folderId, fileId);
			// long.Parse throws ArgumentNullException if the header is absent and FormatException
			// if it is not a number, so the download never starts in those cases.
			long fileSize = long.Parse(headers["Content-Length"]);

			long startPosition = 0;
			while (true)
			{
				using (Stream stream = GetFileStream(folderId, fileId, startPosition))
				{
					long bytesRead = StreamMethods.CopyStream(stream, outputStream);

					// The offset advances by the byte count that CopyStream returns, and that
					// value is used as the start position for the next request.
					startPosition += bytesRead;

					// A stream that yields zero bytes before the size is reached ends the download with
					// an error; a zero-byte file stops after one pass.
					if (startPosition >= fileSize)
						break;
					if (bytesRead == 0)
						throw new IOException(String.Format("Stream ended at offset {0} of {1} bytes.", startPosition, fileSize));
				}
			}
		}

		public void GetFile(string serverPath, Stream outputStream)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			StoredItem fileItem = null;
			ResourceId fileId = PathIdConverter.GetId(serverPath, out fileItem, true);
			ResourceId folderId = new ResourceId(fileItem.parentId);

			GetFile(folderId, fileId, outputStream);
		}

		public Stream GetFileStream(ResourceId folderId, ResourceId fileId, long startPosition)
		{
			return _GetFileStream(folderId, fileId, startPosition);
		}

		public Stream GetFileStream(string serverPath, long startFrom)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			StoredItem fileItem = null;
			ResourceId fileId = PathIdConverter.GetId(serverPath, out fileItem, true);
			ResourceId folderId = new ResourceId(fileItem.parentId);

			return GetFileStream(folderId, fileId, startFrom);
		}

		public bool DownloadFolder(ResourceId folderId, string localFolder)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			// The folder's server path is needed because DownloadFolder turns each item key into a
			// local path relative to it.
			string serverFolderPath = PathIdConverter.GetPath(folderId);

			return DownloadFolder(folderId, serverFolderPath, localFolder);
		}

		public bool DownloadFolder(string serverPath, string localFolder)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			ServerPath.EnsureDirectoryTerminated(ref serverPath);
			ResourceId folderId = PathIdConverter.GetId(serverPath, true);

			return DownloadFolder(folderId, serverPath, localFolder);
		}

		public bool DownloadFolder(ResourceId folderId, string serverFolderPath, string localFolder)
		{
			// Only this folder's own items are listed; each subfolder is downloaded by the
			// recursive call below, with its files requested under their own folder.
			IDictionary<string, StoredItem> _itemMap = List(serverFolderPath, false);

			// A folder with no items returns false right away. Results of the recursive calls
			// below are ignored, so an empty subfolder still gets its local directory created
			// while the parent returns true.
			if (_itemMap.Count <= 0) return false;

			foreach (var keyVal in _itemMap)
			{
				string itemServerPath = keyVal.Key;

				// Removes the server folder prefix from the key. Example: key "/a/docs/" under
				// "/a/" gives "docs/", which becomes "docs\" where the directory separator is a
				// backslash.
				string relativePath = itemServerPath.Substring(serverFolderPath.Length);
				string relativeWinPath = relativePath.Replace('/', Path.DirectorySeparatorChar);
				// A name containing ".." that would land outside localFolder makes this throw,
				// which aborts the rest of the download.
				string itemLocalPath = CombineWithinFolder(localFolder, relativeWinPath);

				// A trailing '/' is the marker the listing puts on folder keys.
				if (itemServerPath.EndsWith('/'.ToString()))
				{
					DirectoryInfo itemDir = new DirectoryInfo(itemLocalPath);
					PathUtilities.EnsureDirectoryExists(itemDir);

					// The full server key, with its trailing '/', becomes the subfolder's
					// serverFolderPath, so its own keys can be stripped the same way.
					DownloadFolder(new ResourceId(keyVal.Value.id), keyVal.Key, itemDir.FullName);
				}
				else
				{
					// Files are requested using the id of the folder being walked as their parent.
					GetFile(folderId, new ResourceId(keyVal.Value.id), itemLocalPath);
				}
			}

			return true;
		}

		/// <summary>
		/// Resolves both paths to full form and requires the result to start with the base plus a
		/// separator, compared without regard to case. Example: base "C:\out" and "..\x" resolve to
		/// "C:\x", which fails the check. A relative path that resolves to the base itself also
		/// fails. An empty base means the current directory.
		/// </summary>
		private static string CombineWithinFolder(string baseFolder, string relativePath)
		{
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
			string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

			if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException(string.Format("Item path, {0}, resolves outside of the local folder", relativePath));

			return fullPath;
		}

		public File UploadFile(string localPath, ResourceId parentFolderId, bool replaceIfExists, bool makePublic)
		{
			if (string.IsNullOrEmpty((localPath))) throw new ArgumentNullException("localPath");

			FileInfo fileInfo = new FileInfo(localPath);
			// The local file must exist; otherwise FileNotFoundException is thrown before any
			// server call.
			if (!fileInfo.Exists) throw new FileNotFoundException();

			return _UploadFile(fileInfo, parentFolderId, replaceIfExists, makePublic);
		}

		public File UploadFile(string localPath, string serverParentFolder, bool replaceIfExists, bool makePublic)
		{
			if (string.IsNullOrEmpty((serverParentFolder))) throw new ArgumentNullException("serverPath");
			if (PathIdConverter == null) throw new NullReferenceException("PathIdConverter");

			ResourceId parentFolderId = PathIdConverter.GetId(serverParentFolder, true);

			return UploadFile(localPath, parentFolderId, replaceIfExists, makePublic);
		}

		protected abstract StorageResponse _PostFile(string localFilePath, ResourceId folderId, Dictionary<string, string> metadata, bool makePublic);
		protected abstract StorageResponse _PutFile(string localFilePath, ResourceId folderId, ResourceId fileId, string format, Dictionary<string, string> metadata, bool makePublic);
		/// <summary>
		/// Looks up the file name in one listing of the parent folder. If it is absent, the file is
		/// POSTed. If it is present and replacement is allowed, the local CRC is compared with the
		/// server CRC and the file is PUT only when they differ. If it is present and replacement
		/// is not allowed, the method throws.
		/// </summary>
		private File _UploadFile(FileInfo localFile, ResourceId parentFolderId, bool replaceIfExists, bool makePublic)
		{
			if (PathIdConverter == null) throw new NullReferenceException("PathIdConverter");

			//retrieve all children
			string fileName = localFile.Name;

			StorageResponse folderResponse = _ListFolder(parentFolderId);
			Response response = folderResponse.Response;
			File serverFile = ResponseMethods.GetFile(response, fileName);

			//if file does not exist, create the file
			if (null == serverFile)
			{
				//create new file
				StorageResponse newFileResponse = _PostFile(localFile.FullName, parentFolderId, null, makePublic);

				// A null response from the create call gives a null result instead of an
				// exception.
				if (null == newFileResponse) return null;

				//retrieve file xml fragment
				if (newFileResponse.Response.Files != null)
				{
					// Only the first file element of the response is returned.
					return newFileResponse.Response.Files[0];
				}
			}
			else
			{
				//if replace is true, force the update
				if (replaceIfExists)
				{
					string localCRC = CrcUtil.CalcCrc(localFile);

					// The CRCs are compared as exact strings. When they match, the existing server
					// item is returned and nothing is uploaded.
					if (localCRC == serverFile.crc)
						return serverFile;

					// The replacement is sent with an empty format string and no metadata.
					StorageResponse newFileResponse = _PutFile(localFile.FullName, parentFolderId, new ResourceId(serverFile.id), string.Empty, null, makePublic);

					if (newFileResponse.Response.Files != null)
						return newFileResponse.Response.Files[0];
				}
				else
				{
					throw new InvalidOperationException(string.Format("Specified file, {0}, already exists in server folder", localFile.Name));
				}
			}

			// This is reached when the create or replace response has no Files collection.
			return null;
		}

		/// <summary>
		/// Unlike UploadFile, this sends a PUT straight away, with no existence check and no CRC
		/// comparison. It returns the first file in the response, or null when the response has no
		/// Files.
		/// </summary>
		public File UpdateFile(string localPath, ResourceId parentFolderId, ResourceId fileId, string format, Dictionary<string, string> metaData, bool makePublic)
		{
			if (string.IsNullOrEmpty((localPath))) throw new ArgumentNullException("localPath");

			//create new file
			StorageResponse newFileResponse = _PutFile(localPath, parentFolderId, fileId, format, metaData, makePublic);

			//retrieve file xml fragment
			if (newFileResponse.Response.Files != null)
			{
				return newFileResponse.Response.Files[0];
			}

			return null;
		}

		public File UpdateFile(string localPath, string serverPath, string format, Dictionary<string, string> metaData, bool makePublic)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			StoredItem fileDesc;
			ResourceId fileId = PathIdConverter.GetId(serverPath, out fileDesc, true);
			ResourceId parentFolderId = new ResourceId(fileDesc.parentId);

			return UpdateFile(localPath, parentFolderId, fileId, format, metaData, makePublic);
		}

		protected abstract void _DeleteFile(ResourceId parentFolderId, ResourceId fileId);
		public void DeleteFile(ResourceId parentFolderId, ResourceId fileId)
		{
			_DeleteFile(parentFolderId, fileId);
		}

		public void DeleteFile(string serverFilePath)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			StoredItem fileItem;
			ResourceId fileId = PathIdConverter.GetId(serverFilePath, out fileItem, true);

			// The parent id comes from the resolved file item, because DeleteFile needs both ids.
			DeleteFile(new ResourceId(fileItem.parentId), fileId);
		}

		public ResourceId NewFolder(ResourceId parentFolderId, string newFolderName, ref StoredItem folderItem)
		{
			// Only a bare name is accepted; either '/' or '\' causes a rejection before any server
			// call.
			if (newFolderName.Contains('/') || newFolderName.Contains("\\"))
				throw new ArgumentException("Cannot contain path separators. Just specify the new folder name", newFolderName);

			return _NewFolder(parentFolderId, newFolderName, ref folderItem);
		}

		public ResourceId NewFolder(string parentFolder, string newFolderName, ref StoredItem folderItem)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			ResourceId parentFolderId = PathIdConverter.GetId(parentFolder, true);

			return NewFolder(parentFolderId, newFolderName, ref folderItem);
		}

		protected abstract StorageResponse _PostFolder(string newFolderName, ResourceId parentFolderId, Dictionary<string, string> metadata);
		/// <summary>
		/// Lists the parent and throws if a folder with the same name already exists. Otherwise it
		/// POSTs the new folder. folderItem is set only when the response contains Folders; if it
		/// doesn't, the caller's value stays unchanged and ResourceId.Null is returned.
		/// </summary>
		private ResourceId _NewFolder(ResourceId parentFolderId, string newFolderName, ref StoredItem folderItem)
		{
			ResourceId newFolderId = ResourceId.Null;

			StorageResponse folderResponse = _ListFolder(parentFolderId);
			Response response = folderResponse.Response;

			Folder folderInfo = ResponseMethods.GetFolder(response, newFolderName);
			if (null != folderInfo)
				throw new InvalidOperationException("The folder has been created.");

			StorageResponse newFolderResponse = _PostFolder(newFolderName, parentFolderId, null);
			if (newFolderResponse.Response.Folders != null)
			{
				folderItem = newFolderResponse.Response.Folders[0];
				newFolderId = new ResourceId(folderItem.id);
			}

			return newFolderId;
		}

		/// <summary>
		/// Hidden entries and entries whose exact name is in filteredNames are skipped. Files are
		/// uploaded before subfolders, and forceReplace is passed as replaceIfExists, so false
		/// throws on an existing file. asChild carries into every recursive call. When it is false,
		/// the files of every subdirectory go into the same server folder; for example, "src/a.txt"
		/// and "src/lib/b.txt" both land in the parent.
		/// </summary>
		public ResourceId UploadFolder(string localFolder, ResourceId parentFolderId, bool forceReplace, bool makePublic, bool asChild, string[] filteredNames)
		{
			ResourceId serverFolderId = parentFolderId;
			DirectoryInfo localFolderInfo = new DirectoryInfo(localFolder);

			//when asChild is set, first create a folder with localFolder's name
			if (asChild)
			{
				StorageResponse getServerFolder = _ListFolder(parentFolderId);

				Folder serverFolderInfo = ResponseMethods.GetFolder(getServerFolder.Response, localFolderInfo.Name);
				// An existing server folder with the local folder's name is reused instead of
				// being created again.
				serverFolderId = serverFolderInfo != null ? new ResourceId(serverFolderInfo.id) : ResourceId.Null;

				//create a folder
				if (serverFolderId.IsNull)
				{
					StoredItem thisFolder = null;
					StorageResponse createServerFolder = _PostFolder(localFolderInfo.Name, parentFolderId, null);
					if (createServerFolder.Response.Folders != null)
					{
						thisFolder = createServerFolder.Response.Folders[0];
						serverFolderId = new ResourceId(thisFolder.id);
					}
				}
			}

			DirectoryInfo[] dirInfos = localFolderInfo.GetDirectories();
			FileInfo[] fileInfos = localFolderInfo.GetFiles();

			//exclude hidden and filtered file
			foreach (FileInfo file in fileInfos.Where(f => (f.Attributes & FileAttributes.Hidden) == 0)
				.Where(f => filteredNames == null || !filteredNames.Contains(f.Name)))
			{
				UploadFile(file.FullName, serverFolderId, forceReplace, makePublic);
			}

			foreach (var dirInfo in dirInfos.Where(f => (f.Attributes & FileAttributes.Hidden) == 0)
				.Where(f => filteredNames == null || !filteredNames.Contains(f.Name)))
				UploadFolder(dirInfo.FullName, serverFolderId, forceReplace, makePublic, asChild, filteredNames);

			return serverFolderId;
		}

		public ResourceId UploadFolder(string localFolder, string parentServerFolder, bool forceReplace, bool makePublic, bool asChild, string[] filteredNames)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			ResourceId parentFolderId = PathIdConverter.GetId(parentServerFolder, true);

			return UploadFolder(localFolder, parentFolderId, forceReplace, makePublic, asChild, filteredNames);
		}

		protected abstract void _DeleteEmptyFolder(ResourceId folderId);
		/// <summary>
		/// Removes files first, then recurses into each child folder, and only then calls
		/// _DeleteEmptyFolder. That order means every folder is emptied before its own delete. An
		/// exception partway through leaves whatever has already been deleted.
		/// </summary>
		public void DeleteFolder(ResourceId folderId)
		{
			StorageResponse childrenResponse = _ListFolder(folderId);

			//recursively delete files
			foreach (File file in childrenResponse.Response.Files)
				DeleteFile(folderId, new ResourceId(file.id));

			//recursively delete folders
			foreach (Folder childFolder in childrenResponse.Response.Folders)
				DeleteFolder(new ResourceId(childFolder.id));

			//finally delete self
			_DeleteEmptyFolder(folderId);
		}

		public void DeleteFolder(string serverFolderPath)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			ResourceId folderId = PathIdConverter.GetId(serverFolderPath, true);

			//finally delete self
			DeleteFolder(folderId);
		}

		protected abstract StorageResponse _PutFolder(string newFolderName, Dictionary<string, string> metadata, ResourceId folderId);
		public void RenameFolder(ResourceId folderId, string newFolderName)
		{
			if (newFolderName.Contains('/') || newFolderName.Contains("\\"))
				throw new ArgumentException("Cannot contain path separators. Just specify the new folder name");

			// Only the name is sent; metadata is null. The response is discarded.
			_PutFolder(newFolderName, null, folderId);
		}

		public void RenameFolder(string serverFolderPath, string newFolderName)
		{
			if (PathIdConverter == null)
				throw new NullReferenceException("PathIdConverter");

			// The path is separator-terminated, matching the folder path form, before it is
			// resolved.
			ServerPath.EnsureDirectoryTerminated(ref serverFolderPath);

			ResourceId folderId = PathIdConverter.GetId(serverFolderPath, true);

			RenameFolder(folderId, newFolderName);
		}

		protected abstract StorageResponse _MoveStoredItems(ResourceId folderId, IEnumerable<KeyValuePair<StoredItemType, ResourceId>> movedItems);
		public void MoveStoredItems(ResourceId folderId, IEnumerable<KeyValuePair<StoredItemType, ResourceId>> movedItems)
		{
			// A direct pass-through; the response from the move is discarded.
			_MoveStoredItems(folderId, movedItems);
		}

		#region GetFile Methods
		/// <summary>
		/// Returns the file's response headers. GetFile reads Content-Length from them to know when
		/// a download is finished.
		/// </summary>
		protected abstract WebHeaderCollection _GetFileHeaders(ResourceId folderId, ResourceId fileId);
		#endregion
	}
}
