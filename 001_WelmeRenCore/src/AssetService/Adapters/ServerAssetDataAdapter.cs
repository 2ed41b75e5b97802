/*
 * Base for adapters whose families come from a server. Each download call is forwarded to the
 * ServerAssetDataAdapterExecutor chosen in Initialize, so Initialize must run before any of them.
 * Local category folders are derived from server category paths under RootPath.
 */
using System;
using System.IO;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Web.Storage.IO;

namespace WelmeRen.Core.AssetService.Adapters
{
    public abstract class ServerAssetDataAdapter : AssetDataAdapter
    {
        protected ServerAssetDataAdapterExecutor DataAdapterExecutor { get; set; }

        /// <summary>
        /// Any exception from OnInitialize counts as failure. On success the subclass's
        /// CreateExecutor supplies the executor; otherwise CloudFailedExecutor is installed. Either
        /// way an executor exists afterwards, and the return value tells which kind.
        /// </summary>
        public bool Initialize(bool disableAutoProxyDetection)
        {
            bool initSucceeded = false;
            try
            {
                initSucceeded = this.OnInitialize(disableAutoProxyDetection);
            }
            catch
            { }
            if (initSucceeded)
            {
                this.DataAdapterExecutor = this.CreateExecutor();
            }
            else
            {
                this.DataAdapterExecutor = new CloudFailedExecutor(this);
            }
            return initSucceeded;
        }

        public abstract bool Has2DRepresentation(ServerFamily family);

        protected abstract bool OnInitialize(bool disableAutoProxyDetection);

        protected abstract ServerAssetDataAdapterExecutor CreateExecutor();

        internal virtual void SetAutoProxyStatus(bool isAutoProxy)
        { }

        internal void DownloadFamily(ServerFamily family, DownloadProcessArgument arg)
        {
            this.DataAdapterExecutor.DownloadFamily(family, arg);
        }

        public void DownloadFamilyInfo(ServerFamily family)
        {
            this.DataAdapterExecutor.DownloadFamilyInfo(family);
        }

        internal void DownloadThumbnail(ServerFamily family, Stream outputStream)
        {
            this.DataAdapterExecutor.DownloadThumbnail(family, outputStream);
        }

        internal void DownloadConnectorClasses(string targetPath)
        {
            this.DataAdapterExecutor.DownloadConnectorClasses(targetPath);
        }

        internal void DownloadDwfPreview(ServerFamily localFamily)
        {
            this.DataAdapterExecutor.DownloadDwfPreview(localFamily);
        }

        /// <summary>
        /// Maps a server path to a local folder. '/' becomes the directory separator, and leading
        /// separators are dropped so Path.Combine does not see a rooted path and discard RootPath.
        /// For example, "/Doors/Wood" gives RootPath\Doors\Wood.
        /// </summary>
        public virtual string GetCategoryLocalPath(string cloudCategoryPath)
        {
            string relativePath = cloudCategoryPath.Replace('/', Path.DirectorySeparatorChar);
            relativePath = relativePath.TrimStart(Path.DirectorySeparatorChar);
            return Path.Combine(this.RootPath, relativePath);
        }

        /// <summary>
        /// Both index helpers use the configured cloud index directory; removal goes straight to
        /// the index server without the executor.
        /// </summary>
        internal void DownloadIndexFiles(ServerAssetDataSource targetDataSource)
        {
            var indexDir = AssetConfiguration.CloudIndexLocation;
            this.DataAdapterExecutor.DownloadIndexFiles(targetDataSource, indexDir);
        }

        internal void RemoveIndexFiles(ServerAssetDataSource targetDataSource)
        {
            var indexDir = AssetConfiguration.CloudIndexLocation;
            FactoryCore.AssetDataService.IndexServer.RemoveIndexDirectory(indexDir);
        }
    }
}
