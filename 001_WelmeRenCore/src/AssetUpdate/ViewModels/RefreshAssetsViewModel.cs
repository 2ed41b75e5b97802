using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using static WelmeRen.Core.AssetService.Objects.LiveState;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Main;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Properties;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using WelmeRen.FactoryHost;
using System.Linq;

namespace WelmeRen.Core.AssetUpdate.ViewModels
{
    /// <summary>
    /// View model of the Refresh Assets Dialog
    /// </summary>
    public class RefreshAssetsViewModel : ObservableObject
    {
        public bool IsAutoCAD { get; set; }

        /// <summary>
        /// Collection of assets families to be updated
        /// </summary>
        public ObservableCollection<RefreshAssetsFamilyViewModel> AssetFamilies
        {
            // Builds a new filtered collection on every read, so a binding picks up changes only
            // when AssetFamilies change is raised.
            get
            {
                // Only families with instances can be updated.
                return new ObservableCollection<RefreshAssetsFamilyViewModel>(m_assetFamilies
                    .Where(x => x.InstanceCount > 0));
            }
            
        }

        /// <summary>
        /// Static, so the choice is shared by every dialog instance and kept for the life of the
        /// process.
        /// </summary>
        static bool s_includeSublayouts = true;
        public bool IncludeSublayouts
        {
            get => s_includeSublayouts;
            set
            {
                if (s_includeSublayouts != value)
                {
                    s_includeSublayouts = value;
                    OnPropertyChanged(nameof(AssetFamilies));
                }
            }
        }
        internal static bool IncludeSublayoutsStatic => s_includeSublayouts;
        public string IncludeSublayoutsTooltip => IsAutoCAD ? Resource.RefreshAssets_IncludeSublayoutsTooltip_AutoCAD : Resource.RefreshAssets_IncludeSublayoutsTooltip_Inventor;

        public enum StatusEnum
        {
            eUpdateNotStarted,
            eDownloadingCloudFamilies,
            eUpdating,
            eUpdateFinished,
            eUpdateCanceled
        }

