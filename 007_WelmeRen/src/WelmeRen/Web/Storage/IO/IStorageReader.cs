using System;
using System.IO;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// Reads cached or remote files for families and other assets.
    /// </summary>
    public interface IStorageReader
    {
        /// <summary>
        /// This function returns the relative path of a downloaded file.
        /// </summary>
        /// <param name="serverPath">
        /// A server path to a file.
        /// </param>
        /// <returns>
        /// A relative path to a cached file.
        /// </returns>
        string GetCachePath(string serverPath);

        /// <summary>
        /// Checks if file exists on server.
        /// </summary>
        /// <param name="serverPath">The file server path.</param>
        /// <returns>true if exist</returns>
        bool Exists(string serverPath);

        /// <summary>
        /// Downloads the family.
        /// </summary>
        /// <param name="familyID">The family ID.</param>
        /// <param name="localFolder">The local folder.</param>
        /// <param name="arg">The arg.</param>
        /// <param name="useCache">If true and target file was cached, do not download it again.</param>
        /// <returns>Whether successful</returns>
        bool DownloadFamily(Guid familyID, string localFolder, DownloadProcessArgument arg, bool useCache);

        /// <summary>
        /// Gets the file info.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        /// <returns>file information</returns>
        /// <exception cref="ArgumentNullException">Throw if argument is null.</exception>
        /// <exception cref="ArgumentException">Throw if argument is invalid.</exception>        
        ServerFileInfo GetServerFileInfo(string serverPath);

        /// <summary>
        /// Get a file for the specified server path from Factory Space Server to local folder.
        /// </summary>
        /// <param name="serverPath">Specified the server path for the file on the Factory Space Server.</param>
        /// <param name="localFolder">Specified the local folder to save it.</param>
        /// <param name="useCache">If true and target file was cached, do not download it again.</param>
        /// <returns>The full local file path to the new downloaded file.</returns>
        /// <exception cref="ArgumentNullException">Throws if either argument is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>        
        string GetFile(string serverPath, string localFolder, bool useCache);

        /// <summary>
        /// Get a file for the specified server path from Factory Space Server to local folder.
        /// </summary>
        /// <param name="serverPath">Specified the server path for the file on the Factory Space Server.</param>
        /// <param name="localFolder">Specified the local folder to save it.</param>
        /// <param name="localFileName">Specify file name on local eg. "Family.xml"</param>
        /// <param name="useCache">If true and target file was cached, do not download it again.</param>
        /// <returns>The full local file path to the new downloaded file.</returns>
        /// <exception cref="ArgumentNullException">Throws if either argument is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>        
        string GetFile(string serverPath, string localFolder, string localFileName, bool useCache);

        /// <summary>
        /// Gets a file for the specified server path from Factory Space Server to a stream.
        /// </summary>
        /// <param name="serverPath">Specifies the server path for the file on the Factory Space Server.</param>
        /// <param name="outputStream">Specifies the output stream to save file content.</param>
        /// <param name="useCache">If true and target file was cached, do not download it again.</param>
        /// <exception cref="ArgumentNullException">Throws if outputStream is null.</exception>
        /// <exception cref="ArgumentException">Throws if an argument is invalid.</exception>        
        void GetFile(string serverPath, Stream outputStream, bool useCache);
        
        /// <summary>
        /// Downloads without blocking the caller, then calls finishedCallback with callbackData.
        /// </summary>
        void GetFileAsync(string serverPath, string localFolder, bool useCache, GetFinishedDelegate finishedCallback, object callbackData);

        /// <summary>
        /// Stream variant; the same callback is called when the download finishes.
        /// </summary>
        void GetFileAsync(string serverPath, Stream outputStream, bool useCache, GetFinishedDelegate finishedCallback, object callbackData);
    }
}
