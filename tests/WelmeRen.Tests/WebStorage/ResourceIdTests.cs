/*
 * Checks ResourceId, a value type holding a string id: its implicit conversions to and from
 * string, its value equality and operators, and its null state.
 */
using WelmeRen.Web.Storage.Data;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    public class ResourceIdTests
    {
        [Fact]
        public void AnIdConvertsToAndFromItsString()
        {
            ResourceId id = "f-42";
            string text = id;
            Assert.Equal("f-42", text);
            Assert.Equal("f-42", id.Value);
            Assert.False(id.IsNull);
            Assert.Equal(new ResourceId("f-42"), id);
            Assert.True(id == new ResourceId("f-42"));
            Assert.True(id != new ResourceId("f-43"));
        }

        [Fact]
        public void NullAndEmptyIdsHoldNoId()
        {
            Assert.True(ResourceId.Null.IsNull);
            // An empty string counts as no id, like ResourceId.Null and the default value;
            // converting Null to string gives null.
            Assert.True(new ResourceId(string.Empty).IsNull);
            Assert.True(default(ResourceId).IsNull);
            Assert.Null((string)ResourceId.Null);
            Assert.Equal(ResourceId.Null, default(ResourceId));
        }
    }
}
