/*
 * Exercises the publish file formats and a republish into a local library, once the host has
 * started, inside a temp folder of its own. The constructor creates a uniquely named folder under
 * the temp path, and Dispose deletes it with all its contents after the base cleanup. FamilyIn
 * builds a family folder holding a small component file. The settings, drawing-option and
 * republish tests all build their family with it. The transcript and block-data tests work in
 * memory. The collection attribute groups these tests with the others that share the core's
 * statics, so xUnit runs them one after another rather than in parallel.
 */
using System;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetPublish.Objects;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Dwg;
using WelmeRen.Core.Main;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.IO;
using Xunit;

namespace WelmeRen.Tests.CoreHost
{
    /// <summary>
    /// Without a PublishContext (its PublishInput holds a WPF ImageSource) and without a Family.xml
    /// or an ACADAssetData XML (both reflect FactoryLayer's WPF brush): the publish settings file, the
    /// transcript, the 2D DWG options and a republish into a local library, after the host's start.
    /// </summary>
    [Collection("FactoryServerStatics")]
    public class PublishIOTests : HostStartedTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own GUID-named
        /// folder and no files are shared between tests.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "publish-" + Guid.NewGuid().ToString("N"));

        public PublishIOTests()
        {
            Directory.CreateDirectory(_root);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The delete is recursive, so it also removes the library, the backup folders and the
            // options file that the tests leave behind.
            Directory.Delete(_root, true);
        }

        private Family FamilyIn(string folder)
        {
            Directory.CreateDirectory(folder);
            // The component's text "3d" differs from the "new 3d" written later, which lets the
            // republish test tell which copy is in place.
            File.WriteAllText(Path.Combine(folder, "Pump.ipt"), "3d");
            return new Family { Id = Guid.NewGuid(), Name = "Pump", Component = "Pump.ipt", DirectoryPath = folder };
        }

        [Fact] // The settings PublishSettingIO.Write saves in the family folder are read back by the 2D DWG options and the block asset data
        public void PublishSettingsSavedWithTheFamilyAreReadBackForItsDrawingAndBlock()
        {
            var settings = new PublishSettings { DesignViewRepresentation = "Master", LevelOfDetailRepresentation = "Simple", Generate2D = Generate2D.FromSketch, Sketch = "Outline", ExtrusionHeight = 3.5, ExtrusionUnit = LengthUnit.Millimeter };
            Family family = FamilyIn(Path.Combine(_root, "Pump"));
            // The settings are saved under the name the 2D options and the block data read, in the
            // family's own folder. Loading the file straight back and checking IsEqualTo proves
            // the file round-trips before anything else depends on it.
            SerializableUtil.Save(settings, Path.Combine(family.DirectoryPath, "PublishSettings.xml"), SerializableUtil.XmlSettings.StructuredSerializationIndented);
            Assert.True(settings.IsEqualTo(SerializableUtil.Load<PublishSettings>(Path.Combine(family.DirectoryPath, "PublishSettings.xml"))));

            Publish2dDWGOptions options = Publish2dDWGOptions.ConstructDefault2DOptions(family);
            // The sketch name is taken because Generate2D is FromSketch. The positional
            // representation stays "" because the settings never set one.
            Assert.Equal(new object[] { family.Id, "Outline", "Master", "Simple", "" },
                new object[] { options.FamilyId, options.ViewSketchName, options.ViewDesignViewRepresentation, options.ViewLODRepresentation, options.ViewPositionalRepresentation });
            string optionsFile = Path.Combine(_root, "options.xml");
            options.Save2dDwgOptionsToXml(optionsFile);
            Publish2dDWGOptions loaded = Publish2dDWGOptions.Load2dDwgOptionsFromXml(optionsFile);
            // Scale, view style and font are compared with the saved object's own values, because
            // the test leaves them at their defaults.
            Assert.Equal(new object[] { family.Id, "Outline", "Master", options.Scale, options.ViewStyle, options.AnnotationFontName },
                new object[] { loaded.FamilyId, loaded.ViewSketchName, loaded.ViewDesignViewRepresentation, loaded.Scale, loaded.ViewStyle, loaded.AnnotationFontName });

            ACADAssetData block = ACADAssetData.CreateFromFamily(family);
            // The name comes from the family, and the extrusion height and unit come from the
            // saved settings. Keeping the original 3D is on and extrusion is off for these
            // settings.
            Assert.Equal(new object[] { "Pump", 3.5, LengthUnit.Millimeter, true, false }, new object[] { block.Name, block.ExtrusionHeight, block.Unit, block.KeepOriginal3D, block.EnableExtrusion });
        }

