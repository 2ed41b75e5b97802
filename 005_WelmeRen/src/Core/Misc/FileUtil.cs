/*
 * Holds two directory helpers that turn IO and access errors into a false result, written to the
 * trace output. Any other exception type, such as one for a malformed path, still propagates.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace WelmeRen.Core.Misc
{
    public static class FileUtil
    {
        /// <summary>
        /// Deletes a directory (read-only files too). A missing directory counts as deleted.
        /// On failure it throws when throwOnError, else returns false.
        /// </summary>
        public static bool DeleteDirectory(string path, bool throwOnError, bool recursive)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    if (recursive)
                    {
                        foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        {
                            // Directory.Delete refuses read-only files, so every file in the tree
                            // is set back to Normal first.
                            File.SetAttributes(file, FileAttributes.Normal);
                        }
                    }
                    // Without recursive, a directory that still holds anything throws IOException,
                    // which leads to false or a rethrow.
                    Directory.Delete(path, recursive);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                if (throwOnError)
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
                Trace.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies a directory with its subdirectories; false when a file can't be copied.
        /// </summary>
        public static bool CopyDirectory(string sourceDirectory, string targetDirectory, bool overwrite)
        {
            try
            {
                Directory.CreateDirectory(targetDirectory);
                foreach (var file in Directory.GetFiles(sourceDirectory))
                {
                    // With overwrite false, an existing target file throws IOException, which ends
                    // the copy with false.
                    File.Copy(file, Path.Combine(targetDirectory, Path.GetFileName(file)), overwrite);
                }
                foreach (var directory in Directory.GetDirectories(sourceDirectory))
                {
                    // A failing subdirectory stops the copy at once; files already copied are left
                    // in place.
                    if (!CopyDirectory(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)), overwrite))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.WriteLine(ex.Message);
                return false;
            }
        }
    }
}
