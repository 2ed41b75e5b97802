/*
 * Tests how asset libraries are loaded and families are downloaded after the host has started.
 * Local libraries are folder trees in a unique temp folder, and project files are small XML files
 * written by ProjectFile and LibraryPath. PublishOnServer puts another owner's asset into the test
 * server's data folder, turns on cloud content in the temp folder and loads the public sources.
 * The download tests depend on that. Dispose unloads the project, public and system sources. It
 * then restores the download model, the cloud settings and status and the base class's statics,
 * and deletes the asset and temp folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Main;
using WelmeRen.Core.Settings;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;
using WelmeRen.Tests.ServerStorage;
using WelmeRen.Utils;
using Xunit;

namespace WelmeRen.Tests.CoreHost
{
    /// <summary>Local and host project libraries and the family download, after the host's start; statics restored.</summary>
    [Collection("FactoryServerStatics")]
    public class LibraryLoadTests : HostStartedTests
    {
        private readonly FactoryServerFixture _server;
        /// <summary>
        /// Like the other captured values, this is read before the base constructor starts the
        /// host.
        /// </summary>
        private readonly string _cloudDir = ContentSettings.CurrentSettings.CloudContentLibraryDir;
        private readonly bool _cloudEnabled = ContentSettings.CurrentSettings.IsCloudContentEnabled;
        private readonly CloudContentStatus _cloudStatus = CloudAssetDataAdapter.CurrentStatus;
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "libraries-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set only by PublishOnServer; when set, Dispose deletes that asset folder from the
        /// server's data.
        /// </summary>
        private string _asset;

        public LibraryLoadTests(FactoryServerFixture server)
        {
            _server = server;
            // The server-side tests need a signed-in user on the fixture.
            _server.SignIn();
        }

        public override void Dispose()
        {
            // Unloads the sources the tests may have loaded before the settings they depend on are
            // put back.
            FactoryCore.AssetDataService.UnloadDataSources(DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_SYSTEM);
            CloudFamilyDownloadSettings.SetFullDownloadModel();
            ContentSettings.CurrentSettings.CloudContentLibraryDir = _cloudDir;
            ContentSettings.CurrentSettings.IsCloudContentEnabled = _cloudEnabled;
            CloudAssetDataAdapter.CurrentStatus = _cloudStatus;
            base.Dispose();
            if (_asset != null) Directory.Delete(_asset, true);
            if (Directory.Exists(_temp)) Directory.Delete(_temp, true);
        }

        /// <summary>
        /// Creates a library root with one folder per category; a path such as "Conveyors/Belts"
        /// also creates each folder along it.
        /// </summary>
        private string Library(string name, params string[] categories)
        {
            string root = Directory.CreateDirectory(Path.Combine(_temp, name)).FullName;
            foreach (string category in categories)
                Directory.CreateDirectory(Path.Combine(root, category));
            return root;
        }

        /// <summary>
        /// Subcategory names in ordinal order, so the assertions do not depend on the order in
        /// which folders are listed.
        /// </summary>
        private static IEnumerable<string> Names(Category category) => category.Subcategories.Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal);

        /// <summary>
        /// Each file's path relative to the folder, with forward slashes, in ordinal order;
        /// "2d/lift.png" sorts before "_.ready", which sorts before "lift.ipt", because '2' &lt;
        /// '_' &lt; 'l'.
        /// </summary>
        private static IEnumerable<string> Files(string folder) => Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(folder.Length + 1).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal);

        private string ProjectFile(string name, string body)
        {
            string file = Path.Combine(_temp, name);
            File.WriteAllText(file, "<InventorProject>" + body + "</InventorProject>");
            return file;
        }

        /// <summary>
        /// A library entry in the project XML; the path may be absolute or relative to the project
        /// file's folder.
        /// </summary>
        private static string LibraryPath(string name, string path) =>
            "<ProjectPath pathtype=\"Library\"><PathName>" + name + "</PathName><Path>" + path + "</Path></ProjectPath>";

        [Fact]
        public void LocalLibrariesLoadAsCategoryTreesAreFoundByPathAndUnload()
        {
            // The 2d and Metric folders are created here so the test can check that they are left
            // out of the category tree.
            string tools = Library("Tools", "Conveyors/Belts", "Robots", "2d", "Metric");
            string racks = Library("Racks", "Pallet");
            var service = FactoryCore.AssetDataService;
            service.LoadAPIDataSources(new[] { new LibraryInfo("Tools", tools), new LibraryInfo("Racks", racks) });
            AssetDataSource toolsSource = service.AssetDataSources.GetDataSourceByPath(tools);
            AssetDataSource racksSource = service.AssetDataSources.GetDataSourceByPath(racks);
            Assert.Equal(new[] { "Racks", "Tools" }, service.AssetDataSources.ProjectDataSources.Select(s => s.DisplayName).OrderBy(n => n));
            // Reserved folders (2D, unit) are no categories.
            Assert.Equal(new[] { "Conveyors", "Robots" }, Names(toolsSource.RootCategory));
            // A folder path with a trailing slash resolves to the Category for that folder.
            var belts = Assert.IsType<Category>(service.GetAssetInfo(Path.Combine(tools, "Conveyors", "Belts") + "/"));
            Assert.Equal("Belts:" + toolsSource.DisplayName, belts.Name + ":" + belts.DataSource.DisplayName);
            // Loading a library creates an index for it on disk.
            Assert.True(AssetDataSources.GetProjectDataSourceIndexLocation(tools).Exists);
            // Loading another set keeps what stays, unloads what is gone and drops its index.
            service.LoadAPIDataSources(new[] { new LibraryInfo("Racks", racks) });
            // The library that stays loaded is kept as the same object, not reloaded.
            Assert.Same(racksSource, service.AssetDataSources.ProjectDataSources.Single());
            Assert.Null(service.GetAssetInfo(Path.Combine(tools, "Conveyors")));
            Assert.False(AssetDataSources.GetProjectDataSourceIndexLocation(tools).Exists);
            // Unloading the API sources leaves no project sources.
            service.UnloadAPIDataSources();
            Assert.Empty(service.AssetDataSources.ProjectDataSources);
        }

        [Fact]
        public void TheHostsProjectLibrariesLoadAndARefreshPicksUpNewCategories()
        {
            string library = Library("Project Library", "Pumps");
            string contentCenter = Library("Content Center", "Bolts");
            // "Project Library" is a relative path, resolved against the folder of Plant.ipj,
            // which is the temp folder. The CC library is the same folder as the content center
            // path.
            FactoryCore.InventorApplication.DesignProjectManager.ActiveDesignProject = new Inventor.DesignProject(ProjectFile("Plant.ipj",
                "<ProjectPaths>" + LibraryPath("Plant Parts", "Project Library") + LibraryPath("CC", contentCenter) + "</ProjectPaths>"))
            { ContentCenterPath = contentCenter + Path.DirectorySeparatorChar };
            var service = FactoryCore.AssetDataService;
            service.LoadDataSources(DataSourceType.DST_PROJECT, false, false);
            AssetDataSource loaded = service.AssetDataSources.ProjectDataSources.Single(); // the content center is no asset library
            Assert.Equal("Plant Parts", loaded.DisplayName);
            Assert.Equal(new[] { "Pumps" }, Names(loaded.RootCategory));
            Directory.CreateDirectory(Path.Combine(library, "Valves"));
            // While refreshing is turned off, Refresh keeps the loaded source as it is, and the
            // new Valves folder is not picked up.
            service.CanRefreshDataSources = false;
            service.Refresh(DataSourceType.DST_PROJECT);
            Assert.Same(loaded, service.AssetDataSources.ProjectDataSources.Single());
            service.CanRefreshDataSources = true;
            // Once refreshing is allowed again, the same call reads the folder again and Valves
            // appears.
            service.Refresh(DataSourceType.DST_PROJECT);
            Assert.Equal(new[] { "Pumps", "Valves" }, Names(service.AssetDataSources.ProjectDataSources.Single().RootCategory));
        }

        [Fact] // The project file read without a running host
        public void AProjectFileListsIncludedProjectsFirstThenItsOwnExistingLibraries()
        {
            string included = Library("Shared", "Any");
            string own = Library("Own");
            string child = ProjectFile("Child.ipj", "<ProjectPaths>" + LibraryPath("Shared", included) + "</ProjectPaths>");
            string project = ProjectFile("Main.ipj", "<ProjectOptions><IncludedProject>" + child + "</IncludedProject></ProjectOptions><ProjectPaths>"
                + LibraryPath("Own", "Own") + LibraryPath("", own) + LibraryPath("Gone", "Missing") + "</ProjectPaths>");
            // The included project's library comes first. The own folder appears once, under the
            // name "Own", and the missing folder is left out.
            Assert.Equal(new[] { "Shared:" + included, "Own:" + own }, InventorProject.GetInventorProjectLibraries(project).Select(l => l.Name + ":" + l.Path));
            // A project that includes itself is read once.
            string self = Path.Combine(_temp, "Self.ipj");
            ProjectFile("Self.ipj", "<ProjectOptions><IncludedProject>" + self + "</IncludedProject></ProjectOptions><ProjectPaths>" + LibraryPath("Own", own) + "</ProjectPaths>");
            // Self.ipj includes itself, so without a single reading its library would repeat.
            Assert.Equal(new[] { "Own" }, InventorProject.GetInventorProjectLibraries(self).Select(l => l.Name));
            File.WriteAllText(Path.Combine(_temp, "Other.ipj"), "<Project/>");
            // A file whose root is not InventorProject yields no libraries.
            Assert.Empty(InventorProject.GetInventorProjectLibraries(Path.Combine(_temp, "Other.ipj")));
        }

        /// <summary>Another owner's asset on the server: a public (or system) family of the signed-in user's core.</summary>
        private Guid PublishOnServer(string owner = "user2")
        {
            string id = Guid.NewGuid().ToString();
            _asset = Directory.CreateDirectory(Path.Combine(_server.Server.Factory.DataFolder, "assets", id)).FullName;
            // The asset offers a family and a 2D image in metric, and its owner is not the
            // signed-in user.
            SerializableUtil.Save(new AssetBasicInfo { ID = id, Name = "Lift Table", OwnerID = owner,
                RepresentationFormats = new List<RepresentationFormat> { RepresentationFormat.Family, RepresentationFormat.Image2d },
                UnitTypes = new List<FactoryServerMeasureType> { FactoryServerMeasureType.Metric } }, Path.Combine(_asset, "asset.xml"));
            // Each representation's files go under a folder named after its format.
            FactoryServerFixture.Write(Path.Combine(_asset, "Family", "lift.ipt"), "lift model");
            FactoryServerFixture.Write(Path.Combine(_asset, "Image2d", "lift.png"), "png");
            ContentSettings.CurrentSettings.CloudContentLibraryDir = Path.Combine(_temp, "cloud");
            ContentSettings.CurrentSettings.IsCloudContentEnabled = true;
            // Loading the public sources makes the new asset known, so SearchResult and the
            // downloader can find it by id.
            FactoryCore.AssetDataService.LoadDataSources(DataSourceType.DST_SERVER_PUBLIC, false, false);
            return new Guid(id);
        }

        [Fact]
        public void AFamilyDownloadsItsFilesIntoTheCloudCacheWithoutAFamilyXml()
        {
            Guid id = PublishOnServer();
            var downloader = new FamiliesDownloader(new[] { id });
            bool finished = false;
            downloader.OnDownloadFinished += (s, e) => finished = true;
            var family = (CloudFamily)downloader.Families.Single();
            // The finished event has been raised by the time Download returns, as the next line
            // checks.
            downloader.Download();
            Assert.True(finished);
            Assert.Equal(LiveState.Ready, family.LiveState);
            // Public families are cached under _PublicAssets, then the owner, then the asset id.
            Assert.Equal(Path.Combine(_temp, "cloud", "_PublicAssets", "user2", id.ToString()), family.DirectoryPath);
            // Image2d files land in "2d", family files at the top, and the "_.ready" marker
            // records a completed download.
            Assert.Equal(new[] { "2d/lift.png", "_.ready", "lift.ipt" }, Files(family.DirectoryPath));
            // The downloaded public family joins the public library: found by id and name.
            var libraries = FactoryCore.AssetDataService.AssetDataSources;
            Assert.Same(family, libraries.GetFamilyById(id.ToString()));
            // Lookup by name ignores case.
            Assert.Same(family, libraries.GetFamilyByName("LIFT TABLE"));
            // Given a family that is already Ready, the downloader lists nothing to download.
            Assert.Empty(new FamiliesDownloader(new ServerFamily[] { family }, false).Families);
        }

        [Fact] // The auto-suggest list of the search box
        public void AutoSuggestionGivesTheServersWordsForTheKeyword()
        {
            PublishOnServer();
            var source = new AutoSuggestionSource();
            // The suggestions arrive through an event, so a TaskCompletionSource turns them into
            // something the test can wait on; TrySetResult ignores any later event.
            var retrieved = new System.Threading.Tasks.TaskCompletionSource<string[]>();
            source.SuggestionRetrieved += (s, e) => retrieved.TrySetResult(e.Results.ToArray());
            source.AutoSuggestion("lif");
            // Waits up to 10 seconds for the event.
            Assert.True(retrieved.Task.Wait(10000));
            // "lif" brings back the word "Lift" from the published name "Lift Table".
            Assert.Equal(new[] { "Lift" }, retrieved.Task.Result);

            // Without the server the suggestions still come, from the local libraries alone.
            _server.Server.Stop();
            try
            {
                var offline = new AutoSuggestionSource();
                var offlineRetrieved = new System.Threading.Tasks.TaskCompletionSource<string[]>();
                offline.SuggestionRetrieved += (s, e) => offlineRetrieved.TrySetResult(e.Results.ToArray());
                offline.AutoSuggestion("lif");
                Assert.True(offlineRetrieved.Task.Wait(10000));
                // No local library holds a matching word, so the offline result is empty.
                Assert.Empty(offlineRetrieved.Task.Result);
            }
            finally
            {
                // Restarted in finally, so the fixture's server is running again for later tests
                // even if an assertion fails.
                _server.Start();
            }
        }

        [Fact] // The download's end hands a system family on to the public library, where its files are
        public void ADownloadedSystemFamilyStaysReadyInThePublicLibrary()
        {
            Guid id = PublishOnServer(FactoryServerConstants.SystemAssetsOwnerId);
            // The asset's owner is the system owner, so it appears in the system source with the
            // system adapter.
            FactoryCore.AssetDataService.LoadDataSources(DataSourceType.DST_SERVER_SYSTEM, false, false);
            var family = (CloudFamily)FactoryCore.AssetDataService.SearchResult(id);
            Assert.Same(FactoryServerAssetDataAdapter.SystemAssetsDataAdapter, family.DataAdapter);
            family.Download();
            // After the download the family's adapter is the public one, and the files sit where
            // public families go.
            Assert.Same(FactoryServerAssetDataAdapter.PublicAssetsDataAdapter, family.DataAdapter);
            Assert.Equal(LiveState.Ready, family.LiveState);
            Assert.Equal(new[] { "2d/lift.png", "_.ready", "lift.ipt" }, Files(family.DirectoryPath));
        }

        [Fact]
        public void DownloadsKeepToTheChosenRepresentationsAndAFailureLeavesTheFamilyNotReady()
        {
            Guid id = PublishOnServer();
            var family = (CloudFamily)FactoryCore.AssetDataService.SearchResult(id);
            // Only the Family format is downloaded, so no "2d" folder appears.
            CloudFamilyDownloadSettings.RepresentationsToDownload = new[] { RepresentationFormat.Family };
            family.Download();
            Assert.Equal(new[] { "_.ready", "lift.ipt" }, Files(family.DirectoryPath));
            var downloader = new FamiliesDownloader(new ServerFamily[] { family });
            bool canceled = false;
            // With the server stopped, the finished event must not fire.
            downloader.OnDownloadFinished += (s, e) => Assert.Fail("finished");
            downloader.OnDownloadCanceled += (s, e) => canceled = true;
            _server.Server.Stop();
            try
            {
                // No server: the download fails, the family stays not ready, the downloader reports a cancel.
                Assert.Same(family, Assert.Throws<DownloadFailedException>(() => family.Download()).Family);
                Assert.Equal(LiveState.Available, family.LiveState);
                // The failed download removes the "_.ready" marker but leaves the model file from
                // the earlier download, and the family drops back to Available.
                Assert.Equal(new[] { "lift.ipt" }, Files(family.DirectoryPath));
                downloader.Download();
                // The downloader reports the failure as a cancel.
                Assert.True(canceled);
            }
            finally
            {
                _server.Start();
            }
        }
    }
}
