/*
 * Resolves slash-separated server paths to ResourceId values by walking folder listings from the
 * injected reader, one List call per path level. Paths ending in '/' are treated as folders. Any
 * other path is split into a parent folder path and a file name: the parent is resolved first,
 * then the file is looked up in that folder's file listing. "/" maps straight to the fixed root
 * id, and the "public" folder under root is looked up once and then kept in instance fields. A
 * missing item either raises FileNotFoundException carrying the full path, or yields
 * ResourceId.Null, depending on throwNotFound.
 */
using System;
using System.IO;
using System.Linq;
using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Web.Storage.Utils;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.IO
{
    public partial class DynamicPathIdConverter : IPathIdConverter
    {
        /// <summary>
        /// The root folder is addressed by this constant id, so resolving "/" needs no listing and
        /// returns no StoredItem.
        /// </summary>
        private static readonly ResourceId _rootFolderId = new ResourceId("@root");

        private IReader _reader;

        public DynamicPathIdConverter(IReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Discards the matched item and keeps only the id.
        /// </summary>
        public ResourceId GetId(string path, bool throwNotFound = true)
        {
            StoredItem fileObj;
            return GetId(path, out fileObj, throwNotFound);
        }

        public ResourceId GetId(string path, out StoredItem storedItem, bool throwNotFound = true)
        {
            ResourceId id = ResourceId.Null;
            // The formatted string is just "/", so the trailing character alone decides between
            // the folder lookup and the file lookup.
            if (path.EndsWith(String.Format("{0}", '/')))
            {
                id = _GetFolderId(path, out storedItem, throwNotFound);
            }
            else
            {
                id = _GetFileId(path, out storedItem, throwNotFound);
            }
            return id;
        }

        /// <summary>
        /// Looks only at the direct subfolders of parentFolderId. The caller must already have the
        /// parent's id, because no path walking happens here.
        /// </summary>
        public ResourceId GetFolderId(ResourceId parentFolderId, string folderName, out Folder folderItem, bool throwNotFound = true)
        {
            if (_reader == null)
                throw new NullReferenceException("_reader");
            var subFoldersResponse = _reader.List(parentFolderId, ListType.Folder);
            // SingleOrDefault throws InvalidOperationException when two entries share the name.
            // That exception is not caught here or by the path methods, so it reaches the caller.
            var matchedItem = subFoldersResponse.SingleOrDefault(it => it.name == folderName);
            // An entry matched by name that is not a Folder is handled as not found.
            folderItem = matchedItem as Folder;
            if (folderItem == null)
            {
                if (throwNotFound)
                    throw new FileNotFoundException(folderName);

                return ResourceId.Null;
            }
            return new ResourceId(folderItem.id);
        }

        public ResourceId GetFolderId(ResourceId parentFolderId, string folderName, bool throwNotFound = true)
        {
            Folder folderItem = null;
            return GetFolderId(parentFolderId, folderName, out folderItem, throwNotFound);
        }

        public ResourceId GetFileId(ResourceId parentFolderId, string fileName, out ConsumerHelpers.Storage.Response.XML.File fileItem, bool throwNotFound = true)
        {
            if (_reader == null)
                throw new NullReferenceException("_reader");
            // Same lookup as GetFolderId, but against the file listing and cast to the response
            // File type.
            var filesResponse = _reader.List(parentFolderId, ListType.File);
            var matchedItem = filesResponse.SingleOrDefault(it => it.name == fileName);
            fileItem = matchedItem as ConsumerHelpers.Storage.Response.XML.File;
            if (fileItem == null)
            {
                if (throwNotFound)
                    throw new FileNotFoundException(fileName);

                return ResourceId.Null;
            }
            return new ResourceId(fileItem.id);
        }

        public ResourceId GetFileId(ResourceId parentFolderId, string fileName,  bool throwNotFound = true)
        {
            ConsumerHelpers.Storage.Response.XML.File fileItem = null;
            return GetFileId(parentFolderId, fileName, out fileItem, throwNotFound);
        }

        private ResourceId GetPublicFolderId()
        {
            StoredItem publicFolderItem;
            return GetPublicFolderId(out publicFolderItem);
        }

        /// <summary>
        /// These fields cache the public folder per converter instance, so later "/public/..."
        /// lookups skip listing the root.
        /// </summary>
        private ResourceId _publicFolderId = ResourceId.Null;
        private StoredItem _publicFolderItem;

        private ResourceId GetPublicFolderId(out StoredItem publicFolderItem)
        {
            // The cache is filled only when a "public" folder is found. If there is none, Null is
            // returned and the root is listed again on the next call.
            if (_publicFolderId.IsNull)
            {
                if (_reader == null)
                    throw new NullReferenceException("_reader");

                var subFoldersResponse = _reader.List(_rootFolderId, ListType.Folder);
                var matchedItem = subFoldersResponse.SingleOrDefault(it => it.name == "public");
                if (matchedItem != null)
                {
                    _publicFolderId = new ResourceId(matchedItem.id);
                    _publicFolderItem = matchedItem;
                }
            }

            // For "/public/" this hands back the cached StoredItem, so repeated calls return the
            // same item object.
            publicFolderItem = _publicFolderItem;

            return _publicFolderId;
        }

        /// <summary>
        /// The public branch starts its walk at the cached public folder id. Other paths start at
        /// the root. Both split the remainder on '/' with empty entries removed.
        /// </summary>
        private ResourceId _GetFolderId(string folderPath, out StoredItem folderItem, bool throwNotFound = true)
        {
            if (!folderPath.EndsWith(String.Format("{0}", '/')))
                throw new ArgumentException("folderPath doesn't end with '/', it's a file path.");

            ResourceId id = ResourceId.Null;
            folderItem = null;
            if (folderPath == "/")
            {
                id = _rootFolderId;
                folderItem = null;
            }
            else if (folderPath == "/public/")
            {
                id = GetPublicFolderId(out folderItem);
            }
            else if (folderPath.StartsWith("/public/", StringComparison.OrdinalIgnoreCase))
            {
                // For "/public/a/b/" the remainder is "a/b/", which splits to ["a","b"]; "a" is
                // then searched under the public folder.
                var subFolderPath = folderPath.Substring("/public/".Length);
                var subPathElements = subFolderPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    id = _FindFolderRecursive(GetPublicFolderId(), subPathElements, 0, out folderItem);
                }
                catch (FileNotFoundException)
                {
                    if (throwNotFound)
                        throw new FileNotFoundException("Folder not found", folderPath);
                }
            }
            else
            {
                // For "/docs/2020/", dropping the leading slash gives "docs/2020/", which splits
                // to ["docs","2020"], walked from the root.
                var subFolderPath = folderPath.Substring(1);
                var subPathElements = subFolderPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    id = _FindFolderRecursive(_rootFolderId, subPathElements, 0, out folderItem);
                }
                catch (FileNotFoundException)
                {
                    if (throwNotFound)
                        throw new FileNotFoundException("Folder not found", folderPath);
                }
            }
            return id;
        }

        private ResourceId _GetFileId(string filePath, out StoredItem fileItem, bool throwNotFound = true)
        {
            if (filePath.EndsWith(String.Format("{0}", '/')))
                throw new ArgumentException("folderPath ends with '/', it's a folder path.");

            // The folder part must end in '/' before _GetFolderId is called, because that method
            // throws ArgumentException otherwise.
            var folderPath = ServerPath.GetFolderName(filePath);
            ServerPath.EnsureDirectoryTerminated(ref folderPath);

            var fileName = ServerPath.GetFileName(filePath);

            StoredItem folderItem;
            // Errors in resolving the folder follow the same throwNotFound choice as the file
            // lookup.
            ResourceId parentFolderId = _GetFolderId(folderPath, out folderItem, throwNotFound);

            ResourceId fileId = ResourceId.Null;
            fileItem = null;

            try
            {
                // This overload returns Null rather than throwing, so a Null id is raised here as
                // FileNotFoundException.
                fileId = _GetFileId(parentFolderId, fileName, out fileItem);
                if (fileId.IsNull)
                    throw new FileNotFoundException();
            }
            catch (FileNotFoundException)
            {
                // With throwNotFound false, the caller gets ResourceId.Null and a null fileItem
                // instead of an exception.
                if (throwNotFound)
                    throw new FileNotFoundException("File not found", filePath);
            }

            return fileId;
        }

        /// <summary>
        /// Resolves one segment per call. It lists the subfolders of the current id, matches
        /// folderPath[itemIndex], and recurses with the matched id until the last segment. For
        /// ["a","b"] it lists root to find "a", then lists "a" to find "b", and returns b's id and
        /// item.
        /// </summary>
        private ResourceId _FindFolderRecursive(ResourceId rootFolderId, string[] folderPath, int itemIndex, out StoredItem folderItem)
        {
            if (_reader == null)
                throw new NullReferenceException("_reader");

            var subFoldersResponse = _reader.List(rootFolderId, ListType.Folder);
            var matchedItem = subFoldersResponse.SingleOrDefault(it => it.name == folderPath[itemIndex]);
            // Any missing segment stops the walk. _GetFolderId catches this and rethrows it with
            // the full path.
            if (matchedItem == null)
                throw new FileNotFoundException();

            if (itemIndex == folderPath.Length - 1)
            {
                folderItem = matchedItem;
                return new ResourceId(matchedItem.id);
            }
            return _FindFolderRecursive(new ResourceId(matchedItem.id), folderPath, itemIndex + 1, out folderItem);
        }

        /// <summary>
        /// Unlike the public GetFileId, this overload returns Null rather than throwing, and it
        /// keeps whatever item matched by name without a type check.
        /// </summary>
        private ResourceId _GetFileId(ResourceId parentFolderId, string fileName, out StoredItem fileItem)
        {
            if (_reader == null)
                throw new NullReferenceException("_reader");
            var filesResponse = _reader.List(parentFolderId, ListType.File);
            var matchedItem = filesResponse.SingleOrDefault(it => it.name == fileName);
            fileItem = matchedItem;
            if (fileItem == null)
                return ResourceId.Null;
            return new ResourceId(fileItem.id);
        }
    }
}
