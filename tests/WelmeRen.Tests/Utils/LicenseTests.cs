using System;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
using WelmeRen.Core.Misc;
using Xunit;

namespace WelmeRen.Tests.Utils
{
    /// <summary>
    /// The add-in's provider as shipped, keeping its data under a key of each test's own, so that
    /// test runs side by side do not meet.
    /// </summary>
    public class TestLicenseProvider : AddinLicenseProvider
    {
        internal static string Key;

        protected override string LicenseRootRegistryKey => Key;
    }

    [LicenseProvider(typeof(TestLicenseProvider))]
    public class LicensedComponent
    {
    }

    /// <summary>
    /// The add-in licence as a new user meets it. Each test starts from a registry without its
    /// key and removes the key again at the end.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        private readonly string _addinKey;

        public LicenseTests()
        {
            TestLicenseProvider.Key = Guid.NewGuid().ToString("B").ToUpperInvariant();
            _addinKey = @"SOFTWARE\Classes\CLSID\" + TestLicenseProvider.Key;
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(_addinKey, false);
        }

        /// <summary>
        /// A licence check as if the clock showed the given time.
        /// </summary>
        private static LicenseUtil UtilAt(DateTime now)
        {
            var util = new LicenseUtil(TestLicenseProvider.Key);
            typeof(LicenseUtil).GetField("m_currentTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(util, now);
            return util;
        }

        [Fact]
        public void AFreshRegistryGrantsNoLicence()
        {
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedComponent), null));
            Assert.Null(Registry.CurrentUser.OpenSubKey(_addinKey));
        }

        [Fact]
        public void AStoredLicenceIsEncryptedAndItsExpiryHolds()
        {
            var expired = new LicenseInfo { Company = "Autodesk, Inc.", Product = "WelmeRen Design Suite", ExpirationDate = DateTime.Now.AddDays(-1) };
            UtilAt(DateTime.Now).WriteLicenseInfo(expired);
            using (var data = Registry.CurrentUser.OpenSubKey(_addinKey + @"\Implemented Categories\{7068DC61-4F36-409E-8507-41391BE5C15F}"))
            {
                Assert.DoesNotContain("WelmeRen", (string)data.GetValue(null));
            }
            var license = (AddinLicense)LicenseManager.Validate(typeof(LicensedComponent), null);
            Assert.Equal(expired.ExpirationDate, license.Info.ExpirationDate);
            Assert.True(license.IsExpired());
        }

        [Fact]
        public void ADatePastTheLimitExpiresTheLicenceForGood()
        {
            var limit = DateTime.Now.AddDays(30);
            Assert.False(UtilAt(DateTime.Now).IsExpired(limit));
            Assert.True(UtilAt(limit.AddDays(1)).IsExpired(limit));
            // Back at an earlier date the licence stays expired.
            Assert.True(UtilAt(limit.AddDays(1)).IsExpired(limit.AddDays(10)));
        }

        [Fact]
        public void AClockSetBackMoreThanADayExpiresTheLicence()
        {
            var limit = DateTime.Now.AddDays(30);
            var now = DateTime.Now.AddDays(5);
            Assert.False(UtilAt(now).IsExpired(limit));
            Assert.False(UtilAt(now.AddHours(-23)).IsExpired(limit));
            Assert.True(UtilAt(now.AddDays(-2)).IsExpired(limit));
            Assert.True(UtilAt(now).IsExpired(limit));
        }

        [Fact]
        public void DamagedExpiryDataReadsAsExpired()
        {
            var limit = DateTime.Now.AddDays(30);
            Assert.False(UtilAt(DateTime.Now).IsExpired(limit));
            using (var key = Registry.CurrentUser.OpenSubKey(_addinKey + @"\Implemented Categories\{5F9C337C-BC88-4886-96F4-0A4C2CC23FAA}", true))
            {
                key.SetValue(null, "not written by the add-in");
            }
            Assert.True(UtilAt(DateTime.Now).IsExpired(limit));
        }
    }
}
