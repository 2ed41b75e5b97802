/*
 * Checks Index, which builds a Lucene index from family XML files. BeginIndex opens an index
 * folder, given as a DirectoryInfo or a path, with true as its first argument. AddIndex then adds
 * one file at a time, and EndIndex finishes the index. Property values and the display name can be
 * searched in the Content field, while ID is stored but cannot be searched. Each test works in its
 * own temp folder, made in the constructor and deleted in Dispose.
 */
using System;
using System.IO;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Xunit;
using Index = WelmeRen.Web.Storage.IO.Index;

namespace WelmeRen.Tests.WebStorage
{
    public class FamilyIndexTests : IDisposable
    {
        /// <summary>
        /// The folder is unique to each instance, and xUnit makes a new instance for each test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wr-index-" + Guid.NewGuid().ToString("N"));

        public FamilyIndexTests()
        {
            System.IO.Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(_folder, true);
        }

        [Fact]
        public void FamilyFilesAreIndexedAndFoundByTheirProperties()
        {
            // The whitespace-only Note shows that a blank property value is accepted.
            string door = WriteFamily("door", "Steel Door", "<Material>Steel</Material><Width>900</Width><Note> </Note>");
            string window = WriteFamily("window", "Oak Window", "<Material>Timber-Oak</Material>");
            var indexFolder = new DirectoryInfo(Path.Combine(_folder, "index.en-US"));

            var index = new Index();
            index.BeginIndex(true, indexFolder);
            index.AddIndex(door);
            index.AddIndex(window);
            index.EndIndex();

            // Opens the folder separately after EndIndex, so the search reads what Index wrote.
            var searcher = new IndexSearcher(FSDirectory.GetDirectory(indexFolder, false));
            try
            {
                // The lowercase prefix still finds "Steel", so Content terms are kept in lower
                // case.
                Hits steel = searcher.Search(new PrefixQuery(new Term("Content", "ste")));
                Assert.Equal(1, steel.Length());
                Assert.Equal("door", steel.Doc(0).Get("ID"));
                Assert.Equal("Steel Door", steel.Doc(0).Get("DisplayName"));
                Assert.Equal(door, steel.Doc(0).Get("FilePath"));

                // "Timber-Oak" is split at the hyphen, and the display name is searchable too.
                Assert.Equal("window", searcher.Search(new PrefixQuery(new Term("Content", "oak"))).Doc(0).Get("ID"));
                // No family mentions brick, so the search finds nothing.
                Assert.Equal(0, searcher.Search(new PrefixQuery(new Term("Content", "brick"))).Length());
                // Stored-only fields are not searchable.
                Assert.Equal(0, searcher.Search(new PrefixQuery(new Term("ID", "door"))).Length());
            }
            finally
            {
                // Closed in finally so the index files are released before Dispose deletes the
                // folder.
                searcher.Close();
            }
        }

        [Fact]
        public void AFamilyFileThatIsMissingIsRefused()
        {
            var index = new Index();
            index.BeginIndex(true, Path.Combine(_folder, "index"));
            // A missing file throws IOException; EndIndex is still called afterwards to finish the
            // index.
            Assert.Throws<IOException>(() => index.AddIndex(Path.Combine(_folder, "none", "family.xml")));
            index.EndIndex();
        }

        private string WriteFamily(string id, string displayName, string properties)
        {
            // Each family gets its own subfolder named after its id, and the file inside is always
            // family.xml.
            string path = Path.Combine(_folder, id, "family.xml");
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The properties argument is inserted as raw XML, so it can carry several elements.
            File.WriteAllText(path, "<Family ID=\"" + id + "\"><DisplayName>" + displayName + "</DisplayName><Properties>" +
                                    properties + "</Properties></Family>");
            return path;
        }
    }
}
