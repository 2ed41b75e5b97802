using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using WelmeRen.Collections;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.IO;
using Xunit;
using static WelmeRen.Web.Storage.Data.StorageEnums;

namespace WelmeRen.Tests.WebStorage
{
    /// <summary>A content library published and read back, against the content server stand-in.</summary>
    [Collection("ContentServer")]
    public class ContentLibraryTests
    {
        /// <summary>
        /// Static so that the family.xml written, the downloads and the index lookup all name the
        /// same two families.
        /// </summary>
        private static readonly Guid PumpId = Guid.NewGuid(), BeltId = Guid.NewGuid();
        /// <summary>
        /// Shared with the other tests of the "ContentServer" collection, with xunit handing it in
        /// through the constructor.
        /// </summary>
        private readonly ContentServerFixture _server;

        public ContentLibraryTests(ContentServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// An empty library as the server holds it before the first publish: versions.xml at the root (the Staging
        /// file id and hash the code names) with the active label "Lib", its list, an empty toc and Assets folder.
        /// </summary>
        public static void Seed(string dataFolder)
        {
            string storage = Path.Combine(dataFolder, "storage"), lib = Path.Combine(storage, "Lib");
            // System.IO.Directory is spelled out because Lucene.Net.Store also has a Directory
            // type.
            System.IO.Directory.CreateDirectory(Path.Combine(lib, "Assets"));
            // The label's list file id and hash must match the "/Lib/list.xml" entry in the index
            // written below.
            var labels = new SerializableDictionary<string, LabelInfo>
            {
                { "Lib", new LabelInfo { Label = "Lib", FolderId = "lib", Active = true, SupportedClientVersion = ClientVersion.FY20, ListXmlFileId = "lib-list", ListXmlHash = "LibList" } }
            };
            SerializableUtil.Save(labels, Path.Combine(storage, "versions.xml"));
            // list.xml is keyed by path; both entries name "lib", the label's folder id, as their
            // parent.
            SerializableUtil.Save(new SerializableDictionary<string, SimpleStoredItem>
            {
                { "/Lib/Assets/", new SimpleStoredItem { ParentId = "lib", ResourceId = "lib-assets", Path = "/Lib/Assets/" } },
                { "/Lib/toc.en-US.xml", new SimpleStoredItem { ParentId = "lib", ResourceId = "lib-toc", Hash = "LibToc", Path = "/Lib/toc.en-US.xml", IsFile = true } },
            }, Path.Combine(lib, "list.xml"));
            SerializableUtil.Save(new TableOfContents(), Path.Combine(lib, "toc.en-US.xml"));
            // Builds one index entry; a null hash leaves the attribute out, as for the folder
            // entries.
            Func<string, string, string, XElement> item = (path, id, hash) =>
                new XElement("Item", new XAttribute("path", path), new XAttribute("id", id), hash == null ? null : new XAttribute("hash", hash));
            // Each stored path gets the same id and hash here as in versions.xml and list.xml, so
            // the three files agree.
            new XElement("Items",
                item("/versions.xml", "52d615bde0a347aa89d7df377150acac", "X9w4NC"),
                item("/Lib", "lib", null), item("/Lib/Assets", "lib-assets", null),
                item("/Lib/list.xml", "lib-list", "LibList"), item("/Lib/toc.en-US.xml", "lib-toc", "LibToc")).Save(Path.Combine(dataFolder, "storage.index.xml"));
        }

        /// <summary>
        /// The component file's text is "&lt;name&gt; model", which the downloads below compare
        /// against; Material is the property the index search later finds.
        /// </summary>
        private string WriteFamily(Guid id, string name, string material)
        {
            string folder = Path.Combine(_server.NewFolder(), name);
            System.IO.Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "family.xml"), "<Family ID=\"" + id + "\"><DisplayName>" + name + "</DisplayName><Component>" + name +
                                                                ".ipt</Component><Properties><Material>" + material + "</Material></Properties></Family>");
            File.WriteAllText(Path.Combine(folder, name + ".ipt"), name + " model");
            return folder;
        }

