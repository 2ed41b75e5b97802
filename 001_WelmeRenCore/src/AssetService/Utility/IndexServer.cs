/*
 * Keeps a registry of index folders and searches them together. IndexDataSource writes a data
 * source's families into a folder and registers it by full path. SearchAll runs the given search
 * delegate once per registered folder and merges the hits, and the public search methods remove
 * duplicates. RemoveIndexDirectory and ClearIndexDirectories drop entries and delete the folders
 * from disk. Every access to the registry, including whole searches, holds a lock on the
 * dictionary, so indexing, removal and searching never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;

namespace WelmeRen.Core.AssetService.Utility
{
    /// <summary>
    /// What one index search looks for: the key, the index folder, and a filter on the stored
    /// flags (true excludes the family).
    /// </summary>
    public class SearchInfo
    {
        public string Key { get; set; }

        public DirectoryInfo IndexDirectory { get; set; }

        public Func<AssetFlags, bool> FilterProc { get; set; }
    }

    /// <summary>
    /// Keeps the Lucene index folders of the loaded data sources and searches all of them.
    /// </summary>
    public class IndexServer
    {
        /// <summary>
        /// Keys are full paths compared without regard to case, so two casings of one folder share
        /// a single entry.
        /// </summary>
        private readonly Dictionary<string, DirectoryInfo> m_indexDirectories = new Dictionary<string, DirectoryInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Writes one document per family of the data source into the folder; append keeps the
        /// documents already there, otherwise the index is written anew.
        /// </summary>
        public void IndexDataSource(AssetDataSource dataSource, DirectoryInfo indexDirectory, bool append)
        {
            if (dataSource == null || indexDirectory == null)
                return;

            lock (m_indexDirectories)
            {
                // Refresh makes Exists reflect the disk now. For example, append true with a
                // missing folder gives !true || !false = true, so a new index is written.
                indexDirectory.Refresh();
                var index = new Index();
                index.BeginIndex(!append || !indexDirectory.Exists, indexDirectory);
                try
                {
                    if (dataSource.RootCategory != null)
                    {
                        foreach (var family in dataSource.RootCategory.AllContainingFamilies)
                            index.AddIndex(family);
                    }
                }
                finally
                {
                    // EndIndex runs even when a family fails to index, but the exception then
                    // skips registration below.
                    index.EndIndex();
                }
                m_indexDirectories[indexDirectory.FullName] = indexDirectory;
            }
        }

        public void RemoveIndexDirectory(DirectoryInfo indexDirectory)
        {
            if (indexDirectory == null)
                return;

            lock (m_indexDirectories)
            {
                m_indexDirectories.Remove(indexDirectory.FullName);
                // The entry is dropped under the same lock searches take, so no search is reading
                // the folder while it is deleted.
                DeleteDirectory(indexDirectory);
            }
        }

        public void ClearIndexDirectories()
        {
            lock (m_indexDirectories)
            {
                foreach (var indexDirectory in m_indexDirectories.Values)
                    DeleteDirectory(indexDirectory);
                m_indexDirectories.Clear();
            }
        }

        public IEnumerable<Guid> SearchByTextResult(string keyword)
        {
            // A Guid found in two indexes is returned once, and ToList runs the search
            // immediately.
            return SearchAll(keyword, Search.SearchResult).Distinct().ToList();
        }

        public IEnumerable<string> SearchAutoComplement(string keyword)
        {
            return SearchAll(keyword, Search.SearchAutoComplement).Distinct().ToList();
        }

        private IEnumerable<T> SearchAll<T>(string keyword, Func<SearchInfo, IEnumerable<T>> search)
        {
            var results = new List<T>();
            // A null, empty or whitespace keyword returns an empty list without opening any index.
            if (string.IsNullOrWhiteSpace(keyword))
                return results;

            lock (m_indexDirectories)
            {
                foreach (var indexDirectory in m_indexDirectories.Values)
                {
                    results.AddRange(search(new SearchInfo { Key = keyword, IndexDirectory = indexDirectory }));
                }
            }
            return results;
        }

        private static void DeleteDirectory(DirectoryInfo indexDirectory)
        {
            indexDirectory.Refresh();
            if (indexDirectory.Exists)
                indexDirectory.Delete(true);
        }
    }
}
