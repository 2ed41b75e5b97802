/*
 * Base for adapters that serve families from a cloud content library mirrored into a local folder,
 * RootPath. Connection state is one static flag set shared by all instances. Every change goes
 * through CurrentStatus, which broadcasts a status message and reports invalid asset paths once
 * initialization is over. Server calls are wrapped in ExecuteMethod, which runs them only while
 * the cloud is enabled and connected, and clears the connected flag on network failure.
 * BuildHierarchy uses the executor chosen at initialization; if the cloud build fails, it swaps in
 * CloudFailedExecutor to rebuild from the local mirror, where BuildFamilyFromLocal maps folders
 * back to cloud paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Main;
using WelmeRen.Core.Properties;
using WelmeRen.Core.Wpf;
using WelmeRen.Core.Wpf.Threading;
using WelmeRen.Server.CoreData;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Server.Storage;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Core.Settings;
using WelmeRen.Web.Storage.Utils;


namespace WelmeRen.Core.AssetService.Adapters
{
    public abstract class CloudAssetDataAdapter : ServerAssetDataAdapter
    {
        /// <summary>
        /// Shared by all cloud adapters; the Lazy creates the cache on first access with its
        /// parameterless constructor.
        /// </summary>
        protected static DownloadingFamiliesCache DownloadingFamilies { get { return sDownloadingFamilyCache.Value; } }
        private static Lazy<DownloadingFamiliesCache> sDownloadingFamilyCache = new Lazy<DownloadingFamiliesCache>();

        /// <summary>
        /// Caught by BuildHierarchy as the signal to stop using the server and fall back to local
        /// content.
        /// </summary>
        internal class BuildHierarchyFailedException : Exception
        {
        }

        /// <summary>
        /// Static, so one status holds for every cloud adapter in the process. Write it through
        /// CurrentStatus so listeners are notified.
        /// </summary>
        private static CloudContentStatus sCloudContentStatus = CloudContentStatus.None;

        /// <summary>
        /// Initializing takes precedence over the other flags. For example,
        /// Enabled|Connected|Initializing reports Initializing, and Enabled alone reports
        /// Disconnected. Without Enabled the result is Disabled even when Connected is set.
        /// </summary>
        public static CloudContentConnectionStatus CurrentConnectionStatus
        {
            get
            {
                if (CloudContentInitializing)
                    return CloudContentConnectionStatus.Initializing;

                if (CurrentStatus.HasFlag(CloudContentStatus.CloudContentEnabled))
                {
                    if (CurrentStatus.HasFlag(CloudContentStatus.CloudContentConnected))
                        return CloudContentConnectionStatus.Connected;
                    else
                        return CloudContentConnectionStatus.Disconnected;
                }
                else
                    return CloudContentConnectionStatus.Disabled;
            }
        }

        public static CloudContentStatus CurrentStatus
        {
            get { return sCloudContentStatus; }
            // Every assignment triggers UpdateCloudStatusUI, even one that leaves the value
            // unchanged.
            set
            {
                sCloudContentStatus = value;
                UpdateCloudStatusUI();
            }
        }

        public static void SetStatusFlag(CloudContentStatus flag)
        {
            // Goes through the CurrentStatus setter, so each call sends one status notification.
            CurrentStatus |= flag;
        }

        public static void ClearStatusFlag(CloudContentStatus flag)
        {
            // Clears only the given bits. For example, Enabled|Connected with flag Connected
            // leaves Enabled.
            CurrentStatus = CurrentStatus & ~flag;
        }


        public static bool CloudContentInitializing
        {
            // True only when every bit of CloudContentInitializing is set in the current status.
            get { return ((CurrentStatus & CloudContentStatus.CloudContentInitializing) == CloudContentStatus.CloudContentInitializing); }
        }

        public override string RootPath
        {
            // Local mirror folder from the current content settings; local category and family
            // paths are all derived from it.
            get { return ContentSettings.CurrentSettings.CloudContentLibraryDir; }
        }

        /// <summary>
        /// Downloads the family's full asset info and returns its IsPublic flag. The result is
        /// false for a non-cloud family, when the cloud is disabled or disconnected, or when the
        /// download or parsing throws, because ExecuteMethod swallows the exception here.
        /// </summary>
        public bool IsShared(ServerFamily family)
        {
            bool isShared = false;

            var cloudFamily = family as CloudFamily;
            if (cloudFamily == null)
                return false;

            ExecuteMethod(() =>
            {
                AssetFullInfo assetFullInfo = DownloadAssetFullInfo(cloudFamily);
                if (assetFullInfo != null)
                    isShared = assetFullInfo.ExtraInfo.IsPublic;
            });

            return isShared;
        }

        /// <summary>
        /// Downloads the family's info document into memory and deserializes it. Private-preview
        /// families are fetched with Materials authentication and all others with none. Position is
        /// reset to 0 so loading reads from the start of what was written. A null family yields
        /// null, and download errors propagate to the caller.
        /// </summary>
        protected static AssetFullInfo DownloadAssetFullInfo(CloudFamily cloudFamily)
        {
            AssetFullInfo info = null;

            if (cloudFamily != null)
            {
                using (MemoryStream possiblyLagacyFormat = new MemoryStream())
                {
                    AuthenticationType authenticationType = cloudFamily.Availability == CaasAvailabilityType.PrivatePreview ? AuthenticationType.Materials : AuthenticationType.NoAuthentication;
                    FactoryServerRequests.DownloadToStream(cloudFamily.CloudFamilyUrl, possiblyLagacyFormat, authenticationType);
                    possiblyLagacyFormat.Flush();
                    possiblyLagacyFormat.Position = 0;

                    info = SerializableUtil.Load<AssetFullInfo>(possiblyLagacyFormat);
                }
            }

            return info;
        }

        /// <summary>
        /// The data source is stored first, so it is set even on fallback. A
        /// BuildHierarchyFailedException marks the cloud disconnected and replaces the executor
        /// with CloudFailedExecutor. Later calls through DataAdapterExecutor, downloads included,
        /// then use that executor until Initialize assigns another.
        /// </summary>
        public override Category BuildHierarchy(AssetDataSource dataSource = null)
        {
            try
            {
                this.AssetDataSource = dataSource;
                return this.DataAdapterExecutor.BuildHierarchy(dataSource);
            }
            catch (BuildHierarchyFailedException)
            {
                // notify exception. this leads to use the local content.
                ClearStatusFlag(CloudContentStatus.CloudContentConnected);
                this.DataAdapterExecutor = new CloudFailedExecutor(this);
                // retry from local. 
                return this.DataAdapterExecutor.BuildHierarchy(dataSource);
            }
        }

        /// <summary>
        /// Inserts newFamily under the category path and creates missing categories on the way. For
        /// example, "/a/b/" is trimmed and split into ["a","b"]. "a" is looked up
        /// case-insensitively under the root and created if absent, then "b" under it, and the
        /// family goes into "b". An empty path adds the family to the root. The casts throw if the
        /// family or categories are not cloud types, and SingleOrDefault throws if two
        /// subcategories differ only by case.
        /// </summary>
        public override void UpdateHierarchy(Category rootCategory, string targetCategoryPath, Family newFamily)
        {
            // CloudAssetDataAdapter only supports unique names for families and categories
            var cloudFamily = (CloudFamily)newFamily;

            var trimmedTargetCategoryPath = targetCategoryPath.Trim('/');
            if (string.IsNullOrEmpty(trimmedTargetCategoryPath))
            {
                rootCategory.AddFamily(cloudFamily, true);
                return;
            }

            var splitNames = trimmedTargetCategoryPath.Split('/');
            var parentCategory = (CloudCategory)rootCategory;
            for (var i = 0; i < splitNames.Length; i++)
            {
                var categoryName = splitNames[i];

                // make sure the subcategory already exists
                var targetCategory = (CloudCategory)parentCategory.Subcategories.SingleOrDefault(it => categoryName.Equals(it.Name, StringComparison.OrdinalIgnoreCase));
                if (targetCategory == null)
                {
                    // A new category takes its local folder from its server path, so it lines up
                    // with the local mirror that GetCategoryLocalPath maps to.
                    var cloudCategoryName = ServerPath.Combine(parentCategory.ServerCategoryPath, categoryName);
                    targetCategory = new CloudCategory(this, cloudCategoryName)
                    {
                        Name = categoryName,
                        DisplayName = categoryName,
                        DirectoryPath = GetCategoryLocalPath(cloudCategoryName),
                        FilePath = GetCategoryLocalPath(cloudCategoryName),
                        DataSource = rootCategory.DataSource
                    };

                    parentCategory.AddCategory(targetCategory, true);
                }

                // Only the last path segment receives the family; earlier segments are just walked
                // or created.
                if (i == splitNames.Length - 1)
                {
                    targetCategory.AddFamily(cloudFamily, true);
                }

                parentCategory = targetCategory;
            }
        }

        /// <summary>
        /// Root with server path "/" and local paths at RootPath; the local fallback build starts
        /// from it.
        /// </summary>
        internal CloudCategory CreateRootCategory()
        {
            return new CloudCategory(this, "/")
            {
                Name = "Cloud Root",
                FilePath = this.RootPath,
                DirectoryPath = this.RootPath
            };
        }

        /// <summary>
        /// Converts each top-level server category with its subtree and adds only those whose paths
        /// validate.
        /// </summary>
        internal void BuildCategoryHierarchy(Category rootCoreCategory, ResultList<CategoryInfo> results)
        {
            foreach (var child in results.ResultData)
            {
                var subcategory = ConvertServerCategoryToCoreCategory(child, rootCoreCategory.DataSource);

                if (subcategory.IsPathValid())
                    rootCoreCategory.AddCategory(subcategory, false);
            }
        }

        /// <summary>
        /// Maps a local family folder back to its cloud path. For example, with RootPath C:\Lib,
        /// the folder C:\Lib\Doors\Door1 gives the relative path "/Doors/Door1" and the category
        /// path "/Doors". Folders outside RootPath, and direct children of it (last '/' at index
        /// 0), return null. The family is kept only when its live state is Ready and its Family.xml
        /// loads. The loaded data is then copied into the CloudFamily, which keeps the cloud paths
        /// set here.
        /// </summary>
        protected override Family BuildFamilyFromLocal(string localDirectory)
        {
            // The trailing separator is removed so that the last '/' found below comes just before
            // the family name.
            localDirectory = localDirectory.TrimEnd(Path.DirectorySeparatorChar);

            // family under a non-root path is prohibited
            var indexOfRootPath = localDirectory.IndexOf(this.RootPath, StringComparison.OrdinalIgnoreCase);
            // Case-insensitive, and only a match starting at index 0 passes.
            if (indexOfRootPath == -1 || indexOfRootPath != 0)
            {
                return null;
            }

            var relativePath = localDirectory.Substring(this.RootPath.Length).Replace(Path.DirectorySeparatorChar, '/');
            if (relativePath[0] != '/')
                relativePath = "/" + relativePath;
            var indexOfLastDirectoryName = relativePath.LastIndexOf('/');
            if (indexOfLastDirectoryName <= 0)
            {
                // this is category directory
                return null;
            }

            var categoryPath = relativePath.Substring(0, indexOfLastDirectoryName);

            var family = new CloudFamily(this)
            {
                CloudCategoryPath = categoryPath,
                CloudFullPath = relativePath
            };

            if (family.LiveState == LiveState.Ready)
            {
                var localFamily = FamilySerializer.LoadFromFamilyXml(family.FamilyXMLFilePath);
                if (localFamily != null)
                {
                    family.CopyDataFrom(localFamily);
                    return family;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the text after the last '/', or the whole string when there is no '/'; for
        /// example "/a/b/file.xml" gives "file.xml".
        /// </summary>
        protected static string GetLocalFileNameFromCloudFilePath(string cloudFilePath)
        {
            var indexOfLastPathDelimiter = cloudFilePath.LastIndexOf('/');

            return indexOfLastPathDelimiter == -1 ? cloudFilePath : cloudFilePath.Substring(indexOfLastPathDelimiter + 1);
        }

        /// <summary>
        /// Recursively converts a server category tree. Each node gets local paths under RootPath
        /// from its server path, plus the shared data source. A child whose paths fail validation
        /// is left out along with its whole subtree.
        /// </summary>
        internal CloudCategory ConvertServerCategoryToCoreCategory(CategoryInfo categoryInfo, AssetDataSource dataSource)
        {
            var coreCategory = new CloudCategory(this, categoryInfo.Path)
            {
                Name = categoryInfo.Name,
                DisplayName = categoryInfo.DisplayName,
                DirectoryPath = GetCategoryLocalPath(categoryInfo.Path),
                FilePath = GetCategoryLocalPath(categoryInfo.Path),
                DataSource = dataSource
            };
            foreach (var child in categoryInfo.Children)
            {
                var subcategory = ConvertServerCategoryToCoreCategory(child, dataSource);

                if (subcategory.IsPathValid())
                    coreCategory.AddCategory(subcategory, false);
            }
            return coreCategory;
        }

        // return a file path in user's local machine
        public override string GetFamilyLocalPath(Family family)
        {
            // The folder name is the last segment of CloudFullPath after trailing '/' are trimmed,
            // joined to the category's local folder. For example, "/Doors/Door1/" in category
            // "/Doors" gives RootPath\Doors\Door1. The cast throws for a non-cloud family.
            var cloudFamily = (CloudFamily)family;

            var trimmedCloudFilePath = cloudFamily.CloudFullPath.TrimEnd('/');
            var indexOfFamilyNameStart = trimmedCloudFilePath.LastIndexOf('/');
            var familyName = trimmedCloudFilePath.Substring(indexOfFamilyNameStart + 1);

            return Path.Combine(this.GetCategoryLocalPath(cloudFamily.CloudCategoryPath), familyName);
        }

        /// <summary>
        /// Runs on every status assignment; invalid asset paths are reported only when the
        /// Initializing flag is clear.
        /// </summary>
        private static void UpdateCloudStatusUI()
        {
            FactoryCore.Messenger.NotifyColleagues("CloudStatusChanged");
            
            if (!CloudContentInitializing)
                AssetDataSources.NotifyInvalidAssetPath();
        }

        /// <summary>
        /// Runs execAction only when both the Enabled and Connected flags are set, and returns true
        /// if it completes. A WebException also goes to NotifyConnectException. Any failure returns
        /// false, or is rethrown when throwExceptionIfFailed is true. When not connected, the
        /// action is not run: the call returns false, or throws a WebException if asked to.
        /// </summary>
        internal static bool ExecuteMethod(Action execAction, bool throwExceptionIfFailed = false)
        {
            if (CurrentStatus.HasFlag(CloudContentStatus.CloudContentEnabled) &&
                CurrentStatus.HasFlag(CloudContentStatus.CloudContentConnected))
            {
                try
                {
                    execAction();
                    return true;
                }
                catch (WebException exception)
                {
                    NotifyConnectException(exception);

                    if (throwExceptionIfFailed)
                        throw;
                }
                catch (Exception)
                {
                    if (throwExceptionIfFailed)
                        throw;
                }
            }
            else
            {
                if (throwExceptionIfFailed)
                    throw new WebException("Cloud server is not connected.");
            }

            return false;
        }

        /// <summary>
        /// Same rules as the Action overload, and returnValue is set to default(T) whenever false
        /// is returned.
        /// </summary>
        internal static bool ExecuteMethod<T>(Func<T> execAction, out T returnValue, bool throwExceptionIfFailed = false)
        {
            if (CurrentStatus.HasFlag(CloudContentStatus.CloudContentEnabled) &&
                CurrentStatus.HasFlag(CloudContentStatus.CloudContentConnected))
            {
                try
                {
                    returnValue = execAction();
                    return true;
                }
                catch (WebException exception)
                {
                    NotifyConnectException(exception);

                    if (throwExceptionIfFailed)
                        throw;
                }
                catch (Exception)
                {
                    if (throwExceptionIfFailed)
                        throw;
                }
            }
            else
            {
                if(throwExceptionIfFailed)
                    throw new WebException("Cloud server is not connected.");
            }
            returnValue = default(T);
            return false;
        }


        private static void NotifyConnectException(WebException ex)
        {
            // A protocol error means the server sent a response, so the connection stays marked as
            // connected and no warning is shown.
            if (ex.Status == WebExceptionStatus.ProtocolError)
                return;

            ClearStatusFlag(CloudContentStatus.CloudContentConnected);

            // The warning is posted to the UI thread without blocking the calling thread, and is
            // skipped in silent operation.
            if (!FactoryCore.SilentOperation)
            {
                UISynchronizationContext.Instance.InvokeWithoutBlocking(
                   () => FactoryCore.DialogService.ShowMessageBox(null,
                                                  Resource.IDS_CLOUD_DOWNLOAD_FAILED,
                                                  Resource.IDS_CLOUD_DOWNLOAD_FAILED_CAPTION,
                                                  MessageBoxButton.OK,
                                                  MessageBoxImage.Warning));
            }
        }

        #region Related with download
        /// <summary>
        /// Casts the current executor. After a fallback to CloudFailedExecutor, this call reaches
        /// its NotImplementedException.
        /// </summary>
        internal void DownloadRepresentationFiles(CloudFamily family, RepresentationFormat format, string targetDirectory)
        {
            var executor = (CloudAssetDataAdapterExecutor)this.DataAdapterExecutor;
            executor.DownloadRepresentationFiles(family, format, targetDirectory);
        }
        #endregion
    }
}
