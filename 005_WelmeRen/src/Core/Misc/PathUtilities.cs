using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeRen.Core.Misc
{
    public static class PathUtilities
    {
        /// <summary>The longest file path and directory path the file system APIs accept.</summary>
        private const int MaxPath = 260;
        private const int MaxDirectoryPath = 248;

        public static void EnsureDirectoryExists(string directoryPath)
        {
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        public static void EnsureDirectoryExists(DirectoryInfo directory)
        {
            if (directory != null)
            {
                EnsureDirectoryExists(directory.FullName);
            }
        }

        /// <summary>
        /// Whether two paths name the same place: separators, a trailing separator and case
        /// are not told apart; rooted paths are made full first.
        /// </summary>
        public static bool PathsAreEqual(string path1, string path2)
        {
            if (path1 == null || path2 == null)
            {
                return path1 == path2;
            }
            return string.Equals(Normalize(path1), Normalize(path2), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            if (path.Length > 1 && Path.IsPathRooted(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                path = Path.GetFullPath(path);
            }
            return path.Replace('\\', '/').TrimEnd('/');
        }

        /// <summary>
        /// A path is valid when it holds no invalid character and is shorter than MAX_PATH.
        /// An empty path names nothing and passes.
        /// </summary>
        public static bool IsPathValid(string path)
        {
            return string.IsNullOrEmpty(path) || (path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && path.Length < MaxPath);
        }

        public static bool IsDirectoryPathValid(DirectoryInfo directory)
        {
            return directory.FullName.Length < MaxDirectoryPath;
        }

        /// <summary>
        /// The folder of the suite's temporary files, created when missing.
        /// </summary>
        public static string GetFactoryTempPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "WelmeRen");
            EnsureDirectoryExists(path);
            return path;
        }

        public static string GetInvalidAssetPathLogName()
        {
            return Path.Combine(GetFactoryTempPath(), "InvalidAssetPaths.log");
        }

        /// <summary>
        /// Writes the invalid asset paths, one a line, to the log; with none, an old log is removed.
        /// </summary>
        public static void LogInvalidAssetPaths(IEnumerable<string> invalidPaths)
        {
            string logFile = GetInvalidAssetPathLogName();
            var paths = invalidPaths.ToList();
            if (paths.Count == 0)
            {
                if (File.Exists(logFile))
                {
                    File.Delete(logFile);
                }
                return;
            }
            File.WriteAllLines(logFile, paths);
        }
    }
}
