/*
 * Keeps local copies of server files under a cache directory and uses them to serve downloads when
 * they are still current. A hit requires a matching CRC when the server provides one, and
 * otherwise a cache file that is not older than the server's modification time. On a miss, the
 * download action writes into a temporary file carrying a lock suffix. That file is then renamed
 * to the real cache name and copied to the output. If the download throws, disposing the writer
 * deletes the partial file. Server paths map to cache-relative paths through a converter that can
 * be replaced.
 */
using System;
using System.IO;
using WelmeRen.Core.Misc;

namespace WelmeRen.Web.Storage.IO
{
    public class StorageCache
    {
        private string _localCacheDirectory;
        private Func<string, string> _pathConverter;

        public StorageCache(Func<string,string> pathConverter = null)
        {
            // When no converter is given, server paths map to cache paths by swapping '/' for the
            // platform separator.
            _pathConverter = pathConverter ?? GetCacheRelativePath;
        }

        private string LocalCacheDirectory
        {
            get
            {
                if (_localCacheDirectory == null)
                {
                    // Computed lazily on first use. Calling SetCacheDirectory at any time replaces
                    // it for all later lookups.
                    _localCacheDirectory = Path.Combine(PathUtilities.GetFactoryTempPath(), "CloudCache");
                }
                return _localCacheDirectory;
            }
        }

        public void SetCacheDirectory(string cacheDirectory)
        {
            _localCacheDirectory = cacheDirectory;
        }

        public void DownloadViaCache(ServerFileInfo serverFileInfo, string targetFilePath,
            Action<ServerFileInfo, Stream> downloadAction)
        {
            // FileMode.Create truncates an existing target, so the target ends up holding only the
            // cached or downloaded content.
            using (var targetStream = new FileStream(targetFilePath, FileMode.Create))
            {
                DownloadViaCache(serverFileInfo, targetStream, downloadAction);
            }
        }

        /// <summary>
        /// Holds one in-progress download into the cache. Open must be called before
        /// CloseAndRetrieve.
        /// </summary>
        private sealed class CacheWriter : IDisposable
        {
            private readonly WelmeRen.Web.Storage.IO.StorageCache _cache;
            private readonly string _serverPath;

            private string _cacheFilePath;
            private Stream _cacheFileStream;

            internal CacheWriter(WelmeRen.Web.Storage.IO.StorageCache cache, string serverPath)
            {
                _cache = cache;
                _serverPath = serverPath;
            }

            public Stream Open()
            {
                PrepareCacheStream();
                return _cacheFileStream;
            }

            public void CloseAndRetrieve(Stream outputStream)
            {
                // Closing and clearing the stream before the rename means Dispose will not delete
                // the finished file afterwards.
                _cacheFileStream.Close();
                _cacheFileStream = null;
                _cacheFilePath = RemoveLockedFileExpand(_cacheFilePath);

                _cache.RetrieveFromCache(_cacheFilePath, outputStream);
            }

            public void Dispose()
            {
                // The stream is non-null only when Open ran but CloseAndRetrieve did not. In that
                // case the partial lock file is removed.
                if (_cacheFileStream != null)
                {
                    _cacheFileStream.Close();
                    File.Delete(_cacheFilePath);
                    _cacheFileStream = null;
                }
            }

            const string kLockFileSuffix = "_.lock";

            private void PrepareCacheStream()
            {
                // On Windows, for server path "/a/b.bin" this is the cache directory joined with
                // "a\b.bin", plus "_.lock".
                _cacheFilePath = GetLockedCacheFilePath(_serverPath);

                var fileInfo = new FileInfo(_cacheFilePath);
                PathUtilities.EnsureDirectoryExists(fileInfo.Directory);

                _cacheFileStream = new FileStream(_cacheFilePath, FileMode.Create, FileAccess.Write);
            }

            private string GetLockedCacheFilePath(string serverPath)
            {
                var lockedFile = _cache.GetCacheFile(serverPath);
                return lockedFile.FullName + kLockFileSuffix;
            }

