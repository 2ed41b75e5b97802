/*
 * Exercises OpenAuthIO's path layer against the shared ContentServer collection: folders are
 * created under a parent given by path or id, renamed, and then resolved both ways through
 * PathIdConverter. A GUID-named top folder keeps each run apart on the shared server. GetId throws
 * FileNotFoundException by default and returns a null id when its second argument is false.
 */
using System;
using System.IO;
using System.Linq;
using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.IO;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    /// <summary>The path-based file system over storage ids (OpenAuthIO with its own path converter).</summary>
    [Collection("ContentServer")]
    public class PathFileSystemTests
    {
        [Fact]
        public void FoldersAreMadeRenamedAndFoundByPath()
        {
            var io = new OpenAuthIO(ContentServerFixture.Env, null);
            string top = "/Tree" + Guid.NewGuid().ToString("N") + "/";
            StoredItem item = null;
            // NewFolder returns the new id and sets item through ref to the created entry. Here
            // the parent is the root "/" and the name is top without its slashes.
            ResourceId assets = io.NewFolder("/", top.Trim('/'), ref item);
            ResourceId doors = io.NewFolder(top, "Doors", ref item);
            Assert.Equal("Doors", item.name);

            io.RenameFolder(top + "Doors/", "Gates");

            // A rename keeps the folder's id; only the path that maps to it changes.
            Assert.Equal(doors, io.PathIdConverter.GetId(top + "Gates/"));
            Assert.True(io.PathIdConverter.GetId(top + "Doors/", false).IsNull);
            Assert.Throws<FileNotFoundException>(() => io.PathIdConverter.GetId(top + "Doors/"));
            // So is a missing file in a folder that exists.
            Assert.True(io.PathIdConverter.GetId(top + "Gates/missing.txt", false).IsNull);
            Assert.Throws<FileNotFoundException>(() => io.PathIdConverter.GetId(top + "Gates/missing.txt"));
            Assert.Equal(top + "Gates/", io.PathIdConverter.GetPath(doors));
            // Listing the top folder by id now yields only the renamed folder's path.
            Assert.Equal(new[] { top + "Gates/" }, io.List(assets, true).Keys);
            // Making a folder with a name already used under the same parent is refused.
            Assert.Throws<InvalidOperationException>(() => io.NewFolder(assets, "Gates", ref item));
        }
    }
}
