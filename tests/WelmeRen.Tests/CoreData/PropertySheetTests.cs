/*
 * Checks the asset property sheets: expressions in property values are evaluated from the asset's
 * parameters through a CAD host value converter, values are stored culture-invariant but shown in
 * the user's culture, sheets merge and survive an XML round trip, and the converter registered on
 * Host is the one expressions format with. Each converter comes from a new application whose
 * document is set to the length unit the test needs.
 */
using CadHost;
using Inventor;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.FactoryHost;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;
using Xunit;

namespace WelmeRen.Tests.CoreData
{
    public class PropertySheetTests
    {
        /// <summary>The CAD host's value converter over an active document in the given length unit.</summary>
        private static StringValueConverter DocumentConverter(UnitsTypeEnum lengthUnits)
        {
            var application = new Application();
            // The unit set on this document decides how lengths appear in expression results.
            application.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject).UnitsOfMeasure.LengthUnits = lengthUnits;
            return new StringValueConverter(application);
        }

        private static InventorParameter Length(string value)
        {
            return new InventorParameter { ParameterName = "Length", FactoryName = "Length", ParameterValue = value, ParameterUnitsType = FDMUtils.UNITSTYPE_LENGTH };
        }

        [Fact]
        public void PropertyExpressionsAreEvaluatedFromTheAssetParameters()
        {
            var data = new AssetPropertiesDataModel();
            var custom = data.InstancePropertiesDataModel.CustomPropertiesGroup(true);
            // A leading = marks an expression, and <Length> names the parameter passed to the
            // evaluator below.
            custom.AddProperty("Label", "=Conveyor <Length>", string.Empty, PropertyDataType.String);
            custom.AddProperty("Missing", "=<Width>", string.Empty, PropertyDataType.String);
            custom.AddProperty("Plain", "Conveyor", string.Empty, PropertyDataType.String);

            data.InitPropertiesEvaluator(new[] { Length("1200") }, DocumentConverter(UnitsTypeEnum.kMillimeterLengthUnits));

            var sheet = data.InstancePropertiesDataModel;
            // 1200 with millimetre units shows as 1200mm, the unit appended to the value.
            Assert.Equal("Conveyor 1200mm", sheet.GetPropertyByName("Label").ExpressionResult);
            // A parameter that isn't among those passed leaves the result null rather than the raw
            // text.
            Assert.Null(sheet.GetPropertyByName("Missing").ExpressionResult);
            // Text without a leading = is taken as it stands.
            Assert.Equal("Conveyor", sheet.GetPropertyByName("Plain").ExpressionResult);
            Assert.NotNull(sheet.SummaryPropertiesGroup(false));
            Assert.NotNull(sheet.ProjectPropertiesGroup(false));
        }

        [Fact]
        public void ValuesAreStoredInvariantAndShownInTheUserCulture()
        {
            var sheet = FactoryAssetInstancePropertyModel.Create();
            var custom = sheet.CustomPropertiesGroup(true);
            custom.AddProperty("Weight", "0", string.Empty, PropertyDataType.Number);
            custom.AddProperty("Active", "0", string.Empty, PropertyDataType.Boolean);

            using (new CurrentCultureSwitcher("de-DE"))
            {
                // German culture uses the comma as decimal separator, so 1,5 parses as one and a
                // half.
                Assert.True(sheet.SetPropertyValue("Weight", "1,5"));
                Assert.True(sheet.SetPropertyValue("Active", WelmeRen.Core.Data.Properties.Resources.AssetProperties_CustomProperty_Yes));
                // An unknown property name gives false rather than an exception.
                Assert.False(sheet.SetPropertyValue("NoSuchProperty", "1"));

                // Stored with a dot whatever the culture, shown back with the German comma.
                Assert.Equal("1.5", sheet.GetPropertyByName("Weight").Value);
                Assert.Equal("1,5", sheet.GetPropertyByName("Weight").ValueInCurrentCulture);
                // The localized yes word is stored as the culture-independent
                // Property.BooleanTrueValue.
                Assert.Equal(Property.BooleanTrueValue, sheet.GetPropertyByName("Active").Value);
                Assert.Equal(WelmeRen.Core.Data.Properties.Resources.AssetProperties_CustomProperty_Yes, sheet.GetPropertyByName("Active").ValueInCurrentCulture);
                // A yes/no property left empty shows no value.
                Assert.Null(custom.AddProperty("Checked", null, string.Empty, PropertyDataType.Boolean).ValueInCurrentCulture);
            }
        }

        [Fact]
        public void MergeAddsMissingGroupsAndPropertiesAndTheSheetRoundTripsThroughXml()
        {
            var sheet = FactoryAssetInstancePropertyModel.Create();
            sheet.SummaryPropertiesGroup(true).AddProperty("Title", "Press", string.Empty, PropertyDataType.String);

            var other = FactoryAssetInstancePropertyModel.Create();
            other.SummaryPropertiesGroup(true).AddProperty("Author", "Ann", string.Empty, PropertyDataType.String);
            other.GetOrCreateGroup("Maintenance").AddProperty("Interval", "30", string.Empty, PropertyDataType.Number);

            // The sheet's own Title stays, Author joins the existing Summary group and the missing
            // Maintenance group is added with its property.
            sheet.Merge(other);
            Assert.Equal("Press", sheet.GetPropertyByName("Summary", "Title").Value);
            Assert.Equal("Ann", sheet.GetPropertyByName("Summary", "Author").Value);
            Assert.Equal("30", sheet.GetPropertyByName("Maintenance", "Interval").Value);

            // Saving to an XML string and loading it back must give a sheet equal in every nested
            // value.
            var loaded = SerializableUtil.DeserializeFromString<FactoryAssetInstancePropertyModel>(sheet.SaveToString());
            Assert.True(loaded.EqualsByDeepComparison(sheet));
        }

        [Fact]
        public void TheConverterTheHostRegistersIsTheOneExpressionsUse()
        {
            // Host.StringValueConverter is static, so the previous converter is kept and put back
            // in finally to leave other tests unaffected.
            var previous = Host.StringValueConverter;
            Host.StringValueConverter = DocumentConverter(UnitsTypeEnum.kInchLengthUnits);
            try
            {
                var data = new AssetPropertiesDataModel();
                data.InitPropertiesEvaluator(new[] { Length("254") }, Host.StringValueConverter);
                // With inch units the 254 parameter is read as millimetres and shown in inches:
                // 254 / 25.4 = 10, so the label reads Conveyor 10in.
                Assert.Equal("Conveyor 10in", data.Evaluate("=Conveyor <Length>"));
            }
            finally
            {
                Host.StringValueConverter = previous;
            }
        }
    }
}