        [Fact]
        public void ALibraryIsPublishedIndexedAndReadBackThroughTheCache()
        {
            var writer = new OpenAuthStorageIO(ContentServerFixture.Env, ClientVersion.FY20);
            Assert.True(writer.Initialize(false, false));
            // The writer gets a cache folder of its own, so the reader's cache starts empty.
            writer.StorageIOImpl.SetCacheDirectory(_server.NewFolder());
            Assert.True(writer.AddCategory("/", "Pumps", null));
            Assert.True(writer.AddCategory("/", "Conveyors", null));
            Assert.True(writer.AddFamily("Pump", WriteFamily(PumpId, "Pump", "Steel"), "/Pumps", new PublishProcessArg()));
            Assert.True(writer.AddFamily("Belt", WriteFamily(BeltId, "Belt", "Rubber"), "/Conveyors", new PublishProcessArg()));

            Guid valveId = Guid.NewGuid();
            // "/Fluids/Valves/Small" was never added as a category, yet publishing there succeeds,
            // and the reader later finds "/Lib/Assets/Fluids/Valves/".
            Assert.True(writer.AddFamily("Valve", WriteFamily(valveId, "Valve", "Brass"), "/Fluids/Valves/Small", new PublishProcessArg()));

            var reader = new WebClientStorageReader(ContentServerFixture.Env, ClientVersion.FY20);
            Assert.True(reader.Initialize(false, false));
            string cache = _server.NewFolder();
            // Kept in cache so that a later reader can be pointed at the same folder.
            reader.StorageIOImpl.SetCacheDirectory(cache);
            // Published items sit under "/Lib/Assets/", each family in a folder of its name under
            // its category, e.g. "/Lib/Assets/Conveyors/Belt/Belt.ipt".
            Assert.True(reader.Exists("/Lib/Assets/Fluids/Valves/"));
            // "Valves" exists only nested under "Fluids", not at the top level.
            Assert.False(reader.Exists("/Lib/Assets/Valves/"));
            Assert.True(reader.Exists("/Lib/Assets/Conveyors/Belt/Belt.ipt"));
            string local = _server.NewFolder();
            Assert.True(reader.DownloadFamily(PumpId, local, null, true));
            Assert.Equal("Pump model", File.ReadAllText(Path.Combine(local, "Pump.ipt")));
            // An id that was never published gives false, not an exception.
            Assert.False(reader.DownloadFamily(Guid.NewGuid(), local, null, true));

            // The index the publish built on the server finds each family by its properties.
            string index = _server.NewFolder();
            // The whole en-US index folder is downloaded so that Lucene can open it from disk.
            Assert.True(new OpenAuthIO(ContentServerFixture.Env, null).DownloadFolder("/Lib/index.en-US/", index));
            var searcher = new IndexSearcher(FSDirectory.GetDirectory(new DirectoryInfo(index), false));
            try
            {
                // "rub" is a prefix of "Rubber", the Belt's material, and no other family matches,
                // so there is exactly one hit and its ID is the Belt's.
                Hits rubber = searcher.Search(new PrefixQuery(new Term("Content", "rub")));
                Assert.Equal(BeltId.ToString(), rubber.Doc(0).Get("ID"));
                Assert.Equal(1, rubber.Length());
            }
            finally
            {
                // Closed in finally so that the index is released even when an assertion throws.
                searcher.Close();
            }

            // A second download comes from the cache: the server has lost the file meanwhile.
            new OpenAuthIO(ContentServerFixture.Env, null).DeleteFile("/Lib/Assets/Pumps/Pump/Pump.ipt");
            string again = _server.NewFolder();
            Assert.True(reader.DownloadFamily(PumpId, again, null, true));
            Assert.Equal("Pump model", File.ReadAllText(Path.Combine(again, "Pump.ipt")));

            // A file replaced by an update is downloaded anew, not taken from the cache.
            Assert.True(reader.DownloadFamily(BeltId, _server.NewFolder(), null, true));
            string beltFolder = WriteFamily(BeltId, "Belt", "Rubber");
            // Same family id, but the component text changes so the old and new files can be told
            // apart.
            File.WriteAllText(Path.Combine(beltFolder, "Belt.ipt"), "Belt model 2");
            Assert.True(writer.UpdateFamily(beltFolder, BeltId, new PublishProcessArg()));
            // A fresh reader on the same cache folder sees the updated library; reading "Belt
            // model 2" shows the stale cached copy was not used.
            var later = new WebClientStorageReader(ContentServerFixture.Env, ClientVersion.FY20);
            Assert.True(later.Initialize(false, false));
            later.StorageIOImpl.SetCacheDirectory(cache);
            string updated = _server.NewFolder();
            Assert.True(later.DownloadFamily(BeltId, updated, null, true));
            Assert.Equal("Belt model 2", File.ReadAllText(Path.Combine(updated, "Belt.ipt")));
        }
    }
}
