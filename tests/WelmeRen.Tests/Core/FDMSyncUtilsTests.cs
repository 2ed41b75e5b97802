/*
 * Checks the conversion between the Inventor and AutoCAD GUID forms, which in the test's pair
 * differ only in hyphens against underscores. It also checks the names FDMSyncUtils builds for
 * layout data files and their 3D companions, working in a fresh temp folder that is deleted
 * afterwards.
 */
using System;
using System.IO;
using WelmeRen.Core.FDMUtils;
using Xunit;

namespace WelmeRen.Tests.Core
{
    public class FDMSyncUtilsTests
    {
        [Fact]
        public void GuidsConvertBetweenInventorAndAutoCadForms()
        {
            const string invGuid = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            string acadGuid = FDMSyncUtils.ConvertInventorGuidToAutoCAD(invGuid);
            Assert.Equal("3f2504e0_4f89_11d3_9a0c_0305e82c3301", acadGuid);
            Assert.Equal(invGuid, FDMSyncUtils.ConvertAutoCADGuidToInventor(acadGuid));

            // An empty string throws ArgumentNullException just as null does.
            Assert.Throws<ArgumentNullException>(() => FDMSyncUtils.ConvertInventorGuidToAutoCAD(""));
            Assert.Throws<ArgumentNullException>(() => FDMSyncUtils.ConvertAutoCADGuidToInventor(null));
        }

        [Fact]
        public void LayoutFileNamesAreNumberedUntilFree()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                string input = Path.Combine(dir, "Hall.dwg");
                string first = Path.Combine(dir, "Hall.LayoutData");
                Assert.Equal(first, FDMSyncUtils.GenerateLayoutFileName(input, ".LayoutData", true));

                File.WriteAllText(first, "");
                // With false the plain name comes back although the file exists; with true, taken
                // names are skipped by adding (1), (2) and so on before the extension.
                Assert.Equal(first, FDMSyncUtils.GenerateLayoutFileName(input, ".LayoutData", false));
                string second = Path.Combine(dir, "Hall(1).LayoutData");
                Assert.Equal(second, FDMSyncUtils.GenerateLayoutFileName(input, ".LayoutData", true));

                File.WriteAllText(second, "");
                Assert.Equal(Path.Combine(dir, "Hall(2).LayoutData"), FDMSyncUtils.GenerateLayoutFileName(input, ".LayoutData", true));

                // The companion names replace the .LayoutData extension: Hall.LayoutData gives
                // Hall_3d.dwg and Hall_3d.iam.
                Assert.Equal(Path.Combine(dir, "Hall_3d.dwg"), FDMSyncUtils.GenerateNonFactoryDwgName(first));
                Assert.Equal(Path.Combine(dir, "Hall_3d.iam"), FDMSyncUtils.GenerateNonFactoryIamName(first));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