            private string RemoveLockedFileExpand(string filepath)
            {
                // remove lock suffix
                string ret = filepath;
                // For "...\b.bin_.lock", Remove(index) cuts from the suffix to the end, which
                // leaves "...\b.bin".
                var index = ret.LastIndexOf(kLockFileSuffix);
                if (index == -1)
                {
                    return filepath; // nothing to do
                }
                ret = ret.Remove(index);

                try
                {
                    // Any older cache file at the final name is deleted first, so File.Move does
                    // not fail on an existing destination.
                    if (File.Exists(ret))
                        File.Delete(ret);
                    File.Move(filepath, ret);
                }
                catch (Exception)
                {
                    throw;
                }
                return ret;
            }
        }

        public void DownloadViaCache(ServerFileInfo serverFileInfo, Stream outputStream,
            Action<ServerFileInfo, Stream> downloadAction)
        {
            // A valid cached copy is written to outputStream and the download is skipped.
            if (TryGetFileFromCache(serverFileInfo, outputStream))
            {
                // found valid cache file, directly copy to output
                return;
            }

            // if no cache file or not match, download first
            using (var cacheWriter = new StorageCache.CacheWriter(this, serverFileInfo.FileUrl))
            {
                // after download, copy file to output
                downloadAction(serverFileInfo, cacheWriter.Open());
                // Runs only after downloadAction has returned. If it threw, the using block
                // disposes the writer and the partial file is deleted.
                cacheWriter.CloseAndRetrieve(outputStream);
            }
        }

        public FileInfo GetCacheFile(string serverPath)
        {
            // Path.Combine would return a rooted relativePath unchanged, which is why the default
            // converter strips the leading separator.
            var relativePath = _pathConverter(serverPath);
            return new FileInfo(Path.Combine(LocalCacheDirectory, relativePath));
        }

        public DirectoryInfo GetCacheFolder(string serverFolderPath)
        {
            var relativePath = _pathConverter(serverFolderPath);
            return new DirectoryInfo(Path.Combine(LocalCacheDirectory, relativePath));
        }

        private string GetCacheRelativePath(string serverPath)
        {
            // On Windows, "/x/y.txt" becomes "\x\y.txt" and then "x\y.txt". Only one leading
            // separator is removed.
            var relativePath = serverPath.Replace('/', Path.DirectorySeparatorChar);
            if (relativePath.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                relativePath = relativePath.Substring(1);
            }
            return relativePath;
        }

        public bool GetCacheFileInfo(string serverPath, out FileInfo cacheFile)
        {
            cacheFile = GetCacheFile(serverPath);
            if (cacheFile.Exists)
            {
                return true;
            }
            return false;
        }

        private bool TryGetFileFromCache(ServerFileInfo serverFileInfo, Stream outputStream)
        {
            FileInfo cacheFile;
            if (GetCacheFileInfo(serverFileInfo.FileUrl, out cacheFile))
            {
                // Check with CRC
                if (!string.IsNullOrEmpty(serverFileInfo.CRC))
                {
                    // When the CRCs do not match, the result is a miss, with no fallback to the
                    // time check. The fresh download then replaces the file.
                    var localCRC = CrcUtil.CalcCrc(cacheFile.FullName);
                    if (localCRC == serverFileInfo.CRC)
                    {
                        RetrieveFromCache(cacheFile, outputStream);
                        return true;
                    }
                    return false;
                }

                // Check with modification time
                if (cacheFile.LastWriteTimeUtc >= serverFileInfo.ModificationTimeUtc)
                {
                    RetrieveFromCache(cacheFile, outputStream);
                    return true;
                }
            }
            return false;
        }

        public void RetrieveFromCache(FileInfo cacheFile, Stream outputStream)
        {
            RetrieveFromCache(cacheFile.FullName, outputStream);
        }

        public void RetrieveFromCache(string cacheFilePath, Stream outputStream)
        {
            // FileShare.Read lets other readers open the same cache file at the same time.
            using (Stream cacheFileStream = new FileStream(cacheFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                cacheFileStream.CopyTo(outputStream);
            }
        }

        public void UpdateCacheFileWriteTime(string filePath, DateTime modifiedTime)
        {
            // The prefix test ignores case, and any path outside the cache directory is left
            // untouched.
            bool isCachePath = filePath.StartsWith(LocalCacheDirectory, StringComparison.OrdinalIgnoreCase);
            if (isCachePath)
            {
                var file = new FileInfo(filePath);
                file.LastWriteTimeUtc = modifiedTime.ToUniversalTime();
            }
        }
    }
}
