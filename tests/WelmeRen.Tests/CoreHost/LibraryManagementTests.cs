/*
 * Tests library management after the host has started: categories created, renamed and deleted in
 * a loaded library; favorites and their folders; the active variant for each host; republishing
 * families; and looking up connector classes. Each test works in its own temp root, whose "Pumps"
 * folder is made by the constructor. The constructor also reloads the favorites, so their
 * in-memory state matches the file. The user's ActiveVariants.xml and FavoriteAssets.xml are read
 * into memory before the host starts. Dispose writes them back, or deletes them if they did not
 * exist, and removes only those of the folders listed in _newDirs that are empty.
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
using WelmeRen.Server.Storage;
using WelmeRen.Tests.ServerStorage;
using WelmeRen.Web.Storage.IO;
using Xunit;

namespace WelmeRen.Tests.CoreHost
{
    // Library management after the host's start, none of it through a Family.xml; user files, folders made and statics are restored.
    [Collection("FactoryServerStatics")]
    public class LibraryManagementTests : HostStartedTests
    {
        private readonly string _appType = ActiveVariants.CurrentAppType;
        private readonly string _cloudDir = ContentSettings.CurrentSettings.CloudContentLibraryDir;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "library-management-" + Guid.NewGuid().ToString("N"));
        // Taken before the host's start (field initializers run before the base constructor).
        private readonly Dictionary<string, byte[]> _files = new[] { Path.Combine(FactoryCoreSettings.FactorySuiteAppDataPath, "ActiveVariants.xml"),
            Path.Combine(FactoryCoreSettings.FactorySuiteAppDataPathNoVersion, "FavoriteAssets.xml") }.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllBytes(f) : null);
        /// <summary>
        /// Folders that did not exist before the test; Dispose removes them only if they are still
        /// empty.
        /// </summary>
        private readonly string[] _newDirs = new[] { FactoryCoreSettings.FactorySuiteAppDataPathNoVersion,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Factory Library") }.Where(d => !Directory.Exists(d)).ToArray();
        private readonly FactoryServerFixture _server;
        /// <summary>
        /// The library folder inside this test's temp root.
        /// </summary>
        private string Library => Path.Combine(_root, "Library");

        public LibraryManagementTests(FactoryServerFixture server)
        {
            _server = server;
            server.SignIn();
            Directory.CreateDirectory(Path.Combine(Library, "Pumps"));
            FavoriteAssets.ReloadFavoriteAssets();
        }

        /// <summary>
        /// Unloads the library before restoring settings; the favorites are reloaded only after
        /// their file has been written back.
        /// </summary>
        public override void Dispose()
        {
            FactoryCore.AssetDataService.UnloadAPIDataSources();
            ContentSettings.CurrentSettings.CloudContentLibraryDir = _cloudDir;
            ActiveVariants.CurrentAppType = _appType;
            base.Dispose();
            foreach (var file in _files)
                if (file.Value != null) File.WriteAllBytes(file.Key, file.Value); else File.Delete(file.Key);
            foreach (string dir in _newDirs.Where(d => Directory.Exists(d) && !Directory.EnumerateFileSystemEntries(d).Any()))
                Directory.Delete(dir);
            FavoriteAssets.ReloadFavoriteAssets();
            Directory.Delete(_root, true);
        }

        private AssetDataSource LoadLibrary()
        {
            FactoryCore.AssetDataService.LoadAPIDataSources(new[] { new LibraryInfo("Library", Library) });
            // Picks the loaded source by its root path, since other project sources may be loaded
            // too.
            return FactoryCore.AssetDataService.AssetDataSources.ProjectDataSources.Single(s => s.RootPath == Library);
        }

        [Fact]
        public void CategoriesAreCreatedRenamedAndDeletedInALoadedLibrary()
        {
            AssetDataSource source = LoadLibrary();
            Category root = source.RootCategory;
            Category conveyors = root.DataAdapter.CreateCategory("Conveyors", root);
            // Rollers is made under the new Conveyors, so its folder is nested and it belongs to
            // the same source.
            Category rollers = root.DataAdapter.CreateCategory("Rollers", conveyors);
            Assert.True(Directory.Exists(Path.Combine(Library, "Conveyors", "Rollers")) && rollers.DataSource == source);
            // A renamed folder is read again from its new place.
            Assert.True(root.DataAdapter.RenameCategory(conveyors, "Belts") && !Directory.Exists(Path.Combine(Library, "Conveyors")));
            // After the rename, the same category object is found at the new path.
            Assert.Same(conveyors, FactoryCore.AssetDataService.GetAssetInfo(Path.Combine(Library, "Belts")));
            // The subcategory's folder path moves with its renamed parent.
            Assert.Equal(Path.Combine(Library, "Belts", "Rollers"), Assert.Single(conveyors.Subcategories).DirectoryPath);

            Assert.True(root.DataAdapter.DeleteCategory(conveyors) && !Directory.Exists(Path.Combine(Library, "Belts")));
            // Deleting Belts removes its folder and its subtree, leaving only the Pumps folder
            // from the constructor.
            Assert.Equal("Pumps", Assert.Single(root.Subcategories).Name);
        }

        [Fact]
        public void CategoryNamesAndFoldersFollowTheLibrarysRules()
        {
            Category root = LoadLibrary().RootCategory;
            // A name taken by a folder is refused by the disk and the tree keeps the category as it was.
            Assert.ThrowsAny<IOException>(() => root.DataAdapter.RenameCategory(root.DataAdapter.CreateCategory("Fans", root), "Pumps"));
            // After the failed rename, Fans and Pumps are both still there under their old names.
            Assert.Equal(new[] { "Fans", "Pumps" }, root.Subcategories.Select(c => c.Name).OrderBy(n => n));
            // A parent whose folder is gone gets no new category.
            Directory.Delete(Path.Combine(Library, "Fans"));
            // The folder Fans stood for was deleted, so creating a child under it returns null.
            Assert.Null(root.DataAdapter.CreateCategory("Axial", root.Subcategories.Single(c => c.Name == "Fans")));
            Assert.Equal(Path.Combine(Library, "New Folder"), CategoryUtil.CreateNewSubFolder(Library));
            // A second new folder gets " (2)" because "New Folder" now exists.
            Assert.Equal(Path.Combine(Library, "New Folder (2)"), CategoryUtil.CreateNewSubFolder(Library));
            Assert.True(CategoryUtil.IsValidFolderName(Library, "Robots"));
            // Refused names: one taken by an existing folder, one with a slash, an empty one and
            // one of 257 characters.
            Assert.All(new[] { "Pumps", "a/b", "", new string('x', 257) }, name => Assert.False(CategoryUtil.IsValidFolderName(Library, name)));
        }

        [Fact]
        public void FavoritesAreKeptInFoldersAcrossReloads()
        {
            var pump = new Family { Id = Guid.NewGuid(), DisplayName = "Pump" };
            // The family must be in a loaded library before it can be marked as a favorite.
            LoadLibrary().RootCategory.AddFamily(pump, false);
            var mine = new FavoriteFolder { DisplayName = "Mine" };
            FavoriteAssets.AddSubFavoriteFolder(FavoriteAssets.Instance, mine);
            FavoriteAssets.AddAsset(pump, mine);
            FavoriteAssets.RenameFavoriteFolder(mine, "Pumps");
            // Reloading reads the saved file, so the folder, its new name and the asset must have
            // been written.
            FavoriteAssets.ReloadFavoriteAssets();
            Assert.True(FavoriteAssets.Contains(pump));
            FavoriteFolder folder = Assert.Single(FavoriteAssets.RootFolders);
            // A favorite folder can be shown as a category with the folder's name and its
            // families.
            Category built = FavoriteAssets.BuildCategory(folder);
            Assert.Equal("Pumps", built.Name);
            Assert.Same(pump, Assert.Single(built.Families));
            // RemoveAsset returns the folder the asset was in.
            Assert.Same(folder, FavoriteAssets.RemoveAsset(pump));
            FavoriteAssets.RemoveFolder(FavoriteAssets.Instance, folder);
            FavoriteAssets.ReloadFavoriteAssets();
            // After both removals and a reload, no favorite or folder is left.
            Assert.False(FavoriteAssets.Contains(pump) || FavoriteAssets.RootFolders.Any());
        }

        [Fact]
        public void AFavoriteLivesInOneFolderAndBadNamesOrFilesAreRefused()
        {
            var pump = new Family { Id = Guid.NewGuid(), DisplayName = "Pump" };
            FavoriteFolder outer = new FavoriteFolder { DisplayName = "Outer" }, inner = new FavoriteFolder { DisplayName = "Inner" };
            FavoriteAssets.AddSubFavoriteFolder(FavoriteAssets.Instance, outer);
            FavoriteAssets.AddSubFavoriteFolder(outer, inner);
            FavoriteAssets.AddAsset(pump, inner);
            // Adding the same family to another folder moves it, which leaves Inner empty.
            FavoriteAssets.AddAsset(pump, FavoriteAssets.Instance);
            Assert.Empty(inner.Assets);
            // The asset now sits in the root favorite folder, so that folder is what RemoveAsset
            // returns.
            Assert.Same(FavoriteAssets.Instance, FavoriteAssets.RemoveAsset(pump));
            Assert.Null(FavoriteAssets.RemoveAsset(pump)); // no longer a favorite
            // An empty folder name is refused with an InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => FavoriteAssets.RenameFavoriteFolder(outer, ""));
            FavoriteAssets.RemoveFolder(FavoriteAssets.Instance, inner); // not a direct child: kept
            Assert.Same(inner, Assert.Single(outer.SubFavoriteFolders));
            // The user's favorites file, whose earlier content Dispose writes back.
            string file = _files.Keys.Single(f => f.EndsWith("FavoriteAssets.xml"));
            File.WriteAllText(file, "<Favorites><FavoriteAsset Id=\"" + pump.Id + "\" /></Favorites>");
            FavoriteAssets.ReloadFavoriteAssets();
            Assert.False(FavoriteAssets.Contains(pump) || FavoriteAssets.RootFolders.Any()); // another format: ignored
        }

        [Fact]
        public void TheActiveVariantIsRememberedPerHostAndDroppedWhenItsVariantIsGone()
        {
            var standard = new Variant(Guid.NewGuid(), "Standard") { IsDefault = true };
            var wide = new Variant(Guid.NewGuid(), "Wide");
            var family = new Family { Id = Guid.NewGuid(), Variants = { standard, wide } };
            ActiveVariants.CurrentAppType = ActiveVariants.APP_TYPE_INVENTOR;
            // With nothing remembered, the family's default variant is active.
            Assert.Same(standard, family.GetActiveVariant());
            ActiveVariants.UpdateActiveVariant(family.Id, wide.ID);
            Assert.Same(wide, family.GetActiveVariant());

            // Each host has its own choice for the family.
            ActiveVariants.CurrentAppType = ActiveVariants.APP_TYPE_AUTOCAD;
            Assert.Same(standard, family.GetActiveVariant());
            // AutoCAD remembers Standard while Inventor keeps its own choice of Wide.
            ActiveVariants.UpdateActiveVariant(family.Id, standard.ID);
            ActiveVariants.CurrentAppType = ActiveVariants.APP_TYPE_INVENTOR;
            Assert.Equal(wide.ID, ActiveVariants.GetActiveVariantID(family.Id));
            // A remembered variant the family no longer has falls back to the default and is forgotten for every host.
            family.Variants.Remove(wide);
            // Wide is gone, so Inventor falls back to the default Standard.
            Assert.Same(standard, family.GetActiveVariant());
            ActiveVariants.CurrentAppType = ActiveVariants.APP_TYPE_AUTOCAD;
            // AutoCAD had remembered Standard, which still exists, yet its entry is now null.
            Assert.Null(ActiveVariants.GetActiveVariantID(family.Id));
        }

        /// <summary>The host's active design project has the library as its library "Plant".</summary>
        private void UsePlantProject()
        {
            string project = Path.Combine(_root, "Factory.ipj");
            File.WriteAllText(project, "<InventorProject><ProjectPaths><ProjectPath pathtype=\"Library\"><PathName>Plant</PathName><Path>"
                + Library + "</Path></ProjectPath></ProjectPaths></InventorProject>");
            // The active project points at this test's library under the name "Plant", so the
            // republish and connector class lookups find that library.
            FactoryCore.InventorApplication.DesignProjectManager.ActiveDesignProject = new Inventor.DesignProject(project);
        }

        [Fact] // A user's connector class goes to the server with the family that uses it
        public void RepublishingAFamilyPublishesTheUsersConnectorClassItNames()
        {
            // The class sits in the library's ConnectorClasses folder.
            string connectorClass = Path.Combine(Library, "ConnectorClasses", "Chute" + AssetDataService.ConnectorClassExtension);
            FactoryServerFixture.Write(connectorClass, "<ConnectorClass name=\"Chute\"/>");
            FactoryServerFixture.Write(Path.Combine(_root, "Stamp", "stamp.ipt"), "stamp model");
            UsePlantProject();
            // A private adapter for the fixture's user, which receives the family and the
            // connector class.
            var library = new FactoryServerPrivateAssetDataAdapter("User One", FactoryServerFixture.UserId);
            var stamp = new CloudFamily(library) { Id = Guid.NewGuid(), Name = "Stamping Unit" };

            // The options name the connector class file, so the class is published along with the
            // family.
            Assert.True(library.RepublishFamily(stamp, Path.Combine(_root, "Stamp"), new PublishOptions { ProductVersions = new[] { "2020" }, ConnectorClassPath = connectorClass }, new PublishProcessArg()));

            FactoryServerRequests.DownloadConnectorClass(FactoryServerFixture.UserId, "Chute", Path.Combine(_root, "Downloaded"));
            // Downloading the class by its name and user gives back the same content that was
            // written.
            Assert.Equal("<ConnectorClass name=\"Chute\"/>", File.ReadAllText(Path.Combine(_root, "Downloaded", "Chute" + AssetDataService.ConnectorClassExtension)));
        }

        [Fact]
        public void ARepublishThatFailsOnTheServerLeavesTheFamilyFolderAsItWas()
        {
            // The cloud directory decides where the private family's folder is, so the old model
            // is written under this test's root.
            ContentSettings.CurrentSettings.CloudContentLibraryDir = Path.Combine(_root, "Cloud");
            var library = new FactoryServerPrivateAssetDataAdapter("User One", FactoryServerFixture.UserId);
            var stamp = new CloudFamily(library) { Id = Guid.NewGuid(), Name = "Stamping Unit" };
            FactoryServerFixture.Write(Path.Combine(stamp.DirectoryPath, "stamp.ipt"), "old model");
            FactoryServerFixture.Write(Path.Combine(_root, "Stamp", "stamp.ipt"), "new model");
            var dataSource = new AssetDataSource(DataSourceType.DST_SERVER_PRIVATE, library, true);
            _server.Server.Stop();
            try
            {
                // With the server stopped, the republish fails with a WebException.
                Assert.ThrowsAny<System.Net.WebException>(() => dataSource.RepublishAsset(stamp, Path.Combine(_root, "Stamp"), new PublishOptions(), new PublishProcessArg()));
                // The old model is still in place, and no "_Backup" folder is left beside it.
                Assert.Equal("old model", File.ReadAllText(Path.Combine(stamp.DirectoryPath, "stamp.ipt")));
                Assert.False(Directory.Exists(stamp.DirectoryPath + "_Backup"));
            }
            finally
            {
                _server.Start();
                // The data source is disposed after the server is up again.
                dataSource.Dispose();
            }
        }

        [Fact]
        public void ConnectorClassesAreFoundInTheLibrariesInTheirOrder()
        {
            string cloud = Path.Combine(_root, "Cloud");
            // Paths relative to the test root; the connector class extension is added to each when
            // the file is written.
            foreach (string file in new[] { "Library/ConnectorClasses/Conveyor", "Library/ConnectorClasses/Belts/Belt",
                "Cloud/ConnectorClasses/Belt", "Cloud/ConnectorClasses/host-user/Hook" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, file)));
                File.WriteAllText(Path.Combine(_root, file + AssetDataService.ConnectorClassExtension), "<ConnectorClass/>");
            }
            UsePlantProject();
            ContentSettings.CurrentSettings.CloudContentLibraryDir = cloud;

            // The project's library comes before the cloud's, and classes in subfolders count.
            Assert.Equal("Plant", AssetDataService.FindConnectorClass("Belt").LibraryName);
            // The class found is the one in the Belts subfolder of the project library, not the
            // cloud's Belt.
            Assert.Equal(Path.Combine(Library, "ConnectorClasses", "Belts", "Belt.connectorclass"), AssetDataService.GetConnectorClassFilePath("Belt"));
            // An unknown class gives an empty string, not null.
            Assert.Equal(string.Empty, AssetDataService.GetConnectorClassFilePath("Pipe"));

            // In a system library only the classes right in its ConnectorClasses folder are system ones.
            var groups = AssetDataService.GetAllConnectorClasses().ToDictionary(g => g.Key.Path, g => g.ToDictionary(c => c.Name, c => c.IsSystem));
            // Both project library classes are non-system, and the one in a subfolder is counted
            // too.
            Assert.Equal(new Dictionary<string, bool> { { "Conveyor", false }, { "Belt", false } }, groups[Library]);
            // In the cloud library, Belt lies directly in ConnectorClasses and is a system class,
            // while Hook, one folder deeper, is not.
            Assert.Equal(new Dictionary<string, bool> { { "Belt", true }, { "Hook", false } }, groups[cloud]);
        }
    }
}
