/*
 * Serves one user's private asset library by pairing a remote factory asset service with a
 * per-user folder under RootPath. Listing asks the server for the user's collections and assets,
 * turns each collection into a one-level category named "/" plus its name, and files each asset
 * under the category whose id matches. The tree is then saved to UserAssets.xml so
 * _BuildHierarchyFromLocal can rebuild it from disk later. Publishing and republishing upload
 * every non-.lck file through per-file URLs handed out by the server, optionally register a
 * connector class, create or replace the asset record with its metadata, then copy the files into
 * the library and stamp a ready marker. Category and family edits call the server first and then
 * update the in-memory tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Settings;
using WelmeRen.Server.CoreData;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Web.Storage.IO;

namespace WelmeRen.Core.AssetService.Adapters
{
    /// <summary>
    /// This class is the adapter for a user's own private assets on data management service.
    /// </summary>
    internal sealed class FactoryServerPrivateAssetDataAdapter : FactoryServerAssetDataAdapter
    {
        /// <summary>
        /// Files with this extension are left out of the upload set in both PublishFamily and
        /// RepublishFamily. The comparison ignores case, so "A.LCK" is skipped too.
        /// </summary>
        private const string _lckFileExt = ".lck";

        /// <summary>
        /// OwnerId drives every path under RootPath and every server query for collections and
        /// assets. OwnerFullName is only sent, as OwnerName, when an asset is created or replaced.
        /// </summary>
        internal FactoryServerPrivateAssetDataAdapter(string ownerFullName, string ownerId)
        {
            OwnerId = ownerId;
            OwnerFullName = ownerFullName;
        }

        #region Properties

        public override bool IsSystem
        {
            get
            {
                // Always false for this per-user adapter.
                return false;
            }
        }

        public string OwnerId
        {
            get;
            private set;
        }

        public string OwnerFullName
        {
            get;
            private set;
        }

        public override string RootPath
        {
            get
            {
                // Recomputed from the current content settings on every access, so all local paths
                // follow any change to those settings. Families live flat in this folder, one
                // subfolder per family id.
                return ContentSettings.CurrentSettings.GetUserCloudContentLibraryDir(OwnerId);
            }
        }

        # endregion

        #region Public Methods

        /// <summary>
        /// The argument is ignored: categories are one level deep and have no folders of their own,
        /// so every category maps to the library root.
        /// </summary>
        public override string GetCategoryLocalPath(string cloudCategoryPath)
        {
            return RootPath;
        }

        public override string GetFamilyLocalPath(Family family)
        {
            return GetFamilyLocalPath(family.Id);
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// File name of the structure snapshot, stored directly in RootPath.
        /// </summary>
        internal const string AssetStructureXml = "UserAssets.xml";

        private string GetFamilyLocalPath(Guid familyId)
        {
            // Example: family id 1b4e28ba-2fa1-11d2-883f-0016d3cca427 maps to RootPath joined with
            // that lowercase id text, the same folder PublishFamily copies into.
            return Path.Combine(RootPath, familyId.ToString());
        }

        protected override Family BuildFamilyFromLocal(string localDirectory)
        {
            // Both the ready marker and Family.xml must exist, or null is returned.
            // CopyFamilyFilesToLocal writes the marker only after its copy, so a freshly published
            // folder whose copy never finished is not treated as a family.
            string readyFilePath = Path.Combine(localDirectory, ServerFamily.CLOUD_READY_FILE);
            string familyXmlFilePath = Path.Combine(localDirectory, "Family.xml");

            if (!File.Exists(readyFilePath) || !File.Exists(familyXmlFilePath))
            {
                return null;
            }

            Family family = FamilySerializer.LoadFromFamilyXml(familyXmlFilePath);
            if (family != null)
            {
                // The deserialized data is copied into a CloudFamily bound to this adapter, so
                // later operations on it route back here. A null load also yields null.
                var cloudFamily = new CloudFamily(this);
                cloudFamily.CopyDataFrom(family);
                return cloudFamily;
            }
            return null;
        }

        public override Category CreateCategory(string categoryName, Category parentCategory)
        {
            // The collection is created on the server first, and the local category is built from
            // the returned id and name, so it carries the id the server assigned.
            CollectionBasicInfo collection = FactoryServerRequests.PublishCollection(OwnerId, categoryName);
            // With no parent, the category gets a null DataSource and is returned without being
            // attached to any tree.
            var newCategory = CreateCategoryFromCollection(collection, parentCategory != null ? parentCategory.DataSource : null);
            if (newCategory != null && parentCategory != null)
            {
                parentCategory.AddCategory(newCategory, true);
            }
            return newCategory;
        }

        public override bool DeleteCategory(Category category)
        {
            // The server collection is deleted before the local tree changes. Locally, the
            // category's families are kept and handed to the parent below.
            FactoryServerRequests.DeleteCollection(category.Id.ToString());

            // With no parent, the category is neither removed nor are its families moved locally,
            // yet true is still returned.
            Category parentCategory = category.ParentCategory;
            if (parentCategory != null)
            {
                parentCategory.RemoveCategory(category, true);

                // Update the moved families to mark them as now in the parent category.
                foreach (var cloudFamily in category.Families)
                {
                    ((CloudFamily)cloudFamily).CloudCategoryPath = ((CloudCategory)parentCategory).ServerCategoryPath;
                }

                // Families are re-pointed at the parent's ServerCategoryPath before being added,
                // so they arrive already matching the category they now live in.
                parentCategory.AddFamilies(category.Families, true);
            }

            return true;
        }

        public override bool RenameCategory(Category category, string newName)
        {
            FactoryServerRequests.RenameCollection(OwnerId, category.Id.ToString(), newName);

            category.Name = newName;
            category.DisplayName = newName;

            // Paths are one level deep, so the new path is just "/" plus the name. For example,
            // renaming to "Valves" gives "/Valves" for the category and for each of its families.
            string categoryPath = "/" + newName;
            ((CloudCategory)category).ServerCategoryPath = categoryPath;
            foreach (var cloudFamily in category.Families)
            {
                ((CloudFamily)cloudFamily).CloudCategoryPath = categoryPath;
            }

            return true;
        }

        #endregion

        #region Organize Deployed Assets

        private string StructureXmlFilePath
        {
            get
            {
                // Snapshot of the category tree, written after every server rebuild or hierarchy
                // update and read back by _BuildHierarchyFromLocal.
                return Path.Combine(RootPath, AssetStructureXml);
            }
        }

        // build the category hierarchy from local
        public override void _BuildHierarchyFromLocal(string localDirectoryPath, Category category)
        {
            // only support one level for now
            if (!category.IsPathValid())
            {
                return;
            }

            // build from the 'structural file'
            if (!File.Exists(StructureXmlFilePath))
            {
                // Without a saved snapshot, nothing is added to the category.
                return;
            }

            UserCloudAssetStructure userAssetStructure = UserCloudAssetStructure.LoadFromXml(StructureXmlFilePath);
            // A snapshot that fails to load is treated like a missing one.
            if (userAssetStructure == null)
            {
                return;
            }

            // create our container category to hang off the root
            foreach (FamilyEntryCollection collection in userAssetStructure.Collections)
            {
                // Each saved collection becomes a category with the same "/"+name path and the
                // same RootPath folders that CreateCategoryFromCollection gives a server
                // collection, so local and server builds yield matching categories.
                string path = "/" + collection.Name;
                var newCategory = new CloudCategory(this, path)
                {
                    Id = collection.Id,
                    DirectoryPath = RootPath,
                    FilePath = RootPath,
                    DisplayName = collection.Name,
                    Name = collection.Name
                };

                if (newCategory.IsPathValid())
                {
                    foreach (FamilyEntry familyEntry in collection.FamilyEntries)
                    {
                        // Family folders are looked up under localDirectoryPath, not RootPath, by
                        // the id saved in the snapshot. Entries whose folder lacks the ready
                        // marker or Family.xml, or whose path is invalid, are silently dropped.
                        string familyDir = Path.Combine(localDirectoryPath, familyEntry.Id.ToString());

                        CloudFamily cloudFamily = BuildFamilyFromLocal(familyDir) as CloudFamily;
                        if (cloudFamily != null && cloudFamily.IsPathValid())
                        {
                            // The display name comes from the snapshot entry and overrides
                            // whatever Family.xml held. The category path is set to match the
                            // collection.
                            cloudFamily.Name = cloudFamily.DisplayName = familyEntry.Name;
                            cloudFamily.CloudCategoryPath = "/" + collection.Name;
                            newCategory.AddFamily(cloudFamily, false);
                        }
                    }

                    category.AddCategory(newCategory, false);
                }
            }
        }

        protected override Category BuildHierarchyFromServer(AssetDataSource dataSource)
        {
            // After the base builds the tree from the server, the result is written to
            // UserAssets.xml so a later local build can reproduce it.
            Category root = base.BuildHierarchyFromServer(dataSource);

            // Save the structure
            SerializeCurrentStructure(root);

            return root;
        }

        public override void UpdateHierarchy(Category rootCategory, string categoryPath, Family newFamily)
        {
            // Every hierarchy update rewrites the snapshot from the whole root, keeping
            // UserAssets.xml in step with the in-memory tree.
            base.UpdateHierarchy(rootCategory, categoryPath, newFamily);

            SerializeCurrentStructure(rootCategory);
        }

        private void SerializeCurrentStructure(Category category)
        {
            // The library folder may not exist yet for a new user, so it is created before the XML
            // is written.
            PathUtilities.EnsureDirectoryExists(RootPath);

            // serialize the structure
            UserCloudAssetStructure structure = UserCloudAssetStructure.CreateFromRootCategory(category);

            structure.SaveToXml(StructureXmlFilePath);
        }

        #endregion

        #region Packetizing

        protected override void BuildCategories(CloudCategory rootCategory)
        {
            // Collections are looked up by owner. A null answer leaves the root with no
            // subcategories.
            IList<CollectionBasicInfo> collections = FactoryServerRequests.SearchCollections(OwnerId);
            if (collections == null)
            {
                return;
            }

            foreach (var collection in collections)
            {
                Category newCategory = CreateCategoryFromCollection(collection, rootCategory.DataSource);
                // Categories whose path fails IsPathValid are not attached. Assets naming such a
                // category are then not found by FindCategory and land in the root.
                if (newCategory != null && newCategory.IsPathValid())
                {
                    rootCategory.AddCategory(newCategory, false);
                }
            }
        }

        private Category CreateCategoryFromCollection(CollectionBasicInfo collection, AssetDataSource dataSource)
        {
            // new Guid throws FormatException when the collection ID is not GUID text. Every
            // category shares RootPath as both its directory and file path, matching
            // GetCategoryLocalPath.
            string path = "/" + collection.Name;
            return new CloudCategory(this, path)
            {
                Id = new Guid(collection.ID),
                Name = collection.Name,
                DisplayName = collection.Name,
                DirectoryPath = RootPath,
                FilePath = RootPath,
                DataSource = dataSource
            };
        }

        protected override void BuildFamilies(CloudCategory rootCategory)
        {
            // The FilterByVersion flag on the service-wide asset filter is forwarded to the search
            // as showAllVersions.
            var showAllVersions = AssetDataService.AssetFilter.HasFlag(AssetDataFilter.FilterByVersion);

            // All availability types are requested for this owner, with the two middle filters
            // left null.
            var assets = FactoryServerRequests.SearchAllAssets(CaasAvailabilityType.All, OwnerId, null, null, showAllVersions);
            foreach (AssetBasicInfo asset in assets)
            {
                CloudFamily family = this.CreateFamily(asset);
                if (family != null)
                {
                    Category category = FindCategory(rootCategory, asset);
                    if (category == null)
                    {
                        // No collection on the family, or not found on the tree.
                        // Make sure to keep this family accessible by adding it to the root category.
                        category = rootCategory;
                    }

                    // The family's path always mirrors the category it is finally added to, root
                    // included.
                    family.CloudCategoryPath = ((CloudCategory)category).ServerCategoryPath;
                    category.AddFamily(family, false);
                }
            }
        }

        private static Category FindCategory(Category rootCategory, AssetBasicInfo assetInfo)
        {
            // The asset's Category field holds a collection id string, the same id that
            // CreateCategoryFromCollection parsed into the category's Guid.
            string collectionId = assetInfo.Category;
            if (string.IsNullOrEmpty(collectionId))
            {
                // No category id in the family asset information
                return null;
            }

            // Only direct subcategories of the root are searched, which matches the one-level
            // tree. Guid.ToString gives lowercase hyphenated text, so the case-insensitive compare
            // also matches an uppercase id. SingleOrDefault throws if two subcategories share the
            // id.
            return rootCategory.Subcategories
                .SingleOrDefault(cat => string.Equals(cat.Id.ToString(), collectionId, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region PublishFamily

        /// <summary>
        /// publish family to server
        /// </summary>
        private AssetFullInfo PublishAssetToServer(Family family, string collectionId, PublishOptions options, IEnumerable<AssetRepresentationContentPiece> nitrogenFiles, string method)
        {
            // One UTC timestamp is used for the asset and its recipe, both created and updated, so
            // a PUT also sends the current time as CreatedUTC.
            DateTime now = DateTime.UtcNow;

            string assetId = family.Id.ToString();
            // The family id is reused as the asset id, which lets RepublishFamily address the same
            // asset with PUT. Asset chains are sent as Dcp and everything else as RevitFamily.
            // Category carries the collection id that FindCategory later matches.
            var newAsset = new AssetCreateInfo
            {
                ID = assetId,
                Name = family.Name,
                Version = family.Version,
                OwnerName = this.OwnerFullName,
                AssetRecipe = new RepresentationData
                {
                    Contents = new List<AssetRepresentationContentPiece>(nitrogenFiles)
                },
                CreatedUTC = now,
                UpdatedUTC = now,
                ProductVersions = new List<string>(),
                AssetType = family.IsAssetChain ? AssetType.Dcp : AssetType.RevitFamily,
                Category = collectionId
            };

            // Add aditional properties to the server material.
            newAsset.AssetRecipe.CreatedUTC = now;
            newAsset.AssetRecipe.UpdatedUTC = now;
            // The empty ProductVersions list set above is replaced by the options' versions.
            newAsset.ProductVersions = options.ProductVersions.ToList();
            newAsset.CustomPropertySets = this.CreateAssetMetadata(family, options);

            // POST goes to the bare assets URL to create an asset. PUT appends the id, giving
            // "/API/factory/v3/assets/" followed by the family id, to replace that asset.
            StringBuilder url = new StringBuilder("/API/factory/v3/assets/");

            // for update
            if (string.Compare(method, "PUT", StringComparison.OrdinalIgnoreCase) == 0)
            {
                url.Append(assetId);
            }

            // Only Public availability adds an ACL header granting public get; other
            // availabilities send no extra headers.
            var headers = new NameValueCollection();
            if (options.Availability == CaasAvailabilityType.Public)
            {
                headers.Add("x-ads-acl-allow", "public get");
            }

            using (new OperationTimer("CreateAsset"))
            {
                // The response body is read back as AssetFullInfo, which callers keep as the
                // published asset until a fresher copy is fetched.
                return FactoryServerRequests.SendRequest<AssetCreateInfo, AssetFullInfo>(url.ToString(), method, newAsset, SerializableUtil.XmlSettings.CurrentCultureIgnoreCase, null, headers);
            }
        }

        /// <summary>
        /// Fetches one asset by id. Both publish paths call this right after create or update to
        /// pick up the server's record, and keep the send response if it throws WebException.
        /// </summary>
        public static AssetFullInfo GetUpdatedAssetInfo(string assetId)
        {
            StringBuilder url = new StringBuilder("/API/factory/v3/assets/");
            url.Append(assetId);
            using (new OperationTimer("GetUpdatedAsset"))
            {
                return FactoryServerRequests.DownloadString<AssetFullInfo>(url.ToString());
            }
        }

        private List<PropertySet> CreateAssetMetadata(Family family, PublishOptions options)
        {
            // Internal metadata always comes first, custom metadata second.
            return new List<PropertySet>
            {
                CreateAssetInternalMetaData(family, options),
                CreateAssetCustomMetaData(family, options)
            };
        }

        /// <summary>
        /// Create server material internal metadata
        /// </summary>
        private PropertySet CreateAssetInternalMetaData(Family family, PublishOptions options)
        {
            PropertySet propertySet = new PropertySet
            {
                Name = "InternalMetaDataSet",
                Properties = new List<Property>()
            };

            // Name is the only indexed internal property. Component is sent wrapped in a
            // one-element array.
            propertySet.Properties.Add(new Property
            {
                Key = "Name",
                Value = new String[] { family.Name },
                IsIndexed = true
            });

            propertySet.Properties.Add(new Property
            {
                Key = "Component",
                Value = new String[] { family.Component },
                IsIndexed = false
            });

            if (!String.IsNullOrEmpty(options.ConnectorClassPath))
            {
                // Only the bare class name is stored; for example, "C:\lib\Pump.dll" yields
                // "Pump", the same name EnsureConnectorClassPublished registers.
                string connectorClassName = Path.GetFileNameWithoutExtension(options.ConnectorClassPath);
                propertySet.Properties.Add(new Property
                {
                    Key = "ConnectorClass",
                    Value = new String[] { connectorClassName },
                    IsIndexed = false
                });
            }

            propertySet.Properties.Add(new Property
            {
                Key = "Flags",
                Value = this.GetFamilyFlagsInformation(family, options.IsPublish2D),
                IsIndexed = false,
            });

            // Invariant culture keeps the count's text the same whatever the machine's culture.
            propertySet.Properties.Add(new Property
            {
                Key = "NumberOfVariants",
                Value = new String[] { family.NumberOfVariants.ToString(CultureInfo.InvariantCulture) },
                IsIndexed = false
            });

            return propertySet;
        }

        /// <summary>
        /// Create server material custom metadata
        /// </summary>
        private PropertySet CreateAssetCustomMetaData(Family family, PublishOptions options)
        {
            PropertySet propertySet = new PropertySet
            {
                Name = "CustomMetaDataSet",
                Properties = new List<Property>()
            };

            // Indexed properties are added before non-indexed ones; a null list adds nothing.
            AddFamilyPropertyInformationToPropertySet(ref propertySet, options.IndexedProperties, true);
            AddFamilyPropertyInformationToPropertySet(ref propertySet, options.NonIndexedProperties, false);

            return propertySet;
        }

        private void AddFamilyPropertyInformationToPropertySet(ref PropertySet propertySet, IEnumerable<FamilyProperty> properties, bool indexed)
        {
            if (properties == null)
            {
                return;
            }

            foreach (FamilyProperty property in properties)
            {
                string s = string.Empty;
                // An evaluated expression result wins over the raw value. With neither set, the
                // property is still sent with an empty string rather than skipped.
                if (property.ExpressionResult != null)
                {
                    s = property.ExpressionResult.ToString();
                }
                else if (property.Value != null)
                {
                    s = property.Value.ToString();
                }

                propertySet.Properties.Add(new Property
                {
                    Key = property.Name,
                    Value = new String[] { s },
                    IsIndexed = indexed
                });
            }
        }

        private string[] GetFamilyFlagsInformation(Family family, bool isPublish2D = true)
        {
            // Flags come out in a fixed order: AssetChain, Has3D, HasSim, Has2D. Has3D is always
            // present; for example, a non-chain family with a simulation property published
            // without 2D gives ["Has3D", "HasSim"].
            List<CaasMetadataFamilyFlags> familyFlags = new List<CaasMetadataFamilyFlags>();

            if (family.IsAssetChain)
            {
                familyFlags.Add(CaasMetadataFamilyFlags.AssetChain);
            }

            familyFlags.Add(CaasMetadataFamilyFlags.Has3D);

            if (family.HasSimulationProperty)
            {
                familyFlags.Add(CaasMetadataFamilyFlags.HasSim);
            }

            if (isPublish2D)
            {
                familyFlags.Add(CaasMetadataFamilyFlags.Has2D);
            }

            return familyFlags.Select(flag => flag.ToString()).ToArray();
        }

        private FactoryFileUploadUrlInfo GetAssetFileUploadUrlInfo(string familyId, IEnumerable<string> filePaths)
        {
            // Asks the server for one upload URL per file, giving each file's name without its
            // folder plus its CRC, so files in subfolders are identified only by file name.
            StringBuilder url = new StringBuilder(string.Format(CultureInfo.CurrentCulture, "/API/factory/v3/assets/{0}/storage/", familyId));
            url.Append("uploadurls");

            FactoryFileUploadUrlsRequestInfo requestInfo = new FactoryFileUploadUrlsRequestInfo();
            requestInfo.FactoryFileInfos = filePaths.Select(n => new FactoryFileInfo
            {
                FileName = Path.GetFileName(n),
                CRC = CrcUtil.CalcCrc(n)
            }).ToList();

            using (new OperationTimer("GetAssetFileUploadUrlInfo"))
            {
                return FactoryServerRequests.SendRequest<FactoryFileUploadUrlsRequestInfo, FactoryFileUploadUrlInfo>(url.ToString(), "POST", requestInfo);
            }
        }

        private IList<AssetRepresentationContentPiece> UploadFilesByUrlInfo(FactoryFileUploadUrlInfo uploadUrlInfo, IList<string> filePaths, Web.Storage.IO.PublishProcessArg processArgs, bool isParallel)
        {
            // processArgs may be null: PublishInfo is an extension method that checks for null and
            // then reports nothing (the connector class upload passes null).
            processArgs.PublishInfo(@"UploadFilesByUrlInfo: # files= {0}", uploadUrlInfo.UploadUrlInfos.Count);

            IList<AssetRepresentationContentPiece> results = null;

            if (isParallel)
            {
                // Parallel workers all add to the same list, so a thread-safe list is used. Its
                // order then follows completion, not the order of UploadUrlInfos.
                results = new ThreadSafeList<AssetRepresentationContentPiece>();

                ParallelOptions option = ParallelUtils.CreateDefaultDownloadParallelOption();

                Parallel.ForEach(uploadUrlInfo.UploadUrlInfos, option, (urlInfo) =>
                {
                    this.UploadFileByUrlInfo(urlInfo, filePaths, processArgs, isParallel, ref results);
                });
            }
            else
            {
                // The sequential path keeps the server's order; EnsureConnectorClassPublished
                // takes element 0 of its one-file result.
                results = new List<AssetRepresentationContentPiece>();

                foreach (var urlInfo in uploadUrlInfo.UploadUrlInfos)
                {
                    this.UploadFileByUrlInfo(urlInfo, filePaths, processArgs, isParallel, ref results);
                }
            }

            return results;
        }

        void UploadFileByUrlInfo(
            FileUploadUrlInfo urlInfo,
            IList<string> localFilePaths,
            Web.Storage.IO.PublishProcessArg processArgs,
            bool isParallel,
            ref IList<AssetRepresentationContentPiece> uploadedFiles)
        {
            string message = string.Format(CultureInfo.CurrentCulture, @"UploadFileByUrlInfo: # file= {0}", urlInfo.FileName);
            // The local file is found by name alone, ignoring case, taking the first path whose
            // name matches. File.Exists(null) is false, so a name with no match throws
            // FileNotFoundException; in parallel mode, Parallel.ForEach delivers it wrapped in an
            // AggregateException.
            string localFilePath = localFilePaths.FirstOrDefault(n => Path.GetFileName(n).Equals(urlInfo.FileName, StringComparison.OrdinalIgnoreCase));
            if (!File.Exists(localFilePath))
            {
                throw new FileNotFoundException(localFilePath);
            }

            // For Parallel, ensure to let only one thread access at the time, and ensure our UI is not updated more than once..
            if (isParallel)
            {
                lock (_uploadLock)
                {
                    processArgs.PublishInfo(message);
                }
            }
            else
            {
                processArgs.PublishInfo(message);
            }

            // Each uploaded piece is appended as its file finishes; uploadedFiles itself is never
            // reassigned.
            var content = this.UploadFile(urlInfo, localFilePath);
            uploadedFiles.Add(content);
        }

        private AssetRepresentationContentPiece UploadFile(FileUploadUrlInfo urlInfo, string localFilePath)
        {
            // The whole file is read into memory and sent in one request, using the URL and HTTP
            // method the server chose. The UTF-8 response body is deserialized into the content
            // piece that goes into the asset recipe.
            WebClient webClient = new WebClient();
            var fileData = File.ReadAllBytes(localFilePath);

            // upload the file to file service
            var responseBytes = webClient.UploadData(urlInfo.AbsoluteUrl, urlInfo.HttpMethod, fileData);
            return SerializableUtil.DeserializeFromString<AssetRepresentationContentPiece>(Encoding.UTF8.GetString(responseBytes));
        }

        public override bool DeleteFamily(Family family)
        {
            // An empty id refers to no server asset, so false is returned with nothing deleted.
            if (family.Id == Guid.Empty)
            {
                return false;
            }

            string familyId = family.Id.ToString();
            if (string.IsNullOrEmpty(familyId))
            {
                return false;
            }

            // The local folder is removed first. If that fails, false is returned and the server
            // asset and tree stay as they were.
            if (!FileUtil.DeleteDirectory(family.DirectoryPath, false, true))
            {
                return false;
            }

            // Metadata is deleted before storage files. After both calls, the family is dropped
            // from its category.
            DeleteAssetMetadata(familyId);
            DeleteAssetStorageFiles(familyId);

            var category = family.Category;
            if (category != null)
            {
                category.RemoveFamily(family, true);
            }

            return true;
        }

        /// <summary>
        /// Delete the server material storage files
        /// </summary>
        /// <param name="assetId">The id of the asset.</param>
        private void DeleteAssetStorageFiles(string assetId)
        {
            // delete the asset storage files by entityID
            FactoryServerRequests.SendRequest(string.Format(CultureInfo.CurrentCulture, "/API/factory/v3/assets/{0}/storage/", assetId), "DELETE");
        }

        /// <summary>
        /// Delete the server material metadata information
        /// </summary>
        /// <param name="assetId">The id of the asset.</param>
        private void DeleteAssetMetadata(string assetId)
        {
            // Delete the asset metadata by entityID
            StringBuilder url = new StringBuilder("/API/factory/v3/assets/");
            url.Append(assetId);
            // This is the same id URL that PublishAssetToServer uses for PUT and that
            // GetUpdatedAssetInfo reads.
            FactoryServerRequests.SendRequest(url.ToString(), "DELETE");
        }

        /// <summary>
        /// Publish a content to Data Management Service.
        /// </summary>
        /// <param name="familyName">The name of the family to publish.</param>
        /// <param name="localDirectory">The local directory holding the family files.</param>
        /// <param name="parentCategoryPath">The path of the category to publish into.</param>
        /// <param name="options">Publishing options.</param>
        /// <param name="arg">Progress reporting.</param>
        /// <returns>the published content.</returns>
        public override Family PublishFamily(string familyName, string localDirectory, string parentCategoryPath, PublishOptions options, Web.Storage.IO.PublishProcessArg arg)
        {
            // The progress fraction given to this call is split into seven shares summing to 1.0.
            // For example, with a total of 0.8, stage_1 is 0.2 and stage_3 is 0.28.
            double total = arg.GetCurrentFraction();
            double stage_0 = 0.10 * total;
            double stage_1 = 0.25 * total;
            double stage_2 = 0.05 * total;
            double stage_3 = 0.35 * total;
            double stage_4 = 0.15 * total;
            double stage_5 = 0.05 * total;
            double stage_6 = 0.05 * total;

            // The family's data comes from Family.xml in the source folder, but its name comes
            // from the caller.
            Family family = FamilySerializer.LoadFromFamilyXml(Path.Combine(localDirectory, "Family.xml"));
            family.Name = familyName;

            // save the new server material info if published successfully
            AssetFullInfo newAsset = null;

            try
            {
                // The parent path is matched to the user's collections by name; for example,
                // "/Pumps" becomes "Pumps" and matches a "pumps" collection. No match throws
                // ArgumentException carrying that name, before anything is uploaded.
                string collectionName = parentCategoryPath.Trim('/');
                CollectionBasicInfo collection = FactoryServerRequests.SearchCollections(OwnerId)
                    .FirstOrDefault(o => o.Name.Equals(collectionName, StringComparison.OrdinalIgnoreCase));

                if (collection == null)
                {
                    throw new ArgumentException(collectionName);
                }

                // Step 1:
                arg.StepForwardProgress(stage_0);

                // Step 2:
                // ------------------------
                // Upload files to NG file server
                // ------------------------
                arg.SetCurrentFraction(stage_1);

                // Every file in the folder and its subfolders is taken, except lock files.
                IEnumerable<string> files = Directory.GetFiles(localDirectory, "*.*", SearchOption.AllDirectories)
                        .Where(filepath => !Path.GetExtension(filepath).Equals(_lckFileExt, StringComparison.OrdinalIgnoreCase));

                FactoryFileUploadUrlInfo urlInfo = this.GetAssetFileUploadUrlInfo(family.Id.ToString(), files);
                // Uploads run in parallel and report through arg. The returned content pieces
                // become the asset recipe.
                IList<AssetRepresentationContentPiece> nitrogenFiles = this.UploadFilesByUrlInfo(urlInfo, files.ToList(), arg, true);

                // Handle the optional connector class file.
                if (!String.IsNullOrEmpty(options.ConnectorClassPath))
                {
                    // The connector class goes up after the family files and before the asset
                    // record is created.
                    EnsureConnectorClassPublished(options.ConnectorClassPath);
                }

                // Step 3:
                // ------------------------
                // Create server material on server
                // ------------------------
                arg.StepForwardProgress(stage_2);

                // The asset is created in the collection found above. newAsset becomes non-null
                // only once this POST returns, which the catch below uses to tell whether the
                // server record exists.
                AssetFullInfo material = PublishAssetToServer(family, collection.ID, options, nitrogenFiles, "POST");
                newAsset = material;

                // Step 4:
                // ------------------------
                // Get the new version info of asset
                // ------------------------
                arg.StepForwardProgress(stage_3);

                try
                {
                    // If the refresh fails with WebException, the POST response is kept and
                    // supplies the timestamp and new family below.
                    newAsset = GetUpdatedAssetInfo(material.ID);
                }
                catch (WebException)
                {
                }

                // Step 5:
                // ------------------------
                // Copy files into user content library
                // ------------------------
                arg.StepForwardProgress(stage_4);
                arg.SetCurrentFraction(stage_5);

                // Files land in RootPath under the family id, and the ready marker gets the
                // server's UpdatedUTC as its write time.
                CopyFamilyFilesToLocal(localDirectory, GetFamilyLocalPath(family.Id), newAsset.UpdatedUTC, arg);

                // Create the new latest family
                var newFamily = this.CreateFamily(newAsset);

                // Categories
                newFamily.CloudCategoryPath = parentCategoryPath;

                arg.StepForwardProgress(stage_6);

                return newFamily;
            }
            catch (WebException)
            {
                // Storage files are removed only when the failure came before the asset record
                // existed. Once the record is created, uploaded storage is left in place. The
                // error is rethrown either way.
                if (newAsset == null)
                {
                    // If it failed before the asset was actually created on CaaS,
                    // then we should clean up the "_files" folder from the storage.
                    DeleteAssetStorageFiles(family.Id.ToString());
                }

                throw;
            }
        }

        private FactoryFileUploadUrlInfo GetConnectorClassFileUploadUrlInfo(string connectorClassPath)
        {
            string connectorClassFileName = Path.GetFileName(connectorClassPath);
            string className = Path.GetFileNameWithoutExtension(connectorClassPath);
            // The connector class id is derived from OwnerId and the bare class name.
            string classId = FactoryServerConstants.GetUserConnectorClassId(OwnerId, className);

            StringBuilder url = new StringBuilder(string.Format(CultureInfo.CurrentCulture, "/API/factory/v3/connectorclasses/{0}/storage/", classId));
            url.Append("uploadurls");

            FactoryFileUploadUrlsRequestInfo requestInfo = new FactoryFileUploadUrlsRequestInfo();
            requestInfo.FactoryFileInfos = new List<FactoryFileInfo>();
            requestInfo.FactoryFileInfos.Add(new FactoryFileInfo
            {
                FileName = connectorClassFileName,
                CRC = CrcUtil.CalcCrc(connectorClassPath)
            });

            using (new OperationTimer("GetConnectorClassFileUploadUrlInfo"))
            {
                // This is the same upload-URL request as for assets, but for a single file
                // addressed under the connector class.
                return FactoryServerRequests.SendRequest<FactoryFileUploadUrlsRequestInfo, FactoryFileUploadUrlInfo>(url.ToString(), "POST", requestInfo);
            }
        }

        private void EnsureConnectorClassPublished(string connectorClassPath)
        {
            string className = Path.GetFileNameWithoutExtension(connectorClassPath);

            ConnectorClassInfo connectorClass = AssetDataService.FindConnectorClass(className);

            // Only a valid, non-system class is uploaded and registered. This runs on every
            // publish and republish that names a connector class, re-uploading it each time.
            if (connectorClass.IsValid && !connectorClass.IsSystem)
            {
                FactoryFileUploadUrlInfo urlInfo = this.GetConnectorClassFileUploadUrlInfo(connectorClassPath);
                // The file is uploaded sequentially with no progress reporting. The single
                // result's name, path, size and CRC are registered under the owner and class name.
                var content = this.UploadFilesByUrlInfo(urlInfo, new List<string>() { connectorClassPath }, null, false)[0];

                var publishedConnectorClass = new ConnectorClass
                {
                    Name = content.Name,
                    AbsolutePath = content.AbsolutePath,
                    Size = content.Size,
                    CRC = content.CRC
                };

                FactoryServerRequests.PublishConnectorClass(this.OwnerId, className, publishedConnectorClass);
            }
        }

        #endregion

        #region RerePublishFamily

        /// <summary>
        /// Re Publish an existing family to server
        /// </summary>
        /// <param name="family">The family to republish.</param>
        /// <param name="localDirectory">The local directory holding the family files.</param>
        /// <param name="options">Publishing options.</param>
        /// <param name="arg">Progress reporting.</param>
        /// <returns>false if the family is not a cloud family; otherwise true.</returns>
        public override bool RepublishFamily(Family family, string localDirectory, PublishOptions options, Web.Storage.IO.PublishProcessArg arg)
        {
            // Six shares summing to 1.0. For example, with a total of 0.5, stage_0 is 0.225 and
            // each of the last three is 0.05.
            double total = arg.GetCurrentFraction();
            double stage_0 = 0.45 * total;
            double stage_1 = 0.05 * total;
            double stage_2 = 0.2 * total;
            double stage_3 = 0.1 * total;
            double stage_4 = 0.1 * total;
            double stage_5 = 0.1 * total;

            CloudFamily cloudFamily = family as CloudFamily;
            if (cloudFamily == null)
            {
                // Only cloud families can be republished; anything else returns false with nothing
                // sent.
                return false;
            }

            // The version is taken from the new files when they yield a family; otherwise the old
            // version is sent again.
            Family updatedFamily = FamilySerializer.CreateFromDirectory(localDirectory);
            if (updatedFamily != null)
            {
                cloudFamily.Version = updatedFamily.Version;
            }

            // save the new server material info if published successfully
            AssetFullInfo newAsset = null;

            try
            {
                // Step 1:
                // ------------------------
                // Upload files to Nitrogen file server
                // ------------------------
                arg.SetCurrentFraction(stage_0);

                IEnumerable<string> files = Directory.GetFiles(localDirectory, "*.*", SearchOption.AllDirectories)
                        .Where(filepath => !Path.GetExtension(filepath).Equals(_lckFileExt, StringComparison.OrdinalIgnoreCase));

                FactoryFileUploadUrlInfo urlInfo = this.GetAssetFileUploadUrlInfo(family.Id.ToString(), files);
                IList<AssetRepresentationContentPiece> nitrogenFiles = this.UploadFilesByUrlInfo(urlInfo, files.ToList(), arg, true);

                // Handle the optional connector class file.
                if (!String.IsNullOrEmpty(options.ConnectorClassPath))
                {
                    EnsureConnectorClassPublished(options.ConnectorClassPath);
                }

                // Step 2:
                // ------------------------
                // Update server material on server
                // ------------------------
                arg.StepForwardProgress(stage_1);

                // PUT replaces the existing asset, addressed by the family id, and keeps it in the
                // family's current collection.
                AssetFullInfo material = this.PublishAssetToServer(cloudFamily, cloudFamily.CollectionId, options, nitrogenFiles, "PUT");
                newAsset = material;

                // Step 3:
                // ------------------------
                // Update latest information of asset
                // ------------------------
                arg.StepForwardProgress(stage_2);

                try
                {
                    // Get updated version info
                    newAsset = GetUpdatedAssetInfo(material.ID);
                }
                catch (WebException)
                {

                }

                // Step 4:
                // ------------------------
                // Copy files into user content library
                // ------------------------
                arg.StepForwardProgress(stage_3);
                arg.SetCurrentFraction(stage_4);

                // Files are copied over the family's existing folder, and the ready marker is
                // restamped with the server's UpdatedUTC.
                CopyFamilyFilesToLocal(localDirectory, cloudFamily.DirectoryPath, newAsset.UpdatedUTC, arg);

                // Update Family object fields depend on the LatestAsset info
                SetFamilyFieldsFromAsset(cloudFamily, newAsset);

                arg.StepForwardProgress(stage_5);
            }
            catch (WebException)
            {
                // WebException propagates unchanged; unlike PublishFamily, uploaded storage is not
                // removed here on failure.
                throw;
            }

            return true;
        }

        #endregion

        #region Common

        private static void CopyFamilyFilesToLocal(string localDirectory, string targetDirectory, DateTime readyFileTime, Web.Storage.IO.PublishProcessArg arg)
        {
            // The copy comes first and the marker last. For a first publish, a folder whose copy
            // did not finish therefore has no marker and is skipped by BuildFamilyFromLocal.
            FileUtil.CopyDirectory(localDirectory, targetDirectory, true);

            string readyFilePath = Path.Combine(targetDirectory, ServerFamily.CLOUD_READY_FILE);
            // The stream from File.Create is disposed at once, leaving an empty file with its
            // handle closed before its time is set.
            using (File.Create(readyFilePath)) { };

            // Apply the date of the family in CaaS, in a way that sometimes the local family 
            // and the cloud are the same
            File.SetLastWriteTime(readyFilePath, readyFileTime);

            arg.StepForwardProgress();
        }

        #endregion

        /// <summary>
        /// Static, so progress messages from parallel uploads are serialized across every adapter
        /// instance, not just one.
        /// </summary>
        private static object _uploadLock = new object();
    }
}
