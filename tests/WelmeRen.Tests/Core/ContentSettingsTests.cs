/*
 * Checks that browser settings set through ContentSettings are written to CloudContentSetting.xml
 * under the suite's app data folder and come back from that file on reload, and that two core
 * resource tables resolve under their designer names. The first test keeps any settings file
 * already there and writes it back afterwards, or deletes the one it made, then reloads so the
 * shared current settings match the disk again.
 */
using System.IO;
using System.Resources;
using WelmeRen.Core.Main;
using WelmeRen.Core.Settings;
using Xunit;

namespace WelmeRen.Tests.Core
{
    public class ContentSettingsTests
    {
        [Fact]
        public void SettingsWrittenToXmlAreReadBack()
        {
            string path = Path.Combine(FactoryCoreSettings.FactorySuiteAppDataPath, "CloudContentSetting.xml");
            // Null stands for no file before the test, which the finally block turns into a
            // delete.
            byte[] saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                var settings = ContentSettings.CurrentSettings;
                settings.SetBrowserSortOptions(3, 1);
                settings.SetActiveBrowserView(2);
                Assert.True(File.Exists(path));

                // Changed in memory only: a reload brings back what the file holds.
                settings.BrowserSortType = 0;
                settings.ActiveBrowserView = 0;
                ContentSettings.ReloadCurrentSettings();

                // These read the object fetched before the reload, so the test relies on the
                // reload refreshing that same instance.
                Assert.Equal(3, settings.BrowserSortType);
                Assert.Equal(1, settings.BrowserSortOrder);
                Assert.Equal(2, settings.ActiveBrowserView);
                // The default list of excluded blocks comes from the core's resources.
                Assert.False(string.IsNullOrEmpty(settings.BatchPublishBlocksToExclude));
            }
            finally
            {
                if (saved != null)
                    File.WriteAllBytes(path, saved);
                else
                    File.Delete(path);
                ContentSettings.ReloadCurrentSettings();
            }
        }

        [Fact]
        public void CoreResourcesAreFoundUnderTheirDesignerNames()
        {
            var assembly = typeof(FactoryCore).Assembly;
            Assert.False(string.IsNullOrEmpty(new ResourceManager("WelmeRen.Core.Properties.Resource", assembly).GetString("IDS_DEFAULT_FOLDER_NAME")));
            Assert.False(string.IsNullOrEmpty(new ResourceManager("WelmeRen.Core.PublicAPIImpl.Resource", assembly).GetString("FactoryHost_Not_Initialized")));
        }
    }
}
