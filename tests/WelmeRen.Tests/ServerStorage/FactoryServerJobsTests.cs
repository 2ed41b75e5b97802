/*
 * Runs FactoryServerRequests end to end against the collection's local content server. It covers
 * reachability, search and suggestions, family and representation downloads with the cache,
 * comments and categories, connector classes, collections and request signing. The constructor
 * signs in on the shared fixture before every test. Downloads go to a per-instance temporary
 * folder that Dispose removes. Tests that stop the server or rewrite its files restore them in
 * finally blocks, because the fixture stays alive for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using WelmeRen.Core.Misc;
using WelmeRen.Server.CoreData;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;
using WelmeRen.Web.Storage.CaaS;
using Xunit;

namespace WelmeRen.Tests.ServerStorage
{
    /// <summary>The factory server client against the server stand-in, signed in as the fixture's user.</summary>
    [Collection("FactoryServerStatics")]
    public class FactoryServerJobsTests : IDisposable
    {
        private readonly FactoryServerFixture _server;
        private readonly string _target = Path.Combine(Path.GetTempPath(), "factory-server-downloads-" + Guid.NewGuid().ToString("N"));

        public FactoryServerJobsTests(FactoryServerFixture server)
        {
            _server = server;
            // Signing in before each test resets statics an earlier test may have changed, such as
            // the wrong consumer secret or the handlers FactoryWebClientTests clears in Dispose.
            _server.SignIn();
        }

        public void Dispose()
        {
            if (Directory.Exists(_target)) Directory.Delete(_target, true);
        }

        /// <summary>
        /// The conveyor's asset URL. The private search returns it as AbsolutePath, and both
        /// download tests start from it.
        /// </summary>
        private string ConveyorUrl
        {
            get { return _server.Host + "/API/factory/v3/assets/" + _server.ConveyorId; }
        }

        [Fact]
        public void TheServerIsReachableOnlyWhileItServes()
        {
            Assert.True(FactoryServerRequests.TryConnectToFactoryServer());
            // Stopping the shared server. The Start in finally brings up a new one and registers
            // the token again for the tests that follow.
            _server.Server.Stop();
            try
            {
                Assert.False(FactoryServerRequests.TryConnectToFactoryServer());
            }
            finally
            {
                _server.Start();
            }
        }

        [Fact]
        public void SearchesPageOnPastAFullPageAndKeepToOwnerVersionAndIds()
        {
            // 105 distinct IDs show that paging goes past the first full page without losing or
            // repeating assets.
            var pumps = FactoryServerRequests.SearchAssets("pump", "en").ToList();
            Assert.Equal(105, pumps.Select(a => a.ID).Distinct().Count());
            // Words with a space between them reach the server as typed.
            Assert.Equal("Conveyor Belt", FactoryServerRequests.SearchAssets("conveyor belt", "en").Single().Name);

            // Public: the fixed owner's assets of this version or older (not the 2021 valve, not the user's).
            var publicAssets = FactoryServerRequests.SearchAllAssets(CaasAvailabilityType.Public, null, "en").ToList();
            // 105 means every pump is returned, but neither the newer valve nor the user's
            // conveyor.
            Assert.Equal(105, publicAssets.Count);
            Assert.All(publicAssets, a => Assert.StartsWith("Pump", a.Name));

            // A private search with the user's ID finds only the conveyor.
            var own = FactoryServerRequests.SearchAllAssets(CaasAvailabilityType.Private, FactoryServerFixture.UserId, "en").Single();
            Assert.Equal("Conveyor Belt", own.Name);
            Assert.Equal(ConveyorUrl, own.AbsolutePath);

            // The random third ID matches nothing and is simply left out. Result order is not
            // fixed, so both sides are sorted before comparing.
            var byIds = FactoryServerRequests.SearchByFamilyIds(new[] { Guid.Parse(_server.ConveyorId), Guid.Parse(_server.PumpId), Guid.NewGuid() });
            Assert.Equal(new[] { _server.ConveyorId, _server.PumpId }.OrderBy(i => i), byIds.Select(a => a.ID).OrderBy(i => i));
        }

        [Fact]
        public void SuggestionsAreTheNameWordsWithThePrefix()
        {
            // The prefix matches regardless of case, and each matching word comes back once, as
            // written in the names: the 105 pumps give Pump a single time.
            Assert.Equal(new[] { "Pump" }, FactoryServerRequests.GetSearchSuggestions("pu", "en"));
            Assert.Equal(new[] { "Belt" }, FactoryServerRequests.GetSearchSuggestions("BE", "en"));
            // A blank prefix gives no suggestions.
            Assert.Empty(FactoryServerRequests.GetSearchSuggestions(" ", "en"));
        }

        [Fact]
        public void AFamilyDownloadSortsItsFilesByUnitAndKind()
        {
            // Only Metric is asked for, yet the test expects the Imperial unit file as well, filed
            // under Imperial.
            FactoryServerRequests.DownloadFamily(ConveyorUrl, _target, CaasAvailabilityType.Private,
                new List<RepresentationFormat> { RepresentationFormat.Family, RepresentationFormat.Image2d, RepresentationFormat.OverViewVideo },
                new List<FactoryServerMeasureType> { FactoryServerMeasureType.Metric }, null);

            // Paths are made relative with forward slashes and sorted ordinally, so digits come
            // before capitals and capitals before lower case: 2d, Imperial, Metric, then
            // conveyor.ipt.
            var files = Directory.GetFiles(_target, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(_target.Length + 1).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal);
            // The model goes to the top level, unit files go under their unit, the image under 2d,
            // and the Metric video under Metric/2d.
            Assert.Equal(new[] { "2d/conveyor.png", "Imperial/family.unit.Imperial.xml", "Metric/2d/overview.mp4", "Metric/family.unit.Metric.xml", "conveyor.ipt" }, files);
            Assert.Equal("conveyor model", File.ReadAllText(Path.Combine(_target, "conveyor.ipt")));
        }

        [Fact]
        public void RepresentationFilesComeFromTheCacheUntilTheServerFileChanges()
        {
            string model = Path.Combine(_target, "conveyor.ipt");
            // The cache name hashes the file URL. That URL is the asset URL with /assets/ turned
            // into /files/assets/, followed by the representation folder and file name.
            string cacheFile = Path.Combine(PathUtilities.GetFactoryTempPath(), "CloudCache",
                DownloadRulesTests.Sha256Hex(ConveyorUrl.Replace("/assets/", "/files/assets/") + "/Family/conveyor.ipt"));
            FactoryServerRequests.DownloadRepresentationFile(ConveyorUrl, _target, RepresentationFormat.Family, CaasAvailabilityType.Private);
            Assert.Equal("conveyor model", File.ReadAllText(model));
            // Three files: the model and both unit files of the Family representation.
            Assert.Equal(3, Directory.GetFiles(_target).Length);

            // The cache file gets a fixed old write time. If the next download stored the file
            // again, that time would change.
            var stamp = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(cacheFile, stamp);
            File.Delete(model);
            // The target copy is gone but the server file is unchanged, so the model is restored
            // from the cache.
            FactoryServerRequests.DownloadRepresentationFile(ConveyorUrl, _target, RepresentationFormat.Family, CaasAvailabilityType.Private);
            Assert.Equal("conveyor model", File.ReadAllText(model));
            // The unchanged write time shows nothing new was stored in the cache.
            Assert.Equal(stamp, File.GetLastWriteTimeUtc(cacheFile));

            // The server serves straight from its data folder, so rewriting this file changes the
            // CRC it reports.
            string serverFile = Path.Combine(_server.Server.Factory.DataFolder, "assets", _server.ConveyorId, "Family", "conveyor.ipt");
            File.WriteAllText(serverFile, "conveyor model v2");
            try
            {
                FactoryServerRequests.DownloadRepresentationFile(ConveyorUrl, _target, RepresentationFormat.Family, CaasAvailabilityType.Private);
                // The new CRC no longer matches the cached copy, so the new content is fetched.
                Assert.Equal("conveyor model v2", File.ReadAllText(model));
            }
            finally
            {
                // Restored so that later tests in the shared collection see the original model.
                File.WriteAllText(serverFile, "conveyor model");
            }
        }

        [Fact]
        public void CommentsAndSystemCategories()
        {
            // Comments come back in stored order. A pump has no comments file and gives an empty
            // list rather than an error.
            Assert.Equal(new[] { "Runs well", "Too long" }, FactoryServerRequests.DownloadComments(_server.ConveyorId).Select(c => c.Comment));
            Assert.Empty(FactoryServerRequests.DownloadComments(_server.PumpId));
            // An unknown asset ID fails with a WebException whose response status is 404.
            var missing = Assert.Throws<WebException>(() => FactoryServerRequests.DownloadComments(Guid.NewGuid().ToString()));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);

            var categories = FactoryServerRequests.DownloadSystemCategories("en").ResultData;
            // The top-level categories come as rooted paths, /Conveyors then /Pumps. Centrifugal
            // appears as the child of /Pumps with its full path.
            Assert.Equal(new[] { "/Conveyors", "/Pumps" }, categories.Select(c => c.Path));
            Assert.Equal("/Pumps/Centrifugal", categories[1].Children.Single().Path);
        }

        [Fact]
        public void AConnectorClassIsPublishedThenUpdatedAndDownloaded()
        {
            // The upload is placed directly under uploads in the server's data folder, so the
            // files route in the ConnectorClass serves it.
            string uploaded = Path.Combine(_server.Server.Factory.DataFolder, "uploads", "Pipe.xml");
            ConnectorClass Upload(string text)
            {
                FactoryServerFixture.Write(uploaded, text);
                // Size is the text length, which equals the byte count for this ASCII text. The
                // CRC is computed from the file as written.
                return new ConnectorClass { Name = "Pipe.xml", AbsolutePath = _server.Host + "/API/factory/v3/files/uploads/Pipe.xml", Size = text.Length, CRC = CrcUtil.CalcCrc(uploaded) };
            }

            var created = FactoryServerRequests.PublishConnectorClass(FactoryServerFixture.UserId, "Pipe", Upload("<pipe/>"));
            // An UpdatedUTC within the last minute shows the server stamped the class when it was
            // created.
            Assert.True(created.UpdatedUTC > DateTime.UtcNow.AddMinutes(-1));
            FactoryServerRequests.DownloadConnectorClass(FactoryServerFixture.UserId, "Pipe", _target);
            Assert.Equal("<pipe/>", File.ReadAllText(Path.Combine(_target, "Pipe.xml")));

            // The class exists now, so publishing again replaces it (PUT) instead of creating a second one.
            FactoryServerRequests.PublishConnectorClass(FactoryServerFixture.UserId, "Pipe", Upload("<pipe size=\"2\"/>"));
            FactoryServerRequests.DownloadConnectorClass(FactoryServerFixture.UserId, "Pipe", _target);
            Assert.Equal("<pipe size=\"2\"/>", File.ReadAllText(Path.Combine(_target, "Pipe.xml")));

            // The system classes are all downloaded; the user's are not among them.
            FactoryServerRequests.DownloadConnectorClasses("en", Path.Combine(_target, "system"));
            // Only the fixture's Duct.xml arrives, not the user's Pipe.xml.
            Assert.Equal(new[] { "Duct.xml" }, Directory.GetFiles(Path.Combine(_target, "system")).Select(Path.GetFileName));
        }

        [Fact]
        public void CollectionsAreCreatedOnceRenamedFilledAndDeleted()
        {
            // Collection names are compared without regard to case. Publishing FAVOURITES returns
            // the existing collection, and the stored name keeps its first spelling.
            var created = FactoryServerRequests.PublishCollection(FactoryServerFixture.UserId, "Favourites");
            Assert.Equal(created.ID, FactoryServerRequests.PublishCollection(FactoryServerFixture.UserId, "FAVOURITES").ID);
            Assert.Equal("Favourites", FactoryServerRequests.SearchCollections(FactoryServerFixture.UserId).Single().Name);

            Assert.Equal("Lines", FactoryServerRequests.RenameCollection(FactoryServerFixture.UserId, created.ID, "Lines").Name);
            // Adding an asset returns the collection with its updated asset IDs.
            Assert.Equal(new[] { _server.ConveyorId }, FactoryServerRequests.AddAssetToCollection(_server.ConveyorId, created.ID).AssetIDs);
            var read = FactoryServerRequests.GetCollection(created.ID);
            Assert.Equal("Lines", read.Name);
            Assert.Equal(new[] { _server.ConveyorId }, read.AssetIDs);
            // An asset ID the server does not know cannot be added and gives a WebException.
            Assert.Throws<WebException>(() => FactoryServerRequests.AddAssetToCollection(Guid.NewGuid().ToString(), created.ID));

            // After the delete, the user has no collections and reading the ID fails.
            FactoryServerRequests.DeleteCollection(created.ID);
            Assert.Empty(FactoryServerRequests.SearchCollections(FactoryServerFixture.UserId));
            Assert.Throws<WebException>(() => FactoryServerRequests.GetCollection(created.ID));
        }

        [Fact]
        public void ARequestSignedWithTheWrongSecretIsRefused()
        {
            // Signs with a wrong consumer secret. The next test's constructor signs in again with
            // the right one.
            _server.SignIn("not-the-consumer-secret");
            var refused = Assert.Throws<WebException>(() => FactoryServerRequests.SearchCollections(FactoryServerFixture.UserId));
            // The server answers 401 Unauthorized.
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
        }
    }
}
