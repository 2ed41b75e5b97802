using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Web.Storage.IO;

namespace WelmeRen.Core.AssetService.Objects
{
	/// <summary>
	/// The provider of the hierarchy of the assets from a data source
	/// </summary>
	public class AssetDataSource : IDisposable
	{
        private readonly bool m_allowMultiple;
		private bool m_alreadyDisposed = false;

        /// <summary>
        /// Indicates if multiple sources of this type are allowed.
        /// </summary>
        public bool AllowMultiple
	    {
	        get { return m_allowMultiple; }
	    }


		/// <summary>
		/// Gets the instance of a data source given a type
		/// </summary>
		/// <param name="dataSourceType">The type of the data source.</param>
		/// <returns></returns>
		public static AssetDataSource Get(DataSourceType dataSourceType)
		{
		    List<AssetDataSource> sourceList;
		    if (!AllDataSources.TryGetValue(dataSourceType, out sourceList))
		    {
		        return null;
		    }

		    // Single throws if more than one source of this type is registered, so types created
		    // with allowMultiple need GetAll.
		    return sourceList.Single();
		}

        /// <summary>
        /// Gets all data sources that are in use.
        /// </summary>
        /// <param name="dataSourceTypes">The data source types for which to find instances.</param>
        /// <returns></returns>
        public static IEnumerable<AssetDataSource> GetAll(DataSourceType dataSourceTypes = DataSourceType.DST_SYSTEM | DataSourceType.DST_USER | DataSourceType.DST_PROJECT | DataSourceType.DST_SERVER_SYSTEM | DataSourceType.DST_SERVER_PRIVATE | DataSourceType.DST_SERVER_PUBLIC | DataSourceType.DST_SERVER_DM)
        {
            // The iterator holds this lock from the first MoveNext until enumeration ends or is
            // disposed. Entries are copied with ToList first.
            lock (s_syncRoot)
            {
                foreach (KeyValuePair<DataSourceType, List<AssetDataSource>> current in AllDataSources.ToList())
                {
                    // HasFlag needs every bit of the key to be in the mask. The default mask
                    // covers all types except None.
                    if (!dataSourceTypes.HasFlag(current.Key))
                    {
                        continue;
                    }
                    foreach (AssetDataSource source in current.Value)
                    {
                        yield return source;
                    }
                }
            }            
        }

	    /// <summary>
	    /// Gets the currently available types of sources.
	    /// </summary>
	    public static DataSourceType CurrentDataSourceTypes
	    {
            get    
	        {
	            var types = DataSourceType.None;
                foreach (KeyValuePair<DataSourceType, List<AssetDataSource>> current in AllDataSources.ToList())
                {
                    types |= current.Key;
                }

	            return types;
	        }
	    }

        private void Register()
        {
            lock (s_syncRoot)
            {
            List<AssetDataSource> sourceList;

            if (!AllDataSources.TryGetValue(DataSourceType, out sourceList))
            {
                sourceList = new List<AssetDataSource>();
                AllDataSources[DataSourceType] = sourceList;
            }

            sourceList.Add(this);

            // Sort the list of known data sources...
            AllDataSources =
                AllDataSources.OrderBy(t => t.Key)
                                          .ToDictionary(t => t.Key, t => t.Value);
            }
        }

        /// <summary>
        /// Unregister the data source.
        /// </summary>
        private void Unregister()
        {
            lock (s_syncRoot)
            {
            // The indexer throws KeyNotFoundException if this type is not registered.
            List<AssetDataSource> sourceList = AllDataSources[DataSourceType];
            sourceList.Remove(this);

            
            // Empty lists are removed so CurrentDataSourceTypes no longer reports the type.
            if (sourceList.Count == 0)
            {
                AllDataSources.Remove(DataSourceType);
            }
            }
        }

