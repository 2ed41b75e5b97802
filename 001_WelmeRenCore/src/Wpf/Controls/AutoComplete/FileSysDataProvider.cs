/*
 * Offers the folders and files in the typed path's directory whose full paths start with the typed
 * text, ignoring case, plus the rest of the first match for appending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeRen.Core.Wpf.Controls.AutoComplete
{
    /// <summary>
    /// Suggests the folders and files whose full path starts with the typed path.
    /// </summary>
    public class FileSysDataProvider : IAutoCompleteDataProvider, IAutoAppendDataProvider
    {
        public IEnumerable<string> GetItems(string textPattern)
        {
            string dir;
            try
            {
                // For "C:\Pro" the directory is "C:\", and entries such as "C:\Program Files"
                // match. For a bare root like "C:\", GetDirectoryName returns null, so the root
                // itself is listed. A relative name gives an empty directory and no items.
                dir = Path.GetDirectoryName(textPattern);
                if (string.IsNullOrEmpty(dir) && Path.IsPathRooted(textPattern))
                    dir = textPattern;
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    return Enumerable.Empty<string>();
                return Directory.GetFileSystemEntries(dir)
                    .Where(p => p.StartsWith(textPattern, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // Invalid path characters, IO errors and denied folders all give no suggestions
                // rather than an exception while the user types.
                return Enumerable.Empty<string>();
            }
        }

        public string GetAppendText(string textPattern, string firstMatch)
        {
            // The case-insensitive match keeps the typed casing: "c:\win" with match "C:\Windows"
            // takes Substring(6) and appends "dows".
            if (firstMatch == null || !firstMatch.StartsWith(textPattern, StringComparison.OrdinalIgnoreCase))
                return null;
            return firstMatch.Substring(textPattern.Length);
        }
    }
}
