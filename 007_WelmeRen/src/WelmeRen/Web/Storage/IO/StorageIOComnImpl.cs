/*
 * Maps paths in a label-based cloud storage layout to resource ids and back, downloads files
 * through a local cache, and publishes categories, families and connector class files. Two
 * documents loaded on first use back every lookup: the path-to-item map read from the label's
 * list.xml and the table of contents read from the toc file; both are fetched through GetFile with
 * the cache and are created under an instance lock. Each mutating operation first changes the
 * server through the writer, then re-reads both documents under a static lock, applies its edit,
 * and uploads list.xml, the toc and, when families change, a rebuilt index. Each server step is
 * reported to an optional change recorder before and after it, and a step the recorder reports as
 * done in an earlier run is not repeated. Progress is reported as a ratio through delegates the
 * caller supplies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using System.IO;

using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Xml.Xsl;
using System.Threading.Tasks;

using WelmeRen.Web.Storage.Log;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.Utils;
using WelmeRen.Collections;
using WelmeRen.Core.Misc;
using WelmeRen.Utils;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// Resolves server paths and ids against the current label, and runs reads and publishes
    /// through the reader, the writer and the cache held in the fields below.
    /// </summary>
    internal class StorageIOComnImpl : IPathIdConverter
    {
        /// <summary>
        /// Files with this extension are skipped during family uploads, and each skipped file
        /// lowers the progress total by one so the ratio can still reach 1.
        /// </summary>
        private const string _lckFileExt = ".lck";
        /// <summary>
        /// Static, so it is shared by every instance in the process; it serialises the refresh,
        /// edit and upload of list.xml and the TOC in _UpdateListTOCIndex, UpdateCategory and
        /// _UpdateConnectorClassFiles.
        /// </summary>
        private static object g_monitorObj = new object();
        /// <summary>
        /// Per-instance lock that guards the lazy creation and replacement of the label info, the
        /// TOC and the path map.
        /// </summary>
        private object _monitorObject = new object();
        /// <summary>
        /// When true, ids are built from item hashes instead of resource ids in GetPath, GetId and
        /// when reading the versions file, so both sides of every id comparison must use the same
        /// choice.
        /// </summary>
        private bool _hashAsId;
        /// <summary>
        /// Used for listing folders, reading headers and downloading content; the constructor
        /// rejects a null reader.
        /// </summary>
        private readonly IReader _reader;
        /// <summary>
        /// Used for every server change: uploads, updates, renames, new folders and deletions.
        /// </summary>
        private readonly IWriter _writer;
        private readonly StorageCache _cache;
        /// <summary>
        /// Supplies the root id, the versions file id and hash, the user's language name and the
        /// software version used to pick a label.
        /// </summary>
        private readonly HostInfo _hostInfo;
        /// <summary>
        /// Filled on first read of CurrentPublicLabel; it stays null when the versions file
        /// download throws a WebException, so the next read tries again.
        /// </summary>
        private LabelInfo _currentLabelInfo;

        /// <summary>
        /// We don't load current c_list.xml and c_toc.xml until we need them
        /// to avoid performance penalty.
        /// </summary>
        private TableOfContents _currentTOC;
        /// <summary> 
        /// _path2StoredItemMap map file path of relative to label root
        /// folder to its related file/folder item in TOC file.
        /// The root folder path relative to the label is "/"
        /// </summary>
        private SerializableDictionary<string, SimpleStoredItem> _path2StoredItemMap;

        /// <summary>
        /// Registers LabelInfo and SimpleStoredItem with SerializableUtil before any instance loads
        /// or saves the dictionaries that contain them.
        /// </summary>
        static StorageIOComnImpl()
        {
            SerializableUtil.AddExtraTypes(new Type[] { typeof(LabelInfo), 
                                                        typeof(SimpleStoredItem) });
        }

        /// <summary>
        /// Only the reader is checked for null; the writer is stored as given and is only used by
        /// the publishing methods.
        /// </summary>
        public StorageIOComnImpl(IReader reader, IWriter writer,
                                 HostInfo hostInfo, bool hashAsId)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(@"reader");
            }

            _hostInfo = hostInfo;
            _hashAsId = hashAsId;
            _reader = reader;
            _writer = writer;
            // The cache is created with a null directory; SetCacheDirectory passes the real one
            // later.
            _cache = new StorageCache(null);
        }

        /// <summary>
        /// When set, the TOC file name gets the "toc-sub." prefix. The TOC is cached after its
        /// first read, so this must be set before that read to have any effect.
        /// </summary>
        internal bool AllowSubscriptionContent { get; set; }

        /// <summary>
        /// Forwards the directory to the cache; cache paths returned by GetCachePath and used by
        /// downloads depend on it.
        /// </summary>
        internal void SetCacheDirectory(string cacheDirectory)
        {
            _cache.SetCacheDirectory(cacheDirectory);
        }

        /// <summary>
        /// Double-checked locking: the unlocked null test avoids taking the lock once the label is
        /// known, and the second test inside the lock stops two threads from both reading the
        /// versions file.
        /// </summary>
        public LabelInfo CurrentPublicLabel
        {
            get
            {
                if (_currentLabelInfo == null)
                {
                    lock (_monitorObject)
                    {
                        if (_currentLabelInfo == null)
                        {
                            _currentLabelInfo = this.GetCurrentLabelInfo();
                        }
                    }
                }

                return _currentLabelInfo;
            }
        }

        /// <summary>
        /// Loads the TOC on first access under the instance lock. The returned object is the shared
        /// cached instance, so edits made through it change what every later caller sees until the
        /// next refresh.
        /// </summary>
        protected TableOfContents CurrentTOC
        {
            get
            {
                lock (_monitorObject)
                {
                    if (_currentTOC == null)
                    {
                        _currentTOC = _ReadToc();
                    }

                    return _currentTOC;
                }
            }
        }

        /// <summary>
        /// Re-reads the TOC from the server (through the cache) so that edits start from the newest
        /// uploaded content rather than from a copy loaded earlier.
        /// </summary>
        private void _RefreshCurrentTOC()
        {
            lock (_monitorObject)
            {
                _currentTOC = this._ReadToc();
            }
        }

        /// <summary>
        /// Same lazy pattern as CurrentTOC. _ReadList returns null on any failure, so the field
        /// stays null, the next access tries again, and callers in the meantime get null.
        /// </summary>
        private SerializableDictionary<string, SimpleStoredItem> PathToStoredItemMap
        {
            get
            {
                lock (_monitorObject)
                {
                    if (_path2StoredItemMap == null)
                    {
                        _path2StoredItemMap = this._ReadList();
                    }

                    return _path2StoredItemMap;
                }
            }
        }

        /// <summary>
        /// Replaces the map with a fresh copy of list.xml; callers hold g_monitorObj so the
        /// refresh, edit and upload happen as one unit.
        /// </summary>
        private void _RefreshPathToStoredItemMap()
        {
            lock (_monitorObject)
            {
                _path2StoredItemMap = this._ReadList();
            }
        }

        /// <summary>
        /// Three fixed ids are answered without the map: the host root id gives "/", the label
        /// folder id gives the label root path, and the list.xml id or hash gives the list path.
        /// Any other id is searched for in the map, comparing the hash or the resource id of each
        /// entry according to _hashAsId.
        /// </summary>
        public string GetPath(ResourceId folderFileId)
        {
            if ((string)folderFileId == _hostInfo.RootId)
            {
                return "/";
            }
            else if ((string)folderFileId == CurrentPublicLabel.FolderId)
            {
                return GetRootFolderPath();
            }
            else if ((string)folderFileId == CurrentPublicLabel.ListXmlFileId ||
                     (string)folderFileId == CurrentPublicLabel.ListXmlHash)
            {
                return GetListFilePath();
            }
            else
            {
                string path = string.Empty;
                try
                {
                    // Single throws when no entry matches or when more than one does; the empty
                    // catch turns both cases into an empty string, which is what callers receive
                    // for an unknown id.
                    path = PathToStoredItemMap.Single(it =>
                    {
                        ResourceId itId = new ResourceId(this._hashAsId ? it.Value.Hash : it.Value.ResourceId);
                        return itId == folderFileId;
                    }).Key;
                }
                catch (Exception)
                {
                }

                return path;
            }
        }

        /// <summary>
        /// Convenience overload that drops the stored item found by the full GetId.
        /// </summary>
        public ResourceId GetId(string path, bool throwNotFound = true)
        {
            SimpleStoredItem storedItem;
            return GetId(path, out storedItem, throwNotFound);
        }

        /// <summary>
        /// The root, list.xml and label folder paths are built as synthetic items without touching
        /// the map, so they resolve even before list.xml has been loaded; every other path is an
        /// exact key lookup in the map. With throwNotFound false, an unknown path returns
        /// ResourceId.Null instead of throwing.
        /// </summary>
        public ResourceId GetId(string path, out SimpleStoredItem storedItem,
                                bool throwNotFound = true)
        {
            storedItem = null;
            string listfilePath = GetListFilePath();
            string folderPath = GetRootFolderPath();

            if (PathUtilities.PathsAreEqual(path, "/"))
            {
                // The root item has a null parent and the host root id; it is not stored in the
                // map.
                storedItem = new SimpleStoredItem
                {
                    ParentId = (string)ResourceId.Null,
                    ResourceId = _hostInfo.RootId,
                    Path = path,
                    IsFile = false
                };
            }
            else if (PathUtilities.PathsAreEqual(path, listfilePath))
            {
                // The list.xml item is built from the label info, so resolving it never needs
                // list.xml itself; _ReadList depends on this when it downloads that file.
                LabelInfo labelInfo = this.CurrentPublicLabel;
                storedItem = new SimpleStoredItem
                {
                    ParentId = labelInfo.FolderId,
                    ResourceId = labelInfo.ListXmlFileId,
                    Hash = labelInfo.ListXmlHash,
                    Path = path,
                    IsFile = true
                };
            }
            else if (PathUtilities.PathsAreEqual(path, folderPath))
            {
                // The label folder item has no Path set, unlike the other synthetic items.
                storedItem = new SimpleStoredItem
                {
                    ParentId = _hostInfo.RootId,
                    ResourceId = CurrentPublicLabel.FolderId,
                    IsFile = false
                };
            }
            else
            {
                this.PathToStoredItemMap.TryGetValue(path, out storedItem);
            }

            if (storedItem == null)
            {
                if (throwNotFound)
                {
                    // Reached only when throwNotFound is true; callers such as DownloadFile and
                    // GetFileInfoFromHeaders rely on this exception for unknown paths.
                    throw new FileNotFoundException(string.Format("File path not found: {0}", path));
                }
                else
                {
                    return ResourceId.Null;
                }
            }
            else
            {
                // The returned id follows _hashAsId, while storedItem keeps both the hash and the
                // resource id for callers that need the parent id or the other form.
                return new ResourceId(_hashAsId ? storedItem.Hash : storedItem.ResourceId);
            }
        }

        /// <summary>
        /// Folder keys end with a slash, so the combined path is terminated before lookup; for
        /// example a parent at "/Main/Assets/" and name "Doors" is looked up as
        /// "/Main/Assets/Doors/".
        /// </summary>
        public ResourceId GetFolderId(ResourceId parentFolderId, string folderName,
                                      bool throwNotFound = true)
        {
            string parentFolderPath = GetPath(parentFolderId);
            string folderServerPath = ServerPath.Combine(parentFolderPath, folderName);
            ServerPath.EnsureDirectoryTerminated(ref folderServerPath);
            return GetId(folderServerPath, throwNotFound);
        }

        /// <summary>
        /// File keys carry no trailing slash, so the combined path is used as is.
        /// </summary>
        public ResourceId GetFileId(ResourceId parentFolderId, string fileName, bool throwNotFound = true)
        {
            string parentFolderPath = GetPath(parentFolderId);
            string fileServerPath = ServerPath.Combine(parentFolderPath, fileName);
            return GetId(fileServerPath, throwNotFound);
        }

        /// <summary>
        /// Same lookup as the SimpleStoredItem overload, with the result converted into the XML
        /// response type; storedItem is null when nothing was found and throwNotFound is false.
        /// </summary>
        public ResourceId GetId(string path, out ConsumerHelpers.Storage.Response.XML.StoredItem storedItem,
                                bool throwNotFound = true)
        {
            SimpleStoredItem simpleItem;
            ResourceId id = GetId(path, out simpleItem, throwNotFound);
            storedItem = (simpleItem == null) ? null : CreateStoredItem(simpleItem);
            return id;
        }

        /// <summary>
        /// The as cast gives a null folderItem when the path names a file item; the id is returned
        /// regardless.
        /// </summary>
        public ResourceId GetFolderId(ResourceId parentFolderId, string folderName,
                                      out ConsumerHelpers.Storage.Response.XML.Folder folderItem,
                                      bool throwNotFound = true)
        {
            string folderServerPath = ServerPath.Combine(GetPath(parentFolderId), folderName);
            ServerPath.EnsureDirectoryTerminated(ref folderServerPath);
            ConsumerHelpers.Storage.Response.XML.StoredItem storedItem;
            ResourceId id = GetId(folderServerPath, out storedItem, throwNotFound);
            folderItem = storedItem as ConsumerHelpers.Storage.Response.XML.Folder;
            return id;
        }

        /// <summary>
        /// Mirror of the folder variant: fileItem is null when the path holds a folder item.
        /// </summary>
        public ResourceId GetFileId(ResourceId parentFolderId, string fileName,
                                    out ConsumerHelpers.Storage.Response.XML.File fileItem,
                                    bool throwNotFound = true)
        {
            string fileServerPath = ServerPath.Combine(GetPath(parentFolderId), fileName);
            ConsumerHelpers.Storage.Response.XML.StoredItem storedItem;
            ResourceId id = GetId(fileServerPath, out storedItem, throwNotFound);
            fileItem = storedItem as ConsumerHelpers.Storage.Response.XML.File;
            return id;
        }

        /// <summary>
        /// The stored item that a list entry stands for.
        /// </summary>
        private static ConsumerHelpers.Storage.Response.XML.StoredItem CreateStoredItem(SimpleStoredItem item)
        {
            // The concrete XML type is chosen by IsFile, so callers can tell files from folders
            // with a type test.
            ConsumerHelpers.Storage.Response.XML.StoredItem storedItem = item.IsFile
                ? (ConsumerHelpers.Storage.Response.XML.StoredItem)new ConsumerHelpers.Storage.Response.XML.File()
                : new ConsumerHelpers.Storage.Response.XML.Folder();
            storedItem.id = item.ResourceId;
            storedItem.parentId = item.ParentId;
            // The trailing slash is trimmed first so that a folder path such as "/A/B/" is read as
            // "/A/B" before its last segment is taken.
            storedItem.name = (item.Path == null) ? null : ServerPath.GetFileName(item.Path.TrimEnd('/'));
            storedItem.modified = item.ModifiedTime;
            // The modified time is always marked as specified, even when the list entry carries a
            // default value.
            storedItem.modifiedSpecified = true;
            storedItem.hash = item.Hash;
            return storedItem;
        }

        /// <summary>
        /// ServerPath.IsFolderPath decides whether the cache returns a folder or a file for the
        /// path; the result is the full local path.
        /// </summary>
        public string GetCachePath(string serverPath)
        {
            if (ServerPath.IsFolderPath(serverPath))
            {
                return _cache.GetCacheFolder(serverPath).FullName;
            }
            else
            {
                return _cache.GetCacheFile(serverPath).FullName;
            }
        }

        /// <summary>
        /// Answers only from the loaded list.xml map, without a server call; the synthetic root,
        /// label folder and list.xml paths that GetId builds count only if the map also holds them.
        /// </summary>
        public bool Exists(string serverPath)
        {
            return this.PathToStoredItemMap.ContainsKey(serverPath);
        }

        /// <param name="localFolder">
        /// Local folder to download the family. The local path of the family
        /// will be localFolder/filenames.        
        /// </param>
        public bool DownloadFamily(Guid familyId, string localFolder,
                                   DownloadProcessArgument arg,
                                   bool useCache = true)
        {
            TOCFamily family;
            // An unknown family id returns false before any progress report or download.
            if (!this.CurrentTOC.TryGetFamily(familyId, out family))
            {
                return false;
            }

            // Every file's local path is its full server path with this family prefix removed, so
            // the family's folder structure is rebuilt under localFolder.
            string serverPath = family.FullPath;
            int total = family.Files.Count;
            int downloadFinished = 0;
            // arg may be null; then there is no progress handler, no callback data and no
            // cancellation check.
            DownloadRatioDelegate downloadRatioHandler =
                (arg != null) ? arg.DownloadRatioHandler : null;
            object callbackData = (arg != null) ? arg.CallbackData : null;

            // Reports 0 before any download starts; NotifyDownloadProgress skips the call for a
            // family with no files.
            this.NotifyDownloadProgress(downloadFinished, total, downloadRatioHandler, callbackData);

            // Looks for the locale map file in the user's language first and then in en-US;
            // SingleOrDefault throws if two files share the name, ignoring case.
            string localemaplanguageName = this.GetLocaleMapFileName(false);
            TOCFile localeMapFile = family.Files.SingleOrDefault(item =>
            {
                return item.Name.Equals(localemaplanguageName, StringComparison.OrdinalIgnoreCase);
            });
            if (localeMapFile == null)
            {
                localemaplanguageName = this.GetLocaleMapFileName(true);
                localeMapFile = family.Files.SingleOrDefault(item =>
                {
                    return item.Name.Equals(localemaplanguageName, StringComparison.OrdinalIgnoreCase);
                });
            }

            // Files download concurrently. Any exception thrown in the body, including the
            // cancellation exception, stops the loop and surfaces from Parallel.ForEach wrapped in
            // an AggregateException, and files already written stay on disk.
            System.Threading.Tasks.Parallel.ForEach(family.Files, file =>
            {
                if (arg != null)
                {
                    // Cancellation is checked once per file before it starts, not during a
                    // download.
                    arg.CancellationToken.ThrowIfCancellationRequested();                    
                }
                
                string fileServerPath = file.FullPath;
                // For family "/L/Assets/Doors/D1/" and file "/L/Assets/Doors/D1/img/a.png" this
                // gives "img/a.png", which becomes "img\a.png" on Windows and is joined to
                // localFolder.
                string remainedPath = fileServerPath.Substring(serverPath.Length);
                string localPath = remainedPath.Replace('/', Path.DirectorySeparatorChar);
                string localFilePath = Path.Combine(localFolder, localPath);
                // Rejects file paths that resolve outside localFolder, for example ones holding
                // "..", before any folder is created or file written.
                if (!IsPathInsideFolder(localFolder, localFilePath))
                {
                    throw new InvalidOperationException(
                        string.Format("File path {0} is outside of folder {1}", fileServerPath, localFolder));
                }

                string actLocalFolder = Path.GetDirectoryName(localFilePath);
                DirectoryInfo tempDir = new DirectoryInfo(actLocalFolder);
                PathUtilities.EnsureDirectoryExists(tempDir);

                // Calls the public GetFile with the folder part only, so the local file name is
                // taken from the server path.
                GetFile(fileServerPath, actLocalFolder, useCache);
                // The counter is shared by the parallel bodies, so it is incremented atomically;
                // the value then read may already include other threads' increments, so ratios can
                // arrive out of order and from several threads.
                Interlocked.Increment(ref downloadFinished);
                this.NotifyDownloadProgress(downloadFinished, total, downloadRatioHandler, callbackData);
            });

            return true;
        }

        /// <summary>
        /// Both sides are made absolute, and the folder gets a trailing separator so that "C:\out"
        /// does not accept "C:\outside\x". An empty or null folder means the current directory, and
        /// the prefix test ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Nothing is reported when the total is zero, where the ratio would be NaN; otherwise, for
        /// example, 3 of 12 gives 0.25.
        /// </summary>
        private void NotifyDownloadProgress(int nFinished, int nTotal, DownloadRatioDelegate downloadDelegate, object callbackData)
        {
            if (nTotal == 0)
            {
                return;
            }

            double ratio = (double) nFinished / (double) nTotal;
            if (downloadDelegate != null)
            {
                downloadDelegate(ratio, callbackData);
            }
        }

        /// <summary>
        /// FileUrl keeps the server path, which DownloadFile later resolves to ids.
        /// </summary>
        public ServerFileInfo GetServerFileInfo(string serverPath)
        {
            ServerFileInfo info = new ServerFileInfo();
            info.FileUrl = serverPath;

            // The TOC is tried first; when it lacks the file or gives an incomplete record, the
            // response headers fill the fields in, overwriting what the TOC gave.
            if (!GetFileInfoFromToc(serverPath, info))
            {
                this.GetFileInfoFromHeaders(serverPath, info);
            }

            return info;
        }

        private bool GetFileInfoFromHeaders(string serverPath, ServerFileInfo info)
        {
            SimpleStoredItem storedItem;
            // GetId throws FileNotFoundException for a path missing from list.xml; the parent id
            // of the stored item is needed because the reader addresses files by folder and file
            // id.
            ResourceId fileId = GetId(serverPath, out storedItem);
            ResourceId parentFolderId = new ResourceId(storedItem.ParentId);
            WebHeaderCollection headers = _reader.GetFileHeaders(parentFolderId, fileId);

            // When the reader returns no headers, info keeps whatever the TOC step wrote and false
            // is returned.
            if (headers != null)
            {
                info.CRC = headers["x-ads-meta-crc"];
                info.FileSize = long.Parse(headers["Content-Length"]);
                info.ModificationTimeUtc = DateTime.Parse(headers["x-ads-modifiedtime"]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the TOC values even when some are missing, then reports completeness so the
        /// caller knows whether to fall back to headers.
        /// </summary>
        private bool GetFileInfoFromToc(string serverPath, ServerFileInfo info)
        {
            TOCFile file = FindFileInToc(serverPath);
            if (file == null)
            {
                return false;
            }

            info.CRC = file.Crc;
            info.FileSize = file.Size;
            info.ModificationTimeUtc = file.LastModifiedDate;

            return info.IsComplete;
        }

        /// <summary>
        /// Reads _currentTOC directly and never starts a TOC load. _ReadToc itself reaches here
        /// through GetFile, so going through CurrentTOC would re-enter _ReadToc; while the TOC is
        /// not loaded yet this returns null and headers are used.
        /// </summary>
        private TOCFile FindFileInToc(string serverPath)
        {
            if (_currentTOC == null)
            {
                return null;
            }

            TOCFile file;
            if (_currentTOC.TryGetFile(serverPath, out file))
            {
                return file;
            }

            return null;
        }

        /// <summary>
        /// The local file keeps the server file name.
        /// </summary>
        public string GetFile(string serverPath, string localFolder, bool useCache)
        {
            return this.GetFile(serverPath, localFolder, ServerPath.GetFileName(serverPath), useCache);
        }

        /// <summary>
        /// GetFile downloads a file from cloud and save the content with a cache.
        /// </summary>
        public string GetFile(string serverPath, string localFolder, string localFileName, bool useCache)
        {
            // The target folder is created if needed, and an existing file has its attributes
            // reset to Normal so a read-only copy can be overwritten.
            PathUtilities.EnsureDirectoryExists(localFolder);
            string fileName = Path.Combine(localFolder, localFileName);
            if (File.Exists(fileName))
            {
                File.SetAttributes(fileName, FileAttributes.Normal);
            }

            string cachedFile = _cache.GetCacheFile(serverPath).FullName;  
            // When the target is the cache file itself, the cache-only GetFile writes it, so the
            // same file is not opened as both cache and output.
            if (PathUtilities.PathsAreEqual(fileName, cachedFile))
            {
                this.GetFile(serverPath, useCache);
            }
            else
            {
                // FileMode.Create truncates an existing file before the download writes into it.
                using (FileStream outputStream = new FileStream(fileName, FileMode.Create))
                {
                    this.GetFile(serverPath, outputStream, useCache);
                }
            }

            return fileName;
        }

        /// <summary>
        /// Resolves size, CRC and modification time first, since the cache uses them to decide
        /// whether its copy is current; DownloadFile is passed as the fetch step for when it is
        /// not.
        /// </summary>
        public void GetFile(string serverPath, Stream outputStream, bool useCache)
        {
            ServerFileInfo serverFileInfo = this.GetServerFileInfo(serverPath);

            if (useCache)
            {
                _cache.DownloadViaCache(serverFileInfo, outputStream, this.DownloadFile);
            }
            else
            {
                this.DownloadFile(serverFileInfo, outputStream);
            }
        }

        /// <summary>
        /// Turns the server path back into folder and file ids through the list map; an unknown
        /// path throws FileNotFoundException.
        /// </summary>
        private void DownloadFile(ServerFileInfo serverFileInfo, Stream outputStream)
        {
            SimpleStoredItem storedItem;
            ResourceId fileId = GetId(serverFileInfo.FileUrl, out storedItem);
            ResourceId parentFolderId = new ResourceId(storedItem.ParentId);
            _reader.GetFile(parentFolderId, fileId, outputStream);
        }

        /// <summary>
        /// Utility function to download a file to cache, then copying to target folder.
        /// </summary>
        private string GetFile(string serverFilePath, bool useCache)
        {
            ServerFileInfo serverFileInfo = this.GetServerFileInfo(serverFilePath);
            FileInfo cacheFileInfo;
            bool hasCacheFile = _cache.GetCacheFileInfo(serverFilePath, out cacheFileInfo);
            // Strictly later: a cache file written at 10:05 for a server file modified at 10:00 is
            // kept, while one written at 09:55 is downloaded again.
            bool serverIsOlder = cacheFileInfo.LastWriteTimeUtc > serverFileInfo.ModificationTimeUtc;

            if (!useCache || !(serverIsOlder && hasCacheFile))
            {
                if (!Directory.Exists(cacheFileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(cacheFileInfo.DirectoryName);
                }

                // FileMode.Create truncates the cache copy before the fresh content is written.
                using (Stream file = new FileStream(cacheFileInfo.FullName, FileMode.Create, FileAccess.Write))
                {
                    this.DownloadFile(serverFileInfo, file);
                }
            }

            return cacheFileInfo.FullName;
        }

        /// <summary>
        /// Asynchronous interface of GetFile. The client should provide a
        /// finishedCallback delegate.
        /// </summary>
        public void GetFileAsync(string serverPath, string localFolder,
                                 bool useCache, GetFinishedDelegate finishedCallback, object callbackData)
        {
            // The worker's DoWork runs on a thread-pool thread, so finishedCallback is called
            // there and not on the caller's thread.
            using (BackgroundWorker worker = CreateGetFileBackgroundWorker())
            {
                AsyncGetData args = new AsyncGetData
                {
                    ServerPath = serverPath,
                    TargetType = GetTargetType.File,
                    LocalFolder = localFolder,
                    UseCache = useCache,
                    FinishedCallback = finishedCallback,
                    CallbackData = callbackData,
                    Worker = worker
                };

                worker.RunWorkerAsync(args);
            }
        }

        /// <summary>
        /// Asynchronous interface of GetFile. The client should provide a
        /// finishedCallback delegate.
        /// </summary>
        public void GetFileAsync(string serverPath, Stream outputStream,
                                 bool useCache, GetFinishedDelegate finishedCallback, object callbackData)
        {
            BackgroundWorker worker = this.CreateGetFileBackgroundWorker();
            AsyncGetData args = new AsyncGetData
            {
                ServerPath = serverPath,
                TargetType = GetTargetType.Stream,
                OutputStream = outputStream,
                UseCache = useCache,
                FinishedCallback = finishedCallback,
                CallbackData = callbackData,
                Worker = worker
            };

            worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Only DoWork is wired; an exception in the download ends the work before the callback, so
        /// finishedCallback is called only after a download that returned normally.
        /// </summary>
        private BackgroundWorker CreateGetFileBackgroundWorker()
        {
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new DoWorkEventHandler(bgWorker_GetFile);
            return bgWorker;
        }

        /// <summary>
        /// executes download file as an asychronous operation.
        /// </summary>
        private void bgWorker_GetFile(object sender, DoWorkEventArgs e)
        {
            AsyncGetData args = (AsyncGetData) e.Argument;
            if (args.TargetType == GetTargetType.File)
            {
                // The local file path is not passed on; the callback receives the server path and
                // a null error.
                string filePath = this.GetFile(args.ServerPath, args.LocalFolder, args.UseCache);
            }
            else
            {
                this.GetFile(args.ServerPath, args.OutputStream, args.UseCache);
            }

            args.FinishedCallback(args.ServerPath, null /*error*/, args.CallbackData);
        }

        /// <summary>
        /// Creates a category folder on the server under the parent category's folder, then records
        /// it in list.xml and adds the category chain to the TOC. GetId throws
        /// FileNotFoundException when the parent folder is not in list.xml.
        /// </summary>
        public bool AddCategory(string parentCategoryPath, string newCategoryName,
                                IStorageChangeRecorder storageChangeRecorder)
        {
            string parentFolderServerPath = GetCategoryFolderPath(parentCategoryPath);
            ResourceId parentFolderId = this.GetId(parentFolderServerPath);
            SimpleStoredItem newCatItem;
            if (!this._AddTempCategory(parentFolderId, parentCategoryPath, newCategoryName,
                                       out newCatItem, storageChangeRecorder))
            {
                return false;
            }

            Dictionary<string, SimpleStoredItem> uploadItems = new Dictionary<string, SimpleStoredItem>();
            uploadItems.Add(newCatItem.Path, newCatItem);

            // The full category path is passed so that _UpdateListTOCIndex creates any missing TOC
            // categories along it, not only the new leaf.
            string[] categoryPaths = new string[] {
                ServerPath.Combine(parentCategoryPath, newCategoryName)
            };

            // No progress delegate is passed, so these counters only satisfy the ref parameters;
            // _UpdateListTOCIndex advances finished three times.
            int total = 1;
            int finished = 0;

            bool succeed = _UpdateListTOCIndex(
                            uploadItems, /*addSimpleItems*/
                            null,
                            categoryPaths, /*addCategories*/
                            null, /*delCategories*/
                            null, /*addedFamilies*/
                            null, /*deletedFamilies*/
                            Guid.Empty, /*updateFamilyId*/
                            null,  /*addTocFiles*/
                            null, /*deleteTocFiles*/
                            ref total, ref finished,
                            null, null, storageChangeRecorder);

            return succeed;
        }

        /// <summary>
        /// Creates or reuses the server folder for one category. The parent must be the root or a
        /// category already in the TOC; the item returned gets the path parent folder plus name
        /// with a trailing slash. A WebException from folder creation gives false.
        /// </summary>
        public bool _AddTempCategory(ResourceId parentFolderId, string parentCategoryPath, string newCategoryName,
                                     out SimpleStoredItem newCatItem, IStorageChangeRecorder storageChangeRecorder)
        {
            newCatItem = null;

            // Null, empty and "/" all count as the root category, which has no TOC entry to check.
            bool parentIsRoot = this.IsRootCategoryPath(parentCategoryPath);

            TOCCategory parentFolderInfo = null;
            if (!parentIsRoot)
            {
                parentFolderInfo = this.CurrentTOC.GetCategoryByPath(parentCategoryPath);
            }

            if (parentFolderInfo == null && !parentIsRoot)
            {
                return false;
            }

            string parentFolderServerPath = GetCategoryFolderPath(parentCategoryPath);
            ConsumerHelpers.Storage.Response.XML.StoredItem storedItem = null;
            try
            {
                ResourceId newFolderId = this._CreateServerFolder(parentFolderId, newCategoryName,
                                                                  ref storedItem, storageChangeRecorder);
                // _CreateServerFolder reports failure as ResourceId.Null; a null item would leave
                // nothing to build the list entry from.
                if (newFolderId == ResourceId.Null || storedItem == null)
                {
                    return false;
                }
            }
            catch (WebException )
            {
                return false;
            }

            string serverPath = ServerPath.Combine(parentFolderServerPath, newCategoryName);
            ServerPath.EnsureDirectoryTerminated(ref serverPath);
            newCatItem = StoredItemMethods.CreateSimpleStoredItem(storedItem, serverPath);
            return true;
        }

        /// <summary>
        /// 1. Update list.xml
        /// 2. Update toc.xml
        /// 3. Update index
        /// 4. Upload updated list.xml toc.xml and index to connector.
        /// 
        /// Note: only delete from parent category children, don't call 
        /// parentCategory.Children.Remove after calling this function.
        /// </summary>
        public bool DeleteCategory(string categoryPath, IStorageChangeRecorder storageChangeRecorder)
        {
            // Null and empty both throw; the root category cannot be deleted here.
            if (string.IsNullOrEmpty(categoryPath))
            {
                throw new System.ArgumentNullException(@"categoryPath");
            }
            else
            {
                // The category must exist in the currently loaded TOC; otherwise nothing is
                // changed on the server and false is returned.
                TOCCategory category = this.CurrentTOC.GetCategoryByPath(categoryPath);
                if (category == null)
                {
                    return false;
                }

                string categoryFolderPath = GetCategoryFolderPath(categoryPath);
                ResourceId categoryFolderId = this.GetId(categoryFolderPath);
                // The server folder is deleted before the list and TOC are edited; when deletion
                // fails the documents are left unchanged.
                bool succeed = _DeleteServerFolder(categoryFolderId, storageChangeRecorder);
                if (!succeed)
                {
                    return false;
                }

                // First get all families of the category
                IEnumerable<KeyValuePair<string, SimpleStoredItem>> deletedSimpleItems
                                                                  = this._GetAllItemsOfFolder(categoryFolderPath);
                // Includes families of every sub-category, since the whole folder tree has been
                // deleted.
                IEnumerable<TOCFamily> familiesToDelete = this._GetAllFamiliesOfCategory(category);
                IEnumerable<Guid> familyIdsToDelete = familiesToDelete.Select(tocFam => tocFam.ID);
                IDictionary<string, string> deletedCategories = new Dictionary<string, string>();
                // For "/Doors/Interior" this gives "/Doors"; for "/Doors" it gives "", which
                // IsRootCategoryPath treats as root. A path without any slash makes Substring
                // throw.
                string categoryParentPath = categoryPath.Substring(0, categoryPath.LastIndexOf('/'));
                // Keyed by category name with its parent path as value, the shape
                // _UpdateListTOCIndex expects for deleteCategories.
                deletedCategories.Add(category.Name, categoryParentPath);

                int total = 1;
                int finished = 0;

                succeed = this._UpdateListTOCIndex(
                            null, /*addSimpleItems*/
                            deletedSimpleItems,
                            null, /*addCategories*/
                            deletedCategories,
                            null, /*addedFamilies*/
                            familyIdsToDelete, /*deletedFamilies*/
                            Guid.Empty, /*updateFamilyId*/
                            null,  /*addTocFiles*/
                            null, /*deleteTocFiles*/
                            ref total, ref finished,
                            null, null, storageChangeRecorder);

                return succeed;
            }
        }

        /// <summary>
        /// Renames a category: its server folder, the list entries under that folder, and its TOC entry
        /// with the paths of its sub-categories and families; then uploads list.xml and toc.xml.
        /// </summary>
        public bool UpdateCategory(string categoryPath, string newCategoryName,
                                   IStorageChangeRecorder storageChangeRecorder)
        {
            if (string.IsNullOrEmpty(categoryPath))
            {
                throw new System.ArgumentNullException(@"categoryPath");
            }

            if (this.CurrentTOC.GetCategoryByPath(categoryPath) == null)
            {
                return false;
            }

            // For "/Doors/Interior" renamed to "Inner", the parent is "/Doors" and the new path
            // "/Doors/Inner"; for "/Doors" the parent is "", which counts as root, giving
            // "/Inner".
            string parentPath = categoryPath.Substring(0, categoryPath.LastIndexOf('/'));
            string newCategoryPath = ServerPath.Combine(this.IsRootCategoryPath(parentPath) ? "/" : parentPath,
                                                        newCategoryName);
            string categoryFolderPath = GetCategoryFolderPath(categoryPath);
            string newCategoryFolderPath = GetCategoryFolderPath(newCategoryPath);
            try
            {
                // Only a WebException is turned into false; GetId still throws
                // FileNotFoundException when the category folder is missing from list.xml.
                _writer.RenameFolder(this.GetId(categoryFolderPath), newCategoryName);
            }
            catch (WebException )
            {
                return false;
            }

            lock (g_monitorObj)
            {
                // Both documents are re-read under the static lock so the rename is applied to the
                // newest uploaded content and then uploaded as one unit.
                this._RefreshCurrentTOC();
                this._RefreshPathToStoredItemMap();

                // _GetAllItemsOfFolder returns a separate dictionary, so entries can be removed
                // from and added to the map while this loop runs; the folder's own entry is
                // included and is re-keyed too.
                foreach (KeyValuePair<string, SimpleStoredItem> kvp in this._GetAllItemsOfFolder(categoryFolderPath))
                {
                    this.PathToStoredItemMap.Remove(kvp.Key);
                    // The same item object is updated and stored under its new key, so its Path
                    // and key stay equal.
                    kvp.Value.Path = ReplacePathStart(kvp.Key, categoryFolderPath, newCategoryFolderPath);
                    this.PathToStoredItemMap[kvp.Value.Path] = kvp.Value;
                }

                // Looked up again in the refreshed TOC; if it disappeared there, only family and
                // list paths are renamed.
                TOCCategory category = this.CurrentTOC.GetCategoryByPath(categoryPath);
                if (category != null)
                {
                    category.Name = newCategoryName;
                    category.DisplayName = newCategoryName;
                    this._RenameCategoryPaths(category, categoryPath, newCategoryPath,
                                              categoryFolderPath, newCategoryFolderPath);
                }

                // Every family is checked; ReplacePathStart leaves paths outside the renamed
                // category unchanged.
                foreach (TOCFamily family in this.CurrentTOC.Families)
                {
                    family.CategoryPath = ReplacePathStart(family.CategoryPath, categoryPath, newCategoryPath);
                    family.FullPath = ReplacePathStart(family.FullPath, categoryFolderPath, newCategoryFolderPath);
                    foreach (TOCFile file in family.Files)
                    {
                        file.FullPath = ReplacePathStart(file.FullPath, categoryFolderPath, newCategoryFolderPath);
                    }
                }

                // The TOC is uploaded only when the list upload succeeded, because &&
                // short-circuits.
                return UpdateListFile(storageChangeRecorder) && UpdateTOCFile(storageChangeRecorder);
            }
        }

        /// <summary>
        /// Rewrites a category's logical Path and folder FullPath, then does the same for each
        /// descendant, so the whole subtree moves with its root.
        /// </summary>
        private void _RenameCategoryPaths(TOCCategory category, string oldPath, string newPath,
                                          string oldFolderPath, string newFolderPath)
        {
            category.Path = ReplacePathStart(category.Path, oldPath, newPath);
            category.FullPath = ReplacePathStart(category.FullPath, oldFolderPath, newFolderPath);
            foreach (TOCCategory child in category.Children)
            {
                this._RenameCategoryPaths(child, oldPath, newPath, oldFolderPath, newFolderPath);
            }
        }

        /// <summary>
        /// Replaces the leading folder oldStart of path by newStart ("/A/B" with "/A" -> "/C" gives "/C/B");
        /// a path outside oldStart is returned unchanged.
        /// </summary>
        private static string ReplacePathStart(string path, string oldStart, string newStart)
        {
            // The prefix test ignores case, matching how _GetAllItemsOfFolder selects the items.
            if (path == null || !path.StartsWith(oldStart, StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }

            string rest = path.Substring(oldStart.Length);
            // Stops a partial segment from matching: for "/AB/x" with oldStart "/A" the rest is
            // "B/x", which does not start with a slash, so the path is returned unchanged.
            if (rest.Length > 0 && !oldStart.EndsWith("/") && rest[0] != '/')
            {
                return path;
            }

            // For "/A/B/" with oldStart "/A/" and newStart "/C/": rest is "B/", giving "/C" + "/"
            // + "B/" = "/C/B/". A missing trailing slash on newStart gives the same result.
            return newStart.TrimEnd('/') + (oldStart.EndsWith("/") ? "/" : string.Empty) + rest;
        }

        /// <summary>
        /// Uploads a connector class file into the ConnectorClasses folder (made when missing) and adds it
        /// to list.xml and the TOC.
        /// </summary>
        public bool AddConnectorClass(string localFilePath, IStorageChangeRecorder storageChangeRecorder)
        {
            string folderPath = GetConnectorClassFolderPath();
            // The folder path is terminated because folder keys in the map end with a slash.
            ServerPath.EnsureDirectoryTerminated(ref folderPath);
            Dictionary<string, SimpleStoredItem> setItems = new Dictionary<string, SimpleStoredItem>();

            // Looks the folder up without throwing, so a missing folder can be created next.
            ResourceId folderId = this.GetId(folderPath, false);
            if (folderId.IsNull)
            {
                ConsumerHelpers.Storage.Response.XML.StoredItem folderItem = null;
                // The folder is created directly under the label folder; its list entry goes into
                // setItems so list.xml learns about it together with the file.
                folderId = this._CreateServerFolder(new ResourceId(this.CurrentPublicLabel.FolderId),
                                                    StorageConstants.CONNECTOR_CLASSES_FOLDER_NAME,
                                                    ref folderItem, storageChangeRecorder);
                if (folderId.IsNull || folderItem == null)
                {
                    return false;
                }
                setItems.Add(folderPath, StoredItemMethods.CreateSimpleStoredItem(folderItem, folderPath));
            }

            // Uploaded with replace on, so a file of the same name in the folder is overwritten.
            ConsumerHelpers.Storage.Response.XML.File fileItem
                    = this._UploadFileToServer(localFilePath, folderId, folderPath,
                                               true /*replaceIfExist*/, true /*makePublic*/, storageChangeRecorder);
            if (fileItem == null)
            {
                return false;
            }

            // The list key and TOC path use the name returned by the server.
            string serverFilePath = ServerPath.Combine(folderPath, fileItem.name);
            setItems[serverFilePath] = StoredItemMethods.CreateSimpleStoredItem(fileItem, serverFilePath);
            // The new path is also passed as the removed path, so an earlier TOC entry for the
            // same file is dropped before the new one is added.
            return this._UpdateConnectorClassFiles(setItems, serverFilePath, fileItem, serverFilePath,
                                                   storageChangeRecorder);
        }

        /// <summary>
        /// Replaces the content of a connector class file and its list and TOC entries.
        /// </summary>
        public bool UpdateConnectorClass(string localFilePath, string serverFileName,
                                         IStorageChangeRecorder storageChangeRecorder)
        {
            // Unlike AddConnectorClass, the folder path is not terminated here; only the file path
            // built from it is used.
            string folderPath = GetConnectorClassFolderPath();
            string serverFilePath = ServerPath.Combine(folderPath, serverFileName);
            SimpleStoredItem storedItem;
            ResourceId fileId = this.GetId(serverFilePath, out storedItem, false);
            // An unknown file name gives false before any upload.
            if (fileId.IsNull)
            {
                return false;
            }

            ConsumerHelpers.Storage.Response.XML.File fileItem
                    = this._UpdateServerFile(localFilePath, new ResourceId(storedItem.ParentId), fileId,
                                             serverFilePath, null, null, true /*makePublic*/, storageChangeRecorder);
            if (fileItem == null)
            {
                return false;
            }

            // The new key comes from the name returned by the server; the old path is removed from
            // the list and TOC first, so a changed name does not leave a stale entry.
            string newFilePath = ServerPath.Combine(folderPath, fileItem.name);
            Dictionary<string, SimpleStoredItem> setItems = new Dictionary<string, SimpleStoredItem>();
            setItems.Add(newFilePath, StoredItemMethods.CreateSimpleStoredItem(fileItem, newFilePath));
            return this._UpdateConnectorClassFiles(setItems, serverFilePath, fileItem, newFilePath,
                                                   storageChangeRecorder);
        }

        /// <summary>
        /// Deletes a connector class file and its list and TOC entries.
        /// </summary>
        public bool DeleteConnectorClass(string serverFileName, IStorageChangeRecorder storageChangeRecorder)
        {
            string serverFilePath = ServerPath.Combine(GetConnectorClassFolderPath(), serverFileName);
            SimpleStoredItem storedItem;
            ResourceId fileId = this.GetId(serverFilePath, out storedItem, false);
            if (fileId.IsNull)
            {
                return false;
            }

            // The recorder may report the deletion as done in an earlier run, which counts as
            // success.
            if (!this._DeleteServerFile(new ResourceId(storedItem.ParentId), fileId, storageChangeRecorder))
            {
                return false;
            }

            // With no items and no file, the only changes are removals of the old path from the
            // list and the TOC.
            return this._UpdateConnectorClassFiles(null, serverFilePath, null, null, storageChangeRecorder);
        }

        /// <summary>
        /// On the newest list and TOC: removes the entries of removedFilePath, sets setItems, adds fileItem
        /// as a connector class file at filePath; then uploads list.xml and toc.xml.
        /// </summary>
        private bool _UpdateConnectorClassFiles(IDictionary<string, SimpleStoredItem> setItems, string removedFilePath,
                                                ConsumerHelpers.Storage.Response.XML.File fileItem, string filePath,
                                                IStorageChangeRecorder storageChangeRecorder)
        {
            // Both documents are refreshed first so the change lands on the newest uploaded
            // content; list.xml and the TOC are uploaded even when nothing matched.
            lock (g_monitorObj)
            {
                this._RefreshCurrentTOC();
                this._RefreshPathToStoredItemMap();

                // The map removal uses the exact key, while the TOC removal ignores case.
                this.PathToStoredItemMap.Remove(removedFilePath);
                this.CurrentTOC.ConnectorClassFiles.RemoveAll(it =>
                    string.Equals(it.FullPath, removedFilePath, StringComparison.OrdinalIgnoreCase));

                if (setItems != null)
                {
                    foreach (KeyValuePair<string, SimpleStoredItem> kvp in setItems)
                    {
                        this.PathToStoredItemMap[kvp.Key] = kvp.Value;
                    }
                }

                if (fileItem != null)
                {
                    // The TOC type, hash, CRC, date and size are derived from the server's file
                    // item by FeedTOCFileInfo.
                    TOCFile tocFile = new TOCFile(fileItem.name);
                    this.FeedTOCFileInfo(ref tocFile, filePath, fileItem);
                    this.CurrentTOC.ConnectorClassFiles.Add(tocFile);
                }

                return UpdateListFile(storageChangeRecorder) && UpdateTOCFile(storageChangeRecorder);
            }
        }

        /// <summary>
        /// 1. Add family to index
        /// 2. Update list.xml and toc.xml
        /// </summary>
        public bool AddFamily(string familyName, string assetLocalFolder,
                              string categoryPath, PublishProcessArg arg)
        {
            if (string.IsNullOrEmpty(categoryPath))
            {
                throw new System.ArgumentNullException(@"categoryPath");
            }
            else if (string.IsNullOrEmpty(assetLocalFolder))
            {
                throw new System.ArgumentNullException(@"assetLocalFolder");
            }
            else
            {
                int lastIndexOfDelimiter = assetLocalFolder.LastIndexOf(Path.DirectorySeparatorChar);
                if (lastIndexOfDelimiter == assetLocalFolder.Length - 1)
                {
                    assetLocalFolder.Remove(lastIndexOfDelimiter);
                }

                DirectoryInfo srcFolderInfo = new DirectoryInfo(assetLocalFolder);
                // With no name given, the family takes the name of its local folder.
                if (string.IsNullOrEmpty(familyName))
                {
                    familyName = srcFolderInfo.Name;
                }

                // Copy to cache
                string cacheFolder = this.GetCachePath(this.GetCategoryFolderPath(categoryPath));
                string cacheFamilyFolder = Path.Combine(cacheFolder, familyName);
                bool succeed = FileUtil.CopyDirectory(assetLocalFolder, cacheFamilyFolder, true);
                if (!succeed)
                {
                    return false;
                }

                // Because we already have copied the family to cache folder, the number
                // of files to be uploaded is 3(for index, list.xml and toc.xml) more than the number
                // of files in source folder.
                int total = srcFolderInfo.GetFiles("*.*", SearchOption.AllDirectories).Length + 3;
                UploadRatioDelegate uploadRatioHandler =
                                   (arg != null) ? arg.PublishRatioHandler : null;
                object callbackData = (arg != null) ? arg.CallbackData : null;
                IStorageChangeRecorder storageChangeRecorder =
                                   (arg != null) ? arg.StorageChangeRecorder : null;
                int uploadFinished = 0;
                this.NotifyUploadProgress(uploadFinished, total, uploadRatioHandler, callbackData);

                Dictionary<string, SimpleStoredItem> uploadedSimpleItems =
                                 new Dictionary<string, SimpleStoredItem>();
                // Creates any missing category folders; their list entries are added to
                // uploadedSimpleItems. ResourceId.Null means no existing ancestor folder was found
                // or a folder could not be created.
                ResourceId parentFolderId = this._GetCategoryIdForUploadFamily(categoryPath,
                                       ref uploadedSimpleItems, storageChangeRecorder);
                if (parentFolderId.IsNull)
                {
                    return false;
                }

                // Passed as addCategories so missing TOC categories along the path are created.
                List<string> categories = new List<string>();
                categories.Add(categoryPath);

                string parentFolderPath = GetCategoryFolderPath(categoryPath);
                Dictionary<string, ConsumerHelpers.Storage.Response.XML.StoredItem> newItems
                                                        = new Dictionary<string, ConsumerHelpers.Storage.Response.XML.StoredItem>();
                // newItems collects every created folder and uploaded file keyed by server path;
                // it feeds both the list entries and the TOC family.
                succeed = _UploadFamilyFolder(familyName, assetLocalFolder, parentFolderId,
                                              parentFolderPath, ref total, ref uploadFinished,
                                              ref newItems, arg);
                if (!succeed)
                {
                    return false;
                }

                foreach (KeyValuePair<string, ConsumerHelpers.Storage.Response.XML.StoredItem> kvp in newItems)
                {
                    SimpleStoredItem tempItem = StoredItemMethods.CreateSimpleStoredItem(kvp.Value, kvp.Key);
                    uploadedSimpleItems.Add(kvp.Key, tempItem);
                }

                string serverFamilyPath = ServerPath.Combine(parentFolderPath, familyName);
                ServerPath.EnsureDirectoryTerminated(ref serverFamilyPath);

                // Reads family.xml from the cache copy; null means there is no such file, and then
                // false is returned.
                TOCFamily newFamilyItem = this._BuildTOCFamily(familyName, cacheFamilyFolder, serverFamilyPath,
                                                               newItems, categoryPath);
                if (newFamilyItem == null)
                {
                    return false;
                }

                // Passed as addedFamilies, which replaces any TOC family with the same ID and
                // triggers a new index.
                TOCFamily[] persistedFamilies = new TOCFamily[] { newFamilyItem };

                succeed = _UpdateListTOCIndex(
                            uploadedSimpleItems, /*addSimpleItems*/
                            null,
                            categories, /*addCategories*/
                            null, /*delCategories*/
                            persistedFamilies, /*addedFamilies*/
                            null, /*deletedFamilies*/
                            Guid.Empty, /*updateFamilyId*/
                            null,  /*addTocFiles*/
                            null, /*deleteTocFiles*/
                            ref total, ref uploadFinished,
                            uploadRatioHandler, callbackData, storageChangeRecorder);

                return succeed;
            }
        }

        /// <summary>
        /// Same rules as NotifyDownloadProgress: nothing when the total is zero, otherwise finished
        /// divided by total.
        /// </summary>
        private void NotifyUploadProgress(int nFinished, int nTotal,
                                          UploadRatioDelegate uploadDelegate, 
                                          object callbackData)
        {
            if (nTotal == 0)
            {
                return;
            }

            double ratio = (double) nFinished / (double) nTotal;
            if (uploadDelegate != null)
            {
                uploadDelegate(ratio, callbackData);
            }
        }

        /// <summary>
        /// Walks up from the category's folder until a folder found in list.xml, then creates each
        /// missing level below it. For "/Doors/Interior/" with only "/L/Assets/Doors/" present: the
        /// first pass misses, both paths are cut back one segment to "/L/Assets/Doors/" and
        /// "/Doors/", the second pass finds the folder with pos 6, and the do loop creates
        /// "Interior" from positions 7 to 15.
        /// </summary>
        private ResourceId _GetCategoryIdForUploadFamily(string categoryPath, 
            ref Dictionary<string, SimpleStoredItem> uploadItems,
            IStorageChangeRecorder storageChangeRecorder)
        {
            // Terminated so that the last segment also ends in a slash, which the segment loop
            // below uses as its end marker.
            ServerPath.EnsureDirectoryTerminated(ref categoryPath);

            // newCatName starts as the whole category path and is cut back one segment per pass,
            // staying a prefix of categoryPath so that pos indexes categoryPath too.
            string newCatName = String.Format(categoryPath);
            string parentFolderServerPath = GetCategoryFolderPath(categoryPath);
            ResourceId parentFolderId = ResourceId.Null;
            int pos = 0;

            while (newCatName.Length > 0)
            {
                parentFolderId = GetId(parentFolderServerPath, false /*throwNotFound*/);
                if (!parentFolderId.IsNull)
                {
                    break;
                }

                // Drops the trailing slash, then keeps everything up to the previous slash, moving
                // one folder up.
                parentFolderServerPath = parentFolderServerPath.Remove(parentFolderServerPath.Length - 1);
                pos = parentFolderServerPath.LastIndexOf('/');
                if (pos == -1)
                {
                    break;
                }

                parentFolderServerPath = parentFolderServerPath.Substring(0, pos + 1);
                newCatName = newCatName.Remove(newCatName.Length - 1);
                pos = newCatName.LastIndexOf('/');
                if (pos == -1)
                {
                    break;
                }

                newCatName = newCatName.Substring(0, pos + 1);
            }

            // Either no ancestor folder was found at all or the category path ran out of slashes;
            // the caller treats Null as failure.
            if (parentFolderId.IsNull || pos == -1)
            {
                return ResourceId.Null;
            }
            else if (newCatName == categoryPath)
            {
                return parentFolderId;
            }

            do
            {
                // Finds the slash that ends the next missing segment after the existing prefix.
                int idx = categoryPath.IndexOf('/', pos + 1);
                if (idx == -1)
                {
                    idx = categoryPath.Length - 1;
                }

                // Takes the characters between the two slashes, for example positions 7 to 14 of
                // "/Doors/Interior/" give "Interior".
                string childCategoryName = categoryPath.Substring(pos + 1, idx - 1 - pos);
                pos = idx;

                SimpleStoredItem newCatItem;
                if (!this._AddTempCategory(parentFolderId, newCatName, childCategoryName,
                    out newCatItem, storageChangeRecorder))
                {
                    return ResourceId.Null;
                }

                // _AddTempCategory names the folder under newCatName, so a folder created under
                // another new one is given the path of its own category here.
                newCatItem.Path = GetCategoryFolderPath(categoryPath.Substring(0, pos + 1));
                uploadItems.Add(newCatItem.Path, newCatItem);
                // The next missing level is created inside the folder just made.
                parentFolderId = new ResourceId(newCatItem.ResourceId);
            } while (pos < categoryPath.Length - 1);

            return parentFolderId;
        }

        /// <summary>
        /// Notes: _UploadFamilyFolder will modify the uploadItems passed by caller.
        /// </summary>
        private bool _UploadFamilyFolder(string newFolderName, string localFolder,
                                         ResourceId parentFolderId, string parentFolderPath,
                                         ref int total, ref int uploadFinished,
                                         ref Dictionary<string, ConsumerHelpers.Storage.Response.XML.StoredItem> uploadItems,
                                         PublishProcessArg arg)
        {
            DirectoryInfo srcFolderInfo = new DirectoryInfo(localFolder);
            FileInfo[] fileInfoes = srcFolderInfo.GetFiles();
            DirectoryInfo[] childFolderInfoes = srcFolderInfo.GetDirectories();
            // A local folder with no files and no sub-folders creates nothing on the server and
            // counts as success.
            if (fileInfoes.Length == 0 && childFolderInfoes.Length == 0)
            {
                return true;
            }

            ConsumerHelpers.Storage.Response.XML.StoredItem folderItem = null;

            ResourceId newFolderId = ResourceId.Null;
            IStorageChangeRecorder storageChangeRecorder =
                               (arg != null) ? arg.StorageChangeRecorder : null;
            try
            {
                newFolderId = _CreateServerFolder(parentFolderId, newFolderName, ref folderItem,
                                                  storageChangeRecorder);
                if (newFolderId == ResourceId.Null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            string newFolderServerPath = ServerPath.Combine(parentFolderPath, newFolderName);
            ServerPath.EnsureDirectoryTerminated(ref newFolderServerPath);
            // Dictionary.Add throws if the same server path was already recorded.
            uploadItems.Add(newFolderServerPath, folderItem);

            UploadRatioDelegate uploadRatioHandler = (arg != null) ? arg.PublishRatioHandler : null;
            object callbackData = (arg != null) ? arg.CallbackData : null;
            foreach (FileInfo fileInfo in fileInfoes)
            {
                if (fileInfo.Extension.Equals(_lckFileExt, StringComparison.OrdinalIgnoreCase))
                {
                    // Lock files are not uploaded, and the total shrinks so the progress ratio
                    // still reaches 1.
                    total = total - 1;
                    continue;
                }

                ConsumerHelpers.Storage.Response.XML.File uploadedFile = null;
                try
                {
                    // Uploaded with replace on, so a file already on the server with the same name
                    // is overwritten.
                    uploadedFile = this._UploadFileToServer(fileInfo.FullName, newFolderId, newFolderServerPath,
                                                              true, /*replaceIfExist*/
                                                              true, /*makePublic*/
                                                              storageChangeRecorder);
                }
                catch (WebException )
                {
                    return false;
                }

                if (uploadedFile == null)
                {
                    return false;
                }

                // The key uses the local file name, not the name returned by the server.
                string fileServerPath = ServerPath.Combine(newFolderServerPath, fileInfo.Name);
                uploadItems.Add(fileServerPath, uploadedFile);
                uploadFinished = uploadFinished + 1;
                this.NotifyUploadProgress(uploadFinished, total, uploadRatioHandler, callbackData);
            }

            foreach (DirectoryInfo childFolderInfo in childFolderInfoes)
            {
                bool succeed = this._UploadFamilyFolder(childFolderInfo.Name, childFolderInfo.FullName, newFolderId,
                                                        newFolderServerPath, ref total, ref uploadFinished,
                                                        ref uploadItems, arg);
                if (!succeed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the TOC entry for a newly uploaded family. family.xml gives the ID attribute of
        /// the root Family element and its DisplayName and Component children; a missing node makes
        /// .Value throw and a malformed ID makes the Guid constructor throw. Only file items become
        /// TOC files, so folders are skipped.
        /// </summary>
        private TOCFamily _BuildTOCFamily(string familyName, string localFamilyFolder,
                                          string serverFamilyPath, 
                                          Dictionary<string, ConsumerHelpers.Storage.Response.XML.StoredItem> uploadItems,
                                          string categoryPath)
        {
            string familyConfigFilePath = Path.Combine(localFamilyFolder, "family.xml");
            // Without family.xml there is no family ID, so null is returned.
            if (!File.Exists(familyConfigFilePath))
            {
                return null;
            }

            Guid familyId;
            string displayName, componentName;
            using (FileStream fs = new FileStream(familyConfigFilePath, FileMode.Open, FileAccess.Read))
            {
                XPathNavigator navigator = new XPathDocument(fs).CreateNavigator();
                {
                    familyId = new Guid(navigator.SelectSingleNode("/Family/@ID").Value);
                    displayName = navigator.SelectSingleNode("Family/DisplayName").Value;
                    componentName = navigator.SelectSingleNode("Family/Component").Value;
                }
            }

            ServerPath.EnsureDirectoryTerminated(ref serverFamilyPath);
            TOCFamily family = new TOCFamily(familyName);
            family.ID = familyId;
            family.DisplayName = displayName;
            family.ComponentFileName = componentName;
            family.FullPath = serverFamilyPath;
            family.CategoryPath = categoryPath;

            foreach (KeyValuePair<string, ConsumerHelpers.Storage.Response.XML.StoredItem> kvp in uploadItems)
            {
                ConsumerHelpers.Storage.Response.XML.File fileSuccess =
                                        kvp.Value as ConsumerHelpers.Storage.Response.XML.File;
                if (fileSuccess != null)
                {
                    TOCFile tocFile = new TOCFile(fileSuccess.name);
                    this.FeedTOCFileInfo(ref tocFile, kvp.Key, fileSuccess);

                    // Files from every sub-folder are added to one flat list on the family.
                    family.Files.Add(tocFile);
                }
            }

            return family;
        }

        /// <summary>
        /// 1. Update family items
        /// 2. Update list.xml and toc.xml
        /// </summary>
        public bool UpdateFamily(string assetFolder, Guid familyId,
                                 PublishProcessArg arg)
        {
            TOCFamily family;
            // The family must be in the current TOC; otherwise false is returned before anything
            // is copied.
            if (!this.CurrentTOC.TryGetFamily(familyId, out family))
            {
                return false;
            }

            string familyServerPath = family.FullPath;

            // Copy asset folder to cache folder first.
            // Then after upload, we can update cache simply.
            string cacheFamilyFolder = this.GetCachePath(familyServerPath);
            // The local folder is copied over the family's cache folder so the cache matches the
            // upload.
            bool succeed = FileUtil.CopyDirectory(assetFolder, cacheFamilyFolder, true);
            if (!succeed)
            {
                return false;
            }

            // Starts with every list entry under the family folder; _UpdateFamilyItems removes the
            // ones it keeps, and what is left is deleted afterwards. The cast works because
            // _GetAllItemsOfFolder returns a new Dictionary, so removals here do not touch the
            // map.
            Dictionary<string, SimpleStoredItem> unupdatedFamilyItems =
                     this._GetAllItemsOfFolder(familyServerPath) as Dictionary<string, SimpleStoredItem>;
            // Don't delete the root folder of the family, we are going to update it.
            unupdatedFamilyItems.Remove(familyServerPath);
            // Because we already have copied the family to cache folder, the number
            // of files to be uploaded is 3(for index, list.xml and toc.xml) more than the number
            // of files in source folder.             
            DirectoryInfo srcFolderInfo = new DirectoryInfo(cacheFamilyFolder);
            // Counted from the cache folder after the copy, plus 3 for the index, list.xml and toc
            // steps.
            int total = srcFolderInfo.GetFiles("*.*", SearchOption.AllDirectories).Length + 3;
            int uploadFinished = 0;
            UploadRatioDelegate uploadRatioHandler = (arg != null) ? arg.PublishRatioHandler : null;
            object callbackData = (arg != null) ? arg.CallbackData : null;
            IStorageChangeRecorder storageChangeRecorder =
                                (arg != null) ? arg.StorageChangeRecorder : null;

            this.NotifyUploadProgress(uploadFinished, total, uploadRatioHandler, callbackData);

            Dictionary<string, ConsumerHelpers.Storage.Response.XML.StoredItem> addedItems
                                                      = new Dictionary<string, ConsumerHelpers.Storage.Response.XML.StoredItem>();
            // GetId throws FileNotFoundException if the family folder is not in list.xml.
            ResourceId familyFolderId = this.GetId(familyServerPath);
            succeed = this._UpdateFamilyItems(family, familyFolderId, 
                                              familyServerPath, assetFolder,
                                              ref unupdatedFamilyItems, ref total, ref uploadFinished,
                                              uploadRatioHandler, callbackData, ref addedItems,
                                              storageChangeRecorder);

            if (!succeed)
            {
                return false;
            }

            Dictionary<string, SimpleStoredItem> persistedSimpleItems =
                                                 new Dictionary<string, SimpleStoredItem>();
            Dictionary<string, SimpleStoredItem> deletedSimpleItems = new Dictionary<string, SimpleStoredItem>();
            List<TOCFile> persistedTocFiles = new List<TOCFile>();
            List<string> deletedTocFilePaths = new List<string>();

            // Every created folder and uploaded file becomes a list item; files also become TOC
            // files for the family.
            foreach (KeyValuePair<string, ConsumerHelpers.Storage.Response.XML.StoredItem> kvp in addedItems)
            {
                SimpleStoredItem storedItem = StoredItemMethods.CreateSimpleStoredItem(kvp.Value, kvp.Key);
                persistedSimpleItems.Add(kvp.Key, storedItem);

                ConsumerHelpers.Storage.Response.XML.File uploadedFile = 
                                         kvp.Value as ConsumerHelpers.Storage.Response.XML.File;
                if (uploadedFile != null)
                {
                    TOCFile tocFile = new TOCFile(uploadedFile.name);
                    this.FeedTOCFileInfo(ref tocFile, kvp.Key, uploadedFile);
                    persistedTocFiles.Add(tocFile);
                }
            }

            // Files left over are on the server but not in the local folder; they are deleted and
            // removed from the list and the TOC, even when the server deletion returns false.
            var deletedFiles = from it in unupdatedFamilyItems
                               where it.Value.IsFile == true
                               select it;

            foreach (KeyValuePair<string, SimpleStoredItem> fileKvp in deletedFiles)
            {
                this._DeleteServerFile(new ResourceId(fileKvp.Value.ParentId),
                                       new ResourceId(fileKvp.Value.ResourceId),
                                       storageChangeRecorder);
                deletedSimpleItems.Add(fileKvp.Key, fileKvp.Value);
                deletedTocFilePaths.Add(fileKvp.Key);
            }

            // Leftover folders are deleted after the files they may contain; their list entries
            // are removed too.
            var deletedFolders = from it in unupdatedFamilyItems
                                 where it.Value.IsFile == false
                                 select it;

            foreach (KeyValuePair<string, SimpleStoredItem> folderKvp in deletedFolders)
            {
                this._DeleteServerFolder(new ResourceId(folderKvp.Value.ResourceId),
                                         storageChangeRecorder);
                deletedSimpleItems.Add(folderKvp.Key, folderKvp.Value);
            }

            // updateFamilyId makes _UpdateListTOCIndex swap TOC files by path on this family; list
            // entries for replaced files are only added when their path is new.
            succeed = _UpdateListTOCIndex(
                            persistedSimpleItems, /*addSimpleItems*/
                            deletedSimpleItems,
                            null, /*addCategories*/
                            null,
                            null, /*addedFamilies*/
                            null, /*deletedFamilies*/
                            familyId, /*updateFamilyId*/                            
                            persistedTocFiles,  /*addTocFiles*/
                            deletedTocFilePaths, /*deleteTocFiles*/
                            ref total, ref uploadFinished,
                            uploadRatioHandler, callbackData, 
                            storageChangeRecorder);
            return succeed;
        }

        /// <summary>
        /// Walks a local folder and its server counterpart in step. A file whose server path is in
        /// unupdatedFamilyItems is updated in place, any other file is uploaded; a sub-folder found
        /// in list.xml is reused, any other is created. Items kept or replaced are taken out of
        /// unupdatedFamilyItems, and new or replaced items go into addedItems.
        /// </summary>
        private bool _UpdateFamilyItems(TOCFamily family, ResourceId parentFolderId, 
                                        string serverFolder, string localFolder,
                                        ref Dictionary<string, SimpleStoredItem> unupdatedFamilyItems,
                                        ref int total, ref int uploadFinished,
                                        UploadRatioDelegate uploadRatio, object callbackData, 
                                        ref Dictionary<string, ConsumerHelpers.Storage.Response.XML.StoredItem> addedItems,
                                        IStorageChangeRecorder storageChangeRecorder)
        {
            DirectoryInfo srcFolderInfo = new DirectoryInfo(localFolder);
            FileInfo[] fileInfoes = srcFolderInfo.GetFiles();
            DirectoryInfo[] childFolderInfoes = srcFolderInfo.GetDirectories();

            foreach (FileInfo fileInfo in fileInfoes)
            {
                if (fileInfo.Extension.Equals(_lckFileExt, StringComparison.OrdinalIgnoreCase))
                {
                    total = total - 1;
                    continue;
                }

                // The server path is built from the local file name, so matching against existing
                // items is by name within the same server folder.
                string serverFilePath = ServerPath.Combine(serverFolder, fileInfo.Name);

                try
                {
                    ConsumerHelpers.Storage.Response.XML.File uploadedFile = null;
                    // A file that already exists is replaced in place, and its list entry keeps
                    // its path. It goes into addedItems as well, so its TOC entry is rebuilt with
                    // the new CRC, size and date.
                    if (unupdatedFamilyItems.ContainsKey(serverFilePath))
                    {
                        // server file exists, file contents should be replaced with local file.
                        SimpleStoredItem serverFileItem = unupdatedFamilyItems[serverFilePath];

                        ResourceId oldFileId = new ResourceId(serverFileItem.ResourceId);
                        uploadedFile = 
                            this._UpdateServerFile(fileInfo.FullName, parentFolderId, oldFileId,
                                                   serverFilePath, null /*format*/,
                                                   null /*metaData*/, true /*makePublic*/,
                                                   storageChangeRecorder);
                        if (uploadedFile == null)
                        {
                            return false;
                        }

                        // Update toc entry, list entry and index need to remove from unupdatedFamilyItems
                        unupdatedFamilyItems.Remove(serverFilePath);
                        addedItems.Add(serverFilePath, uploadedFile);
                    }
                    else
                    {
                        // New file path, we should add a new file on server.
                        uploadedFile =
                            _UploadFileToServer(fileInfo.FullName, parentFolderId, serverFolder,
                                                true /*replaceIfExist*/,
                                                true, /* makePublic*/
                                                storageChangeRecorder);
                        if (uploadedFile == null)
                        {
                            return false;
                        }

                        addedItems.Add(serverFilePath, uploadedFile);
                    }

                    // Progress advances once per file, whether it was updated or newly uploaded.
                    uploadFinished = uploadFinished + 1;
                    this.NotifyUploadProgress(uploadFinished, total, uploadRatio, callbackData);
                }
                catch (Exception )
                {
                    return false;
                }
            }

            foreach (DirectoryInfo childFolderInfo in childFolderInfoes)
            {
                string childFolderPath = ServerPath.Combine(serverFolder, childFolderInfo.Name);
                ServerPath.EnsureDirectoryTerminated(ref childFolderPath);
                // Looked up without throwing, so a missing sub-folder is created instead.
                ResourceId childFolderId = this.GetId(childFolderPath, false /*throwNotFound*/);
                if (!childFolderId.IsNull)
                {
                    // folder path exist,
                    unupdatedFamilyItems.Remove(childFolderPath);
                }
                else
                {
                    // new folder path, create a new folder.
                    try
                    {
                        ConsumerHelpers.Storage.Response.XML.StoredItem folderItem = null;
                        childFolderId = this._CreateServerFolder(parentFolderId, childFolderInfo.Name, ref folderItem,
                                                                 storageChangeRecorder);
                        if (childFolderId.IsNull)
                        {
                            return false;
                        }

                        // A new folder is added so it gets a list entry.
                        addedItems.Add(childFolderPath, folderItem);
                    }
                    catch
                    {
                        return false;
                    }
                }

                // The sub-folder is processed with its own id as the parent, so its files land
                // inside it.
                bool succeed = this._UpdateFamilyItems(family, childFolderId, childFolderPath, childFolderInfo.FullName,
                                                       ref unupdatedFamilyItems, ref total, ref uploadFinished,
                                                       uploadRatio, callbackData, ref addedItems, storageChangeRecorder);
                if (!succeed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the family's server folder first; only when that succeeds are its list entries,
        /// its TOC family and the index updated.
        /// </summary>
        public bool DeleteFamily(Guid familyId, IStorageChangeRecorder storageChangeRecorder)
        {
            TOCFamily family;
            if (!this.CurrentTOC.TryGetFamily(familyId, out family))
            {
                return false;
            }

            string familyFolderPath = family.FullPath;
            // Terminated because the folder key in list.xml ends with a slash.
            ServerPath.EnsureDirectoryTerminated(ref familyFolderPath);
            ResourceId familyFolderId = GetId(familyFolderPath);
            bool succeed = _DeleteServerFolder(familyFolderId, storageChangeRecorder);
            if (!succeed)
            {
                return false;
            }

            // All list entries under the family folder, including the folder itself, are removed
            // from list.xml.
            IEnumerable<KeyValuePair<string, SimpleStoredItem>> deletedSimpleItems = this._GetAllItemsOfFolder(family.FullPath);
            List<Guid> familiesToDel = new List<Guid>();
            familiesToDel.Add(family.ID);

            int total = 1;
            int finished = 0;

            succeed = this._UpdateListTOCIndex(
                            null, /*addSimpleItems*/
                            deletedSimpleItems,
                            null, /*addCategories*/
                            null,
                            null, /*addedFamilies*/
                            familiesToDel, /*deletedFamilies*/
                            Guid.Empty, /*updateFamilyId*/
                            null,  /*addTocFiles*/
                            null, /*deleteTocFiles*/
                            ref total, ref finished,
                            null, null, storageChangeRecorder);

            return succeed;
        }

        /// <summary>
        /// Returns every map entry whose key starts with the terminated folder path, ignoring case,
        /// including the folder's own entry. For "/L/Assets/Doors/" this matches
        /// "/L/Assets/Doors/D1/a.png" but not "/L/Assets/DoorsOld/". The entries are copied into a
        /// new dictionary, so callers may change the map while iterating the result.
        /// </summary>
        private IEnumerable<KeyValuePair<string, SimpleStoredItem>> _GetAllItemsOfFolder(string folderPath)
        {
            ServerPath.EnsureDirectoryTerminated(ref folderPath);

            IEnumerable<KeyValuePair<string, SimpleStoredItem>> items
                                      = from it in PathToStoredItemMap
                                        where it.Key.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase)
                                        select it;

            Dictionary<string, SimpleStoredItem> checkedItems = new Dictionary<string, SimpleStoredItem>();
            checkedItems.AddRange(items);
            return checkedItems;
        }

        // Update
        //  Update File
        //    Upload local list.xml to server
        //    Update cache list.xml
        public bool UpdateListFile(IStorageChangeRecorder storageChangeRecorder)
        {
            if (UploadAssetLogUtils.IsListUpdatedLastTime(storageChangeRecorder))
            {
                return true;
            }

            UploadAssetLogUtils.OnBeforeUpdateList(storageChangeRecorder);

            FileInfo listfileInfo = _cache.GetCacheFile(this.GetListFilePath());
            if (listfileInfo == null)
            {
                return false;
            }
            // Writes the map as it stands, including edits made by the caller under g_monitorObj.
            SerializableUtil.Save(PathToStoredItemMap, listfileInfo.FullName);
            
            try
            {
                string rootFolderServerPath = this.GetRootFolderPath();
                ServerPath.EnsureDirectoryTerminated(ref rootFolderServerPath);
                // The label folder resolves through GetId's synthetic label item, so it does not
                // need to be in list.xml.
                ResourceId rootFolderId = GetId(rootFolderServerPath);

                ConsumerHelpers.Storage.Response.XML.File uploadedFile 
                        = _writer.UploadFile(listfileInfo.FullName, rootFolderId,
                                             true /*replaceIfExist*/, true /*makePublic*/);

                if (uploadedFile != null)
                {
                    UploadAssetLogUtils.OnAfterUpdateList(storageChangeRecorder);
                }
                else
                {
                    UploadAssetLogUtils.OnAbortUpdateList(storageChangeRecorder);
                }
               
                return uploadedFile != null;
            }
            catch (WebException )
            {
                UploadAssetLogUtils.OnAbortUpdateList(storageChangeRecorder);
                return false;
            }
        }

        /// <summary>
        /// Same steps as UpdateListFile for the TOC file, except that any exception during the
        /// upload records an abort and gives false.
        /// </summary>
        public bool UpdateTOCFile(IStorageChangeRecorder storageChangeRecorder)
        {
            if (UploadAssetLogUtils.IsTocUpdatedLastTime(storageChangeRecorder))
            {
                return true;
            }

            UploadAssetLogUtils.OnBeforeUpdateToc(storageChangeRecorder);

            // The cached toc path follows GetTOCFileFullPath, so it is in the user's language when
            // that file is listed, otherwise en-US.
            FileInfo tocfileInfo = _cache.GetCacheFile(this.GetTOCFileFullPath());            
            SerializableUtil.Save(_currentTOC, tocfileInfo.FullName);

            try
            {
                string rootFolderServerPath = this.GetRootFolderPath();
                ServerPath.EnsureDirectoryTerminated(ref rootFolderServerPath);
                ResourceId rootFolderId = GetId(rootFolderServerPath);

                ConsumerHelpers.Storage.Response.XML.File uploadedFile 
                        = _writer.UploadFile(tocfileInfo.FullName, rootFolderId, 
                                             true /*replaceIfExist*/, true /*makePublic*/);

                if (uploadedFile != null)
                {
                    UploadAssetLogUtils.OnAfterUpdateToc(storageChangeRecorder);
                }
                else
                {
                    UploadAssetLogUtils.OnAbortUpdateToc(storageChangeRecorder);
                }
               
                return uploadedFile != null;
            }
            catch
            {
                UploadAssetLogUtils.OnAbortUpdateToc(storageChangeRecorder);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the search index in the cache from every family's family.xml in the current TOC
        /// and uploads the index folder under the label folder. Any exception while indexing
        /// records an abort and gives false; EndIndex runs in the finally either way.
        /// </summary>
        public bool IndexAssets(IStorageChangeRecorder storageChangeRecorder)
        {
            if (UploadAssetLogUtils.IsAssetIndexedLastTime(storageChangeRecorder))
            {
                return true;
            }

            UploadAssetLogUtils.OnBeforeIndexAsset(storageChangeRecorder);            

            // The index folder in the user's language is used when it is listed, otherwise the
            // en-US one.
            string indexFolderServerPath = this.GetIndexFolderPath();
            DirectoryInfo indexFolderInfo = _cache.GetCacheFolder(indexFolderServerPath);
            PathUtilities.EnsureDirectoryExists(indexFolderInfo);
            Index index = new Index();

            try
            {
                index.BeginIndex(true, new DirectoryInfo(indexFolderInfo.FullName));

                // Each family has a xml file of metadata
                foreach (TOCFamily family in this.CurrentTOC.Families)
                {
                    // Single throws when a family has no family.xml or more than one, which the
                    // catch turns into false.
                    TOCFile configFile = family.Files.Single(f =>
                    {
                        return f.Name.Equals(@"family.xml", StringComparison.OrdinalIgnoreCase);
                    });

                    // Refreshes the cached family.xml if needed and indexes the cache copy.
                    string familyconfigfilepath = this.GetFile(configFile.FullPath, true /*useCache*/);
                    index.AddIndex(familyconfigfilepath);
                }
            }
            catch
            {
                UploadAssetLogUtils.OnAbortIndexAsset(storageChangeRecorder);
                return false;
            }
            finally
            {
                index.EndIndex();
            }

            try
            {
                // Upload all indexes
                _writer.UploadFolder(indexFolderInfo.FullName, new ResourceId(_currentLabelInfo.FolderId), true, true, true, new string[0]);
                UploadAssetLogUtils.OnAfterIndexAsset(storageChangeRecorder);
                return true;
            }
            catch (WebException )
            {
                UploadAssetLogUtils.OnAbortIndexAsset(storageChangeRecorder);
                return false;
            }
        }

        /// <summary>
        /// The one place where list.xml, the TOC and the index are merged and uploaded. Under the
        /// static lock it re-reads both documents, applies the item, category, family and
        /// per-family file changes, then rebuilds the index, uploads list.xml and uploads the TOC,
        /// each only when something relevant changed. Progress always advances by exactly three,
        /// matching the +3 the publish methods add to their totals.
        /// </summary>
        private bool _UpdateListTOCIndex(
            IEnumerable<KeyValuePair<string, SimpleStoredItem>> addSimpleItems,
            IEnumerable<KeyValuePair<string, SimpleStoredItem>> deleteSimpleItems,
            IEnumerable<string> addCategories, IDictionary<string, string> deleteCategories,
            IEnumerable<TOCFamily> addFamilies, IEnumerable<Guid> deleteFamilies,
            Guid updateFamilyId,
            IEnumerable<TOCFile> addTocFiles, IEnumerable<string> deleteTocFiles,
            ref int total, ref int uploadFinished,
            UploadRatioDelegate uploadRatio, object callbackData,
            IStorageChangeRecorder storageChangeRecorder)
        {
            lock (g_monitorObj)
            {
                // Update toc and list file, upload to cloud.            
                bool updateListFile = false;
                bool updateIndex = false;
                bool updateTocFile = false;
                bool succeed = true;

                // Both documents are re-read so that changes made elsewhere since this instance
                // loaded them are kept.
                this._RefreshCurrentTOC();
                this._RefreshPathToStoredItemMap();

                if (addSimpleItems != null)
                {
                    foreach (KeyValuePair<string, SimpleStoredItem> kvp in addSimpleItems)
                    {
                        // An existing key is kept as it is; only new paths are added and mark the
                        // list for upload.
                        if (!this.PathToStoredItemMap.ContainsKey(kvp.Key))
                        {
                            this.PathToStoredItemMap.Add(kvp.Key, kvp.Value);
                            updateListFile = true;
                            if (kvp.Value.IsFile)
                            {
                                updateTocFile = true;
                            }
                        }
                    }
                }

                if (deleteSimpleItems != null)
                {
                    foreach (KeyValuePair<string, SimpleStoredItem> kvp in deleteSimpleItems)
                    {
                        // Removing an absent key changes nothing but still marks the list for
                        // upload.
                        this.PathToStoredItemMap.Remove(kvp.Key);
                        updateListFile = true;
                        if (kvp.Value.IsFile)
                        {
                            updateTocFile = true;
                        }
                    }
                }

                if (addCategories != null)
                {
                    foreach (string categoryPath in addCategories)
                    {
                        // For "/Doors/Interior" this gives "", "Doors" and "Interior"; empty parts
                        // are skipped, and each name is looked up among the direct children of the
                        // previous one.
                        string[] categories = categoryPath.Split(new char[] { '/' });

                        TOCCategory parentCategory = null;
                        for (int i = 0; i < categories.Length; ++i)
                        {
                            if (string.IsNullOrEmpty(categories[i]))
                            {
                                continue;
                            }

                            TOCCategory category = null;
                            if (parentCategory == null)
                            {
                                category = this.CurrentTOC.GetCategoryByName(categories[i], recursively: false);
                            }
                            else
                            {
                                category = parentCategory.GetCategoryByName(categories[i], recursively: false);
                            }

                            if (category == null)
                            {
                                TOCCategory tempCategory = new TOCCategory(categories[i]);
                                tempCategory.DisplayName = categories[i];
                                // A top-level category gets a path under "/", a nested one a path
                                // under its parent's path.
                                tempCategory.Path = ServerPath.Combine(parentCategory != null ? parentCategory.Path : "/",
                                                                      categories[i]);
                                category = tempCategory;
                                if (parentCategory == null)
                                {
                                    this.CurrentTOC.Categories.Add(category);
                                }
                                else
                                {
                                    parentCategory.Children.Add(category);
                                }

                                updateTocFile = true;
                            }

                            parentCategory = category;
                        }
                    }
                }

                if (addFamilies != null)
                {
                    foreach (TOCFamily family in addFamilies)
                    {
                        TOCFamily oldFamily;
                        // A family with the same ID is removed first, so adding acts as replace.
                        if (this.CurrentTOC.TryGetFamily(family.ID, out oldFamily))
                        {
                            this.CurrentTOC.Families.Remove(oldFamily);
                        }
                    }

                    this.CurrentTOC.Families.AddRange(addFamilies);
                    if (addFamilies.Any())
                    {
                        updateTocFile = true;
                        // New or replaced families change what the index must contain.
                        updateIndex = true;
                    }
                }


                TOCFamily updateFamily;
                // Per-family file changes only apply when the family is still in the refreshed
                // TOC.
                if (updateFamilyId != Guid.Empty && this.CurrentTOC.TryGetFamily(updateFamilyId, out updateFamily))
                {
                    if (addTocFiles != null)
                    {
                        // A replaced file's old entry gives way to its new one.
                        updateFamily.Files.RemoveAll(it => addTocFiles.Any(added => PathUtilities.PathsAreEqual(it.FullPath, added.FullPath)));
                        updateFamily.Files.AddRange(addTocFiles);
                        if (addTocFiles.Any())
                        {
                            updateTocFile = true;
                        }
                    }

                    if (deleteTocFiles != null)
                    {
                        foreach (string tocFilePath in deleteTocFiles)
                        {
                            TOCFile tocFile = updateFamily.Files.SingleOrDefault(it =>
                            {
                                return PathUtilities.PathsAreEqual(it.FullPath, tocFilePath);
                            });

                            // toc.xml may not contain all files, such as preview1.dwf.
                            if (tocFile != null)
                            {
                                updateFamily.Files.Remove(tocFile);
                            }
                        }
                    }
                }



                // IDs not present in the TOC are ignored and do not trigger an upload.
                if (deleteFamilies != null && deleteFamilies.Any())
                {
                    foreach (Guid deletedFamilyId in deleteFamilies)
                    {
                        TOCFamily deletedFamily;
                        if (this.CurrentTOC.TryGetFamily(deletedFamilyId, out deletedFamily))
                        {
                            this.CurrentTOC.Families.Remove(deletedFamily);
                            updateTocFile = true;
                            updateIndex = true;
                        }
                    }
                }

                if (deleteCategories != null)
                {
                    foreach (KeyValuePair<string, string> kvp in deleteCategories)
                    {
                        string parentPath = kvp.Value;
                        string delCatName = kvp.Key;
                        // A category under the root is removed from the top-level list; otherwise
                        // it is removed from its parent's children, and a missing parent is
                        // skipped.
                        if (this.IsRootCategoryPath(parentPath))
                        {
                            TOCCategory category = this.CurrentTOC.GetCategoryByName(delCatName, recursively: false);
                            this.CurrentTOC.Categories.Remove(category);
                            updateTocFile = true;
                        }
                        else
                        {
                            TOCCategory parent = this.CurrentTOC.GetCategoryByPath(parentPath);
                            if (parent != null)
                            {
                                TOCCategory category = parent.GetCategoryByName(delCatName, recursively: false);
                                parent.Children.Remove(category);
                                updateTocFile = true;
                            }
                        }
                    }
                }

                // The index is rebuilt before the list and TOC uploads, from the families of the
                // already edited TOC.
                if (updateIndex)
                {
                    // The call is placed before && so it always runs, and each later step still
                    // runs after an earlier failure.
                    succeed = IndexAssets(storageChangeRecorder) && succeed;
                }

                // Progress advances here whether or not the step above ran.
                uploadFinished = uploadFinished + 1;
                this.NotifyUploadProgress(uploadFinished, total, uploadRatio, callbackData);
                if (updateListFile)
                {
                    succeed = UpdateListFile(storageChangeRecorder) && succeed;
                }

                uploadFinished = uploadFinished + 1;
                this.NotifyUploadProgress(uploadFinished, total, uploadRatio, callbackData);
                if (updateTocFile)
                {
                    succeed = UpdateTOCFile(storageChangeRecorder) && succeed;
                }

                uploadFinished = uploadFinished + 1;
                this.NotifyUploadProgress(uploadFinished, total, uploadRatio, callbackData);

                // The result is false if any of IndexAssets, UpdateListFile or UpdateTOCFile
                // fails.
                return succeed;
            }
        }

        /// <summary>
        /// Get all families including children families of category.
        /// </summary>
        private IEnumerable<TOCFamily> _GetAllFamiliesOfCategory(TOCCategory category)
        {
            List<string> categoryPaths = new List<string>();
            this._GetAllPathsOfCategory(category, categoryPaths);

            IEnumerable<TOCFamily> familyItems = from TOCFamily family in this.CurrentTOC.Families
                                                 where categoryPaths.Any(path =>
                                                 {
                                                     return path.Equals(family.CategoryPath,
                                                                        StringComparison.OrdinalIgnoreCase);
                                                 })
                                                 select family;

            return new List<TOCFamily>(familyItems);
        }

        /// <summary>
        /// Collect all sub paths from category including itself.
        /// </summary>
        private void _GetAllPathsOfCategory(TOCCategory category, List<string> categoryPaths)
        {
            categoryPaths.Add(category.Path);

            foreach (TOCCategory child in category.Children)
            {
                this._GetAllPathsOfCategory(child, categoryPaths);
            }
        }

        /// <summary>
        /// Read toc file synchronizely.
        /// </summary>
        private TableOfContents _ReadToc()
        {
            TableOfContents toc = null;
            if (this.CurrentPublicLabel.IsEmpty)
            {
                return new TableOfContents();
            }

            string tocFilePath = GetTOCFileFullPath();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                GetFile(tocFilePath, memoryStream, true /*useCache*/);
                // Rewound so the deserializer reads from the start of what GetFile wrote.
                memoryStream.Position = 0;
                toc = SerializableUtil.Load<TableOfContents>(memoryStream);
            }

            return toc;
        }
        
        /// <summary>
        /// Any failure, in download or in deserialising, is swallowed and gives null. The list.xml
        /// path resolves through GetId's synthetic item and the TOC lookup does not load anything,
        /// so this download never needs the map it is building.
        /// </summary>
        private SerializableDictionary<string, SimpleStoredItem> _ReadList()
        {
            SerializableDictionary<string, SimpleStoredItem> pathToStoreItemMap = null;
            try
            {
                using (Stream stream = new MemoryStream())
                {
                    GetFile(GetListFilePath(), stream, true /*useCache*/);
                    stream.Seek(0, SeekOrigin.Begin);
                    pathToStoreItemMap = SerializableUtil.Load<SerializableDictionary<string, SimpleStoredItem>>(stream);
                }
            }
            catch (Exception )
            {
            }
            
            return pathToStoreItemMap;
        }

        /// <summary>
        /// Read versions.xml in root folder for current label.
        /// </summary>
        private LabelInfo GetCurrentLabelInfo()
        {

            SerializableDictionary<string, LabelInfo> labels;
            try
            {
                ResourceId versionFileId = new ResourceId(_hashAsId? 
                    _hostInfo.VersionFileHash : _hostInfo.VersionFileId);
                using (Stream stream = new MemoryStream())
                {
                    _reader.GetFile(new ResourceId(_hostInfo.RootId), versionFileId, stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    labels = SerializableUtil.Load<SerializableDictionary<string, LabelInfo>>(stream);
                }
            }
            catch (WebException )
            {
                return null;
            }

            if (labels.Count == 0)
            {
                throw new InvalidOperationException(@"There are no public labels on server");
            }

            foreach (KeyValuePair<string, LabelInfo> kvp in labels)
            {
                if (kvp.Value.Active)
                {
                    if (kvp.Value.SupportedClientVersion == _hostInfo.SoftwareVersion)
                    {
                        return kvp.Value;
                    }
                }
            }

            return LabelInfo.Empty;
        }

        /// <summary>
        /// Returns every descendant path under the folder, not only direct children, leaving out
        /// the folder's own entry; with filesOnly, folder entries are left out too. Matching
        /// ignores case.
        /// </summary>
        private IEnumerable<string> GetFolderContents(string folderPath, bool filesOnly)
        {
            ServerPath.EnsureDirectoryTerminated(ref folderPath);

            var childPaths = from entry in this.PathToStoredItemMap
                             where entry.Key.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase) &&
                                   (!entry.Key.Equals(folderPath, StringComparison.OrdinalIgnoreCase))
                             select entry;

            if (filesOnly)
            {
                childPaths = childPaths.Where(item => item.Value.IsFile);
            }

            return childPaths.Select(item => item.Key);
        }

        /// <summary>
        /// True only when the exact path is a key in list.xml; the language fallbacks below use
        /// this to check whether the localised file exists.
        /// </summary>
        private bool ServerPathExists(string serverPath)
        {
            SimpleStoredItem storedItem;
            return this.PathToStoredItemMap.TryGetValue(serverPath, out storedItem);
        }

        // The name of this folder is the name of current public label.
        internal string GetRootFolderPath()
        {
            return ServerPath.Combine(@"/", this.CurrentPublicLabel.Label);
        }

        /// <summary>
        /// Return the index folder path in current label folder.
        /// If there are more than one index folder,
        /// the one of the exactly language of user will be used.
        /// </summary>
        internal string GetIndexFolderPath()
        {
            string folderPath = ServerPath.Combine(this.GetRootFolderPath(),
                                                   GetIndexFolderName(false));
            ServerPath.EnsureDirectoryTerminated(ref folderPath);
            if (!ServerPathExists(folderPath))
            {
                folderPath = ServerPath.Combine(this.GetRootFolderPath(),
                                                GetIndexFolderName(true));
                ServerPath.EnsureDirectoryTerminated(ref folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// Return connector class folder path.
        /// Notes: The connector class folder name is not multi-language,
        /// because it is used by software.
        /// </summary>
        internal string GetConnectorClassFolderPath()
        {
            // No trailing slash; AddConnectorClass terminates it before its folder lookup.
            return ServerPath.Combine(this.GetRootFolderPath(), "ConnectorClasses");
        }

        internal string GetIndexFolderName(bool useDefaultLanguage)
        {
            return this.GetLanguageName("index.{0}", useDefaultLanguage);
        }

        internal string GetCategoriesFileName(bool useDefaultLanguage)
        {
            return this.GetLanguageName("categories.{0}.xml", useDefaultLanguage);
        }

        /// <summary>
        /// The localised categories file is used when listed, otherwise the en-US name unchecked.
        /// </summary>
        internal string GetCategoryFileFullPath()
        {
            string catPath = ServerPath.Combine(GetRootFolderPath(),
                                                this.GetCategoriesFileName(false));
            if (!this.ServerPathExists(catPath))
            {
                catPath = ServerPath.Combine(this.GetRootFolderPath(),
                                             this.GetCategoriesFileName(true));
            }

            return catPath;
        }

        private string GetLocaleMapFileName(bool useDefaultLanguage)
        {
            return this.GetLanguageName("LocaleMap.{0}.xml", useDefaultLanguage);
        }

        /// <summary>
        /// For language "de-DE" the name is "toc.de-DE.xml", or "toc-sub.de-DE.xml" when
        /// subscription content is allowed.
        /// </summary>
        private string GetTOCFileName(bool useDefaultLanguage)
        {
            string tocFileName = this.GetLanguageName("toc.{0}.xml", useDefaultLanguage);

            if (this.AllowSubscriptionContent)
            {
                tocFileName = tocFileName.Replace(@"toc.", @"toc-sub.");
            }

            return tocFileName;
        }

        /// <summary>
        /// Same fallback rule as GetIndexFolderPath: localised name if listed, otherwise en-US.
        /// </summary>
        internal string GetTOCFileFullPath()
        {
            string tocPath = ServerPath.Combine(this.GetRootFolderPath(),
                                                this.GetTOCFileName(false));
            if (!this.ServerPathExists(tocPath))
            {
                tocPath = ServerPath.Combine(this.GetRootFolderPath(),
                                             this.GetTOCFileName(true));
            }

            return tocPath;
        }

        /// <summary>
        /// list.xml has one fixed name with no language part.
        /// </summary>
        internal string GetListFilePath()
        {
            return ServerPath.Combine(this.GetRootFolderPath(), "list.xml");
        }

        internal string GetAssetsFolderName()
        {
            return @"Assets";
        }

        internal string GetAssetsFolderPath()
        {            
            return ServerPath.Combine(this.GetRootFolderPath(),
                                      this.GetAssetsFolderName());
        }

        /// <summary>
        /// Fills {0} in the template with the host language name, or with en-US when the default is
        /// asked for.
        /// </summary>
        private string GetLanguageName(string template, bool useDefaultLanguage)
        {
            return string.Format(template,
                                 useDefaultLanguage ? @"en-US" : _hostInfo.LanguageName);
        }

        /// <summary>        
        /// Create folder, if succeed, parameter folderItem is assigned with
        /// the item created by server.
        /// </summary>
        private ResourceId _CreateServerFolder(ResourceId parentFolderId, string newFolderName,
                                               ref ConsumerHelpers.Storage.Response.XML.StoredItem folderItem,
                                               IStorageChangeRecorder storageChangeRecorder)
        {
            // Check if the folder is existed.
            IEnumerable<ConsumerHelpers.Storage.Response.XML.StoredItem> folders
                                       = _reader.List(parentFolderId, ListType.Folder);
            if (folders != null)
            {
                // The first folder whose name matches is used when several do.
                folderItem = folders.FirstOrDefault(it => it.name.Equals(newFolderName, StringComparison.OrdinalIgnoreCase));
            }

            if (folderItem != null)
            {
                return new ResourceId(folderItem.id);
            }

            ResourceId newFolderId = ResourceId.Null;

            try
            {
                UploadAssetLogUtils.OnBeforeAddFolder(storageChangeRecorder, newFolderName,
                                                       parentFolderId);
                // On success the writer fills folderItem through the ref parameter.
                newFolderId = _writer.NewFolder(parentFolderId, newFolderName, ref folderItem);
                if (!newFolderId.IsNull)
                {
                    UploadAssetLogUtils.OnAfterAddFolder(storageChangeRecorder, newFolderName,
                                                           parentFolderId, newFolderId);
                }
                else
                {
                    UploadAssetLogUtils.OnAbortAddFolder(storageChangeRecorder, newFolderName, 
                                                          parentFolderId);
                }
            }
            catch
            {
                UploadAssetLogUtils.OnAbortAddFolder(storageChangeRecorder, newFolderName,
                                                       parentFolderId);
            }

            return newFolderId;
        }        

        /// <summary>
        /// Deletes a folder on the server; a deletion the recorder reports as done in an earlier
        /// run counts as success. Any exception records an abort and gives false.
        /// </summary>
        private bool _DeleteServerFolder(ResourceId folderId, IStorageChangeRecorder storageChangeRecorder)
        {
            if (UploadAssetLogUtils.IsFolderDeletedLastTime(storageChangeRecorder, folderId))
            {
                return true;
            }
            try
            {
                UploadAssetLogUtils.OnBeforeDeleteFolder(storageChangeRecorder, folderId);
                _writer.DeleteFolder(folderId);
                UploadAssetLogUtils.OnAfterDeleteFolder(storageChangeRecorder, folderId);
            }
            catch
            {
                UploadAssetLogUtils.OnAbortDeleteFolder(storageChangeRecorder, folderId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uploads one file. When the recorder reports it uploaded in an earlier run, the existing
        /// server file with the same name is looked up and returned instead, and its absence
        /// throws. Otherwise the writer uploads it, and on success the cache copy is stamped with
        /// the server's modification time. Any exception records an abort and gives null.
        /// </summary>
        private ConsumerHelpers.Storage.Response.XML.File _UploadFileToServer(string filePath, ResourceId parentFolderId,
                                                                              string serverFolderPath, 
                                                                              bool replaceIfExist, bool makePublic,
                                                                              IStorageChangeRecorder storageChangeRecorder)
        {
            ConsumerHelpers.Storage.Response.XML.File uploadedFile = null;

            if (UploadAssetLogUtils.IsFileUploadedLastTime(storageChangeRecorder, filePath))
            {
                var fileItems = _reader.List(parentFolderId, ListType.File);
                // The match is by local file name, ignoring case, among the files of the parent
                // folder.
                uploadedFile = fileItems.FirstOrDefault(it => it.name.Equals(Path.GetFileName(filePath), StringComparison.OrdinalIgnoreCase)) as ConsumerHelpers.Storage.Response.XML.File;
                
                if (uploadedFile == null)
                {
                    string msg = string.Format("Storage record indicate that {0} has been uploaded, but it doesn't exist on server.", filePath);
                    throw new InvalidOperationException(msg);
                }
            }
            else
            {
                try
                {
                    UploadAssetLogUtils.OnBeforeUploadFile(storageChangeRecorder, filePath);
                    uploadedFile = _writer.UploadFile(filePath, parentFolderId, replaceIfExist, makePublic);
                    

                    if (uploadedFile != null)
                    {
                        string serverFilePath = ServerPath.Combine(serverFolderPath, Path.GetFileName(filePath));
                        string cacheFilePath = this.GetCachePath(serverFilePath);
                        // Stamping the cache copy with the server time lets cache checks compare
                        // it with the server record without downloading.
                        _cache.UpdateCacheFileWriteTime(cacheFilePath, uploadedFile.modified);
                        UploadAssetLogUtils.OnAfterUploadFile(storageChangeRecorder, filePath,
                                                    new ResourceId((string)parentFolderId), new ResourceId(uploadedFile.id));
                    }
                    else
                    {
                        UploadAssetLogUtils.OnAbortUploadFile(storageChangeRecorder, filePath);
                    }
                }
                catch
                {
                    uploadedFile = null;
                    UploadAssetLogUtils.OnAbortUploadFile(storageChangeRecorder, filePath);
                }
            }

            return uploadedFile;
        }

        /// <summary>
        /// Replaces the content of an existing server file. When the recorder reports the update
        /// done in an earlier run, the file is looked up by name in its folder: a null listing
        /// throws, but a missing name gives null. Otherwise the writer updates it, the cache copy
        /// is stamped on success, and any exception records an abort and gives null.
        /// </summary>
        private ConsumerHelpers.Storage.Response.XML.File _UpdateServerFile(string localFilePath, ResourceId parentFolderId,
                                                                            ResourceId fileId, string serverFilePath,
                                                                            string format, 
                                                                            Dictionary<string, string> metaData, 
                                                                            bool makePublic,
                                                                            IStorageChangeRecorder storageChangeRecorder)
        {
            ConsumerHelpers.Storage.Response.XML.File uploadedFile = null;

            if (UploadAssetLogUtils.IsFileUpdatedLastTime(storageChangeRecorder, localFilePath, 
                                                          parentFolderId, fileId))
            {
                var fileItems = _reader.List(parentFolderId, ListType.File);

                if (fileItems == null)
                {
                    string msg = string.Format("Storage record indicate that {0} has been uploaded, but it doesn't exist on server.", localFilePath);
                    throw new InvalidProgramException(msg);
                }

                uploadedFile =  fileItems.FirstOrDefault(it => it.name.Equals(Path.GetFileName(localFilePath), StringComparison.OrdinalIgnoreCase)) as ConsumerHelpers.Storage.Response.XML.File ;
            }
            else
            {
                try
                {
                    UploadAssetLogUtils.OnBeforeUpdateFile(storageChangeRecorder, localFilePath,
                                                            parentFolderId, fileId);

                    uploadedFile = _writer.UpdateFile(localFilePath, parentFolderId, fileId,
                                                         format, metaData, makePublic);
                    if (uploadedFile != null)
                    {
                        // The cache path comes from the server path, which keeps its name even
                        // when the local file name differs.
                        string cacheFilePath = this.GetCachePath(serverFilePath);
                        _cache.UpdateCacheFileWriteTime(cacheFilePath, uploadedFile.modified);
                        UploadAssetLogUtils.OnAfterUpdateFile(storageChangeRecorder, localFilePath,
                                                               parentFolderId, fileId);
                    }
                    else
                    {
                        UploadAssetLogUtils.OnAbortUpdateFile(storageChangeRecorder, localFilePath,
                                                               parentFolderId, fileId);
                    }
                }
                catch
                {
                    uploadedFile = null;
                    UploadAssetLogUtils.OnAbortUpdateFile(storageChangeRecorder, localFilePath,
                                                          parentFolderId, fileId);
                }
            }

            return uploadedFile;
        }

        /// <summary>
        /// Delete file on server synchronizely.
        /// </summary>
        private bool _DeleteServerFile(ResourceId parentFolderId, ResourceId fileId,
                                       IStorageChangeRecorder storageChangeRecorder)
        {
            if (UploadAssetLogUtils.IsFileDeletedLastTime(storageChangeRecorder, parentFolderId, fileId))
            {
                return true;
            }
            try
            {
                UploadAssetLogUtils.OnBeforeDeleteFile(storageChangeRecorder, parentFolderId, fileId);
                _writer.DeleteFile(parentFolderId, fileId);
                UploadAssetLogUtils.OnAfterDeleteFile(storageChangeRecorder, parentFolderId, fileId);
            }
            catch
            {
                UploadAssetLogUtils.OnAbortDeleteFile(storageChangeRecorder, parentFolderId, fileId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Places a category under the label's Assets folder with a trailing slash, for example
        /// "/Doors/Interior" becomes "/Main/Assets/Doors/Interior/". The leading slash is dropped
        /// so the category path is appended beneath Assets.
        /// </summary>
        internal string GetCategoryFolderPath(string categoryPath)
        {
            string parentFolderServerPath = GetAssetsFolderPath();
            ServerPath.EnsureDirectoryTerminated(ref parentFolderServerPath);
            string partPath = categoryPath;
            if (categoryPath.Length > 0 && categoryPath[0] == '/')
            {
                partPath = categoryPath.Substring(1);
            }

            string serverFolderPath = ServerPath.Combine(parentFolderServerPath, partPath);
            ServerPath.EnsureDirectoryTerminated(ref serverFolderPath);

            return serverFolderPath;
        }

        /// <summary>
        /// Null, empty and "/" count as root; any other string, even "//", does not.
        /// </summary>
        private bool IsRootCategoryPath(string categoryPath)
        {
            if (string.IsNullOrEmpty(categoryPath))
            {
                // The format gives "/", so null and empty fall through to the same test as "/".
                categoryPath = string.Format("{0}", '/');
            }

            bool isCurRoot = false;
            if (categoryPath.Length == 1 && categoryPath[0] == '/')
            {
                isCurRoot = true;
            }

            return isCurRoot;
        }

        /// <summary>
        /// Fills a TOC file record from the server's file item. The type is taken from the first
        /// test that matches, in order; the first three look anywhere in the full path, so
        /// "/M/Assets/D/icon.png" is a Thumbnail, and the last two look at the name only. Anything
        /// else is a ModelFile.
        /// </summary>
        private void FeedTOCFileInfo(ref TOCFile tocFile, string fileFullPath,
                                     ConsumerHelpers.Storage.Response.XML.File fileItem)
        {
            tocFile.FullPath = fileFullPath;
            if (fileFullPath.LastIndexOf(@"family.xml", StringComparison.OrdinalIgnoreCase) != -1)
            {
                tocFile.FileType = TOCFile.TOCFileType.FamilyXML;
            }
            else if (fileFullPath.LastIndexOf(@".png", StringComparison.OrdinalIgnoreCase) != -1)
            {
                tocFile.FileType = TOCFile.TOCFileType.Thumbnail;
            }
            else if (fileFullPath.LastIndexOf(@".dwf", StringComparison.OrdinalIgnoreCase) != -1)
            {
                tocFile.FileType = TOCFile.TOCFileType.DwfPreview;
            }
            else if (fileItem.name.IndexOf(@"LocaleMap", StringComparison.OrdinalIgnoreCase) != -1)
            {
                tocFile.FileType = TOCFile.TOCFileType.LocaleMap;
            }
            else if (fileItem.name.IndexOf(@".connectorclass", StringComparison.OrdinalIgnoreCase) != -1)
            {
                tocFile.FileType = TOCFile.TOCFileType.ConnectorClass;
            }
            else
            {
                tocFile.FileType = TOCFile.TOCFileType.ModelFile;
            }

            if (fileItem.aclSpecified)
            {
                tocFile.Hash = fileItem.hash;
            }

            tocFile.Crc = fileItem.crc;
            // An unspecified modification time becomes DateTime.MinValue and an unspecified size
            // becomes 0, which leaves the TOC record incomplete so GetServerFileInfo falls back to
            // headers.
            tocFile.LastModifiedDate = fileItem.modifiedSpecified ? fileItem.modified : DateTime.MinValue;
            tocFile.Size = fileItem.fileSizeSpecified ? fileItem.fileSize : 0;
        }


        /// <summary>
        /// Selects which target bgWorker_GetFile writes to.
        /// </summary>
        private enum GetTargetType
        { 
            File,
            Stream
        }
        
        /// <summary>
        /// Data used by BackgroundWorker for asynchronous getFile operation.
        /// </summary>
        private class AsyncGetData
        {
            /// <summary>
            /// Server path of the file to fetch; it is also the first argument of the finished
            /// callback.
            /// </summary>
            internal string ServerPath;

            // Either LocalFolder or OutputStream should be used.
            // if TargetType == GetTargetType.File, LocalFolder is used,
            // otherwise OutputStream is used.
            internal GetTargetType TargetType;
            internal string LocalFolder;
            internal Stream OutputStream;
            
            /// <summary>
            /// Passed unchanged to the synchronous GetFile.
            /// </summary>
            internal bool UseCache;
            /// <summary>
            /// Called from the worker thread with the server path, a null error and CallbackData,
            /// and only after the download returns normally.
            /// </summary>
            internal GetFinishedDelegate FinishedCallback;
            internal object CallbackData;
            internal BackgroundWorker Worker;            
        }
    }
}