        /// <summary>
		/// Instantiate a data source
		/// </summary>
		/// <param name="type">The type of the data source.</param>
		/// <param name="dataAdapter">The adapter that will be used to retrieve data from this source.</param>
		/// <param name="allowMultiple">Indicates if multiple sources of this type are allowed.</param>
		public AssetDataSource(DataSourceType type, AssetDataAdapter dataAdapter, bool allowMultiple = false)
	    {
	        DataSourceType = type;
	        DataAdapter = dataAdapter;
	        m_allowMultiple = allowMultiple;
	        InvalidAssetPaths = new ThreadSafeList<string>();
            // Every source is registered as soon as it is constructed and stays registered until
            // it is disposed or finalized.
            Register();
	    }


		/// <summary>
		/// Initializes the data source and load the hierarchy of assets. 
		/// </summary>
		public virtual void Initialize()
		{            
		    InvalidAssetPaths.Clear();

			RootCategory = DataAdapter.BuildHierarchy(this);
		    // A null hierarchy leaves Loaded as it was. It is never reset to false here.
		    if (RootCategory != null)
		    {
		        Loaded = true;
		    }
		}

	    /// <summary>
	    /// Gets the source type.
	    /// </summary>
	    public DataSourceType DataSourceType { get; private set; }

	    /// <summary>
	    /// Gets the data adapter.
	    /// </summary>
	    public AssetDataAdapter DataAdapter { get; private set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
	    public string DisplayName { get; set; }

	    /// <summary>
	    /// Indicates if the source was loaded sucesfully.
	    /// </summary>
	    public bool Loaded { get; protected set; }

        /// <summary>
        /// Gets the category under which all other categories will be created.
        /// </summary>
        /// <returns>The root category.</returns>
        public Category RootCategory { get; protected set; }

	    /// <summary>
	    /// Gets the physical path of the source.
	    /// </summary>
	    public string RootPath
	    {
	        // This throws NullReferenceException until Initialize has produced a root category.
	        get { return RootCategory.DirectoryPath; }
	    }				

        /// <summary>
		/// Gets the list of paths that are considered invalid due to traversal errors.
		/// </summary>
		public ThreadSafeList<string> InvalidAssetPaths { get; private set; }

        /// <summary>
        /// Merges the source with second source.
        /// </summary>
        /// <param name="secondDS">The second instance of the data source to merge with. <see cref="AssetDataSource"/>.</param>
        /// <param name="notifyColleague">First level sub categories with same category name will be ignored. True if colleagues will be notified on changes, false otherwise.<see cref="AssetDataSource"/>.</param>
        public void MergeWith(AssetDataSource secondDS, bool notifyColleague)
        {
            // Merging is skipped when either source has no loaded hierarchy.
            if (RootCategory == null || secondDS.RootCategory == null)
            {
                return;
            }

            RootCategory.MergeWith(secondDS.RootCategory, notifyColleague);
        }

        /// <summary>
        /// Undos the merging the source with second source
        /// </summary>
        /// <param name="secondDS">The second instance of the data source to unmerge with. <see cref="AssetDataSource"/>.</param>
        /// <param name="notifyColleague">First level sub categories with same category name will be ignored. True if colleagues will be notified on changes, false otherwise.<see cref="AssetDataSource"/>.</param>
        public void UnmergeWith(AssetDataSource secondDS, bool notifyColleague)
        {
            if (RootCategory == null || secondDS.RootCategory == null)
            {
                return;
            }

            RootCategory.UnmergeWith(secondDS.RootCategory, notifyColleague);

        }

        public void CheckPublishDirectoryAccess(Family originalFamily, string targetName, string targetDirectory)
        {
            try
            {
                // A new family, passed as null, is checked by creating a folder under the target.
                // An existing family is checked on its own folder.
                if (null == originalFamily)
                {
                    CheckWritePermission(targetName, targetDirectory);
                }
                else
                {
                    CheckModifyPermission(originalFamily);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return;
        }
        /// <summary>
        /// Checks the modify access to the directory of an existing asset.
        /// </summary>
        /// <param name="assetInfo">The asset whose directory is checked.</param>
        /// <exception cref="System.UnauthorizedAccessException"></exception>
        public virtual void CheckModifyPermission(AssetInfo assetInfo)
        {
            // A missing folder is not checked at all and counts as passing.
            if(!Directory.Exists(assetInfo.DirectoryPath)) 
            {
                return;
            }

            // Directory.Move fails when the destination exists, so any leftover backup is removed
            // before the probe.
            string backupPath = assetInfo.DirectoryPath + "_Backup";
            if(Directory.Exists(backupPath))
            {
                Directory.Delete(backupPath, true);
            }
            // Moving the folder away and straight back tests modify access without changing
            // content. A denied or locked folder makes Move throw, which is how the caller learns
            // access is missing.
            Directory.Move(assetInfo.DirectoryPath, backupPath);
            Directory.Move(backupPath, assetInfo.DirectoryPath);
        }

        /// <summary>
        /// Checks the write access.
        /// </summary>
        /// <param name="targetName">Name of the target.</param>
        /// <param name="targetDirectory">The target directory.</param>
        /// <exception cref="System.UnauthorizedAccessException">No directory create permission</exception>
        public virtual void CheckWritePermission(string targetName, string targetDirectory)
        {
            string testDirectory = Path.Combine(targetDirectory, targetName);
            // If the folder already exists, no probe is made and the check passes.
            if (!Directory.Exists(testDirectory))
            {
                // The test folder is created and removed right away, so success leaves the disk
                // unchanged.
                Directory.CreateDirectory(testDirectory);
                FileUtil.DeleteDirectory(testDirectory, true, true);
            }
        }

        /// <summary>
        /// Publishes the asset.
        /// </summary>
        /// <param name="familyName">Name of the family.</param>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="targetCategoryPath">The target category path.</param>
        /// <param name="options">The options.</param>
        /// <param name="arg">The arg of passing information from caller to publish process and passing commands and data from publish process to caller.</param>
        public bool PublishAsset(string familyName, string sourceDirectory, string targetCategoryPath, PublishOptions options, PublishProcessArg arg)
        {
            double originalFraction = null != arg ? arg.CurrentFraction : 0.0;
            if (null != arg)
            {
                // The adapter gets 90% of the caller's fraction, and the remaining 10% is reported
                // after the hierarchy update. For example, 0.5 gives the adapter 0.45 and the
                // handler 0.05.
                arg.CurrentFraction = 0.9 * originalFraction;
            }

            var item = DataAdapter.PublishFamily(familyName, sourceDirectory, targetCategoryPath, options, arg);
            // A null item means publishing failed. The hierarchy is not touched and no
            // notification is sent.
            if (null == item)
            {
                return false;
            }
                
            // The owner is set before UpdateHierarchy so the new item is linked to this source
            // when it enters the tree.
            item.DataSource = this;
            item.DataAdapter = DataAdapter;
            DataAdapter.UpdateHierarchy(RootCategory, targetCategoryPath, item);

            if (null != arg && null != arg.StepForwardProgressHandler)
            {
                double returnFraction = 0.1 * originalFraction;
                arg.StepForwardProgressHandler(returnFraction, arg.CallbackData);
            }
            FactoryCore.Messenger.NotifyColleagues("FamilyPublished", null, item);
            return true;
        }

        /// <summary>
        /// Republishes the asset.
        /// </summary>
        /// <param name="originalFamily">The original family.</param>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="options">The options.</param>
        /// <param name="arg">The arg of passing information from caller to publish process and passing commands and data from publish process to caller.</param>
        /// <param name="preserve2D">if set to <c>true</c> [preserve2 d].</param>
        /// <returns></returns>
        public bool RepublishAsset(Family originalFamily, string sourceDirectory, PublishOptions options, PublishProcessArg arg, bool preserve2D = false)
        {
            bool directoryExists = Directory.Exists(originalFamily.DirectoryPath);
            // This stays empty when there was no original folder, and it is then never used.
            string backupPath = string.Empty;
            if (directoryExists)
            {
                backupPath = originalFamily.DirectoryPath + "_Backup";
                if (Directory.Exists(backupPath))
                {
                    Directory.Delete(backupPath, true);
                }
                // The old folder is moved aside so the adapter writes into an empty path. The
                // backup is either restored on failure or deleted on success.
                Directory.Move(originalFamily.DirectoryPath, backupPath);
            }

            bool success;
            try
            {
                success = DataAdapter.RepublishFamily(originalFamily, sourceDirectory, options, arg);
            }
            catch
            {
                FileUtil.DeleteDirectory(originalFamily.DirectoryPath, true, true);
                if (directoryExists)
                {
                    Directory.Move(backupPath, originalFamily.DirectoryPath);
                }
                throw;
            }
            if (success)
            {
                if (directoryExists)
                {
                    // With preserve2D, the newly published "2d" folder is replaced by the one from
                    // the backup.
                    if (preserve2D)
                    {
                        string innerDirectory = Path.Combine(originalFamily.DirectoryPath, "2d");
                        string innerDirectoryBackUp = Path.Combine(backupPath, "2d");
                        if (Directory.Exists(innerDirectory))
                        {
                            FileUtil.DeleteDirectory(innerDirectory, false, true);
                        }
                        if (Directory.Exists(innerDirectoryBackUp))
                        {
                            Directory.Move(innerDirectoryBackUp, innerDirectory);
                        }
                    }
                    FileUtil.DeleteDirectory(backupPath, true, true);
                }
                // success is always true on this path.
                FactoryCore.Messenger.NotifyColleagues("FamilyPropertiesUpdated", FactoryCore.AssetDataService, originalFamily);

                return success;
            }

            // On failure, the partly written output is deleted before the backup is moved back,
            // because Move needs the destination to be absent.
            FileUtil.DeleteDirectory(originalFamily.DirectoryPath, true, true);
            if (directoryExists)
            {
                Directory.Move(backupPath, originalFamily.DirectoryPath);
            }

            return success;
        }

		/// <summary>
		/// Gets the index location.
		/// </summary>
		/// <value>
		/// The index location.
		/// </value>
		public virtual DirectoryInfo IndexLocation
		{
			get
			{
				switch (DataSourceType)
				{
					case DataSourceType.DST_SYSTEM:
						return AssetConfiguration.SystemIndexLocation;

					// The server private and public sources share the cloud index. Every other
					// type, including project, server system and DM, uses the user index.
					case DataSourceType.DST_SERVER_PRIVATE:
					case DataSourceType.DST_SERVER_PUBLIC:
						return AssetConfiguration.CloudIndexLocation;

					default:
						return AssetConfiguration.UserIndexLocation;
				}
			}
		}

        private static readonly object s_syncRoot = new object();

        private static Dictionary<DataSourceType, List<AssetDataSource>> AllDataSources = new Dictionary<DataSourceType, List<AssetDataSource>>();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AssetDataSource()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes Unregister run only once, whether it is reached through Dispose or
            // the finalizer.
            if (m_alreadyDisposed)
            {
                return;
            }

            Unregister();
            m_alreadyDisposed = true;
        }

        public virtual bool CanEditAsset()
        {
            switch (this.DataSourceType)
            {
                case DataSourceType.DST_USER:
                case DataSourceType.DST_PROJECT:
                case DataSourceType.DST_SERVER_PRIVATE:
                case DataSourceType.DST_SERVER_DM:
                    return true;
                case DataSourceType.DST_SERVER_SYSTEM:
                case DataSourceType.DST_SERVER_PUBLIC:
                    return false;
                default:
                    // DST_SYSTEM and any unlisted type stop here in debug builds and report not
                    // editable.
                    Debug.Assert(false);
                    return false;
            }
        }

	    public virtual bool IsWritable
	    {
	        get
	        {
	            switch (DataSourceType)
	            {
	                case DataSourceType.DST_USER:
	                case DataSourceType.DST_PROJECT:
	                    return true;

                    // The server types fall through to the default, so only user and project
                    // sources are writable.
                    case DataSourceType.DST_SERVER_SYSTEM:
                    case DataSourceType.DST_SERVER_PRIVATE:
                    case DataSourceType.DST_SERVER_PUBLIC:

                    default:
	                    return false;
	            }
	        }
	    }
    }
}
