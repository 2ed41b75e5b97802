using System;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
using WelmeRen.Core.Misc;
using Xunit;

namespace WelmeRen.Tests.Utils
{
    /// <summary>
    /// The add-in's provider, keeping its data under a key of each test's own, so that test runs
    /// side by side do not meet.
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
        private readonly string _hasExpiredKey;

        public LicenseTests()
        {
            TestLicenseProvider.Key = Guid.NewGuid().ToString("B").ToUpperInvariant();
            _addinKey = @"SOFTWARE\Classes\CLSID\" + TestLicenseProvider.Key;
            _hasExpiredKey = _addinKey + @"\Implemented Categories\{5F9C337C-BC88-4886-96F4-0A4C2CC23FAA}";
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(_addinKey, false);
        }

        private static AddinLicense Validate()
        {
            return (AddinLicense)LicenseManager.Validate(typeof(LicensedComponent), null);
        }

        /// <summary>
        /// Runs the expiry check as if the clock showed the given time.
        /// </summary>
        private static bool IsExpiredAt(AddinLicense license, DateTime now)
        {
            object util = typeof(AddinLicense).GetField("m_licenseUtil", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(license);
            util.GetType().GetField("m_currentTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(util, now);
            return license.IsExpired();
        }

        [Fact]
        public void AFreshRegistryStartsATrialThatLaterRunsReadBack()
        {
            AddinLicense first = Validate();
            Assert.Equal("WelmeRen Design Suite", first.Info.Product);
            Assert.True(first.HasExpiration);
            Assert.InRange(first.Info.ExpirationDate, DateTime.Now.AddDays(29), DateTime.Now.AddDays(31));
            Assert.False(first.IsExpired());
            Assert.Contains("<Product>WelmeRen Design Suite</Product>", first.LicenseKey);

            // The stored licence is encrypted, and a later run reads the same trial back.
            using (var data = Registry.CurrentUser.OpenSubKey(_addinKey + @"\Implemented Categories\{7068DC61-4F36-409E-8507-41391BE5C15F}"))
            {
                Assert.DoesNotContain("WelmeRen", (string)data.GetValue(null));
            }
            AddinLicense second = Validate();
            Assert.Equal(first.Info.ExpirationDate, second.Info.ExpirationDate);
            Assert.False(second.IsExpired());
        }

        [Fact]
        public void ADatePastTheTrialExpiresTheLicenceForGood()
        {
            AddinLicense license = Validate();
            Assert.False(IsExpiredAt(license, DateTime.Now.AddDays(1)));
            Assert.True(IsExpiredAt(Validate(), license.Info.ExpirationDate.AddDays(1)));

            // Back at today's date the licence stays expired.
            Assert.True(Validate().IsExpired());
        }

        [Fact]
        public void AClockSetBackMoreThanADayExpiresTheLicence()
        {
            Assert.False(IsExpiredAt(Validate(), DateTime.Now.AddDays(5)));
            Assert.False(IsExpiredAt(Validate(), DateTime.Now.AddDays(5).AddHours(-23)));
            Assert.True(IsExpiredAt(Validate(), DateTime.Now.AddDays(3)));
            Assert.True(Validate().IsExpired());
        }

        [Fact]
        public void DamagedExpiryDataReadsAsExpired()
        {
            Assert.False(Validate().IsExpired());
            using (var key = Registry.CurrentUser.OpenSubKey(_hasExpiredKey, true))
            {
                key.SetValue(null, "not written by the add-in");
            }
            Assert.True(Validate().IsExpired());
        }
    }
}
