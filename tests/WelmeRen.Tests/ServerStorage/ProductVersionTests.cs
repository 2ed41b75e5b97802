/*
 * Checks the text ToPropertyString makes for three FactoryServerProductVersion values: a plain
 * year, a year with a release suffix, and None, which is written as its name.
 */
using WelmeRen.Server.Storage;
using Xunit;

namespace WelmeRen.Tests.ServerStorage
{
    public class ProductVersionTests
    {
        [Fact]
        public void TheCoreProductVersionIsSentAs2020()
        {
            // FactoryCore sets InventorFactory2020; requests carry factoryversion=2020.
            Assert.Equal("2020", FactoryServerProductVersion.InventorFactory2020.ToPropertyString());
            Assert.Equal("2015R2", FactoryServerProductVersion.V_2015R2.ToPropertyString());
            Assert.Equal("None", FactoryServerProductVersion.None.ToPropertyString());
        }
    }
}