        [Fact] // The transcript WriteToScript writes is what ReadFromScript reads
        public void ThePublishTranscriptRoundTrips()
        {
            var transcript = new PublishTranscript { AssetName = "Pump", AssetType = AssetType.Platform, TargetCategoryPath = "Pumps", DataSourceRootPath = _root };
            // CopyTo fills the transcript's existing PublishSettings object rather than replacing
            // it.
            new PublishSettings { Generate2D = Generate2D.PreserveExisting, PositionalRepresentation = "Open", SuppliedDWGPath = "pump.dwg" }.CopyTo(transcript.PublishSettings);
            string xml = SerializableUtil.SerializeToString(transcript, SerializableUtil.XmlSettings.StructuredAndManualEncoding);
            PublishTranscript read = SerializableUtil.DeserializeFromString<PublishTranscript>(xml);

            Assert.Equal(new object[] { "Pump", AssetType.Platform, "Pumps", _root }, new object[] { read.AssetName, read.AssetType, read.TargetCategoryPath, read.DataSourceRootPath });
            // The obsolete IsPublishSketch (false) is read before Generate2D and doesn't override it; a supplied DWG isn't recorded.
            Assert.Equal(Generate2D.PreserveExisting, read.PublishSettings.Generate2D);
            // The supplied DWG path reads back as empty, not null.
            Assert.Equal(string.Empty, read.PublishSettings.SuppliedDWGPath);
            // Restoring the path before IsEqualTo makes the comparison check every other field of
            // the settings.
            read.PublishSettings.SuppliedDWGPath = "pump.dwg";
            Assert.True(transcript.PublishSettings.IsEqualTo(read.PublishSettings));
            // An empty string deserializes to null rather than throwing.
            Assert.Null(SerializableUtil.DeserializeFromString<PublishTranscript>(""));
        }

        [Fact]
        public void DrawingOptionsTakeOnlyWhatThePublishSettingsSet()
        {
            // No component folder: the defaults, no file read.
            Publish2dDWGOptions defaults = Publish2dDWGOptions.ConstructDefault2DOptions(new Family { Name = "Pump" });
            // A family with no folder gets a null sketch name, an empty design view, asset
            // publishing on and a scale of 0.1.
            Assert.Equal(new object[] { null, "", true, 0.1 }, new object[] { defaults.ViewSketchName, defaults.ViewDesignViewRepresentation, defaults.AssetPublishing, defaults.Scale });

            Family family = FamilyIn(Path.Combine(_root, "Pump"));
            string file = Path.Combine(family.DirectoryPath, "PublishSettings.xml");
            // A sketch name counts only when the 2D comes from the sketch.
            SerializableUtil.Save(new PublishSettings { Sketch = "Outline", DesignViewRepresentation = "Master" }, file);
            // Generate2D is left at its default here, so the sketch name is ignored while the
            // design view "Master" is still taken.
            Publish2dDWGOptions projected = Publish2dDWGOptions.ConstructDefault2DOptions(family);
            Assert.Equal(new object[] { null, "Master" }, new object[] { projected.ViewSketchName, projected.ViewDesignViewRepresentation });
            // Without 2D publishing nothing of the file is taken.
            SerializableUtil.Save(new PublishSettings { IsPublish2D = false, DesignViewRepresentation = "Master" }, file);
            // With IsPublish2D false, even the design view the file sets is not taken, and the
            // default "" remains.
            Assert.Equal("", Publish2dDWGOptions.ConstructDefault2DOptions(family).ViewDesignViewRepresentation);
        }

