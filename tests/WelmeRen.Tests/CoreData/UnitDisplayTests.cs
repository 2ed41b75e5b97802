/*
 * Tests the core's unit helpers by checking output text for fixed inputs: length and angle values
 * converted between model and document units, six-decimal rounding, and parameter values rewritten
 * into invariant number text. Two of the tests switch the current culture to German with
 * CurrentCultureSwitcher. This shows which results follow the culture and which stay invariant.
 * The switcher is disposed at the end of its block, so the culture returns to its earlier value
 * even when an assertion fails.
 */
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils.Misc;
using Xunit;

namespace WelmeRen.Tests.CoreData
{
    public class UnitDisplayTests
    {
        [Fact]
        public void LengthsConvertBetweenModelAndDocumentUnits()
        {
            // A model in millimetres shown in an inch document.
            var inches = new DocUnitInfo { DocLengthUnitFactor = 25.4, DocLengthUnitString = "in" };
            // With both flags true, a model value becomes document text with the unit appended:
            // 254 mm divided by the factor 25.4 gives 10, shown as "10in".
            Assert.Equal("10in", FDMUtils.GetValueStringByUnitType("254", FDMUtils.UNITSTYPE_LENGTH, true, true, inches));
            // With both flags false, the direction is reversed and no unit is added: the
            // document's 10 times 25.4 gives the model value 254.
            Assert.Equal("254", FDMUtils.GetValueStringByUnitType("10", FDMUtils.UNITSTYPE_LENGTH, false, false, inches));

            var degrees = new DocUnitInfo { DocAngleUnitFactor = 0.0174532925199433, DocAngleUnitString = "deg" };
            // The angle factor works the same way: the model's 1.5707963267949 divided by
            // 0.0174532925199433 comes to 90, shown as "90deg".
            Assert.Equal("90deg", FDMUtils.GetValueStringByUnitType("1.5707963267949", FDMUtils.UNITSTYPE_ANGLE, true, true, degrees));
            using (new CurrentCultureSwitcher("de-DE"))
            {
                // Document text follows the culture: the unitless 1.234567 is cut to four decimals
                // and written with the German decimal comma.
                Assert.Equal("1,2346", FDMUtils.GetValueStringByUnitType("1.234567", FDMUtils.UNITSTYPE_UNITLESS, true, true, inches));
                // The value for the model is stored invariant.
                Assert.Equal("266.7", FDMUtils.GetValueStringByUnitType("10.5", FDMUtils.UNITSTYPE_LENGTH, false, false, inches));
            }
        }

        [Fact]
        public void TextThatIsNoNumberOrOfAnotherUnitsTypeStaysAsItIs()
        {
            var inches = new DocUnitInfo { DocLengthUnitFactor = 25.4, DocLengthUnitString = "in" };
            Assert.Equal("abc", FDMUtils.GetValueStringByUnitType("abc", FDMUtils.UNITSTYPE_LENGTH, true, true, inches));
            // "Time" is none of the length, angle or unitless types, so the value passes through
            // unconverted and without a suffix.
            Assert.Equal("254", FDMUtils.GetValueStringByUnitType("254", "Time", true, true, inches));
        }

        [Fact]
        public void RoundingSnapsTinyValuesAndKeepsSixDecimals()
        {
            // The seventh decimal is rounded into the sixth: 2.0000005 becomes 2.000001.
            Assert.Equal(2.000001, FDMUtils.GetFDMRoundedValue(2.0000005));
            // -0.0000004 lies below the sixth decimal and comes out as zero.
            Assert.Equal(0.0, FDMUtils.GetFDMRoundedValue(-4e-7));
            Assert.Equal(-1.5, FDMUtils.GetFDMRoundedValue(-1.5));
        }

        [Fact]
        public void FixDoubleStringsRewritesNumericUnitsOnly()
        {
            using (new CurrentCultureSwitcher("de-DE"))
            {
                var length = new AssetKeyParameter { UnitsType = UnitsType.Length.ToString(), Value = "1,5" };
                var text = new AssetKeyParameter { UnitsType = UnitsType.Other.ToString(), Value = "1,5" };
                AssetKeyParameter.FixDoubleStrings(length);
                AssetKeyParameter.FixDoubleStrings(text);
                // An argument that is not an AssetKeyParameter must be accepted without an
                // exception.
                AssetKeyParameter.FixDoubleStrings("not a parameter");
                // Only the numeric units type is rewritten: the German "1,5" becomes the invariant
                // "1.5", while the Other parameter keeps its text.
                Assert.Equal("1.5", length.Value);
                Assert.Equal("1,5", text.Value);
            }
        }
    }
}
