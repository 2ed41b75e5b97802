/*
 * Runs NitrogenIO, taken from NitrogenService.DefaultIO, against the content server fixture shared
 * through the xUnit "ContentServer" collection. The first test uploads a local family folder,
 * syncs local edits into its payload folder, downloads that folder and checks the tree and
 * contents, then deletes the family. The second test checks that deleting a system family removes
 * its category folder only when the category path given is "/".
 */
using System;
using System.IO;
using System.Linq;
using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Web.Storage.Log;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    /// <summary>A family payload uploaded into its storage folders and synced, against the content server stand-in.</summary>
    [Collection("ContentServer")]
    public class NitrogenTests
    {
        private readonly ContentServerFixture _server;

        public NitrogenTests(ContentServerFixture server)
        {
            _server = server;
        }

        private static void Write(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            // Creates any missing parent folders first, so a nested name such as Parts/seal.ipt
            // can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
        }

        [Fact]
        public void AFamilyPayloadIsUploadedSyncedAndDeleted()
        {
            NitrogenIO io = NitrogenService.DefaultIO;
            string local = _server.NewFolder();
            Write(local, "pump.ipt", "model 1");
            Write(local, "old.txt", "old");
            Write(local, Path.Combine("Parts", "seal.ipt"), "seal");
            Write(local, "Pump.png", "label");
            Guid familyId = Guid.NewGuid();
            var arg = new PublishProcessArg
            {
                StorageChangeRecorder = new UploadAssetLog(FamilyJobUtils.CreateAddFamilyJob("Pump", local, "/"), Path.Combine(_server.NewFolder(), "journal.xml"))
            };

            // Uploaded names are compared without folders, so the nested seal.ipt shows up as
            // plain "seal.ipt". Ordinal order puts "Pump.png" first because uppercase letters sort
            // before lowercase ones.
            var uploaded = io.UploadFamilyFiles(local, "ann", familyId, "Pump", arg);
            Assert.Equal(new[] { "Pump.png", "old.txt", "pump.ipt", "seal.ipt" }, uploaded.Select(f => f.NitrogenFile.name).OrderBy(n => n, StringComparer.Ordinal));
            Folder payload = io.GetPayloadFolder("ann", familyId);
            // Built from the assets root, the user, the family id and the payload folder name, and
            // passed to DownloadFolder.
            string payloadPath = "/" + io.UserAssetsRootFolder + "/ann/" + familyId + "/" + payload.name + "/";

            System.IO.File.Delete(Path.Combine(local, "Pump.png"));
            Write(local, "pump.ipt", "model 2");
            System.IO.File.Delete(Path.Combine(local, "old.txt"));
            Write(local, Path.Combine("Parts", "gasket.ipt"), "gasket");
            var synced = io.UpdateFolder(new DirectoryInfo(local), new ResourceId(payload.id), 3, arg);
            // Only files still on disk are expected, so the deleted Pump.png and old.txt are
            // absent and the new gasket.ipt is present.
            Assert.Equal(new[] { "gasket.ipt", "pump.ipt", "seal.ipt" }, synced.Select(f => f.NitrogenFile.name).OrderBy(n => n, StringComparer.Ordinal));

            string copy = _server.NewFolder();
            Assert.True(io.DownloadFolder(new ResourceId(payload.id), payloadPath, copy));
            Assert.Equal(new[] { Path.Combine("Parts", "gasket.ipt"), Path.Combine("Parts", "seal.ipt"), "pump.ipt" },
                Directory.GetFiles(copy, "*", SearchOption.AllDirectories).Select(f => f.Substring(copy.Length + 1)).OrderBy(n => n, StringComparer.Ordinal));
            // Checks that the synced content reached the server, not the first upload.
            Assert.Equal("model 2", System.IO.File.ReadAllText(Path.Combine(copy, "pump.ipt")));

            io.DeleteFamilyFiles("ann", familyId, arg);
            // After deletion, both the family folder and the payload folder lookups return a null
            // id.
            Assert.True(io.GetFamilyFolderId("ann", familyId).IsNull);
            Assert.True(io.GetPayloadFolderId("ann", familyId).IsNull);
        }

        [Fact]
        public void ASystemFamilyIsDeletedFromItsOwnCategoryOnly()
        {
            NitrogenIO io = NitrogenService.DefaultIO;
            // A fresh suffix keeps this folder name from matching one already on the server.
            string name = "Pump-" + Guid.NewGuid().ToString("N");
            io.CreateSystemCategoryFolder(new[] { "Assets", name });

            io.DeleteSystemFamilyFiles(name, "/Valves/", null);
            // The category path "/Valves/" does not match, so the folder must still exist.
            Assert.False(io.GetFolderId(io.GetSystemAssetsFolderId(), name).IsNull);

            io.DeleteSystemFamilyFiles(name, "/", null);
            Assert.True(io.GetFolderId(io.GetSystemAssetsFolderId(), name).IsNull);
        }
    }
}