        [Fact]
        public void BlockAssetDataMovesOldPropertiesIntoTheInstanceModelOnce()
        {
            // A null family yields the defaults: extrusion on, keep original 3D off, height 1.0.
            ACADAssetData empty = ACADAssetData.CreateFromFamily(null);
            Assert.Equal(new object[] { true, false, 1.0 }, new object[] { empty.EnableExtrusion, empty.KeepOriginal3D, empty.ExtrusionHeight });

            var data = new ACADAssetData { Name = "Press" };
            data.DeprecatedBOMProperties.Add("Vendor", "ACME");
            // A BOM value that is only a space is dropped during conversion; only "Vendor"
            // survives in the project group.
            data.DeprecatedBOMProperties.Add("Blank", " ");
            data.DeprecatedDescriptorProperties.Add("Descriptor", "A press");
            data.DeprecatedDescriptorProperties.Add("Detail", "Hydraulic");
            data.CustomProperties.Add(new CustomProperty { Name = "Tonnage", Value = "40", Type = CustomDataType.Number, Category = "Custom" });
            data.ConvertToInstancePropertyModel();
            // The second call must add nothing: the single-item and empty-list assertions below
            // would fail on duplicates.
            data.ConvertToInstancePropertyModel();

            Assert.Equal(new[] { "Vendor" }, data.InstanceProperties.ProjectPropertiesGroup(false).Properties.Select(p => p.InvariantName));
            // The first descriptor keeps its name and shows in CAD. The second is renamed
            // DescriptorExt and is hidden in CAD.
            Assert.Equal(new[] { "Descriptor:A press:True", "DescriptorExt:Hydraulic:False" },
                data.InstanceProperties.DescriptorPropertiesGroup(false).Properties.Select(p => p.InvariantName + ":" + p.Value + ":" + p.DisplayInCAD));
            Property tonnage = Assert.Single(data.InstanceProperties.CustomPropertiesGroup(false).Properties);
            Assert.Equal(new object[] { "Tonnage", "40", PropertyDataType.Number }, new object[] { tonnage.InvariantName, tonnage.Value, tonnage.DataType });
            // Converted custom properties are moved out, so the old list ends up empty.
            Assert.Empty(data.CustomProperties);
        }

        [Fact]
        public void RepublishingToALocalLibraryReplacesTheFilesKeepsOld2DOnRequestAndRestoresOnFailure()
        {
            string library = Path.Combine(_root, "Library");
            Family family = FamilyIn(Path.Combine(library, "Pumps", "Pump"));
            Directory.CreateDirectory(Path.Combine(family.DirectoryPath, "2d"));
            File.WriteAllText(Path.Combine(family.DirectoryPath, "2d", "Pump.dwg"), "old 2d");
            string source = Path.Combine(_root, "Out");
            Directory.CreateDirectory(Path.Combine(source, "2d"));
            File.WriteAllText(Path.Combine(source, "Pump.ipt"), "new 3d");
            File.WriteAllText(Path.Combine(source, "2d", "Pump.dwg"), "new 2d");
            var dataSource = new AssetDataSource(DataSourceType.DST_USER, new LocalAssetDataAdapter(library), true);
            try
            {
                dataSource.Initialize();
                // Checking access for a new asset named "Valve" creates no folder, as the next
                // assertion shows: only "Pump" exists under "Pumps".
                dataSource.CheckPublishDirectoryAccess(null, "Valve", Path.Combine(library, "Pumps"));
                dataSource.CheckPublishDirectoryAccess(family, "Pump", Path.Combine(library, "Pumps"));
                Assert.Equal(new[] { "Pump" }, Directory.GetDirectories(Path.Combine(library, "Pumps")).Select(Path.GetFileName));

                // A backup left by an interrupted republish is no obstacle.
                Directory.CreateDirectory(family.DirectoryPath + "_Backup");
                // With preserve2D the 3D file is replaced from the source while the old 2D drawing
                // stays. A leftover "_Backup" folder does not make the republish fail.
                Assert.True(dataSource.RepublishAsset(family, source, null, new PublishProcessArg(), preserve2D: true));
                Assert.Equal("new 3d", File.ReadAllText(Path.Combine(family.DirectoryPath, "Pump.ipt")));
                Assert.Equal("old 2d", File.ReadAllText(Path.Combine(family.DirectoryPath, "2d", "Pump.dwg")));
                Assert.True(dataSource.RepublishAsset(family, source, null, new PublishProcessArg()));
                // Without preserve2D the 2D drawing is replaced too, and the backup is removed
                // after success.
                Assert.Equal("new 2d", File.ReadAllText(Path.Combine(family.DirectoryPath, "2d", "Pump.dwg")));
                Assert.False(Directory.Exists(family.DirectoryPath + "_Backup"));

                // A copy that fails leaves the family as it was.
                Assert.False(dataSource.RepublishAsset(family, Path.Combine(_root, "Missing"), null, new PublishProcessArg()));
                // The failed copy from a missing source leaves the content of the last successful
                // republish in place.
                Assert.Equal("new 3d", File.ReadAllText(Path.Combine(family.DirectoryPath, "Pump.ipt")));
                // A published folder without a Family.xml is copied but joins nothing.
                Assert.False(dataSource.PublishAsset("Valve", source, Path.Combine(library, "Pumps"), null, new PublishProcessArg()));
                // Neither the Valve nor the Pump folder has a Family.xml, so the root category
                // lists no families at all.
                Assert.Empty(dataSource.RootCategory.AllContainingFamilies);
            }
            finally
            {
                // Disposing in finally releases the data source even when an assertion fails,
                // before Dispose deletes the root folder.
                dataSource.Dispose();
            }
        }
    }
}
