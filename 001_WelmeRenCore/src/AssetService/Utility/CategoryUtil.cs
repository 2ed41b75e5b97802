/*
 * Validates file and folder names and creates a new numbered subfolder under a free name.
 * CreateNewSubFolder resets the static counter and calls CreateNewSubFolder_ repeatedly. Each
 * attempt tries the name for the current number and advances the counter on a collision, until one
 * attempt creates a folder. The counter is static, so all calls share it.
 */
using System;
using System.Globalization;
using System.IO;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Main;
using System.Windows;
using WelmeRen.Core.Properties;

namespace WelmeRen.Core.AssetService.Utility
{
    internal class CategoryUtil
    {
        private static int fileNameBase = 1;

        private const int MaxNameLength = 256;

        internal static bool IsValidFileName(string name)
        {
            // Rejects empty names, names over 256 characters and any invalid file-name character;
            // a null name throws.
            return name.Length > 0 && name.Length <= MaxNameLength && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        internal static bool IsValidFolderName(string directoryPath, string name)
        {
            if (!IsValidFileName(name))
            {
                return false;
            }

            if (Directory.Exists(Path.Combine(directoryPath, name)))
            {
                return false;
            }

            return true;
        }

        internal static string CreateNewSubFolder(string directoryPath)
        {
            // Restarting at 1 means the search for a free name always begins with the bare name.
            fileNameBase = 1;
            
            string result = string.Empty;

            while (string.IsNullOrEmpty(result))
            {
                result = CreateNewSubFolder_(directoryPath);
            }

            return result;
        }

        internal static string NewFolderName(int num)
        {
            return NewFolderName(Resource.IDS_DEFAULT_FOLDER_NAME, num);
        }

        internal static string NewFolderName(string baseName, int num)
        {
            string folderName = baseName;

            // Number 1 or below gives the bare base name; higher numbers add a suffix, e.g. num 3
            // gives "base (3)".
            if (num > 1)
            {
                folderName = baseName + " (" + num.ToString(CultureInfo.InvariantCulture) + ")";
            }

            return folderName;
        }

        private static string CreateNewSubFolder_(string directoryPath)
        {
            try
            {
                string folderName = NewFolderName(fileNameBase);
                string result = Path.Combine(directoryPath, folderName);

                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                    return result;
                }
            }
            catch (IOException)
            {
                // The IOException is rethrown unless a file of that name exists, in which case the
                // next number is tried.
                if (!File.Exists(Path.Combine(directoryPath, NewFolderName(fileNameBase))))
                {
                    throw;
                }
            }
            // Advances both when the name exists as a folder and when a file of that name blocks
            // creation. Other exceptions propagate.
            fileNameBase++;

            return null;
        }
    }
}
