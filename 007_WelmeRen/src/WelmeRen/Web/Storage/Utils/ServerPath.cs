using System;
using System.Linq;

namespace WelmeRen.Web.Storage.Utils
{
    /// <summary>
    /// Server paths use '/' as separator; a folder path ends with '/', e.g. "/Label/Assets/".
    /// </summary>
    public static class ServerPath
    {
        public const char Separator = '/';

        /// <summary>
        /// Joins the parts with one '/' between each, e.g. ("/A/", "B") and ("/A", "/B") give "/A/B".
        /// </summary>
        public static string Combine(params string[] parts)
        {
            string result = string.Empty;
            foreach (string part in parts.Where(p => !string.IsNullOrEmpty(p)))
            {
                if (result.Length == 0)
                {
                    result = part;
                }
                else
                {
                    result = result.TrimEnd(Separator) + Separator + part.TrimStart(Separator);
                }
            }

            return result;
        }

        public static void EnsureDirectoryTerminated(ref string path)
        {
            if (path == null || !path.EndsWith(Separator.ToString()))
            {
                path = path + Separator;
            }
        }

        public static bool IsFolderPath(string path)
        {
            return path != null && path.EndsWith(Separator.ToString());
        }

        /// <summary>
        /// The last part of the path: "/A/b.xml" gives "b.xml".
        /// </summary>
        public static string GetFileName(string path)
        {
            return path.Substring(path.LastIndexOf(Separator) + 1);
        }

        /// <summary>
        /// The path of the parent folder, without the trailing '/': "/A/b.xml" gives "/A".
        /// </summary>
        public static string GetFolderName(string path)
        {
            int index = path.LastIndexOf(Separator);
            return index < 0 ? string.Empty : path.Substring(0, index);
        }
    }
}