        StatusEnum m_status;
        public StatusEnum Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                OnPropertyChanged(nameof(StatusString));
                OnPropertyChanged(nameof(ShowProgressBar));
                OnPropertyChanged(nameof(CancelCloseButtonText));
            }
        }

        public string StatusString
        {
            get
            {
                switch(m_status)
                {
                    case StatusEnum.eUpdating:
                        return Resource.RefreshAssets_UpdatingAssets;
                    case StatusEnum.eUpdateFinished:
                        return Resource.RefreshAssets_UpdateFinished;
                    case StatusEnum.eUpdateCanceled:
                        return Resource.RefreshAssets_UpdateCanceled;
                    case StatusEnum.eDownloadingCloudFamilies:
                        return Resource.RefreshAssets_DownloadingCloudAssets;

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Number of all asset instances to be updated.
        /// </summary>
        public int NumOfInstancesToUpdate
        {
            // Sum of the instance counts of the selected families; for example, 3 and 5 give 8.
            // This is recomputed on each read and not announced by itself.
            get
            {
                int num = 0;
                foreach (var family in AssetFamilies)
                {
                    if (family.ToUpdate)
                    {
                        num += family.InstanceCount;
                    }
                }
                return num;
            }
        }

        int m_numOfInstancesUpdated;
        /// <summary>
        /// Number of asset instances that finished updating.
        /// </summary>
        public int NumOfInstancesUpdated
        {
            get { return m_numOfInstancesUpdated; }
            set
            {
                m_numOfInstancesUpdated = value;
                OnPropertyChanged(nameof(NumOfInstancesUpdated));
            }
        }

        /// <summary>
        /// Indicates whether to show the progress bar, bound to the Visibility property
        /// of progress bar.
        /// </summary>
        public bool ShowProgressBar => m_status == StatusEnum.eUpdating || m_status == StatusEnum.eDownloadingCloudFamilies;

        /// <summary>
        /// Only a finished update turns the button into Close. A canceled one still shows Cancel.
        /// </summary>
        public string CancelCloseButtonText => m_status == StatusEnum.eUpdateFinished ? Resource.Close : Resource.Cancel;

        public bool IsCanceled { get; set; } = false;

        public Action DoUpdate { get; set; }

        public Action DoHelp { get; set; }

        public Action<bool, IEnumerable<List<object>>> DoHighlight { get; set; }

        Collection<RefreshAssetsFamilyViewModel> m_assetFamilies = new Collection<RefreshAssetsFamilyViewModel>();
        FactoryModel m_layoutModel;

        /// <summary>
        /// Construct from an AcadDatabase object that may contain asset instances.
        /// </summary>
        /// <param name="database"></param>
        public RefreshAssetsViewModel(object database)
        {
            // Waits until the data sources are loaded so the family search in GetIdFamilyMap finds
            // them. Any failure is ignored and the dialog still opens.
            try
            {
                FactoryCore.AssetDataService.WaitForDataSourcesLoaded();
            }
            catch
            {
            }
            
            m_status = StatusEnum.eUpdateNotStarted;
            IsCanceled = false;

            var iModel = Host.FactoryDataModelHandler;
            // With no handler, no families are added and IsUpToDate returns true.
            if (iModel != null)
            {
                // Get Factory assets from database
                m_layoutModel = iModel.GetFactoryModelFromCADLayout(database, DomainType.FACTLAYOUT);
                AddInstances(m_layoutModel);
            }
        }

        /// <summary>
        /// The action function that is executed when the user clicks the Update command button
        /// in the RefreshAssetsDialog
        /// </summary>
        public void OnExecute()
        {
            // Cancel was pressed before the update started: report canceled without touching any
            // family.
            if(IsCanceled)
            {
                Status = StatusEnum.eUpdateCanceled;
                return;
            }
 
            // Goes through all families to update and reset their statuses to ePending
            foreach (RefreshAssetsFamilyViewModel family in AssetFamilies.Where(x => x.ToUpdate))
            {
                family.Status = RefreshAssetsFamilyViewModel.StatusEnum.ePending;
            }

            // Collects all live families into a list, checking if each one is fully downloaded.
            var liveFamilies = new Collection<ServerFamily>();
            foreach (RefreshAssetsFamilyViewModel family in AssetFamilies.Where(x => x.ToUpdate))
            {
                // Only live server families whose local copy is missing, not Ready or of another
                // version are downloaded first.
                if (family.Family.FamilyType == FamilyType.Live
                    && family.Family is ServerFamily serverFamily
                    && (!serverFamily.IsVersionMatched() || serverFamily.LiveState != Ready))
                {
                    liveFamilies.Add(serverFamily);
                }
            }
            // Downloads live families that are not fully downloaded, either not initially
            // installed or have a new version in the server.
            if (liveFamilies.Count > 0)
            {
                Status = StatusEnum.eDownloadingCloudFamilies;

                // Pumps messages so the new status renders before the wait below blocks the UI
                // thread. A Cancel click is only seen once the download has finished.
                System.Windows.Forms.Application.DoEvents();

                var downloader = new FamiliesDownloader(liveFamilies, true);
                downloader.DownloadAsync();
                downloader.WaitDownloadAsyncComplete();
 
                // User may cancel during the downloading process.
                if (IsCanceled)
                {
                    // Canceled during the download: no instance has been updated, and the selected
                    // families stay ePending.
                    Status = StatusEnum.eUpdateCanceled;
                    return;
                }

                // Reset status to Updating.
                Status = StatusEnum.eUpdating;
            }

            foreach (RefreshAssetsFamilyViewModel family in AssetFamilies.Where(x => x.ToUpdate))
            {
                family.Status = RefreshAssetsFamilyViewModel.StatusEnum.eUpdating;
                // Pumps messages so the family's eUpdating status shows and a Cancel click can set
                // IsCanceled before the first instance.
                System.Windows.Forms.Application.DoEvents();

                var updatedInstances = new Collection<FactoryAssetInstanceModel>();
                var successfulUpdate = true;
                foreach (AssetInstance assetInst in family.Instances)
                {
                    if (IsCanceled)
                    {
                        // A canceled family whose instances so far all succeeded goes back to
                        // ePending; otherwise it is marked failed. Either way it stays selected.
                        // The break only leaves this family's loop. Each later family then hits
                        // IsCanceled on its first instance and is returned to ePending untouched.
                        family.Status = successfulUpdate ? RefreshAssetsFamilyViewModel.StatusEnum.ePending : RefreshAssetsFamilyViewModel.StatusEnum.eUpdateFailed;
                        family.ToUpdate = true;
                        Status = StatusEnum.eUpdateCanceled;
                        break;
                    }

                    // The same instance model can be listed more than once in a family, so it is
                    // updated only once per family by EntityId.
                    if (!updatedInstances.Any(x => x.EntityId == assetInst.InstanceModel.EntityId))
                    {
                        updatedInstances.Add(assetInst.InstanceModel);
                        
                        // Only out-of-date instances are updated. Instances that already succeeded are
                        // skipped without failing the family. Any other state counts as a failure.
                        if (assetInst.Status == AssetInstance.StatusEnum.eOutOfDate)
                        {
                            try
                            {
                                // The &= makes the flag sticky: after the first failed instance,
                                // every later instance in this family is also marked
                                // eUpdateFailed, even when its own update returned true.
                                successfulUpdate &= Host.FactoryDataModelHandler.UpdateAssetInstanceToLatestVersion(assetInst.InstanceModel);
                                assetInst.Status = successfulUpdate ? AssetInstance.StatusEnum.eUpdateSuccessful : AssetInstance.StatusEnum.eUpdateFailed;
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "- Exception in RefreshAssetsViewModel.OnExecute() function: {0}", ex));

                                successfulUpdate = false;
                                assetInst.Status = AssetInstance.StatusEnum.eUpdateFailed;
                            }
                        }
                        else if (assetInst.Status != AssetInstance.StatusEnum.eUpdateSuccessful)
                        {
                            successfulUpdate = false;
                        }
                    }

                    // This counts every entry, duplicates and skipped ones included, so the total
                    // matches NumOfInstancesToUpdate, which sums InstanceCount.
                    NumOfInstancesUpdated++;
                    System.Windows.Forms.Application.DoEvents();
                }

                // Set ToUpdate to false since it is already up-to-date if successful
                // Leave it unchanged if update failed or canceled
                if (family.Status == RefreshAssetsFamilyViewModel.StatusEnum.eUpdating)
                {
                    // Still eUpdating means the loop ran to the end without cancel, so the family
                    // gets a final result and is deselected.
                    family.Status = successfulUpdate ? RefreshAssetsFamilyViewModel.StatusEnum.eUpdateSuccessful : RefreshAssetsFamilyViewModel.StatusEnum.eUpdateFailed;
                    family.ToUpdate = false;
                }
            }

            // A canceled run keeps eUpdateCanceled instead of becoming finished.
            if (Status == StatusEnum.eUpdating)
            {
                Status = StatusEnum.eUpdateFinished;
            }
        }

        public bool IsUpToDate()
        {
            // Only families that need an update are ever added, so an empty list means nothing to
            // refresh. Families without instances count here too.
            return m_assetFamilies.Count == 0;
        }

        /// <summary>
        /// Create a map of id and family object of all families involved in the layout
        /// </summary>
        /// <param name="layoutModel"></param>
        /// <returns></returns>
        private Dictionary<string, Family> GetIdFamilyMap(FactoryLayoutModel layoutModel)
        {
            Dictionary<string, Family> idFamilyMap = new Dictionary<string, Family>();

            // Gets all the asset ids involved in the FactoryLayoutModel
            List<string> ids = new List<string>();
            foreach (FactoryAssetInstanceModel instance in layoutModel.AssetInstanceList)
            {
                string id = instance.Recipe.AssetID;
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                }
            }

            // Gets the family objects with the specified ids
            List<Guid> guidList = new List<Guid>();
            foreach (string id in ids)
            {
                // Throws FormatException if an asset id is not a GUID.
                guidList.Add(new Guid(id));
            }
            var familyList = FactoryCore.AssetDataService.SearchResult(guidList);
            foreach (Family family in familyList)
            {
                // Keys are in Guid.ToString format, and Add throws if the search returns the same
                // family twice.
                idFamilyMap.Add(family.Id.ToString(), family);
            }

            return idFamilyMap;
        }

        /// <summary>
        /// Adds the asset instances to the list for update from a FactoryModel object.
        /// </summary>
        /// <param name="factoryModel"></param>
        /// <param name="contextPath"></param>
        private void AddInstances(FactoryModel factoryModel, List<object> contextPath = null)
        {
            // If the FactoryModel represents a FactoryLayout, parse all the instances in the layout
            var layoutModel = Data.FactoryDataModel.FDMUtils.GetLayoutModel(factoryModel);
            
            var idFamilyMap = GetIdFamilyMap(layoutModel);

            // list of ids of families already processed
            var searchedIdList = new List<string>();

            // Adds the asset instances model into the family in the assetsInFactory list.
            foreach (FactoryAssetInstanceModel instance in layoutModel.AssetInstanceList)
            {
                string id = instance.Recipe.AssetID;
                Family family = idFamilyMap.ContainsKey(id) ? idFamilyMap[id] : null;
                if (family != null)
                {
                    RefreshAssetsFamilyViewModel assetFamily = m_assetFamilies.FirstOrDefault(x => x.Family.Id.ToString() == family.Id.ToString());
                    if (assetFamily != null)
                    {
                        assetFamily.AddInstance(instance, contextPath);
                    }
                    else if (!searchedIdList.Contains(id))
                    {
                        // Records the id so NeedUpdateFamily, which may download or re-read the
                        // family, runs at most once per family in this layout. Each sublayout call
                        // starts a fresh list.
                        searchedIdList.Add(id);

                        // Only include the family when it need update
                        // It is ok to set the latest version for the family, as the AddInstance will set the latest recipe
                        // to each asset instance later.
                        if (NeedUpdateFamily(family, instance.Recipe.Version))
                        {
                            assetFamily = new RefreshAssetsFamilyViewModel(family);
                            assetFamily.AddInstance(instance, contextPath);
                            m_assetFamilies.Add(assetFamily);
                        }
                    }
                }
            }

            // Recursively parse all the subLayouts
            foreach (var sublayout in layoutModel.SublayoutInstanceList)
            {
                // Each sublayout gets its own copy of the path, so siblings do not share it.
                // Root-layout instances get a null path.
                var newPath = contextPath == null ? new List<object>() : new List<object>(contextPath);
                if (sublayout.NativeObject != null)
                {
                    newPath.Add(sublayout.NativeObject);
                }

                var subLayoutPath = sublayout.GetSublayoutFullPath(layoutModel.LayoutFilePath);

                if (File.Exists(subLayoutPath))
                {
                    // Sublayouts that are not open as documents, or whose file is missing, are
                    // skipped.
                    var doc = Host.HostApplicationUtility.FindExistingDocumentEntity(subLayoutPath);
                    if (doc != null)
                    {
                        var subFactoryModels = Host.FactoryDataModelHandler.GetFactoryModelFromCADLayout(doc, DomainType.FACTLAYOUT);
                        if (subFactoryModels != null)
                        {
                            this.AddInstances(subFactoryModels, newPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine whether the family needs to be updated.
        /// </summary>
        /// <remarks>
        /// - If nothing goes wrong, and the family is known.
        /// - If the last version in the family and the one used in the instance are not the same, then
        ///   obviously we should do the update.
        /// - If the version in the family is the same as the version in the instance, we have to double check again
        ///   since we allow users to configure updating the same version to specify users using hotfix.
        ///   1. CAD Data Server asset family or Autodesk.com online familly. In this case, we re-fetch the asset in the database
        ///   ignoring the local asset, and check if the version changed on server.
        ///   2. If a local asset in data folders is updated, and a client is opened with the new asset version and the layout
        ///   which contains assets of the same version as in new local asset. In this case, since the family version is serialized
        ///   to file and file path, so checking against the file system should catch the version difference.
        /// </remarks>
        /// <param name="family"></param>
        /// <param name="familyVersionInInst"></param>
        /// <returns></returns>
        public bool NeedUpdateFamily(Family family, string familyVersionInInst)
        {
            if(family == null)
            {
                return false;
            }

            if(family.IsVersionKnown == false)
            {
                return false;
            }

            // A differing version needs an update without consulting the server or the disk.
            if(family.Version != familyVersionInInst)
            {
                return true;
            }
            
            // If cloud or online familes, re-download head file, since we allow user to ignore download local updates
            if(family is ServerFamily serverFamily)
            {
                if (!(serverFamily.DataAdapter is ServerAssetDataAdapter serverAssetDataAdapter))
                {
                    return false;
                }

                // System families come from the contents folder, so a server refetch is not used
                // to decide.
                if (serverAssetDataAdapter.AssetDataSource.DataSourceType == DataSourceType.DST_SERVER_SYSTEM)
                {
                    // System families are in contents folder, and are unaffected by local updates.
                    // So we shouldn't decide updating them by re-download the family from server.
                    return false;
                }

                if (family is CloudFamily cloudFamily)
                {
                    cloudFamily.HasFullInfo = false;
                }
                serverAssetDataAdapter.DownloadFamilyInfo(serverFamily);
                FactoryCore.Messenger.NotifyColleagues("FamilyStatusUpdated", FactoryCore.AssetDataService, serverFamily);

                if (serverFamily.Version != familyVersionInInst)
                {
                    return true;
                }
            }
            else
            {
                // Re-reads the family from its folder. A newer copy on disk replaces the in-memory
                // data, so later instances compare against it.
                var fam = FamilySerializer.CreateFromDirectory(family.DirectoryPath);
                if (fam != null && fam.Version != family.Version)
                {
                    family.CopyDataFrom(fam);
                    FactoryCore.Messenger.NotifyColleagues("FamilyStatusUpdated", FactoryCore.AssetDataService, fam);

                    if (family.Version != familyVersionInInst)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Select or deselect all the families.
        /// </summary>
        /// <param name="bSelect"></param>
        public void SelectAllFamilies(bool bSelect)
        {
            foreach (RefreshAssetsFamilyViewModel assetFamily in AssetFamilies)
            {
                // Only families not yet processed (out of date or pending) are selected or cleared.
                // Updated or failed ones keep their state.
                if (assetFamily.Status != RefreshAssetsFamilyViewModel.StatusEnum.ePending && assetFamily.Status != RefreshAssetsFamilyViewModel.StatusEnum.eOutOfDate)
                {
                    continue;
                }

                assetFamily.ToUpdate = bSelect;
            }
        }


        #region Command Handlers

        public System.Windows.Input.ICommand UpdateCommand => new RelayCommand(Update_Execute, Update_CanExecute);
        
        private void Update_Execute()
        {
            // Announces the selection total now, so the progress range matches the families
            // chosen.
            OnPropertyChanged(nameof(NumOfInstancesToUpdate));
            IsCanceled = false;
            // Setting eUpdating before DoUpdate disables the Update command while it runs.
            Status = StatusEnum.eUpdating;

            DoUpdate?.Invoke();
        }

        private bool Update_CanExecute()
        {
            // Requires at least one selected family still out of date or pending.
            if (m_status != StatusEnum.eUpdating)
            {
                // Only enable the Update button when there is at lease one family (not updated yet) selected 
                foreach (var assetFamily in AssetFamilies)
                {
                    if ((assetFamily.Status == RefreshAssetsFamilyViewModel.StatusEnum.ePending || assetFamily.Status == RefreshAssetsFamilyViewModel.StatusEnum.eOutOfDate) && assetFamily.ToUpdate)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        public System.Windows.Input.ICommand HelpCommand => new RelayCommand(Help_Execute);

        private void Help_Execute()
        {
            DoHelp?.Invoke();
        }


        #endregion Command Handlers
    }
}
