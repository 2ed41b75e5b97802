using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WelmeRen.Core.Misc;
using WelmeRen.Web.Storage;
using WelmeRen.Web.Storage.AWS;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Web.Storage.IO;
using Xunit;
using static WelmeRen.Web.Storage.Data.StorageEnums;

namespace WelmeRen.Tests.WebStorage
{
    /// <summary>The content service client and the environment's hosts, against the content server stand-in.</summary>
    [Collection("ContentServer")]
    public class ContentServiceTests
    {
        private readonly ContentServerFixture _server;

        public ContentServiceTests(ContentServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ContentIsSearchedPostedUpdatedCommentedAndDeleted()
        {
            // The returned content's caasIdentity is the id every later call in this test uses.
            var posted = CaasRequests.PostCaasContent(new CaaSContent
            {
                title = "Roller Conveyor",
                contentType = CaasConstants.AssetContentType,
                availabilities = new[] { CaasConstants.SharedAvailability },
                productVersions = new[] { "2020" },
            }, "/content/roller", true);
            string id = posted.caasIdentity;

            // The lowercase query "roller" finds the title "Roller Conveyor", while an unrelated
            // word finds nothing.
            Assert.Contains(CaasRequests.SearchAssets("roller", "en-US"), c => c.caasIdentity == id);
            Assert.Empty(CaasRequests.SearchAssets("crane", "en-US"));
            // Suggestions for the prefix "rol" include the whole word "Roller".
            Assert.Contains("Roller", CaasRequests.GetSearchSuggestions("rol", "en-US"));

            CaasRequests.PutTitle(id, "Belt Conveyor");
            Assert.Equal("Belt Conveyor", CaasRequests.GetItem(id).title);
            // After the rename, the old title word no longer finds the item, so search goes by the
            // current title.
            Assert.Empty(CaasRequests.SearchAssets("roller", "en-US"));

            // The comment is tied to the content by listing its id in parentIds.
            CaasRequests.PostComment(new Comment { parentIds = new[] { id }, review = "Runs well", rating = 4, ratingSpecified = true }, "/content/roller/comment");
            Comment comment = CaasRequests.GetItem(id).Comment.Single();
            Assert.Equal("Runs well", comment.review);
            // Only the review is sent, addressed by the comment's own id; the next read shows the
            // new text.
            CaasRequests.PutComment(comment.caasIdentity, new Comment { review = "Runs very well" });
            Assert.Equal("Runs very well", CaasRequests.GetItem(id).Comment.Single().review);
            Assert.True(CaasRequests.DeleteCaasObject(comment.caasIdentity));
            // With its only comment deleted, the item's Comment reads as null rather than an empty
            // array.
            Assert.Null(CaasRequests.GetItem(id).Comment);

            Assert.True(CaasRequests.DeleteCaasObject(id));
            // GetItem on a deleted id gives null.
            Assert.Null(CaasRequests.GetItem(id));
        }

        [Fact]
        public async Task FamiliesAreSearchedByIdInEveryBlockAndASearchThatFailsStillEnds()
        {
            var ids = Enumerable.Range(0, 60).Select(i => Guid.NewGuid()).ToArray();
            foreach (Guid family in ids)
            {
                // Each identity is built with GetFamilyCaasIdentity and "DEFAULT", the form that
                // SearchByFamilyIds is expected to find.
                CaasRequests.PostCaasContent(new CaaSContent { caasIdentity = CaasConstants.GetFamilyCaasIdentity(family, "DEFAULT"), title = "Family", contentType = CaasConstants.AssetContentType, availabilities = new[] { CaasConstants.SharedAvailability } }, "/content/family", true);
            }
            // All 60 must come back, whatever blocks the search splits the ids into.
            Assert.Equal(60, CaasRequests.SearchByFamilyIds(ids, "en-US").Count());

            // Port 0 lets the system pick a free port; stopping the listener right away leaves a
            // port where connections are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string closedHost = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            try
            {
                // The fixture set the environment to Development, so the search goes to this
                // closed port.
                CaasConstants.CaasDevelopmentHost = closedHost;
                var search = Task.Run(() => CaasRequests.SearchAllAssets(
                    new List<Tuple<SearchParam, string>> { Tuple.Create(SearchParam.Query, "roller") }));
                // If the search hangs, the 30-second delay finishes first and Assert.Same fails
                // instead of the test blocking.
                Assert.Same(search, await Task.WhenAny(search, Task.Delay(TimeSpan.FromSeconds(30))));
                // A search that cannot reach the server yields an empty result rather than
                // throwing.
                Assert.Empty(await search);
            }
            finally
            {
                CaasConstants.CaasDevelopmentHost = _server.Host;
            }
        }

        [Fact]
        public void AFamilyPayloadIsDownloadedCachedAndItsDrawingSharded()
        {
            // A unique name keeps this file's server path and cache entry apart from those of
            // other runs.
            string name = "layout-" + Guid.NewGuid().ToString("N") + ".dwg", dwg = Path.Combine(_server.NewFolder(), name);
            System.IO.File.WriteAllText(dwg, "drawing " + name);
            var io = new OpenAuthIO(ContentServerFixture.Env, null);
            // The asset gives name, CRC and size, and a URL under "/shared/" built from the hash
            // that UploadFile returned.
            var drawing = new Asset
            {
                name = name, check = CrcUtil.CalcCrc(dwg), size = new FileInfo(dwg).Length,
                via = _server.Server.BaseUrl + "/shared/" + io.UploadFile(dwg, "/", false, true).hash,
            };
            string family = CaasConstants.GetCaasIdentity("Layout" + Guid.NewGuid().ToString("N"), "en-US");
            CaasRequests.PostCaasContent(new CaaSContent { caasIdentity = family, title = "Layout", contentType = CaasConstants.AssetContentType }, "/content/layout", true);
            // The payload is a child of the family through parentIds and carries the one Model3D
            // drawing.
            CaasRequests.PostCaasContent(new CaaSContent
            {
                contentType = CaasConstants.PayloadContentType, parentIds = new[] { family }, productVersions = new[] { "2020" },
                uoms = new[] { CaasMeasureType.Model3D.ToString() }, CaaSAssets = new[] { drawing }, TopLevelMetadatas = new TopLevelMetadata[0],
            }, "/content/layout/payload", true);

            string local = _server.NewFolder();
            // Each asset lands in a subfolder named after its measure type, here
            // local/Model3D/<name>.
            CaasRequests.DownloadUserFamily(family, new Binary[0], local, null);
            Assert.Equal("drawing " + name, System.IO.File.ReadAllText(Path.Combine(local, "Model3D", name)));

            // GenerateShardedRep maps measure types to drawing ids, and GetShardedRepId must give
            // the same id back.
            string drawingId = CaasRequests.GenerateShardedRep(family)[CaasMeasureType.Model3D];
            Assert.Equal(drawingId, CaasRequests.GetShardedRepId(family, CaasMeasureType.Model3D));
            var states = AwsService.AwsConsumer.CheckOpenState(new[] { new ShardFile { drawingId = drawingId }, new ShardFile { drawingId = "dwg-none" } }).file;
            // The generated drawing reports drawingEntryExists 1 and the unknown id reports 0, in
            // request order.
            Assert.Equal(new[] { 1, 0 }, states.Select(f => f.drawingEntryExists));

            // This first download fills the cache, so the one after the server-side delete must
            // come from it.
            CaasRequests.DownloadFile(drawing, _server.NewFolder());
            // The second download comes from the cache: the server has lost the file meanwhile.
            io.DeleteFile("/" + name);
            string again = _server.NewFolder();
            CaasRequests.DownloadFile(drawing, again);
            Assert.Equal("drawing " + name, System.IO.File.ReadAllText(Path.Combine(again, name)));
        }

        [Fact]
        public void SwitchingTheEnvironmentChangesTheHostsUsed()
        {
            try
            {
                CaasSettings.CaasHostEnv = CaasHostEnv.Production;
                Assert.Equal(CaasConstants.CaasProductionHost, CaasConstants.CaasHost);
                CaasSettings.CaasHostEnv = CaasHostEnv.Development;
                Assert.Equal(_server.Host, CaasConstants.CaasHost);

                // AwsSettings picks its host from the environment passed to its constructor.
                Assert.Equal(_server.Host, new AwsSettings(AutoCADWSHostEnv.Development).AutoCADWSHost);
                Assert.Equal(AwsSettings.AwsProductionHost, new AwsSettings(AutoCADWSHostEnv.Production).AutoCADWSHost);

                // Kept to show that switching environments replaces DefaultIO with another object.
                var staging = NitrogenService.DefaultIO;
                Assert.Equal(_server.Host, NitrogenService.AssetManagerHost);
                NitrogenService.CurrentEnvironment = NitrogenEnvironment.Dev;
                Assert.NotEqual(_server.Host, NitrogenService.CurrentServerHost);
                Assert.NotEqual(NitrogenService.AssetManagerHost, NitrogenService.CurrentServerHost);
                Assert.NotSame(staging, NitrogenService.DefaultIO);
                NitrogenService.CurrentEnvironment = ContentServerFixture.Env;
                Assert.Equal(_server.Host, NitrogenService.CurrentServerHost);
            }
            finally
            {
                // Restored even if an assertion fails, since other tests in the collection depend
                // on both values.
                CaasSettings.CaasHostEnv = CaasHostEnv.Development;
                NitrogenService.CurrentEnvironment = ContentServerFixture.Env;
            }
        }
    }
}
