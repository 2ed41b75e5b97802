using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Core.Misc;
using System.Collections;
using WelmeRen.Web.Storage.Log;
using ConsumerHelpers.Storage.Response.XML;
using File = ConsumerHelpers.Storage.Response.XML.File;

namespace WelmeRen.Web.Storage.CaaS
{
    /// <summary>
    /// Wraps an OpenAuthIO client with the folder layout used for asset publishing, and pairs every
    /// add, update or delete with calls on an IStorageChangeRecorder. Those calls let an
    /// interrupted run skip work already done and let the recorder undo work that did not finish.
    /// Root folder ids are cached on first lookup, so a removed root folder is not noticed until a
    /// new instance is made.
    /// </summary>
    public sealed class NitrogenIO
    {
        internal NitrogenIO(StorageEnums.NitrogenEnvironment environment, string serviceId)
        {
            _io = new OpenAuthIO(environment, null, serviceId);
        }

        /// <summary>
        /// Shared by all instances because it is static. It guards the result list and the progress
        /// messages while files upload in parallel.
        /// </summary>
        private static object uploadLock = new object();

        /// <summary>
        /// Props nitrogen user root folder name.
        /// </summary>
        public string UserAssetsRootFolder => UserAssetsRootFolderName;

        /// <summary>
        /// Uploads the provided file to the specified family. If provided identifier
        /// for the family is inexistent, it creates <see cref="UserAssetsRootFolderName"/> folder under root folder.
        /// Then it creates the family folder where the files would be uploaded.
        /// </summary>
        /// <param name="localFolder">Local folder to upload from.</param>
        /// <param name="userId">String representing unique storage user id.</param>
        /// <param name="familyId">The unique family identifier under user's asset folder.</param>
        /// <param name="familyName">String representing family name.</param>
        /// <param name="processArgs">Process argument used to report progress and record storage changes.
        /// This can be null, in which case no progress is reported.</param>
        /// <param name="isParallel">If is parallel, true; else false.</param>
        /// <returns>Sequence of <see cref="UploadedFile"/> objects.</returns>
        public IList<UploadedFile> UploadFamilyFiles(string localFolder, string userId, Guid familyId, string familyName,
            PublishProcessArg processArgs, bool isParallel = false)
        {
            // Create user root folder.
            ResourceId userRootFolderId = this.CreateUserRootFolder(userId);
            // PublishInfo is called on processArgs without a null check here, unlike the ?. used
            // on the next line. Its handling of a null argument is therefore left to that method.
            processArgs.PublishInfo("Created user root folder, id = {0}", (string)userRootFolderId);

            IStorageChangeRecorder storageChangeRecorder = processArgs?.StorageChangeRecorder;
            // The family folder is named by the Guid's default "D" string, and GetFamilyFolderId
            // looks it up by that same string. Changing the format here would orphan every family
            // folder that already exists.
            ResourceId familyFolderId = this.CreateFolder(userRootFolderId, familyId.ToString(), storageChangeRecorder);
            processArgs.PublishInfo("Created family folder, id = {0}", (string) familyFolderId);

            // Separate the fraction progress into two part.
            double total = processArgs?.CurrentFraction ?? 1.0;
            // The share of progress given to this call is split 80/20 between payload files and
            // label files. For example, a share of 0.5 gives 0.4 to the payload and 0.1 to the
            // labels.
            double payloadFraction = 0.80 * total;
            double labelFraction = 0.20 * total;

            List<UploadedFile> uploadedFiles = new List<UploadedFile>();

            // Upload payload files.
            if (processArgs != null)
            {
                // CurrentFraction is overwritten before each phase, so each phase spreads exactly
                // its own share across its own file count.
                processArgs.CurrentFraction = payloadFraction;
            }

            var payloadFiles = this.UploadPayloadFiles(localFolder, familyName, familyFolderId, processArgs, isParallel);
            uploadedFiles.AddRange(payloadFiles);

            // Upload label files.
            if (processArgs != null)
            {
                processArgs.CurrentFraction = labelFraction;
            }

            var labelFiles = this.UploadLabelFiles(localFolder, familyName, familyFolderId, processArgs);
            uploadedFiles.AddRange(labelFiles);

            processArgs.PublishInfo("Finished");

            return uploadedFiles;
        }

        public IEnumerable<UploadedFile> UploadSystemFamilyFiles(string localFolder, PublishProcessArg processArgs)
        {
            // Parse directory name
            string[] serverFolders = GetServerDirectories(localFolder);

            // Every path segment but the last becomes a category folder under the system assets
            // root. The last segment becomes the folder that holds the uploaded files.
            ResourceId systemFolderParentId = this.CreateSystemCategoryFolder(
                                           serverFolders.Take(serverFolders.Length - 1));

            var allFiles = Directory.GetFiles(localFolder, "*.*", SearchOption.AllDirectories);
            // Lock files anywhere in the tree are excluded from the upload, but they still count
            // toward the file total used for progress steps.
            var allLockFiles = Directory.GetFiles(localFolder, _lckFilePattern, SearchOption.AllDirectories);
            var uploadResult = this.UploadFolder(localFolder, serverFolders.Last(), systemFolderParentId,
                allFiles.Length, allLockFiles, processArgs);
            // Item1 is the created folder id. It is ResourceId.Null when the local folder is
            // empty.
            return uploadResult.Item2;
        }

