/*
 * Lists cloud families that the local machine has downloaded from other users. These sit under
 * RootPath in one folder per owner id, with each family in a GUID-named subfolder.
 * GetDownloadedUserFamilies scans that tree and pairs each loaded family with the name of its
 * owner folder. BuildFamilies asks the factory server about those ids and adds the non-system
 * results first, then adds from local data any id still missing. _BuildHierarchyFromLocal skips
 * the server and uses only the local scan.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Main;
using WelmeRen.Core.Settings;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;

namespace WelmeRen.Core.AssetService.Adapters
{
    internal sealed class FactoryServerPublicAssetDataAdapter : FactoryServerAssetDataAdapter
    {
        public override bool IsSystem
        {
            get { return false; }
        }

        public override string RootPath
        {
            get { return ContentSettings.CurrentSettings.UsersCloudContentLibraryDir; }
        }

        public override string GetFamilyLocalPath(Family family)
        {
            // The cast throws InvalidCastException for a Family that is not a CloudFamily.
            var cloudFamily = (CloudFamily)family;
            // The owner id chooses the per-owner subfolder, so without it no path can be built.
            if (string.IsNullOrEmpty(cloudFamily.OwnerId))
            {
                throw new System.InvalidProgramException("Factory user asset's OwnerId must not be null.");
            }
            // The result is the owner's directory joined with the family id string, e.g. the
            // directory for owner "u1" plus "/<guid>".
            return Path.Combine(ContentSettings.CurrentSettings.GetUserCloudContentLibraryDir(cloudFamily.OwnerId),
                                cloudFamily.Id.ToString());
        }

        protected override void BuildFamilies(CloudCategory rootCategory)
        {
            IEnumerable<KeyValuePair<Family, string>> cachedFamilies = GetDownloadedUserFamilies();
            // With nothing cached, no server search is made and rootCategory stays unchanged.
            if (!cachedFamilies.Any())
            {
                return;
            }
            //Build cloud asset list from cloud asset directory
            IEnumerable<AssetBasicInfo> assets =
                FactoryServerRequests.SearchByFamilyIds(
                    cachedFamilies.Select(it => it.Key.Id).ToArray(), null);
            foreach (AssetBasicInfo asset in assets)
            {

                if (FactoryServerAssetDataAdapter.IsSystemAsset(asset))
                    continue;

                CloudFamily cloudFamily = CreateFamily(asset);
                // A family that CreateFamily rejects is not added here, so its id stays absent and
                // the local pass below adds it from cached data.
                if (cloudFamily == null)
                {
                    continue;
                }
                rootCategory.AddFamily(cloudFamily, false);
            }

            //Build cloud asset list from local asset directory
            foreach (KeyValuePair<Family, string> kvp in cachedFamilies)
            {
                Category _;
                // Families already added from server results take precedence, and local data fills
                // only the ids still missing.
                Family cloudFamily = rootCategory.GetFamilyById(kvp.Key.Id, out _);
                if (cloudFamily != null)
                {
                    continue;
                }
                cloudFamily = CreateCloudFamilyFromLocal(kvp.Key, kvp.Value);
                rootCategory.AddFamily(cloudFamily, false);
            }
        }

        public override void _BuildHierarchyFromLocal(string localDirectoryPath, Category category)
        {
            foreach (KeyValuePair<Family, string> kvp in GetDownloadedUserFamilies())
            {
                CloudFamily cloudFamily = CreateCloudFamilyFromLocal(kvp.Key, kvp.Value);
                // Unlike BuildFamilies, this path also requires IsPathValid before adding.
                if (cloudFamily != null && cloudFamily.IsPathValid())
                {
                    category.AddFamily(cloudFamily, false);
                }
            }
        }

        /// <summary>
        /// The current user's own folder is excluded only while the login is valid, and the match
        /// ignores case, so user "ABC" skips folder "abc".
        /// </summary>
        private static bool IsPrivateUserDirectory(string folderName)
        {
            return FactoryCore.UserIdentity.IsLoginValid && folderName.Equals(FactoryCore.UserIdentity.UserId,
                                                                              System.StringComparison.OrdinalIgnoreCase);
        }

        private CloudFamily CreateCloudFamilyFromLocal(Family localFamily, string ownerId)
        {
            var cloudFamily = new CloudFamily(this);
            cloudFamily.CopyDataFrom(localFamily);
            // The owner comes from the folder name the family was found in, overriding whatever
            // the copied data held.
            cloudFamily.OwnerId = ownerId;
            return cloudFamily;
        }

        private IEnumerable<KeyValuePair<Family, string>> GetDownloadedUserFamilies()
        {
            var cachedFamilies = new Dictionary<Family, string>();
            // A missing root gives an empty result rather than an exception from DirectoryInfo.
            if (!Directory.Exists(RootPath))
            {
                return cachedFamilies;
            }

            var root = new DirectoryInfo(RootPath);
            foreach (DirectoryInfo ownerDirInfo in root.GetDirectories())
            {
                if (IsPrivateUserDirectory(ownerDirInfo.Name))
                {
                    continue;
                }
                foreach (DirectoryInfo folder in ownerDirInfo.GetDirectories())
                {
                    var id = System.Guid.Empty;
                    // Folders whose names are not GUIDs are ignored, and the parsed value is used
                    // only for this check.
                    if (!System.Guid.TryParse(folder.Name, out id))
                    {
                        continue;
                    }
                    string readyPath = System.IO.Path.Combine(folder.FullName, ServerFamily.CLOUD_READY_FILE);
                    // Folders without the ready marker file are skipped even if Family.xml exists.
                    if (!System.IO.File.Exists(readyPath))
                    {
                        continue;
                    }
                    string familyXmlPath = System.IO.Path.Combine(folder.FullName, "Family.xml");
                    if (System.IO.File.Exists(familyXmlPath))
                    {
                        Family family = FamilySerializer.LoadFromFamilyXml(familyXmlPath);
                        // Families that fail to load are dropped silently.
                        if (family != null)
                        {
                            cachedFamilies.Add(family, ownerDirInfo.Name);
                        }
                    }
                }
            }
            return cachedFamilies;
        }
    }
}
