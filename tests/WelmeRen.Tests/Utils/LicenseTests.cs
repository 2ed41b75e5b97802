using System;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
using WelmeRen.Core.Misc;
using Xunit;

namespace WelmeRen.Tests.Utils
{
    [LicenseProvider(typeof(AddinLicenseProvider))]
    public class LicensedComponent
    {
    }

    /// <summary>
    /// The add-in licence as a new user meets it. Each test starts from a registry without the
    /// add-in's key and removes the key again at the end.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        private const string AddinKey = @"SOFTWARE\Classes\CLSID\{63918427-67AD-4E54-BD81-24D5414D22F1}";
        private const string HasExpiredKey = AddinKey + @"\Implemented Categories\{5F9C337C-BC88-4886-96F4-0A4C2CC23FAA}";

        public LicenseTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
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
            using (var data = Registry.CurrentUser.OpenSubKey(AddinKey + @"\Implemented Categories\{7068DC61-4F36-409E-8507-41391BE5C15F}"))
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
            using (var key = Registry.CurrentUser.OpenSubKey(HasExpiredKey, true))
            {
                key.SetValue(null, "not written by the add-in");
            }
            Assert.True(Validate().IsExpired());
        }
    }
}
