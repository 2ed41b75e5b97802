/*
 * Checks the unit helpers. Lengths and angles convert to internal feet and radians, value texts
 * with a unit suffix are read, and plain arithmetic is evaluated. Property expressions substitute
 * parameters, aliased enum members print their canonical names, and unit values survive
 * display-string and XML round trips. The tests share no state apart from the read-only Parameters
 * data used by the expression tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils.Misc;
using Xunit;

namespace WelmeRen.Tests.Units
{
    public class UnitsTests
    {
        [Fact]
        public void ImperialAndMetricLengthsConvertBothWays()
        {
            // 1 ft is exactly 304.8 mm, and 50.8 mm is 2 in because an inch is 25.4 mm. Both are
            // compared to 9 decimals.
            Assert.Equal(304.8, PropertyUnitConverter.Convert(1, LengthUnit.Feet, LengthUnit.Millimeters), 9);
            Assert.Equal(2.0, PropertyUnitConverter.Convert(50.8, LengthUnit.Millimeters, LengthUnit.Inch), 9);
            // Chaining keeps lengths in feet and angles in radians.
            Assert.Equal(3.0, PropertyUnitConverter.ConvertToInternalValue(914.4, LengthUnit.Millimeters), 9);
            // 200 grad is half a turn, so π radians. Above, 914.4 mm is 914.4 / 304.8 = 3 ft.
            Assert.Equal(Math.PI, PropertyUnitConverter.ConvertToInternalValue(200, AngularityUnit.Grad), 9);
        }

        /// <summary>
        /// Leading spaces are allowed and a bare number needs no unit. 1 m is 1000 / 304.8 ≈ 3.2808
        /// ft, and 90 deg is π/2 radians.
        /// </summary>
        [Theory]
        [InlineData("3ft", 3.0)]
        [InlineData(" 1 m", 3.280839895)]
        [InlineData("90deg", Math.PI / 2)]
        [InlineData("0", 0.0)]
        public void ValueTextsReadToInternalUnits(string text, double expected)
        {
            ParameterUtils.GetValueAndUnit(text, out double value, out string unit);
            var length = FactoryUnits.GetLengthUnitByShortName(unit);
            // The unit is tried as a length first; when that gives LengthUnit.Unknown, it is read
            // as an angle.
            var internalValue = length != LengthUnit.Unknown
                ? PropertyUnitConverter.ConvertToInternalValue(value, length)
                : PropertyUnitConverter.ConvertToInternalValue(value, FactoryUnits.GetAngularityUnitByShortName(unit));
            Assert.Equal(expected, internalValue, 6);
        }

        [Fact]
        public void ValueTextsOutsideTheRulesAreRefusedOrBounded()
        {
            // A unit placed before the number is not a value text and throws FormatException.
            Assert.Throws<FormatException>(() => ParameterUtils.GetValueAndUnit("ft3", out double v, out string u));
            // The largest double, written in invariant culture, reads back exactly with no unit.
            ParameterUtils.GetValueAndUnit(double.MaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture), out double max, out string none);
            Assert.Equal(double.MaxValue, max);
            // The lowercase type string length maps to UnitsType.Length.
            Assert.Equal(UnitsType.Length, FactoryUnits.GetUnitsTypeFromTypeString("length"));
        }

        [Fact]
        public void ArithmeticIsEvaluatedOverPlainNumbersOnly()
        {
            // Multiplication binds first, so 2 * 12 + 3 = 27. The minus applies to the whole
            // bracket: -(3) * 3 / 2 = -4.5.
            Assert.Equal(27.0, ParameterUtils.Evaluate("2 *12 + 3"));
            Assert.Equal(-4.5, ParameterUtils.Evaluate("-(1 + 2) * 3 / 2"));
            // A unit or a dangling operator gives NaN instead of throwing.
            Assert.True(double.IsNaN(ParameterUtils.Evaluate("2 ft")));
            Assert.True(double.IsNaN(ParameterUtils.Evaluate("2 +")));
        }

        /// <summary>
        /// The dictionary keys, not FactoryName, are what the &lt;...&gt; references name. Length
        /// and Width use different unit systems, and Code holds text that looks like a subtraction.
        /// </summary>
        private static readonly Dictionary<string, FactoryParameter> Parameters = new Dictionary<string, FactoryParameter>
        {
            { "Length", new FactoryParameter { FactoryName = "L", ParameterValue = "1000 mm" } },
            { "Width", new FactoryParameter { FactoryName = "W", ParameterValue = "2 ft" } },
            { "Code", new FactoryParameter { ParameterValue = "12-3" } },
        };

        /// <summary>
        /// Worked cases: 1000 mm * 2 + 100 mm = 2100 mm; 2 ft is 609.6 mm, so the sum is 1609.6 mm;
        /// a product of lengths gives mm^2; and (90 + 90) / 2 = 90 deg. Free text keeps the values
        /// as written, 12-3 is not computed, and length minus kW is left unevaluated. Without a
        /// leading = the text comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("=<Length> * 2 + 100 mm", "2100 mm")]
        [InlineData("=<Length> + <Width>", "1609.6 mm")]
        [InlineData("=<Length> * <Length>", "1000000 mm^2")]
        [InlineData("=(90 deg + 0.5 * 180 deg) / 2", "90 deg")]
        [InlineData("=Conveyor <Length> x <Width>", "Conveyor 1000 mm x 2 ft")]
        [InlineData("=<Code>", "12-3")]
        [InlineData("=<Length> - 5 kW", "1000 mm - 5 kW")]
        [InlineData("Pump", "Pump")]
        public void PropertyExpressionsAreEvaluated(string expression, string expected)
        {
            Assert.Equal(expected, ExpressionParseUtils.ParseExpression(expression, Parameters));
        }

        [Fact]
        public void AnExpressionReferringToAMissingParameterGivesNoResult()
        {
            // A reference to a missing key, or any reference with an empty dictionary, gives null
            // rather than partial text.
            Assert.Null(ExpressionParseUtils.ParseExpression("=<Height> * 2", Parameters));
            Assert.Null(ExpressionParseUtils.ParseExpression("=<Length>", new Dictionary<string, FactoryParameter>()));
            Assert.True(ExpressionParseUtils.IsExpression(ExpressionParseUtils.ConvertToExpression("<Length>")));
        }

        [Fact]
        public void AliasedUnitNamesWriteTheirCanonicalNames()
        {
            // Unit type names are stored and compared as text, and styles are looked up by name.
            Assert.Equal("Angularity", UnitsType.Angluar.ToString());
            // Each of these members prints as another member's name, so the text written for it is
            // that name and not the alias.
            Assert.Equal("Length", UnitsType.Distance.ToString());
            Assert.Equal("Length", UnitsType.Cm.ToString());
            Assert.Equal("Unknown", UnitsType.Other.ToString());
            Assert.Equal("Unitless", UnitsType.NUMBER.ToString());
            Assert.Equal("Volume", UnitsType.VOLUME.ToString());
            Assert.Equal("Imperial", Enum.GetName(typeof(UnitType), UnitType.English));
            Assert.Equal("Metric", UnitType.MilliMeter.ToString());
            Assert.Equal("PerMinute", CostRateUnit.Minute.ToString());
            Assert.Equal("PerHour", CostRateUnit.EuroPerHour.ToString());
            Assert.Equal("PerSecond", CostRateUnit.DollarPerSecond.ToString());
            Assert.Equal("Minute", TimeUnit.Minutes.ToString());
            Assert.Equal("Inches", LengthUnit.Inch.ToString());
            Assert.Equal("Millimeters", LengthUnit.Millimeter.ToString());
            Assert.Equal("Degree", AngularityUnit.DecimalDegree.ToString());
            Assert.Equal("CubicMeters", VolumeUnit.CubicMeter.ToString());
            Assert.Equal("kW", EnergyConsumptionRateUnit.KiloWatt.ToString());
        }

        [Fact]
        public void TimeUnitDisplayStringsReadBack()
        {
            // Every TimeUnit survives the trip to its display string and back, so the display
            // strings must stay distinct.
            foreach (TimeUnit unit in Enum.GetValues(typeof(TimeUnit)))
                Assert.Equal(unit, unit.ToDisplayString().GetTimeUnitEnum());
            // The cost-rate display string names both currency and period, for example $/min.
            Assert.Equal("$/min", CostRateUnit.Minute.ToDisplayString());
        }

        /// <summary>
        /// A holder type for XmlSerializer, which needs a public type with settable properties.
        /// </summary>
        public class Rates
        {
            public CostRate OutputRate { get; set; }
            public Speed Speed { get; set; }
        }

        [Fact]
        public void UnitValuesRoundTripThroughXmlAndCompareByValue()
        {
            var rates = new Rates { OutputRate = new CostRate(60, CostRateUnit.Minute), Speed = new Speed(200, SpeedUnit.MillimeterPerSecond) };
            var serializer = new XmlSerializer(typeof(Rates));
            var writer = new StringWriter();
            serializer.Serialize(writer, rates);
            // CostRateUnit.Minute is written as PerMinute, its canonical name.
            Assert.Contains("<Unit>PerMinute</Unit>", writer.ToString());

            var read = (Rates)serializer.Deserialize(new StringReader(writer.ToString()));
            // Equality is by number and unit: the copies read back equal the originals, while 60
            // per hour does not equal 60 per minute.
            Assert.Equal(rates.OutputRate, read.OutputRate);
            Assert.Equal(rates.Speed, read.Speed);
            Assert.NotEqual(new CostRate(60, CostRateUnit.PerHour), read.OutputRate);
        }
    }
}
