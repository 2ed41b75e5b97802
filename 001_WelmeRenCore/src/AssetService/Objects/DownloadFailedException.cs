using System;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// An exception class indicating an attempt to download a file failed
    /// </summary>
	public class DownloadFailedException : Exception
	{
        /// <summary>
        /// Only this assembly can create it. Family and TargetPath are not set here and keep their
        /// defaults unless assigned after construction.
        /// </summary>
        internal DownloadFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Gets the ServerFamily of the asset that was being downloaded.
        /// </summary>
        public ServerFamily Family { get; internal set; }

        /// <summary>
        /// Gets the target path that the source was being downloaded into / requested.
        /// </summary>
        public string TargetPath { get; internal set; }
	}
}
