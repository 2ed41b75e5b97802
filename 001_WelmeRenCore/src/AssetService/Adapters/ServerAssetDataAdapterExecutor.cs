/*
 * Defines the strategy objects that carry out a server adapter's work: building the hierarchy,
 * downloads, index files and publishing. CloudAssetDataAdapterExecutor adds representation
 * downloads for cloud families. CloudFailedExecutor is the offline variant installed when
 * initialization or a cloud hierarchy build fails. It builds the tree from the local mirror and
 * indexes local content. Thumbnail, info and connector-class downloads do nothing, and family,
 * preview, representation and publish operations throw NotImplementedException.
 */
using System;
using System.IO;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Web.Storage.IO;

namespace WelmeRen.Core.AssetService.Adapters
{
    public abstract class ServerAssetDataAdapterExecutor
    {
        protected ServerAssetDataAdapterExecutor(ServerAssetDataAdapter dataAdapter)
        {
            this.DataAdapter = dataAdapter;
        }

        /// <summary>
        /// Set once by the constructor; executors reach adapter state such as RootPath through it.
        /// </summary>
        protected ServerAssetDataAdapter DataAdapter { get; private set; }

        public abstract Category BuildHierarchy(AssetDataSource dataSource);

        public abstract void DownloadFamily(ServerFamily family, DownloadProcessArgument arg);

        public abstract void DownloadFamilyInfo(ServerFamily family);

        public abstract void DownloadIndexFiles(AssetDataSource targetDataSource, DirectoryInfo indexDir);

        public abstract void DownloadConnectorClasses(string targetPath);

        public abstract void DownloadThumbnail(ServerFamily family, Stream outputStream);

        public abstract void DownloadDwfPreview(ServerFamily localFamily);

        public abstract Family PublishFamily(string assetName, string localDirectory, string parentCategoryPath, PublishProcessArg arg);

        public abstract bool RepublishFamily(Family family, string localDirectory, PublishProcessArg arg);
    }

    public abstract class CloudAssetDataAdapterExecutor : ServerAssetDataAdapterExecutor
    {
        protected CloudAssetDataAdapterExecutor(ServerAssetDataAdapter dataAdapter)
            : base(dataAdapter)
        {
        }

        public abstract void DownloadRepresentationFiles(CloudFamily family, RepresentationFormat format, string targetDirectory);
    }

    class CloudFailedExecutor : CloudAssetDataAdapterExecutor
    {
        public CloudFailedExecutor(ServerAssetDataAdapter dataAdapter)
            : base(dataAdapter)
        {
        }

        /// <summary>
        /// The adapter must be a CloudAssetDataAdapter, or the cast throws InvalidCastException,
        /// which is not caught. The build walks the local mirror with the adapter's own
        /// _BuildHierarchyFromLocal, so its BuildFamilyFromLocal override produces cloud families.
        /// An ArgumentException yields null instead of a root.
        /// </summary>
        public override Category BuildHierarchy(AssetDataSource dataSource)
        {
            try
            {
                CloudCategory rootCoreCategory = ((CloudAssetDataAdapter)this.DataAdapter).CreateRootCategory();
                // When RootPath exists, the walk replaces the root's "Cloud Root" name and its
                // paths with the folder's own. When it does not exist, the root is returned empty.
                this.DataAdapter._BuildHierarchyFromLocal(DataAdapter.RootPath, rootCoreCategory);
                return rootCoreCategory;
            }
            catch (ArgumentException)
            { }

            return null;
        }

        public override void DownloadIndexFiles(AssetDataSource targetDataSource, DirectoryInfo indexDir)
        {
            // Instead of downloading, indexes the data source's local content into indexDir.
            FactoryCore.AssetDataService.IndexServer.IndexDataSource(targetDataSource, indexDir, false);
        }

        public override void DownloadConnectorClasses(string targetPath)
        {
        }

        public override void DownloadThumbnail(ServerFamily family, Stream outputStream)
        {
        }

        public override void DownloadFamily(ServerFamily family, DownloadProcessArgument arg)
        {
            throw new NotImplementedException();
        }

        public override void DownloadFamilyInfo(ServerFamily family)
        {
        }

        public override void DownloadDwfPreview(ServerFamily localFamily)
        {
            throw new NotImplementedException();
        }

        public override void DownloadRepresentationFiles(CloudFamily family, RepresentationFormat format, string targetDirectory)
        {
            throw new NotImplementedException();
        }

        public override Family PublishFamily(string assetName, string localDirectory, string parentCategoryPath, PublishProcessArg arg)
        {
            throw new NotImplementedException();
        }

        public override bool RepublishFamily(Family family, string localDirectory, PublishProcessArg arg)
        {
            throw new NotImplementedException();
        }
    }
}
