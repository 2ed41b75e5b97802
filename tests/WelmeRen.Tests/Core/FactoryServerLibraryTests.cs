using System;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Server.Storage;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Tests.ServerStorage;
using Xunit;

namespace WelmeRen.Tests.Core
{
    /// <summary>The core's cloud search through the factory server libraries, against the server stand-in.</summary>
    [Collection("FactoryServerStatics")]
    public class FactoryServerLibraryTests
    {
        private readonly FactoryServerFixture _server;

        /// <summary>
        /// xUnit passes in the shared fixture, and each test's constructor signs in again so no
        /// test depends on another having signed in.
        /// </summary>
        public FactoryServerLibraryTests(FactoryServerFixture server)
        {
            _server = server;
            _server.SignIn();
        }

        [Fact]
        public void CloudSearchGivesFamiliesOfTheLibraryTheirOwnerBelongsTo()
        {
            // Single() also asserts that the search for "conveyor" finds exactly one family.
            var conveyor = (CloudFamily)FactoryServerAssetDataAdapter.SearchAssets("conveyor").Single();
            Assert.Equal(new Guid(_server.ConveyorId), conveyor.Id);
            Assert.Equal("Conveyor Belt", conveyor.Name);
            // Not signed in to the core: another user's asset is a public one.
            Assert.Same(FactoryServerAssetDataAdapter.PublicAssetsDataAdapter, conveyor.DataAdapter);

            // Searching by id finds the pump, which comes back on the system adapter.
            var pump = (CloudFamily)FactoryServerAssetDataAdapter.SearchAssets(new[] { new Guid(_server.PumpId) }).Single();
            Assert.Same(FactoryServerAssetDataAdapter.SystemAssetsDataAdapter, pump.DataAdapter);

            Assert.Contains(FactoryServerAssetDataAdapter.GetSearchSuggestions("conv"), s => s.StartsWith("Conveyor", StringComparison.OrdinalIgnoreCase));
        }

        [Fact] // Republishing (publishing a new family starts by reading its Family.xml, which Mono can't)
        public void AFamilyRepublishedToTheOwnersLibraryIsFoundDownloadedAndDeleted()
        {
            var library = new FactoryServerPrivateAssetDataAdapter("User One", FactoryServerFixture.UserId);
            // A fresh folder name under the server's data folder keeps each run's source files
            // apart.
            string folder = Path.Combine(_server.DataFolder, "local", Guid.NewGuid().ToString("N"));
            FactoryServerFixture.Write(Path.Combine(folder, "press.ipt"), "press model");
            var press = new CloudFamily(library) { Id = Guid.NewGuid(), Name = "Press Brake" };
            // Publishing as Public is what the IsPublic check after the republish reads back.
            var options = new PublishOptions { ProductVersions = new[] { "2020" }, Availability = CaasAvailabilityType.Public };
            Assert.True(library.RepublishFamily(press, folder, options, new PublishProcessArg()));
            // After the republish the family's DirectoryPath holds a copy of the source file.
            Assert.True(File.Exists(Path.Combine(press.DirectoryPath, "press.ipt")));
            Assert.True(FactoryServerPrivateAssetDataAdapter.GetUpdatedAssetInfo(press.Id.ToString()).ExtraInfo.IsPublic);

            var found = (CloudFamily)FactoryServerAssetDataAdapter.SearchAssets("press").Single();
            Assert.Equal(press.Id, found.Id);
            string target = Path.Combine(folder, "download");
            FactoryServerRequests.DownloadFamily(found.CloudFamilyUrl, target, found.Availability, found.RepresentationFormats, found.UnitTypes, null);
            Assert.Equal("press model", File.ReadAllText(Path.Combine(target, "press.ipt")));

            Assert.True(library.DeleteFamily(press));
            Assert.Empty(FactoryServerAssetDataAdapter.SearchAssets("press"));
        }
    }
}
