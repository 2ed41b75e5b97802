/*
 * Builds a search index for a user data source holding one family in a temp library, then checks
 * keyword and prefix search, autocomplete suggestions, and that removing the index directory
 * leaves searches empty.
 */
using System;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using Xunit;

namespace WelmeRen.Tests.Core
{
    public class IndexServerTests
    {
        [Fact]
        public void LibraryIndexIsSearchedByKeywordAndPrefix()
        {
            string indexDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string library = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var id = Guid.NewGuid();
            using (var dataSource = new AssetDataSource(DataSourceType.DST_USER, new LocalAssetDataAdapter(library), true))
            {
                dataSource.Initialize();
                dataSource.RootCategory.AddFamily(new Family { Id = id, Name = "Roller Conveyor", DisplayName = "Roller Conveyor", FilePath = "Roller Conveyor" }, false);
                var server = new IndexServer();
                server.IndexDataSource(dataSource, new DirectoryInfo(indexDir), false);

                // "roll" matches the start of the word Roller, so the family's id is the single
                // hit; "pump" matches nothing.
                Assert.Equal(new[] { id }, server.SearchByTextResult("roll").ToArray());
                Assert.Empty(server.SearchByTextResult("pump"));
                // Suggestions come back lower-case: "rol" gives "roller".
                Assert.Contains("roller", server.SearchAutoComplement("rol"));

                server.RemoveIndexDirectory(new DirectoryInfo(indexDir));
                Assert.False(Directory.Exists(indexDir));
                Assert.Empty(server.SearchByTextResult("roll"));
            }
            Directory.Delete(library);
        }
    }
}
