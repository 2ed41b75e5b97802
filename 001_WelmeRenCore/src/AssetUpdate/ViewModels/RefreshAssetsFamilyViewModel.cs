/*
 * Presents one asset family in a refresh view: its name, its summary comments, the instances added
 * through AddInstance, a ToUpdate flag the user can toggle, and a status with display text.
 * Setting Status also raises change notifications for StatusString and NeedsUpdate, because both
 * are computed from the stored status. A new family starts marked for update and out of date.
 * Which instances are exposed depends on a static flag on RefreshAssetsViewModel, which is read on
 * every access rather than stored.
 */
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Properties;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WelmeRen.Core.AssetUpdate.ViewModels
{
    public class RefreshAssetsFamilyViewModel : ObservableObject
    {
        internal enum StatusEnum
        {
            eOutOfDate,
            eUpdating,
            ePending,
            eUpdateSuccessful,
            eUpdateFailed
        };

        private bool m_ToUpdate;
        private StatusEnum m_Status;
        private Collection<AssetInstance> m_instances = new Collection<AssetInstance>();

        /// <summary>
        /// Maps each status to its localized resource text; any value outside the five named
        /// members gives an empty string.
        /// </summary>
        private static string GetStatusDisplayString(StatusEnum status)
        {
            switch (status)
            {
                case StatusEnum.eOutOfDate:
                    return Resource.RefreshAssets_OutOfDate;
                case StatusEnum.eUpdating:
                    return Resource.RefreshAssets_Updating;
                case StatusEnum.ePending:
                    return Resource.RefreshAssets_Pending;
                case StatusEnum.eUpdateSuccessful:
                    return Resource.RefreshAssets_UpdateSuccessful;
                case StatusEnum.eUpdateFailed:
                    return Resource.RefreshAssets_UpdateFailed;
                default:
                    return string.Empty;
            }
        }

        public bool ToUpdate
        {
            get
            {
                return m_ToUpdate;
            }

            set
            {
                m_ToUpdate = value;
                OnPropertyChanged("ToUpdate");
            }
        }

        internal Family Family { get; set; }

        public string Name
        {
            get
            {
                return this.Family.Name;
            }
        }

        public string Comments
        {
            get
            {
                // Reads the Comments entry of the family's summary property group, and falls back
                // to an empty string when either the group or the property is missing.
                var summarygroup = Family.InstanceProperties.SummaryPropertiesGroup(false);
                if (summarygroup != null)
                {
                    var commentsProp = summarygroup.GetProperty(SummaryProperty.Comments.ToString());
                    if (commentsProp != null)
                        return commentsProp.ExpressionResult;
                }

                return string.Empty;
            }
        }

        public IEnumerable<AssetInstance> Instances
        {
            get
            {
                // When sublayouts are included, every added instance is returned; otherwise only
                // those whose context path is null or empty.
                if (RefreshAssetsViewModel.IncludeSublayoutsStatic)
                    return m_instances;

                return m_instances.Where(x => x.IsInTopLayout);
            }
        }

        public int InstanceCount
        {
            get
            {
                // Enumerates the filtered sequence on each call, so the count follows the current
                // sublayout setting.
                return this.Instances.Count();
            }
        }

        internal StatusEnum Status
        {
            get
            {
                return m_Status;
            }

            set
            {
                // StatusString and NeedsUpdate have no fields of their own, so they are notified
                // here; no notification is raised for Status itself.
                m_Status = value;
                OnPropertyChanged("StatusString");
                OnPropertyChanged("NeedsUpdate");
            }
        }

        public string StatusString
        {
            get
            {
                return GetStatusDisplayString(m_Status);
            }
        }

        public bool NeedsUpdate
        {
            get
            {
                // Only eOutOfDate counts as needing an update; eUpdating, ePending and both
                // finished states do not.
                return (m_Status == StatusEnum.eOutOfDate);
            }
        }

        internal RefreshAssetsFamilyViewModel(Family family)
        {
            this.Family = family;
            m_ToUpdate = true;
            m_Status = StatusEnum.eOutOfDate;
        }

        internal void AddInstance(FactoryAssetInstanceModel assetInst, List<object> contextPath)
        {
            m_instances.Add(new AssetInstance(assetInst, contextPath));
        }
    }
}
