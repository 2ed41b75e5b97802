using System;
using System.IO;
using System.Linq;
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
            var id = Guid.NewGuid();
            var root = new Category { Name = "Root" };
            root.AddFamily(new Family { Id = id, Name = "Roller Conveyor", DisplayName = "Roller Conveyor", FilePath = "Roller Conveyor" }, false);
            using (var dataSource = new LibraryInMemory(root))
            {
                var server = new IndexServer();
                server.IndexDataSource(dataSource, new DirectoryInfo(indexDir), false);

                Assert.Equal(new[] { id }, server.SearchByTextResult("roll").ToArray());
                Assert.Empty(server.SearchByTextResult("pump"));
                Assert.Contains("roller", server.SearchAutoComplement("rol"));

                server.RemoveIndexDirectory(new DirectoryInfo(indexDir));
                Assert.False(Directory.Exists(indexDir));
                Assert.Empty(server.SearchByTextResult("roll"));
            }
        }

        private sealed class LibraryInMemory : AssetDataSource
        {
            public LibraryInMemory(Category root)
                : base(DataSourceType.DST_USER, null, true)
            {
                RootCategory = root;
            }
        }
    }
}
