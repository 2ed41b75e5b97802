/*
 * Starts the core through the host's Program entry points and checks what the start wires up. The
 * first test calls Program.Start with a signed-in identity and checks the Inventor application,
 * the API instance, the asset browser events and the private adapter's owner. It then checks that
 * family parameters follow the units of the active document. The skipped test writes a library of
 * Family.xml files and runs Program.Main on it with the console redirected. It compares the
 * printed lines with the families it wrote. Both tests save FactoryCore.UserIdentity and
 * Host.StringValueConverter first and restore them in finally, so later tests in the collection
 * see the earlier values.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CadHost;
using ConsumerHelpers.Identity;
using Inventor;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.FactoryHost;
using WelmeRen.PublicAPI;
using Xunit;

namespace WelmeRen.Tests.CoreHost
{
    /// <summary>
    /// The core started the way the host starts it (Program.Start). These tests set the core's statics,
    /// so they run with the other tests that do.
    /// </summary>
    [Collection("FactoryServerStatics")]
    public class StartUpTests
    {
        [Fact]
        public void TheCoreStartsOnTheHostsApplicationIdentityAndServices()
        {
            IUserIdentity previous = FactoryCore.UserIdentity;
            var converter = Host.StringValueConverter;
            // The identity's first argument, "host-user", is what the private adapter's OwnerId is
            // checked against below.
            var identity = new SignedInIdentity("host-user", "Host User", "key", "secret", "token", "token-secret", TimeSpan.FromHours(1));
            try
            {
                Inventor.Application application = Program.Start(identity);
                Assert.Same(application, FactoryCore.InventorApplication);
                Assert.NotNull(API.Instance);
                Assert.NotNull(FactoryCore.AssetBrowserEvents);
                // The cast to the concrete private adapter is needed to reach OwnerId.
                Assert.Equal("host-user", ((FactoryServerPrivateAssetDataAdapter)FactoryServerAssetDataAdapter.PrivateAssetsDataAdapter).OwnerId);

                // A family's parameters show in the units of the host's active document.
                application.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject).UnitsOfMeasure.LengthUnits = UnitsTypeEnum.kInchLengthUnits;
                var family = new Family { FamilyParameters = new Collection<InventorParameter> { new InventorParameter { ParameterName = "Length", ParameterValue = "254", ParameterUnitsType = "Length" } } };
                // With inch length units on the active document, 254 shows as 10in, so 254 is read
                // as millimetres (254 / 25.4 = 10). The expected number is formatted with ToString
                // under the current culture.
                Assert.Equal((10.0).ToString() + "in", family.EvaluationParameters["Length"].ParameterValue);
            }
            finally
            {
                FactoryCore.UserIdentity = previous;
                Host.StringValueConverter = converter;
            }
        }

        [Fact(Skip = "Mono can't load Family.xml: the FamilyData XML serializer reflects FactoryLayer.LayerColorBrush, a WPF SolidColorBrush (002 Family.cs)")]
        public void TheStartListsTheFamiliesOfTheLibraryFolderItIsGiven()
        {
            string library = Path.Combine(Path.GetTempPath(), "cadhost-" + Guid.NewGuid().ToString("N"));
            // Each relative path maps to a fresh GUID. That GUID goes into the path's Family.xml
            // and is expected in the printed line.
            var families = new[] { "Conveyors/Roller Conveyor", "Conveyors/Belt Conveyor", "Robots/Six Axis Robot" }
                .ToDictionary(path => path, path => Guid.NewGuid());
            foreach (var family in families)
            {
                string folder = Path.Combine(library, family.Key);
                Directory.CreateDirectory(folder);
                string name = Path.GetFileName(folder);
                // A minimal Family.xml carries the ID attribute, a name and display name taken
                // from the last folder, a saved-by version and no parameters.
                File.WriteAllText(Path.Combine(folder, "Family.xml"),
                    "<Family ID=\"" + family.Value + "\"><Name>" + name + "</Name><DisplayName>" + name + "</DisplayName>" +
                    "<SavedByVersion>2020</SavedByVersion><FamilyParameters /></Family>");
            }
            IUserIdentity previous = FactoryCore.UserIdentity;
            var converter = Host.StringValueConverter;
            TextWriter console = Console.Out;
            var output = new StringWriter();
            try
            {
                // Main prints the listing to the console, so the output is captured to compare
                // after the run.
                Console.SetOut(output);
                // The library folder is Main's only argument, and 0 is its success code.
                Assert.Equal(0, Program.Main(new[] { library }));
            }
            finally
            {
                Console.SetOut(console);
                // Unloading the API data sources drops the library Main loaded before its folder
                // is deleted.
                FactoryCore.AssetDataService.UnloadAPIDataSources();
                FactoryCore.UserIdentity = previous;
                Host.StringValueConverter = converter;
                Directory.Delete(library, true);
            }
            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The expected lines are sorted by path ignoring case. Each line is the category
            // folder, a tab, the family name, a tab and its GUID. For example, "Conveyors/Belt
            // Conveyor" becomes "Conveyors", then "Belt Conveyor", then its id. Belt sorts before
            // Roller, and Robots comes last.
            Assert.Equal(families.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).Select(k => k.Replace('/', Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar + Path.GetFileName(k), "") + "\t" + Path.GetFileName(k) + "\t" + families[k]),
                lines);
        }
    }
}
