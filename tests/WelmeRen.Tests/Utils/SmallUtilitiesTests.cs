/*
 * Checks a set of small helpers. MD5Util hashes a string's UTF-16 bytes, and a file's raw bytes,
 * to uppercase hex. BaseConvert turns digit strings from one base into another and refuses bases
 * out of range. EqualsUtilities treats objects as equal only when they have the same runtime type.
 * InventorVersion maps versions to registry-version and release-year strings.
 */
using System.IO;
using System.Text;
using WelmeRen.Common.Utility;
using WelmeRen.Interop;
using Xunit;

namespace WelmeRen.Tests.Utils
{
    public class SmallUtilitiesTests
    {
        [Fact]
        public void Md5OfTextHashesUtf16AndAFileHashesItsBytes()
        {
            // "abc" as UTF-16LE is 61 00 62 00 63 00.
            Assert.Equal("CE1473CF80C6B3FDA8E3DFC006ADC315", MD5Util.CalcMD5("abc"));
            // The file holds the same three letters as single ASCII bytes, so its expected hash
            // differs from that of the string.
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("abc"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Util.CalcMD5(new FileInfo(path)));
            File.Delete(path);
        }

        [Fact]
        public void BaseConvertConvertsBothWays()
        {
            // Worked example: 212210 in base 3 is 486+81+54+18+3 = 642. 642 = 1·343 + 6·49 + 0·7 +
            // 5, which gives "1605" in base 7.
            Assert.Equal("1605", BaseConvert.ConvertFromBaseToBase("212210", 3, 7));
            Assert.Equal("212210", BaseConvert.ConvertFromBaseToBase("1605", 7, 3));
            Assert.Equal("cba", BaseConvert.Reverse("abc"));
        }

        [Fact]
        public void BaseConvertRefusesABaseOutsideItsRange()
        {
            // A source base of 37 and a target base of 65 both lie outside the accepted range and
            // throw.
            Assert.Throws<System.ArgumentException>(() => BaseConvert.ConvertFromBaseToBase("10", 37, 2));
            Assert.Throws<System.ArgumentException>(() => BaseConvert.ConvertFromBaseToBase("10", 2, 65));
        }

        private class Box : System.IEquatable<Box>
        {
            public int Value;
            /// <summary>
            /// Equals compares only Value, so a DerivedBox with the same Value would pass it; the
            /// false result below comes from the runtime type check in IsEqual.
            /// </summary>
            public bool Equals(Box other) { return other != null && other.Value == Value; }
        }

        private class DerivedBox : Box { }

        [Fact]
        public void EqualsUtilitiesRequireTheSameRuntimeType()
        {
            var a = new Box { Value = 1 };
            Assert.True(EqualsUtilities.IsEqual(a, new Box { Value = 1 }));
            Assert.False(EqualsUtilities.IsEqual(a, new DerivedBox { Value = 1 }));
            Assert.False(EqualsUtilities.IsEqual(a, null));
            // Two nulls count as equal, while one null against an object counts as unequal.
            Assert.True(EqualsUtilities.OperatorEquals<Box>(null, null));
            Assert.False(EqualsUtilities.OperatorEquals(a, null));
        }

        [Fact]
        public void InventorVersionLooksUpRegistryVersionAndReleaseYear()
        {
            // The expected strings are those for the version the library reports as current.
            Assert.Equal("RegistryVersion24.0", InventorVersion.GetCurrentRegistryVersion());
            Assert.Equal("Inventor 2020", InventorVersion.GetCurrentReleaseYear());
            Assert.Equal("Inventor 2011", InventorVersion.GetReleaseYear(EInventorVersion.Inventor15));
        }
    }
}
