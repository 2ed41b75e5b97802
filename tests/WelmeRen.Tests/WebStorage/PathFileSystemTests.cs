using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Response;
using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.IO;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    public class PathFileSystemTests
    {
        [Fact]
        public void FoldersAreMadeRenamedAndFoundByPath()
        {
            var io = new FolderTreeIO();
            StoredItem item = null;
            ResourceId assets = io.NewFolder("/", "Assets", ref item);
            ResourceId doors = io.NewFolder("/Assets/", "Doors", ref item);
            Assert.Equal("Doors", item.name);

            io.RenameFolder("/Assets/Doors/", "Gates");

            Assert.Equal(doors, io.PathIdConverter.GetId("/Assets/Gates/"));
            Assert.True(io.PathIdConverter.GetId("/Assets/Doors/", false).IsNull);
            Assert.Throws<FileNotFoundException>(() => io.PathIdConverter.GetId("/Assets/Doors/"));
            Assert.Equal("/Assets/Gates/", io.PathIdConverter.GetPath(doors));
            Assert.Equal(new[] { "/Assets/", "/Assets/Gates/" }, io.List("/", true).Keys.OrderBy(k => k));
            Assert.Equal(new[] { "/Assets/Gates/" }, io.List(assets, true).Keys);
            Assert.Throws<InvalidOperationException>(() => io.NewFolder(assets, "Gates", ref item));
        }

        /// <summary>
        /// Folders only, held in memory.
        /// </summary>
        private class FolderTreeIO : IOCommon
        {
            private readonly List<Folder> _folders = new List<Folder>();

            public FolderTreeIO() : base(null)
            {
            }

            protected override StorageResponse _ListFolder(ResourceId folderId)
            {
                return Reply(_folders.Where(f => f.parentId == folderId.Value).ToArray());
            }

            protected override StorageResponse _PostFolder(string newFolderName, ResourceId parentFolderId, Dictionary<string, string> metadata)
            {
                var folder = new Folder { name = newFolderName, id = "id" + _folders.Count, parentId = parentFolderId.Value };
                _folders.Add(folder);
                return Reply(folder);
            }

            protected override StorageResponse _PutFolder(string newFolderName, Dictionary<string, string> metadata, ResourceId folderId)
            {
                Folder folder = _folders.Single(f => f.id == folderId.Value);
                folder.name = newFolderName;
                return Reply(folder);
            }

            private static StorageResponse Reply(params Folder[] folders)
            {
                return new StorageResponse { Response = new Response { Folders = folders, Files = new ConsumerHelpers.Storage.Response.XML.File[0] } };
            }

            protected override Stream _GetFileStream(ResourceId folderId, ResourceId fileId, long startFrom) { throw new NotSupportedException(); }
            protected override WebHeaderCollection _GetFileHeaders(ResourceId folderId, ResourceId fileId) { throw new NotSupportedException(); }
            protected override StorageResponse _PostFile(string localFilePath, ResourceId folderId, Dictionary<string, string> metadata, bool makePublic) { throw new NotSupportedException(); }
            protected override StorageResponse _PutFile(string localFilePath, ResourceId folderId, ResourceId fileId, string format, Dictionary<string, string> metadata, bool makePublic) { throw new NotSupportedException(); }
            protected override void _DeleteFile(ResourceId parentFolderId, ResourceId fileId) { throw new NotSupportedException(); }
            protected override void _DeleteEmptyFolder(ResourceId folderId) { throw new NotSupportedException(); }
            protected override StorageResponse _MoveStoredItems(ResourceId folderId, IEnumerable<KeyValuePair<StoredItemType, ResourceId>> movedItems) { throw new NotSupportedException(); }
        }
    }
}