        /// <summary>
        /// Returns the path from the "\Assets\" segment on, split into folder names; "Assets"
        /// itself is the first element. IndexOf returns -1 when the segment is absent, and
        /// Substring then throws.
        /// </summary>
        private static string[] GetServerDirectories(string localFolder)
        {
            int assetIndex = localFolder.IndexOf(@"\Assets\", StringComparison.OrdinalIgnoreCase);
            string strippedPath = localFolder.Substring(assetIndex).TrimStart('\\');
            // Parse directory name
            return strippedPath.Split(Path.DirectorySeparatorChar);

        }

        public void DeleteFamilyFiles(string userId, Guid familyId, PublishProcessArg processArgs)
        {
            var familyFolderId = GetFamilyFolderId(userId, familyId);
            // A missing user or family folder means there is nothing to delete, so the call does
            // nothing.
            if (familyFolderId.IsNull)
            {
                return;
            }

            IStorageChangeRecorder storageChangeRecorder = processArgs?.StorageChangeRecorder;
            DeleteFolder(familyFolderId, storageChangeRecorder);
        }

        public void DeleteSystemFamilyFiles(string familyName, string categoryPath, PublishProcessArg processArgs)
        {
            // A category without a folder has no family folder to delete.
            var folderId = GetSystemCategoryFolderId(categoryPath);
            if (folderId.IsNull)
            {
                return;
            }

            // Delete the family folder
            var familyFolderId = GetFolderId(folderId, familyName);
            if (familyFolderId.IsNull)
            {
                return;
            }

            IStorageChangeRecorder storageChangeRecorder = processArgs?.StorageChangeRecorder;
            DeleteFolder(familyFolderId, storageChangeRecorder);
        }

        /// <summary>
        /// Uploads payload files along with their subdirectories for the specified
        /// family folder.
        /// </summary>
        /// <param name="localFolder">Folder which contains files to upload.</param>
        /// <param name="familyName">String representing family name.</param>
        /// <param name="familyFolderId">Identifier of the family folder where files will be uploaded.</param>
        /// <param name="processArg">Process argument used to report progress and record storage changes.
        /// This can be null, in which case no progress is reported.</param>
        /// <param name="isParallel">If is parallel, true; else false.</param>
        /// <returns>IEnumerable of <see cref="UploadedFile"/> objects.</returns>
        /// <remarks>
        /// Payload files are uploaded into a time-stamped subfolder of the family folder.
        /// Label files are not uploaded and will be filtered out.
        /// </remarks>
        public IEnumerable<UploadedFile> UploadPayloadFiles(string localFolder, string familyName,
            ResourceId familyFolderId, PublishProcessArg processArg, bool isParallel = false)
        {
            // The UTC time to the second names the payload folder. Two uploads to one family
            // within the same second share one folder, because CreateFolder returns the existing
            // folder.
            DateTime now = DateTime.Now.ToUniversalTime();
            // The pattern "yyyyMMdd-HHmmss" gives names such as 20240131-154502, which
            // GetNewestPayloadFolder parses back to pick the latest one.
            string folderName = now.ToString(_payloadFolderNamePattern);

            // Get total uploading files.
            var allFiles = Directory.GetFiles(localFolder, "*.*", SearchOption.AllDirectories);
            // The count includes label and lock files, which are skipped later but still take a
            // progress step each. Progress therefore always sums to the full share.
            int total = allFiles.Count();

            processArg.PublishInfo("UploadPayloadFiles: # files = {0}", total);
            // Label files sit at the top of the family folder rather than in the time-stamped
            // folder, so they are kept out of the payload.
            List<string> filesToFilterOut = new List<string>(GetFamilyLabelFiles(localFolder, familyName));
            var lockFiles = Directory.GetFiles(localFolder, _lckFilePattern, SearchOption.AllDirectories);
            // Directory.GetFiles returns an empty array rather than null, so this check never
            // changes the outcome.
            if (lockFiles != null) filesToFilterOut.AddRange(lockFiles);

            var uploadResult = this.UploadFolder(localFolder, folderName, familyFolderId, total, filesToFilterOut, processArg, isParallel);

            return uploadResult.Item2;
        }

        public IEnumerable<UploadedFile> UploadLabelFiles(string localFolder, string familyName, ResourceId familyFolderId, PublishProcessArg processArg)
        {
            // Get label files.
            var labelFiles = GetFamilyLabelFiles(localFolder, familyName);
            int total = labelFiles.Count();
            // Returning early avoids fetching a change recorder and avoids a progress step of 1/0.
            if (total == 0)
            {
                return Enumerable.Empty<UploadedFile>();
            }

            processArg.PublishInfo("UploadLabelFiles: # files = {0}", total);
            List<UploadedFile> uploadedFiles = new List<UploadedFile>();

            // Upload important labels.
            IStorageChangeRecorder storageChangeRecorder = processArg.GetStorageChangeRecorder();
            foreach (var file in labelFiles)
            {
                processArg.PublishInfo("UploadLabelFiles: Uploading file {0}", file);
                var nitrogenFile = this.UploadFile(file, familyFolderId, storageChangeRecorder);
                uploadedFiles.Add(new UploadedFile(new FileInfo(file), nitrogenFile));
                NotifyUploadProgress(total, processArg);
            }

            return uploadedFiles;
        }

        public IEnumerable<File> UpdateLabelFiles(string localFolder, string familyName, ResourceId familyFolderId, PublishProcessArg processArg)
        {
            // Get label files.
            var labelFiles = GetFamilyLabelFiles(localFolder, familyName);
            int total = labelFiles.Count();
            if (total == 0)
            {
                return Enumerable.Empty<File>();
            }

            // Only labels that already exist on the server are updated. A local label with no
            // server match is not uploaded, but it still takes a progress step.
            var serverLabelFiles = GetFamilyLabelNitrogenFiles(familyFolderId, familyName);
            List<File> uploadedFiles = new List<File>();

            IStorageChangeRecorder storageChangeRecorder = processArg.GetStorageChangeRecorder();
            // Upload important labels.
            foreach (var file in labelFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                File fileItem = serverLabelFiles.FirstOrDefault(it =>
                {
                    return it.name.Equals(fileInfo.Name, StringComparison.OrdinalIgnoreCase);
                });

                if (fileItem != null)
                {
                    var updatedFile = this.UpdateFile(file, familyFolderId, new ResourceId(fileItem.id), storageChangeRecorder);
                    // UpdateFile returns null when the content CRC is unchanged. The existing
                    // server entry is then reported, so every matched label appears in the result.
                    if (updatedFile == null)
                    {
                        uploadedFiles.Add(fileItem);
                    }
                    else
                    {
                        uploadedFiles.Add(updatedFile);
                    }
                }

                NotifyUploadProgress(total, processArg);
            }

            return uploadedFiles;
        }

        /// <summary>
        /// Obtains and returns the identifier for the specified family folder under user root folder.
        /// If the identifier is null, i.e. <see cref="ResourceId.Null"/>, then 
        /// the family folder has not been created in the Nitrogen storage yet. 
        /// </summary>
        public ResourceId GetFamilyFolderId(string userId, Guid familyId)
        {
            ResourceId userRootFolderId = this.GetUserAssetsRootFolderId();
            // Names match case-insensitively, so user ids that differ only in case resolve to one
            // folder.
            var folders = _io.List(userRootFolderId, ListType.Folder).Cast<Folder>();
            Folder userFolder = folders.FirstOrDefault(nf => nf.name.Equals(userId, StringComparison.OrdinalIgnoreCase));
            if (userFolder == null)
            {
                return ResourceId.Null;
            }

            return GetFamilyFolderId(new ResourceId(userFolder.id), familyId);
        }

        /// <summary>
        /// Obtains and returns the identifier for the latest time-stamped payload folder under
        /// the specified family folder. If the identifier is null, i.e. <see cref="ResourceId.Null"/>,
        /// then no payload has been uploaded yet.
        /// </summary>
        public ResourceId GetPayloadFolderId(string userId, Guid familyId)
        {
            Folder latestFolder = this.GetPayloadFolder(userId, familyId);
            if (latestFolder != null)
            {
                return new ResourceId(latestFolder.id);
            }

            return ResourceId.Null;
        }

        /// <summary>
        /// Obtains and returns the latest time-stamped payload folder under the specified family folder.
        /// </summary>
        public Folder GetPayloadFolder(string userId, Guid familyId)
        {
            ResourceId familyFolderId = this.GetFamilyFolderId(userId, familyId);
            // A missing family folder has no payload. ResourceId.Null would list the storage root.
            if (familyFolderId.IsNull)
            {
                return null;
            }

            var payloadFolders = GetPayloadFolders(familyFolderId);
            return GetNewestPayloadFolder(payloadFolders);
        }

        /// <summary>
        /// Downloads files
        /// </summary>
        public bool DownloadFolder(ResourceId folderId, string serverFolderPath, string localFolder)
        {
            return _io.DownloadFolder(folderId, serverFolderPath, localFolder);
        }

        /// <summary>
        /// Deletes previous payload files under the specified family folder, except for the newest payload folder.
        /// </summary>
        public void DeleteOldPayloadFiles(ResourceId familyFolderId,
            PublishProcessArg processArgs)
        {
            var payloadFolders = GetPayloadFolders(familyFolderId);
            // With zero or one payload folder there is nothing older to delete.
            if (payloadFolders.Count() <= 1)
            {
                return;
            }

            var latestFolder = GetNewestPayloadFolder(payloadFolders);
            // Every folder except the newest is deleted, so progress steps over count-1 items.
            int total = payloadFolders.Count() - 1;

            IStorageChangeRecorder storageChangeRecorder = processArgs?.StorageChangeRecorder;
            foreach (var folder in payloadFolders)
            {
                // A reference comparison works because the newest folder is an element of the same
                // sequence. GetPayloadFolders returns a LINQ Cast over the listing, so each
                // Count() and each enumeration may list the server again. If that happens, the
                // objects differ and the newest folder would also be deleted.
                if (ReferenceEquals(folder, latestFolder))
                {
                    continue;
                }

                DeleteFolder(new ResourceId(folder.id), storageChangeRecorder);
                NotifyUploadProgress(total, processArgs);
            }
        }

        /// <summary>
        /// Returns the folder whose name parses to the latest time, or null when the sequence is
        /// null or empty. Any folder name that does not match the pattern makes ParseExact throw.
        /// </summary>
        private Folder GetNewestPayloadFolder(IEnumerable<Folder> payloadFolders)
        {
            if (payloadFolders == null)
            {
                return null;
            }

            Folder domimantFolder = null;
            foreach (var folder in payloadFolders)
            {
                if (domimantFolder == null)
                {
                    domimantFolder = folder;
                }
                else
                {
                    // The first folder is stored without parsing, so a single malformed name can
                    // go unnoticed until it is compared with another.
                    DateTime dominantTime = DateTime.ParseExact(domimantFolder.name, _payloadFolderNamePattern, System.Globalization.CultureInfo.CurrentCulture);
                    DateTime currentTime = DateTime.ParseExact(folder.name, _payloadFolderNamePattern, System.Globalization.CultureInfo.CurrentCulture);
                    if (currentTime > dominantTime)
                    {
                        domimantFolder = folder;
                    }
                }
            }

            return domimantFolder;
        }

        public IEnumerable<UploadedFile> UpdateSystemFamily(string localFolder)
        {
            // Parse the directory and create parent folder, if not already created
            string[] serverFolders = GetServerDirectories(localFolder);
            ResourceId userRootFolderId = this.CreateSystemCategoryFolder(
                serverFolders.Take(serverFolders.Length - 1));

            // A null recorder is passed through to CreateFolder and UpdateFolder. The recorder
            // helpers (UploadAssetLogUtils) take null as "nothing is recorded".
            ResourceId currentFolderId = this.CreateFolder(userRootFolderId, serverFolders.Last(),
                    null);
            // A total of 0 makes NotifyUploadProgress divide by zero. In double arithmetic that
            // gives infinity rather than an exception.
            return UpdateFolder(new DirectoryInfo(localFolder), currentFolderId,
                0, null);
        }

        /// <summary>
        /// Synchronizes files in the specified folder with the specified Nitrogen folder.
        /// </summary>
        /// <param name="localDirectory">A local directory contains files to be uploaded.</param>
        /// <param name="folderId">Nitrogen folder of family assets.</param>
        /// <param name="total">Total number of files to upload.</param>
        /// <param name="arg">Process argument used to report progress and record storage changes.
        /// This can be null, in which case no progress is reported.</param>
        /// <returns>A list of <see cref="UploadedFile"/>.</returns>
        public IEnumerable<UploadedFile> UpdateFolder(DirectoryInfo localDirectory,
            ResourceId folderId, int total, PublishProcessArg arg)
        {
            // Get Files to Delete, Add, and Update
            FileSyncStatus fileSyncStatus = this.GetFileSyncStatus(localDirectory, folderId);
            IStorageChangeRecorder storageChangeRecorder = arg.GetStorageChangeRecorder();

            // First delete the files
            foreach (var serverFile in fileSyncStatus.filesToDelete)
            {
                this.DeleteFile(folderId, new ResourceId(serverFile.id), storageChangeRecorder);
            }

            List<UploadedFile> uploadedFiles = new List<UploadedFile>();

            // Then update the version
            foreach (var filesTuple in fileSyncStatus.filesToUpdate)
            {
                FileInfo localFile = filesTuple.Item1;
                File serverFile = filesTuple.Item2;
                var updatedFile = this.UpdateFile(localFile.FullName, folderId,
                    new ResourceId(serverFile.id), storageChangeRecorder);
                uploadedFiles.Add(new UploadedFile(localFile, updatedFile ?? serverFile));
                NotifyUploadProgress(total, arg);
            }

            // Add new files
            foreach (var localFile in fileSyncStatus.filesToAdd)
            {
                // Lock files are never uploaded, but they still take a progress step.
                if (!IsLockFile(localFile))
                {
                    var serverFile = this.UploadFile(localFile.FullName, folderId, storageChangeRecorder);
                    uploadedFiles.Add(new UploadedFile(localFile, serverFile));
                }

                NotifyUploadProgress(total, arg);
            }

            // Delete Folders
            foreach (var removedFolder in fileSyncStatus.foldersToDelete)
            {
                this.DeleteFolder(new ResourceId(removedFolder.id), storageChangeRecorder);
            }

            // Update existing folders
            foreach (var foldersTuple in fileSyncStatus.foldersToUpdate)
            {
                DirectoryInfo localSubfolder = foldersTuple.Item1;
                Folder serverFolder = foldersTuple.Item2;
                // Folders present on both sides are synchronised by recursion with the same total.
                var updatedSubfiles = this.UpdateFolder(localSubfolder, new ResourceId(serverFolder.id),
                    total, arg);
                uploadedFiles.AddRange(updatedSubfiles);
            }

            // Add new folders.
            foreach (var localFolder in fileSyncStatus.foldersToAdd)
            {
                // Lock files are collected from the whole current tree, not only from the new
                // subfolder. That is a superset, so filtering by full path still works.
                FileInfo[] allFilesToFilterOut = localDirectory.GetFiles(_lckFilePattern, SearchOption.AllDirectories);
                // A new folder is uploaded in full, always sequentially.
                var uploadResult = this.UploadFolder(localFolder.FullName, localFolder.Name, folderId,
                    total, allFilesToFilterOut.Select((FileInfo fi) => { return fi.FullName; }), arg, false);
                uploadedFiles.AddRange(uploadResult.Item2);
            }

            return uploadedFiles;
        }

        /// <summary>
        /// Creates newFolderName under the parent and uploads files, then subfolders, depth first.
        /// An empty local folder creates nothing and returns ResourceId.Null. Empty subfolders are
        /// therefore never created on the server.
        /// </summary>
        private Tuple<ResourceId, IEnumerable<UploadedFile>> UploadFolder(string localFolder, string newFolderName,
            ResourceId parentFolderId, int total, IEnumerable<string> filterOutFiles, PublishProcessArg arg, bool isParallel = false)
        {
            DirectoryInfo localDirectory = new DirectoryInfo(localFolder);
            FileInfo[] localFiles = localDirectory.GetFiles();
            DirectoryInfo[] subDirectories = localDirectory.GetDirectories();

            if (localFiles.Length == 0 && subDirectories.Length == 0)
            {
                return Tuple.Create(ResourceId.Null, Enumerable.Empty<UploadedFile>());
            }

            IStorageChangeRecorder storageChangeRecorder = arg.GetStorageChangeRecorder();
            ResourceId folderId = this.CreateFolder(parentFolderId, newFolderName, storageChangeRecorder);
            arg.PublishInfo("UploadFolder: folder Id = {0}", (string)folderId);

            List<UploadedFile> uploadedFiles = new List<UploadedFile>();
            if (isParallel)
            {
                // Up to 8 files in one folder upload at once. Subfolders are still processed one
                // after another, each with its own parallel pass.
                ParallelOptions po = new ParallelOptions
                {
                    MaxDegreeOfParallelism = 8
                };
                Parallel.ForEach(localFiles, po, (file) => {
                    UploadFile(filterOutFiles, file, uploadedFiles, folderId, total, arg, true);
                });
            }
            else
            {
                localFiles.ToList().ForEach((file) => {
                    UploadFile(filterOutFiles, file, uploadedFiles, folderId, total, arg);
                });
            }

            foreach (var subdir in subDirectories)
            {
                var uploadResult = this.UploadFolder(subdir.FullName, subdir.Name, folderId, total, filterOutFiles, arg, isParallel);
                uploadedFiles.AddRange(uploadResult.Item2);
            }

            return Tuple.Create(folderId, uploadedFiles.AsEnumerable());
        }

        /// <summary>
        /// Skips any file whose path equals an excluded path, but always steps progress once, so
        /// the steps match the total count.
        /// </summary>
        private void UploadFile(IEnumerable<string> filterOutFiles, FileInfo file, List<UploadedFile> uploadedFiles, ResourceId folderId, int total, PublishProcessArg arg, bool isParallel= false)
        {
            IStorageChangeRecorder storageChangeRecorder = arg.GetStorageChangeRecorder();

            if (!filterOutFiles.Any(it => PathUtilities.PathsAreEqual(it, file.FullName)))
            {
                string message = $"UploadFolder: Uploading file {file.Name}";
                if (isParallel)
                {
                    lock (uploadLock)
                    {
                        arg.PublishInfo(message);
                    }
                }
                else
                {
                    arg.PublishInfo(message);
                }  

                File result = this.UploadFile(file.FullName, folderId, storageChangeRecorder);
                // The lock is always taken, even when running sequentially, because List<T> is not
                // thread-safe during parallel uploads.
                lock (uploadLock)
                {
                    uploadedFiles.Add(new UploadedFile(file, result));
                }
            }

            // Progress is stepped outside the lock, so during parallel runs StepForwardProgress is
            // entered from several threads.
            NotifyUploadProgress(total, arg);
        }

        /// <summary>
        /// Compares the files and subfolders in the specified directory with those in 
        /// the given Nitrogen folder.
        /// </summary>
        /// <param name="localDirectory">Local folder.</param>
        /// <param name="serverFolderId">Nitrogen folder.</param>
        /// <returns>List of resources that need adding, updating, and deleting.</returns>
        private FileSyncStatus GetFileSyncStatus(DirectoryInfo localDirectory, ResourceId serverFolderId)
        {
            FileSyncStatus result = new FileSyncStatus();

            FileInfo[] files = localDirectory.GetFiles();
            DirectoryInfo[] directories = localDirectory.GetDirectories();

            var storedItems = _io.List(serverFolderId, ListType.Both);
            var serverFiles = storedItems.OfType<File>();
            var serverFolders = storedItems.OfType<Folder>();

            result.filesToDelete = serverFiles.Where(serverFile => !files.Any(f => f.Name.Equals(serverFile.name, StringComparison.OrdinalIgnoreCase)));
            result.filesToAdd = files.Where(localFile => !serverFiles.Any(f => f.name.Equals(localFile.Name, StringComparison.OrdinalIgnoreCase)));
            result.filesToUpdate = (serverFiles.Except(result.filesToDelete))
                .Select(serverFile =>
                {
                    // Every file found in the item just known to remain on the server by previous
                    // transformation will be found in the fileSystemEntries, unless the directory
                    // or file had been modified outside and in meantime before the call to this
                    // method.
                    FileInfo localFile = files.Single(f => f.Name.Equals(serverFile.name, StringComparison.OrdinalIgnoreCase));
                    return Tuple.Create(localFile, serverFile);
                });

            // Find resources to delete
            result.foldersToDelete = serverFolders.Where(nf => !directories.Any(dir => dir.Name.Equals(nf.name, StringComparison.OrdinalIgnoreCase)));

            // Find resources to add
            result.foldersToAdd = directories.Where(dir => !serverFolders.Any(f => f.name.Equals(dir.Name, StringComparison.OrdinalIgnoreCase)));

            // Find resources to update
            result.foldersToUpdate = (serverFolders.Except(result.foldersToDelete))
                .Select(serverFolder =>
                {
                    // Single throws if two local folders differ only in case, because both match
                    // the one server name.
                    DirectoryInfo localSubfolder = directories.Single(dir => dir.Name.Equals(serverFolder.name, StringComparison.OrdinalIgnoreCase));
                    return Tuple.Create(localSubfolder, serverFolder);
                });

            return result;
        }

        /// <summary>
        /// Creates a user root folder if the specified user root folder doesn't exist yet.
        /// </summary>
        /// <param name="userId">Storage user id.</param>
        public ResourceId CreateUserRootFolder(string userId)
        {
            ResourceId userRootFolderId = this.GetUserAssetsRootFolderId();
            return this.CreateFolder(userRootFolderId, userId, null);
        }

        /// <summary>
        /// Gets the identifier for user connector classes folder. The folder and parents were
        /// created if not done so yet. 
        /// </summary>
        /// <param name="userId">Storage user id.</param>
        public ResourceId GetUserConnectorClassesFolderId(string userId)
        {
            ResourceId userRootFolderId = this.CreateUserRootFolder(userId);
            return this.CreateFolder(userRootFolderId, ConnectorClassesFolderName, null);
        }

        public ResourceId CreateSystemCategoryFolder(IEnumerable<string> categoryPath)
        {
            // Each segment is created under the system assets root itself.
            // GetSystemCategoryFolderId instead walks from the "Assets" folder under that root.
            ResourceId currentFolderId = this.GetSystemAssetsRootFolderId();
            foreach (var folderName in categoryPath)
            {
                currentFolderId = this.CreateFolder(currentFolderId, folderName, null);
            }
            return currentFolderId;
        }

        public ResourceId GetFolderId(ResourceId parentFolderId, string folderName)
        {
            var folders = _io.List(parentFolderId, ListType.Folder).Cast<Folder>();
            StoredItem folder = folders.FirstOrDefault(it => it.name.Equals(folderName, StringComparison.OrdinalIgnoreCase));
            if (folder == null)
            {
                return ResourceId.Null;
            }
            
            return new ResourceId(folder.id);
        }

        /// <summary>
        /// Idempotent: an existing folder with the name, compared case-insensitively, is returned
        /// without recording anything. Only a real creation is bracketed by before/after or abort
        /// calls on the recorder.
        /// </summary>
        public ResourceId CreateFolder(ResourceId parentFolderId, string folderName, IStorageChangeRecorder storageChangeRecorder)
        {
            ResourceId folderId = GetFolderId(parentFolderId, folderName);
            if (!folderId.IsNull)
            {
                return folderId;
            }

            StoredItem newFolder = null;
            try
            {
                // Upload the variance.
                storageChangeRecorder.OnBeforeAddFolder(folderName, parentFolderId);

                // Add folder in Nitrogen.
                folderId = _io.NewFolder(parentFolderId, folderName, ref newFolder);
                // A null id from the server counts as a failed add, so the recorder can drop its
                // pending entry instead of expecting a folder.
                if (!folderId.IsNull)
                {
                    storageChangeRecorder.OnAfterAddFolder(folderName, parentFolderId, folderId);
                }
                else
                {
                    storageChangeRecorder.OnAbortAddFolder(folderName, parentFolderId);
                }
                return folderId;
            }
            catch
            {
                storageChangeRecorder.OnAbortAddFolder(folderName, parentFolderId);
                throw;
            }
        }

        private void DeleteFolder(ResourceId folderId, IStorageChangeRecorder storageChangeRecorder)
        {
            // A folder that the recorder marks as deleted in an earlier, interrupted run is
            // skipped, so a resumed run does not delete it twice.
            if (storageChangeRecorder.IsFolderDeletedLastTime(folderId))
            {
                // Skip deleted folder
                return;
            }

            try
            {
                // Upload the variance.
                storageChangeRecorder.OnBeforeDeleteFolder(folderId);

                // Delete folder in Nitrogen.
                _io.DeleteFolder(folderId);
                storageChangeRecorder.OnAfterDeleteFolder(folderId);
            }
            catch
            {
                storageChangeRecorder.OnAbortDeleteFolder(folderId);
                throw;
            }
        }

        /// <summary>
        /// Uploads the file into the specified Nitrogen folder for the given subfamily and returns the
        /// information about the newly uploaded file. If the file already exists on server,
        /// it will be overwritten. 
        /// </summary>
        public File UploadFile(string filePath, ResourceId folderId, IStorageChangeRecorder storageChangeRecorder)
        {
            File uploadedFile = null;
            // On a resumed run the file is not sent again. The server entry with the same name is
            // looked up instead, and a missing entry means the record and the server disagree, so
            // the call throws.
            if (storageChangeRecorder.IsFileUploadedLastTime(filePath))
            {
                // Skip previously uploaded file
                var allEntries = _io.List(folderId, ListType.File);
                uploadedFile = allEntries.FirstOrDefault(it => it.name.Equals(Path.GetFileName(filePath), StringComparison.OrdinalIgnoreCase)) as File;
                if (uploadedFile == null)
                {
                    string message = $"Storage record indicate that {filePath} has been uploaded, but it doesn't exist on server.";
                    throw new InvalidOperationException(message);
                }
            }
            else
            {
                try
                {
                    // Upload local file variance info
                    storageChangeRecorder.OnBeforeUploadFile(filePath);

                    // Add file in Nitrogen.
                    uploadedFile = _io.UploadFile(filePath, folderId, true, true);
                    if (uploadedFile != null)
                    {
                        // The folder id is copied through its string form before it is handed to
                        // the recorder.
                        storageChangeRecorder.OnAfterUploadFile(filePath, new ResourceId((string)folderId), new ResourceId(uploadedFile.id));
                    }
                    else
                    {
                        storageChangeRecorder.OnAbortUploadFile(filePath);
                    }
                }
                catch
                {
                    storageChangeRecorder.OnAbortUploadFile(filePath);
                    throw;
                }
            }

            return uploadedFile;
        }

        /// <summary>
        /// Gets the file from the given folder. If no file is found, retruns null.
        /// </summary>
        public File GetFile(ResourceId folderId, ResourceId fileId)
        {
            var files = _io.List(folderId, ListType.File);
            // SingleOrDefault throws if more than one entry has the id.
            return files.SingleOrDefault(v => v.id == fileId.Value) as File;
        }

        public IEnumerable<File> GetFiles(ResourceId folderId)
        {
            return _io.List(folderId, ListType.File).Cast<File>();
        }

        /// <summary>
        /// Uploads new version of the specified file into the given folder. If the server
        /// file already has the same content, null is returned.
        /// </summary>
        public File UpdateFile(string filePath, ResourceId folderId, ResourceId fileId, IStorageChangeRecorder storageChangeRecorder)
        {
            File updatedFile = null;
            // A file updated in an earlier, interrupted run is not sent again. Its current server
            // entry is returned instead. InvalidProgramException is thrown here, where UploadFile
            // throws InvalidOperationException.
            if (storageChangeRecorder.IsFileUpdatedLastTime(filePath, folderId, fileId))
            {
                // Skip previously uploaded file
                var allEntries = _io.List(folderId, ListType.File);
                updatedFile = allEntries.FirstOrDefault(it => it.name.Equals(Path.GetFileName(filePath), StringComparison.OrdinalIgnoreCase)) as File;
                if (updatedFile == null)
                {
                    string message = $"Storage record indicate that {filePath} has been uploaded, but it doesn't exist on server.";
                    throw new InvalidProgramException(message);
                }
            }
            else
            {
                var existingFile = _io.GetFileHeaders(folderId, fileId);
                if (existingFile != null)
                {
                    // Reads the CRC stored in the file's metadata header. When it equals the local
                    // file's CRC, the upload and the recorder calls are both skipped, and null
                    // tells the caller that nothing changed.
                    string crc = existingFile["x-ads-meta-crc"];
                    if (crc != null && crc == CrcUtil.CalcCrc(filePath))
                    {
                        return null;
                    }
                }

                try
                {
                    // Upload the variance.
                    storageChangeRecorder.OnBeforeUpdateFile(filePath, folderId, fileId);

                    // Update file in Nitrogen.
                    updatedFile = _io.UpdateFile(filePath, folderId, fileId, null, null, true);
                    if (updatedFile != null)
                    {
                        storageChangeRecorder.OnAfterUpdateFile(filePath, folderId, fileId);
                    }
                    else
                    {
                        storageChangeRecorder.OnAbortUpdateFile(filePath, folderId, fileId);
                    }
                }
                catch
                {
                    updatedFile = null;
                    storageChangeRecorder.OnAbortUpdateFile(filePath, folderId, fileId);
                    throw;
                }
            }

            return updatedFile;
        }

        public void DeleteFile(ResourceId folderId, ResourceId fileId, IStorageChangeRecorder storageChangeRecorder)
        {
            // A file already deleted in an earlier, interrupted run is skipped.
            if (storageChangeRecorder.IsFileDeletedLastTime(folderId, fileId))
            {
                // Skip deleted file.
                return;
            }

            try
            {
                // Upload the variance.
                storageChangeRecorder.OnBeforeDeleteFile(folderId, fileId);

                _io.DeleteFile(folderId, fileId);
                storageChangeRecorder.OnAfterDeleteFile(folderId, fileId);
            }
            catch
            {
                storageChangeRecorder.OnAbortDeleteFile(folderId, fileId);
                throw;
            }
        }

        private static void NotifyUploadProgress(int total, PublishProcessArg arg)
        {
            // Each call adds 1/total of the current share. For example, with a total of 4 and a
            // share of 0.8, each step is 0.2. A total of 0 gives infinity.
            arg.StepForwardProgress(((1.0 / total) * arg.GetCurrentFraction()));
        }

        private static bool IsLockFile(FileInfo file)
        {
            return file.Extension.Equals(_lckFileExt, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Obtains and returns the identifier for the specified family folder 
        /// under given user root folder. If the identifier is null, i.e. 
        /// <see cref="ResourceId.Null"/>, then the family folder has not been created in the 
        /// Nitrogen storage yet. 
        /// </summary>
        private ResourceId GetFamilyFolderId(ResourceId userRootFolderId, Guid familyId)
        {
            var folders = _io.List(userRootFolderId, ListType.Folder).Cast<Folder>();
            Folder familyFolder = folders.FirstOrDefault(nf => nf.name.Equals(familyId.ToString(), StringComparison.OrdinalIgnoreCase));
            if (familyFolder == null)
            {
                return ResourceId.Null;
            }

            return new ResourceId(familyFolder.id);
        }

        private ResourceId GetUserAssetsRootFolderId()
        {
            // The id is fetched or created once and then reused, and the lazy setup is not
            // synchronised across threads.
            if (m_userAssetsRootFolderId == null)
            {
                m_userAssetsRootFolderId = this.GetOrCreateRootFolder(UserAssetsRootFolderName);
            }

            return m_userAssetsRootFolderId.Value;
        }

        public ResourceId GetSystemAssetsRootFolderId()
        {
            if (m_systemAssetsRootFolderId == null)
            {
                m_systemAssetsRootFolderId = this.GetOrCreateRootFolder(SystemAssetsRootFolderName);
            }

            return m_systemAssetsRootFolderId.Value;
        }

        public ResourceId GetSystemAssetsFolderId()
        {
            if (m_systemAssetsFolderId == null)
            {
                m_systemAssetsFolderId = this.GetOrCreateFolder(GetSystemAssetsRootFolderId(), AssetsFolderName);
            }

            return m_systemAssetsFolderId.Value;
        }

        /// <summary>
        /// Gets the identifier for the connector classes folder under the current system assets root
        /// folder. The folder is created if not done so.
        /// </summary>
        public ResourceId GetSystemAssetsConnectorClassesFolderId()
        {
            ResourceId systemAssetsRootFolderId = this.GetSystemAssetsRootFolderId();
            return this.GetOrCreateFolder(systemAssetsRootFolderId, ConnectorClassesFolderName);
        }

        public ResourceId GetSystemCategoryFolderId(string categoryPath)
        {
            // The category path uses "/" separators, and outer slashes are trimmed. For example,
            // "/A/B/" gives A and B, and "/" gives none, which is the Assets folder itself.
            string[] folderNames = categoryPath.Trim(new char[]{ '/' }).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            ResourceId currentFolderId = this.GetSystemAssetsFolderId();

            foreach (var folderName in folderNames)
            {
                var folderId = GetFolderId(currentFolderId, folderName);
                // A missing segment means the category has no folder, so ResourceId.Null is
                // returned rather than an ancestor's folder.
                if (folderId.IsNull)
                {
                    return folderId;
                }

                currentFolderId = folderId;
            }

            return currentFolderId;
        }

        private ResourceId GetOrCreateRootFolder(string rootFolderName)
        {
            // ResourceId.Null as the parent refers to the storage root.
            return GetOrCreateFolder(ResourceId.Null, rootFolderName);
        }

        private ResourceId GetOrCreateFolder(ResourceId parentFolderId, string folderName)
        {
            ResourceId folderId = GetFolderId(parentFolderId, folderName);
            if (folderId.IsNull)
            {
                return CreateFolder(parentFolderId, folderName, null);
            }

            return folderId;
        }


        private IEnumerable<Folder> GetPayloadFolders(ResourceId familyFolderId)
        {
            return _io.List(familyFolderId, ListType.Folder).Cast<Folder>();
        }

        /// <summary>
        /// Label files are &lt;familyName&gt;.png and &lt;familyName&gt;.dwf, found only at the top
        /// level of the local folder and matched case-insensitively. Each name yields at most one
        /// path.
        /// </summary>
        private static IEnumerable<string> GetFamilyLabelFiles(string localDirectory, string familyName)
        {
            string[] importantFileNames = new string[]
            {
                GetFamilyThumbnailFileName(familyName),
                GetFamilyDwfPreviewFileName(familyName),
            };

            FileInfo[] allFiles = new DirectoryInfo(localDirectory).GetFiles();
            foreach (string fileName in importantFileNames)
            {
                FileInfo thumbnailFile = allFiles.FirstOrDefault(it => it.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase));
                if (thumbnailFile != null)
                {
                    yield return thumbnailFile.FullName;
                }
            }

            yield break;
        }

        private IEnumerable<File> GetFamilyLabelNitrogenFiles(ResourceId familyFolderId, string familyName)
        {
            string[] importantFileNames = new string[]
            {
                GetFamilyThumbnailFileName(familyName),
                GetFamilyDwfPreviewFileName(familyName),
            };

            var allFiles = _io.List(familyFolderId, ListType.File).Cast<File>();
            foreach (string fileName in importantFileNames)
            {
                File thumbnailFile = allFiles.FirstOrDefault(it => it.name.Equals(fileName, StringComparison.OrdinalIgnoreCase));
                if (thumbnailFile != null)
                {
                    yield return thumbnailFile;
                }
            }

            yield break;
        }

        private static string GetFamilyThumbnailFileName(string familyName)
        {
            return familyName + ".png";
        }

        private static string GetFamilyDwfPreviewFileName(string familyName)
        {
            return familyName + ".dwf";
        }

        /// <summary>
        /// This is a record of uploaded file, which consists of local file and corresponding Nitrogen file.
        /// </summary>
        public sealed class UploadedFile : Tuple<FileInfo, File>
        {
            public UploadedFile(FileInfo localFile, File nitrogenFile) : base(localFile, nitrogenFile)
            { }
            public FileInfo LocalFile => Item1;
            public File NitrogenFile => Item2;
        }

        // The system record of the files that need update to get in sync
        private class FileSyncStatus
        {
            internal IEnumerable<File> filesToDelete;
            internal IEnumerable<FileInfo> filesToAdd;
            internal IEnumerable<Tuple<FileInfo, File>> filesToUpdate;
            internal IEnumerable<Folder> foldersToDelete;
            internal IEnumerable<DirectoryInfo> foldersToAdd;
            internal IEnumerable<Tuple<DirectoryInfo, Folder>> foldersToUpdate;
        }

        private const string _lckFileExt = ".lck";
        private const string _lckFilePattern = "*.lck";
        private const string UserAssetsRootFolderName = "_PublicAssets_SearchService";
        private const string SystemAssetsRootFolderName = "_SystemAssets_SearchService";
        private const string AssetsFolderName = "Assets";
        private const string ConnectorClassesFolderName = "ConnectorClasses";
        private const string _payloadFolderNamePattern = "yyyyMMdd-HHmmss";

        private OpenAuthIO _io;

        /// <summary>
        /// Cached identifiers of the root folders, once obtained from the storage
        /// </summary>
        private ResourceId? m_userAssetsRootFolderId;
        private ResourceId? m_systemAssetsRootFolderId;
        private ResourceId? m_systemAssetsFolderId;
    }
}
