/*
 * Tests core jobs that run once the host has started. The jobs covered are settings derived from
 * the version and the registry, localized and filtered instance properties, instance hashes,
 * variant matching, the web asset manager's address and the terms-of-use check against the test
 * server. The class shares the FactoryServerStatics collection fixture, so these tests do not run
 * in parallel with other tests that change the same statics. The asset manager host is changed by
 * several tests, so it is saved in a field and put back in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using WelmeRen.Core.AssetInstance;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.AssetVariant.Utilities;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Settings;
using WelmeRen.Tests.ServerStorage;
using WelmeRen.Web.Storage.CaaS;
using Xunit;

namespace WelmeRen.Tests.CoreHost
{
    /// <summary>
    /// The core jobs that run under Mono without a Family.xml or a WPF type, each after the host's part
    /// (Program.Start, as StartUpTests does it); the core's statics are restored afterwards.
    /// </summary>
    [Collection("FactoryServerStatics")]
    public class CoreJobsTests : HostStartedTests
    {
        /// <summary>
        /// A field initializer runs before the base constructor, so this holds the host value from
        /// before Program.Start.
        /// </summary>
        private readonly string _assetManagerHost = NitrogenService.AssetManagerHost;
        private readonly FactoryServerFixture _server;

        public CoreJobsTests(FactoryServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Restores the asset manager host first, then lets the base class restore the identity and
        /// the string converter.
        /// </summary>
        public override void Dispose()
        {
            NitrogenService.AssetManagerHost = _assetManagerHost;
            base.Dispose();
        }

        [Fact]
        public void SettingsNameTheVersionsFoldersAndKeysAndKeepTheUsersPreferences()
        {
            Assert.Equal("2020", FactoryCoreSettings.VersionName);
            Assert.Equal(Path.Combine(FactoryCoreSettings.AppDataPath, "Autodesk", "Factory Design 2020"), FactoryCoreSettings.FactorySuiteAppDataPath);
            Assert.Equal(Path.Combine(FactoryCoreSettings.CommonApplicationPath, "Autodesk", "Factory Design 2020", "Support\\AssetChaining\\Prefined_ISO.assetchaining"),
                FactoryCoreSettings.AssetChainingStyleFilePathISO);
            Assert.Equal(@"SOFTWARE\Autodesk\Factory Design\R24", FactoryCoreSettings.FactorySuiteRegistryKeyPath);

            // No suite key on this machine: every data source is on, tasks by the thread pool, no release name.
            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(FactoryCoreSettings.FactorySuiteRegistryKeyPath));
            // Each value of DataSourceType must be set in the supported flags when the suite key
            // is missing.
            foreach (DataSourceType type in Enum.GetValues(typeof(DataSourceType)))
                Assert.True(RegistrySettings.SupportedDatasources.HasFlag(type));
            // -1 means no fixed task count, so instance creation is left to the thread pool.
            Assert.Equal(-1, RegistrySettings.CreateAssetInstanceParallelTaskCount());
            Assert.Equal(string.Empty, RegistrySettings.ReleaseName);

            // The host's install names its registry version; the user's preferences are kept under it.
            const string hostKey = @"SOFTWARE\Autodesk\Factory Design\R22\AutoCAD";
            // Records whether the key existed before the test, so that the finally block only
            // removes a key the test created itself.
            bool installed = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(hostKey) != null;
            try
            {
                // A RegistryVersion that is already present is kept, so an installed host's value
                // is not overwritten.
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(hostKey + @"\Current Version"))
                    if (key.GetValue("RegistryVersion") == null)
                        key.SetValue("RegistryVersion", "R1");
                PropertyPaletteSettings.AlphabeticalSortEnabled = true;
                Assert.True(PropertyPaletteSettings.AlphabeticalSortEnabled);
                // Turning on alphabetical sort leaves variant editing unchanged.
                Assert.False(PropertyPaletteSettings.VariantEditingEnabled);
                PropertyPaletteSettings.AlphabeticalSortEnabled = false;
                Assert.False(PropertyPaletteSettings.AlphabeticalSortEnabled);
            }
            finally
            {
                // DeleteSubKeyTree with false does not throw when the key is already gone.
                if (!installed)
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(hostKey, false);
            }
        }

        [Fact]
        public void InstancesGetLocalNamesAnOrderFreeHashAndTheirMatchingVariant()
        {
            Assert.Equal("Author", InstancePropertiesUtils.GetLocalizedPropertyName("Author"));
            Assert.Equal("Shelf Color", InstancePropertiesUtils.GetLocalizedPropertyName("Shelf Color"));
            // Only Author survives the summary filter; a custom property such as Shelf Color is
            // dropped.
            var summary = new SerializableStringDictionary { { "Author", "me" }, { "Shelf Color", "red" } };
            Assert.Equal(new KeyValuePair<string, string>("Author", "me"), Assert.Single(InstancePropertiesUtils.GetLocalizedSummaryProperties(summary)));
            Assert.Equal(new[] { "Author" }, InstancePropertiesUtils.FilterSummaryProperties(new Dictionary<string, string> { { "Author", "me" }, { "Shelf Color", "red" } }).Keys);

            string hash = AssetInstanceUtils.GetAssetInstanceHashString("family", "2", 24, new Dictionary<string, string> { { "Width", "1" }, { "Length", "2" } });
            // The same parameters added in a different order give the same hash.
            Assert.Equal(hash, AssetInstanceUtils.GetAssetInstanceHashString("family", "2", 24, new Dictionary<string, string> { { "Length", "2" }, { "Width", "1" } }));
            // A changed parameter value changes the hash, and so does the second argument on the
            // next line.
            Assert.NotEqual(hash, AssetInstanceUtils.GetAssetInstanceHashString("family", "2", 24, new Dictionary<string, string> { { "Length", "3" }, { "Width", "1" } }));
            Assert.NotEqual(hash, AssetInstanceUtils.GetAssetInstanceHashString("family", "3", 24, new Dictionary<string, string> { { "Length", "2" }, { "Width", "1" } }));

            // Both key parameters have defaults here: Length 2 and Width 1.
            var family = new Family { FamilyParameters = new Collection<InventorParameter> {
                new InventorParameter { ParameterName = "Length", ParameterValue = "2", IsKey = true },
                new InventorParameter { ParameterName = "Width", ParameterValue = "1", IsKey = true } } };
            var wide = new Variant(Guid.NewGuid(), "Wide");
            wide.Parameters["Width"] = new VariantParameterInfo { Value = "5" };
            family.Variants.Add(wide);
            // Wide sets only Width to 5, and the request has Length at its default of 2, so the
            // match is exact.
            Assert.Equal("Wide", VariantsUtilities.GetMatchedVariantName(family, new Dictionary<string, string> { { "Width", "5" }, { "Length", "2" } }));
            // A hard match wants the parameters the variant leaves out at their defaults.
            Assert.Equal(string.Empty, VariantsUtilities.GetMatchedVariantName(family, new Dictionary<string, string> { { "Width", "5" }, { "Length", "3" } }));
            // Passing false turns off the hard match, so a Length of 3 no longer stops Wide from
            // matching.
            Assert.Equal("Wide", VariantsUtilities.GetMatchedVariantName(family, new Dictionary<string, string> { { "Width", "5" }, { "Length", "3" } }, false));
            // Width 1 equals the family default, while Width 5 does not.
            Assert.True(AssetInstanceUtils.SameAsDefaultParameters(family, new Dictionary<string, string> { { "Width", "1" } }));
            Assert.False(AssetInstanceUtils.SameAsDefaultParameters(family, new Dictionary<string, string> { { "Width", "5" } }));
        }

        [Fact]
        public void TheWebAssetManagerIsOnTheEnvironmentsAssetManagerHost()
        {
            NitrogenService.AssetManagerHost = "assets.example:8080";
            // The web manager URI is built from the host with http and a trailing slash.
            Assert.Equal(new Uri("http://assets.example:8080/"), FAWUtil.WebManagerUri);
        }

        [Fact]
        public void TheTermsOfUseCheckAsksTheAssetManagerForTheUser()
        {
            // Writes the user name "agreed" into the test server's data file of users who have
            // accepted the terms.
            File.WriteAllLines(Path.Combine(_server.DataFolder, "termsofuse.accepted.txt"), new[] { "agreed" });
            // The URI's Authority is host and port, which is the form AssetManagerHost expects.
            NitrogenService.AssetManagerHost = new Uri(_server.Host).Authority;
            Assert.True(TermsOfUseUtil.IsTermsOfUseAccepted("agreed"));
            Assert.False(TermsOfUseUtil.IsTermsOfUseAccepted("someone"));
            // An unreachable asset manager counts as not accepted.
            NitrogenService.AssetManagerHost = "127.0.0.1:9";
            Assert.False(TermsOfUseUtil.IsTermsOfUseAccepted("agreed"));
        }
    }
}
