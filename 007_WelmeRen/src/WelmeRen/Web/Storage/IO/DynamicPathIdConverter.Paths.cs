/*
 * Maps between storage ids and server paths. GetPath walks the folder tree breadth first from
 * _rootFolderId, listing each folder through _reader and building each child's path with
 * ServerPath, until an item with the wanted id turns up. The GetId wrapper calls another GetId
 * overload and turns the found StoredItem into a list entry.
 */
using System.Collections.Generic;
using System.Linq;
using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.Utils;

namespace WelmeRen.Web.Storage.IO
{
    public partial class DynamicPathIdConverter
    {
        /// <summary>
        /// The server path of a folder ("/a/b/") or file ("/a/b/c.txt"), found by listing the folders from
        /// the root down, level by level; an id not found gives an empty path.
        /// </summary>
        public string GetPath(ResourceId folderFileId)
        {
            // The root has no listing entry of its own, so it is answered directly.
            if (folderFileId == _rootFolderId)
            {
                return "/";
            }

            // Each queue entry pairs a folder id with its path, so shallower items are checked
            // first.
            var folders = new Queue<KeyValuePair<ResourceId, string>>();
            folders.Enqueue(new KeyValuePair<ResourceId, string>(_rootFolderId, "/"));
            while (folders.Count > 0)
            {
                var folder = folders.Dequeue();
                foreach (StoredItem item in _reader.List(folder.Key, ListType.Both))
                {
                    string itemPath = ServerPath.Combine(folder.Value, item.name);
                    bool isFolder = item is Folder;
                    if (isFolder)
                    {
                        // A folder gets a trailing '/': folder b under "/a/" gives "/a/b/".
                        ServerPath.EnsureDirectoryTerminated(ref itemPath);
                    }

                    if (item.id == folderFileId.Value)
                    {
                        return itemPath;
                    }

                    if (isFolder)
                    {
                        folders.Enqueue(new KeyValuePair<ResourceId, string>(new ResourceId(item.id), itemPath));
                    }
                }
            }

            return string.Empty;
        }

        public ResourceId GetId(string path, out SimpleStoredItem storedItem, bool throwNotFound = true)
        {
            StoredItem item;
            ResourceId id = GetId(path, out item, throwNotFound);
            // A null item gives a null storedItem, and the id is returned either way.
            storedItem = item == null ? null : StoredItemMethods.CreateSimpleStoredItem(item, path);
            return id;
        }
    }
}
