using System;
using System.Linq;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Tests.ServerStorage;
using Xunit;

namespace WelmeRen.Tests.Core
{
    /// <summary>The core's cloud search through the factory server libraries, against the server stand-in.</summary>
    [Collection("FactoryServerStatics")]
    public class FactoryServerLibraryTests
    {
        private readonly FactoryServerFixture _server;

        public FactoryServerLibraryTests(FactoryServerFixture server)
        {
            _server = server;
            _server.SignIn();
        }

        [Fact]
        public void CloudSearchGivesFamiliesOfTheLibraryTheirOwnerBelongsTo()
        {
            var conveyor = (CloudFamily)FactoryServerAssetDataAdapter.SearchAssets("conveyor").Single();
            Assert.Equal(new Guid(_server.ConveyorId), conveyor.Id);
            Assert.Equal("Conveyor Belt", conveyor.Name);
            // Not signed in to the core: another user's asset is a public one.
            Assert.Same(FactoryServerAssetDataAdapter.PublicAssetsDataAdapter, conveyor.DataAdapter);

            var pump = (CloudFamily)FactoryServerAssetDataAdapter.SearchAssets(new[] { new Guid(_server.PumpId) }).Single();
            Assert.Same(FactoryServerAssetDataAdapter.SystemAssetsDataAdapter, pump.DataAdapter);

            Assert.Contains(FactoryServerAssetDataAdapter.GetSearchSuggestions("conv"), s => s.StartsWith("Conveyor", StringComparison.OrdinalIgnoreCase));
        }
    }
}
