/*
 * Tests how variants and their parameter dictionaries are written to XML and read back, and what
 * counts as equal. A parameter is written as a compact VariantParameter element: the name and
 * units type are attributes and the value is the element text. On reading, the older form is also
 * accepted, where the element is named after the parameter. Equality is checked after changes to
 * the block name and to a parameter value, to show which changes make two variants unequal.
 */
using System;
using System.IO;
using System.Xml;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using Xunit;

namespace WelmeRen.Tests.CoreData
{
    public class VariantTests
    {
        [Fact]
        public void VariantRoundTripsThroughXmlWithCompactParameters()
        {
            var variant = new Variant(Guid.NewGuid(), "Long") { BlockName = "Block1", IsDefault = true };
            variant.Parameters.Add("Length", new VariantParameterInfo { UnitType = UnitsType.Length, Value = "1200" });
            variant.Parameters.Add("Label", new VariantParameterInfo { UnitType = UnitsType.Other, Value = "A" });

            var xml = variant.SaveToString();
            // The Other parameter is serialized on one line, with the value as the element's text
            // and no child elements.
            Assert.Contains("<VariantParameter Name=\"Label\" UnitType=\"" + UnitsType.Other + "\">A</VariantParameter>", xml);

            var loaded = SerializableUtil.DeserializeFromString<Variant>(xml);
            // The deserialized copy compares equal to the variant it came from, and its parameters
            // keep their units type.
            Assert.True(loaded.Equals(variant));
            Assert.Equal(UnitsType.Length, loaded.Parameters["Length"].UnitType);

            loaded.BlockName = "BLOCK1";
            // Changing only the case of the block name keeps the variants equal.
            Assert.True(loaded.Equals(variant));
            loaded.Parameters["Length"].Value = "1300";
            // A changed parameter value makes them unequal.
            Assert.False(loaded.Equals(variant));
        }

        [Fact]
        public void ParametersReadOldElementsByTheirNameAndEmptyLists()
        {
            var parameters = new ParameterDictionary();
            // The first element uses the older form, named after its parameter; the second uses
            // the compact form.
            parameters.ReadXml(XmlReader.Create(new StringReader(
                "<Parameters><Width>3</Width><VariantParameter Name=\"Depth\" UnitType=\"Length\">4</VariantParameter></Parameters>")));
            Assert.Equal("3", parameters["Width"].Value);
            // The older element carries no unit attribute, so its units type is read as Other.
            Assert.Equal(UnitsType.Other, parameters["Width"].UnitType);
            Assert.Equal(UnitsType.Length, parameters["Depth"].UnitType);

            var empty = new ParameterDictionary();
            empty.ReadXml(XmlReader.Create(new StringReader("<Parameters/>")));
            // A self-closing Parameters element yields an empty dictionary, and an empty
            // dictionary is not equal to a filled one.
            Assert.Empty(empty);
            Assert.False(empty.Equals(parameters));
        }
    }
}
