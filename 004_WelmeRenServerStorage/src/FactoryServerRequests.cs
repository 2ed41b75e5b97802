/*
 * Sends HTTP requests to a factory server whose host comes from a string dictionary loaded once by
 * the static constructor. The requests download files and XML representation data, run paged asset
 * searches, and create, update or delete collections and connector classes. Host-relative calls
 * put the "HostAddress" entry in front of a path that starts with a slash, and downloads end in
 * DownloadToStream, sometimes through a StorageCache keyed by the SHA-256 hex of the file URL.
 * Family downloads gather file infos for each format in parallel, drop duplicates, then sort each
 * file into unit and "2d" subfolders. Searches build "&"/"=" query strings, and ParallelSearcher
 * pages them, handing blocks of up to 100 results to a caller's handler on a chosen scheduler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelmeRen.Collections;
using WelmeRen.Core.Misc;
using WelmeRen.Server.CoreData;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Utils;
using WelmeRen.Web.Storage;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Web.Storage.IO;
using Path = System.IO.Path;

namespace WelmeRen.Server.Storage
{
    /// <summary>
    /// All state is static and set once by the static constructor, so an exception there (such as
    /// unreadable configuration XML) surfaces as a type initialization error on the first use of
    /// any member.
    /// </summary>
    public static class FactoryServerRequests
    {
        /// <summary>
        /// Stays null when neither the configuration file nor the embedded resource is found, and
        /// reading ServerHostUrl then fails.
        /// </summary>
        private static Dictionary<string, string> configurationDictionary;

        /// <summary>
        /// Values are appended without encoding. EscapeUriString in DownloadToStream leaves &amp;
        /// and = as they are, so those characters must not appear inside a search value;
        /// "q=bolt&amp;lang=en" is two terms.
        /// </summary>
        private const string SearchTermSeparator = "&";
        private const string SearchValueSeparator = "=";
        /// <summary>
        /// Content pieces whose names start with this text (any case) are the per-unit XML pieces
        /// of a Family representation.
        /// </summary>
        private const string FamilyUnitXmlPrefix = "family.unit";

        /// <summary>
        /// Maps each search parameter to its query key; indexing with a parameter missing from the
        /// map throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<SearchParam, string> SearchParamStrings;

        /// <summary>
        /// Pages through search results by letting several workers claim consecutive start offsets,
        /// one block of MaxResults each. Each block's list goes to resultHandler as a task on
        /// resultHandlerScheduler. With four workers on offsets 0, 100, 200 and 300 and 250 matches
        /// in all, block 200 returns 50 and ends the search. Block 300 returns none, yet its
        /// handler still runs with an empty list.
        /// </summary>
        private class ParallelSearcher
        {
            /// <summary>
            /// Serves both as the page size sent as maxresults and as the stride between the
            /// offsets that workers claim.
            /// </summary>
            private const int MaxResults = 100;
            private readonly List<Tuple<SearchParam, string>> searchTerms;
            private readonly Action<object> resultHandler;
            private readonly TaskScheduler resultHandlerScheduler;
            /// <summary>
            /// Created only when DoSearch waits for results; otherwise it stays as it was and the
            /// handler tasks are not tracked.
            /// </summary>
            private ThreadSafeList<Task> _searchResultsTasks;
            /// <summary>
            /// The worker count is twice the core count, capped at 5: a 2-core machine gets 4
            /// workers, a 4-core one gets 5.
            /// </summary>
            private int _numParallelSearchTasks = Math.Min(Environment.ProcessorCount * 2, 5);
            /// <summary>
            /// The next block number, read and incremented under _sync so no two workers request
            /// the same offset.
            /// </summary>
            private int blockIndex;
            /// <summary>
            /// Set by the first worker that sees a short block. The others may still finish one
            /// more request each before they see it.
            /// </summary>
            private bool searchCompleted;
            private readonly object _sync = new object();

            /// <summary>
            /// Appends the maxresults term to the caller's list itself, so that list must not be
            /// handed to a second searcher or the term appears twice.
            /// </summary>
            public ParallelSearcher(List<Tuple<SearchParam, string>> searchTerms, Action<object> resultHandler,
                TaskScheduler scheduler)
            {
                this.resultHandler = resultHandler;
                resultHandlerScheduler = scheduler;

                this.searchTerms = searchTerms;
                searchTerms.Add(Tuple.Create(SearchParam.MaxResults, MaxResults.ToString(CultureInfo.InvariantCulture)));
            }

            public int NumParallelSearchTasks
            {
                get { return _numParallelSearchTasks; }
                set { _numParallelSearchTasks = value; }
            }

            /// <summary>
            /// Parallel.For returns only after every worker loop has ended, which means the last
            /// page has been fetched. waitForResults also waits for the handler tasks queued on the
            /// scheduler.
            /// </summary>
            public void DoSearch(bool waitForResults = false)
            {
                Trace.WriteLine("In FactoryServerRequests.DoSearch - waitForResults = " + waitForResults);
                // The list must exist before the workers start, because RunSearchTask adds each
                // handler task to it.
                if (waitForResults)
                    _searchResultsTasks = new ThreadSafeList<Task>();
                try
                {
                    // One iteration per worker, each running the whole SearchTask loop, so the
                    // loop index carries no meaning.
                    Parallel.For(0, NumParallelSearchTasks, SearchTask);
                    if (waitForResults)
                        Task.WaitAll(_searchResultsTasks.ToArray());
                }
                catch (AggregateException e)
                {
                    // Returning false for every inner exception makes Handle throw a new
                    // AggregateException holding all of them, so worker failures still reach the
                    // caller wrapped.
                    e.Handle(ex =>
                    {
                        return false;
                    });
                }
            }

            /// <summary>
            /// Each worker keeps claiming the next offset and fetching it until any worker has seen
            /// a short page.
            /// </summary>
            private void SearchTask(int ignored)
            {
                while (!searchCompleted)
                {
                    int startAt;
                    // Block numbers 0, 1 and 2 give start offsets 0, 100 and 200.
                    lock (_sync) startAt = ((blockIndex++) * MaxResults);
                    if (!RunSearchTask(startAt, searchTerms, resultHandler, resultHandlerScheduler,
                        _searchResultsTasks))
                        searchCompleted = true;
                }
            }

            /// <summary>
            /// Fetches one page synchronously and queues the handler with the result list as its
            /// state argument; the callers cast that object back to List&lt;AssetBasicInfo&gt;.
            /// Returns whether the page was full.
            /// </summary>
            private static bool RunSearchTask(int startAt, IEnumerable<Tuple<SearchParam, string>> searchTerms,
                Action<object> resultHandler, TaskScheduler resultHandlerScheduler,
                ThreadSafeList<Task> searchResultsTasks)
            {
                var results = FactoryServerRequests.DoSearch(searchTerms, startAt);
                // The handler runs on the given scheduler rather than on the worker thread, so
                // callers can move result handling onto a thread of their choice.
                var task = Task.Factory.StartNew(resultHandler, results, CancellationToken.None,
                    TaskCreationOptions.None, resultHandlerScheduler);
                if (searchResultsTasks != null)
                    searchResultsTasks.Add(task);
                // A page of 100 means another may follow; 99 or fewer ends the search.
                return results.Count >= MaxResults;
            }
        }

        /// <summary>
        /// Shared by every cached download; local entry names come from GetCacheRelativePath.
        /// </summary>
        private static StorageCache FileCache;

        /// <summary>
        /// Fills the parameter map first, then loads the configuration. A file beside the assembly
        /// wins over the embedded resource: an assembly at "X.dll" looks for "X.dll.config" on
        /// disk, then for a manifest resource named with the namespace prefix plus "X.dll.config".
        /// </summary>
        static FactoryServerRequests()
        {
            configurationDictionary = null;
            FileCache = new StorageCache(GetCacheRelativePath);
            SearchParamStrings = new Dictionary<SearchParam, string>
            {
                { SearchParam.Query, "q" },
                { SearchParam.Collection, "collection" },
                { SearchParam.Language, "lang" },
                { SearchParam.MaxResults, "maxresults" },
                { SearchParam.Start, "start" },
                { SearchParam.Id, "id" },
                { SearchParam.Owner, "ownerid" },
                { SearchParam.ProductVersion, "productversion" },
                { SearchParam.IncludeSubscription, "includesubscription" },
                { SearchParam.Key, "key" },
                { SearchParam.Unit, "unit" }
            };

            var currentAssemblyPath = Assembly.GetExecutingAssembly().Location;
            var configFilePath = currentAssemblyPath + ".config";
            Stream stream = null;
            try
            {
                if (File.Exists(configFilePath))
                    stream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read);
                else
                {
                    // FileInfo.Name drops the directory, so only the file name goes into the
                    // resource name.
                    stream = Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("WelmeRen.Server.Storage." + new FileInfo(configFilePath).Name);
                }
                // A null stream, meaning the resource is missing too, leaves
                // configurationDictionary null.
                if (stream != null) configurationDictionary = SerializableUtil.Load<SerializableDictionary<string, string>>(stream);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The stream is disposed on both success and failure.
                if (stream != null) stream.Dispose();
            }
        }

        /// <summary>
        /// Read on every call and joined directly to paths that begin with "/"; no separator is
        /// inserted, and a missing key throws KeyNotFoundException.
        /// </summary>
        public static string ServerHostUrl
        {
            get { return configurationDictionary["HostAddress"]; }
        }

        /// <summary>
        /// Naming entries by the URL's hash maps the same URL to the same entry every time and
        /// gives 64-character names, whatever the URL's length or characters.
        /// </summary>
        private static string GetCacheRelativePath(string fileUrl)
        {
            return sha256(fileUrl);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and writes each of the 32 bytes as two lowercase hex digits; "x2"
        /// keeps leading zeros, so byte 0x0A becomes "0a".
        /// </summary>
        private static string sha256(string randomString)
        {
            SHA256Managed crypt = new SHA256Managed();
            StringBuilder hash = new StringBuilder();
            if (crypt != null)
            {
                byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(randomString));
                foreach (byte theByte in crypto)
                {
                    hash.Append(theByte.ToString("x2", CultureInfo.InvariantCulture));
                }
            }
            return hash.ToString();
        }


        /// <summary>
        /// Null content yields false.
        /// </summary>
        private static bool IsFactoryUnitXmlContentPiece(this AssetRepresentationContentPiece content)
        {
            if (content == null)
            {
                return false;
            }

            return content.Name.StartsWith(
                FamilyUnitXmlPrefix,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// For Family format pieces that are unit XML, the unit comes from the name and overrides
        /// entityUnit: a name containing "Imperial" (any case) gives Imperial, any other gives
        /// Metric. For every other piece entityUnit is kept. Image and video formats get
        /// EntityRelType "2d", which DownloadFiles turns into a subfolder; all other formats get an
        /// empty string.
        /// </summary>
        public static AssetServerFileInfo CreateAssetServerFileInfo(AssetRepresentationContentPiece content,
            RepresentationFormat format, DateTime timeLastModified, string entityUnit = null)
        {
            string measureType = entityUnit;
            if ((format == RepresentationFormat.Family) && content.IsFactoryUnitXmlContentPiece())
            {
                if (content.Name.Contains(FactoryServerMeasureType.Imperial.ToString(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    measureType = FactoryServerMeasureType.Imperial.ToString();
                }
                else
                {
                    measureType = FactoryServerMeasureType.Metric.ToString();
                }
            }
            return new AssetServerFileInfo
            {
                FileUrl = content.AbsolutePath,
                FileSize = content.Size,
                CRC = content.CRC,
                ModificationTimeUtc = timeLastModified,
                EntityName = content.Name,
                EntityUnit = measureType,
                EntityRelType =
                    ((format == RepresentationFormat.Image2d) || (format == RepresentationFormat.Image3d) ||
                     (format == RepresentationFormat.BimImage2d) || (format == RepresentationFormat.OverViewVideo) ||
                     (format == RepresentationFormat.CollapsedVideo) || (format == RepresentationFormat.ExtendedVideo) ||
                     (format == RepresentationFormat.DisassemblyVideo) ||
                     (format == RepresentationFormat.ReassemblyVideo))
                        ? "2d"
                        : String.Empty
            };
        }

        /// <summary>
        /// Sets no unit or relation type, so nothing adds subfolders for these files; they are
        /// saved straight into the target path.
        /// </summary>
        public static AssetServerFileInfo CreateAssetServerFileInfo(ConnectorClass connectorClass)
        {
            return new AssetServerFileInfo
            {
                FileUrl = connectorClass.AbsolutePath,
                FileSize = connectorClass.Size,
                CRC = connectorClass.CRC,
                ModificationTimeUtc = connectorClass.UpdatedUTC,
                EntityName = connectorClass.Name
            };
        }


        /// <summary>
        /// Sends a HEAD request to the configured host. Any exception, including a failed
        /// configuration lookup or a WebException from an error status, yields false.
        /// </summary>
        public static Boolean TryConnectToFactoryServer()
        {
            var connectOK = true;
            try
            {
                var req = (HttpWebRequest) WebRequest.Create(FactoryServerRequests.ServerHostUrl);
                req.Method = "HEAD";
                // The response is only opened and disposed; reaching it without an exception is
                // the whole test.
                using (var temp = req.GetResponse())
                {
                }
            }
            catch
            {
                connectOK = false;
            }

            return connectOK;
        }

        public static void DownloadToStream(ServerFileInfo serverFileInfo, Stream outputStream)
        {
            DownloadToStream(serverFileInfo.FileUrl, outputStream);
        }

        /// <summary>
        /// Opens the escaped URL with a FactoryWebClient and copies the body into outputStream from
        /// its current position. If TryOpenRead returns null, nothing is written and no exception
        /// is raised here.
        /// </summary>
        public static void DownloadToStream(string url, Stream outputStream, AuthenticationType authType = AuthenticationType.None)
        {
            // EscapeUriString percent-encodes characters such as spaces but leaves ?, & and =
            // alone, so a URL with a query keeps its structure; an existing "%20" becomes "%2520".
            url = Uri.EscapeUriString(url);
            using (var client = new FactoryWebClient(authType, "GET", true)
            )
            {
                using (var asset = client.TryOpenRead(url))
                {
                    if (asset != null)
                    {
                        asset.CopyTo(outputStream);
                    }
                }
            }
        }

        /// <summary>
        /// pathAndQuery must begin with "/", because it is concatenated to the host as is.
        /// </summary>
        public static void FactoryDownloadToStream(string pathAndQuery, Stream outputStream,
            AuthenticationType authType = AuthenticationType.None)
        {
            var url = ServerHostUrl + pathAndQuery;
            DownloadToStream(url, outputStream, authType);
        }


        /// <summary>
        /// Passes the ServerFileInfo overload of DownloadToStream to the cache as the fetch step
        /// for misses.
        /// </summary>
        public static void DownloadFile(ServerFileInfo serverFileInfo, Stream outputStream)
        {
            FileCache.DownloadViaCache(serverFileInfo, outputStream, DownloadToStream);
        }

        /// <summary>
        /// With useCache false, FileMode.Create overwrites an existing file of the same name.
        /// </summary>
        public static void DownloadFile(ServerFileInfo serverFileInfo, string targetDirectory, string targetName,
            bool useCache = true)
        {
            // The name is checked before the directory is created, so a rejected name leaves no
            // new directory behind.
            var realPath = CombineWithinDirectory(targetDirectory, targetName);
            PathUtilities.EnsureDirectoryExists(targetDirectory);
            if (useCache)
            {
                FileCache.DownloadViaCache(serverFileInfo, realPath, DownloadToStream);
            }
            else
            {
                using (var file = new FileStream(realPath, FileMode.Create))
                {
                    DownloadToStream(serverFileInfo, file);
                }
            }
        }

        /// <summary>
        /// Returns the combined path only if it resolves strictly inside the directory, comparing
        /// without regard to case. With directory "C:\t": "a.xml" gives "C:\t\a.xml" and passes;
        /// "..\a.xml" resolves to "C:\a.xml" and fails; "." resolves to "C:\t\", no longer than the
        /// base, and fails; a rooted name replaces the directory in Path.Combine and fails. A null
        /// directory is taken relative to the current directory.
        /// </summary>
        private static string CombineWithinDirectory(string directory, string name)
        {
            var combined = Path.Combine(directory ?? String.Empty, name);
            // Combining with "." and then ending with exactly one separator makes "C:\t" and
            // "C:\t\" both give "C:\t\". The trailing separator stops "C:\tmp\x" from matching the
            // base "C:\t".
            var basePath = Path.GetFullPath(Path.Combine(directory ?? String.Empty, "."))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= basePath.Length)
            {
                throw new ArgumentException("The file name must refer to a file inside the target directory.", "name");
            }
            return combined;
        }

        /// <summary>
        /// Downloads in parallel without the cache. Each file goes under localFolder, then Imperial
        /// or Metric when its unit matches (any case), then its relation type: unit "imperial" with
        /// "2d" lands in localFolder\Imperial\2d. Progress is reported once at zero, then after
        /// each file.
        /// </summary>
        private static void DownloadFiles(List<AssetServerFileInfo> filesToDownload, string localFolder,
            DownloadProcessArgument arg)
        {
            int downloadFinished = 0;
            var total = filesToDownload.Count;
            var handler = (arg != null) ? arg.DownloadRatioHandler : null;
            object callbackData = (arg != null) ? arg.CallbackData : null;
            NotifyDownloadProgress(downloadFinished, total, handler, callbackData);
            var parallelOptions = ParallelUtils.CreateDefaultDownloadParallelOption();
            Parallel.ForEach(filesToDownload, parallelOptions,
                info =>
                {
                    if (arg != null)
                    {
                        // Cancellation is checked only as each item starts, so downloads already
                        // running finish; the exception reaches the caller through
                        // Parallel.ForEach.
                        arg.CancellationToken.ThrowIfCancellationRequested();
                    }

                    var realFolder = localFolder;
                    if (info != null)
                    {
                        // A unit other than Imperial or Metric adds no unit folder.
                        if (!String.IsNullOrEmpty(info.EntityUnit))
                        {
                            if (String.Compare(info.EntityUnit, FactoryServerMeasureType.Imperial.ToString(),
                                StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                realFolder = Path.Combine(realFolder, "Imperial");
                            }
                            else if (String.Compare(info.EntityUnit, FactoryServerMeasureType.Metric.ToString(),
                                StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                realFolder = Path.Combine(realFolder, "Metric");
                            }
                        }

                        if (!String.IsNullOrEmpty(info.EntityRelType))
                        {
                            realFolder = Path.Combine(realFolder, info.EntityRelType);
                        }
                        // Null entries are skipped and not counted, so the final ratio then stays
                        // below 1.
                        DownloadFile(info, realFolder, info.EntityName, false);
                        Interlocked.Increment(ref downloadFinished);
                        // Called from worker threads, so the progress handler may run on several
                        // threads at once.
                        NotifyDownloadProgress(downloadFinished, total, handler, callbackData);
                    }
                });
        }

        /// <summary>
        /// url is absolute and is not prefixed with the host. An asset URL ending "/abc" with
        /// format Family and unit Imperial becomes ".../abc/Representations/Family?unit=Imperial".
        /// Any unit other than None and Metric is sent as Imperial.
        /// </summary>
        private static RepresentationData DownloadRepresentationData(string url, RepresentationFormat format,
            CaasAvailabilityType availability, FactoryServerMeasureType unit = FactoryServerMeasureType.None)
        {
            var pathAndQuery = new StringBuilder(url + @"/Representations/" + format.ToString());
            if (unit != FactoryServerMeasureType.None)
            {
                pathAndQuery.Append("?");
                pathAndQuery.Append(SearchParamStrings[SearchParam.Unit])
                    .Append(@"=").Append((unit == FactoryServerMeasureType.Metric)
                    ? "Metric"
                    : "Imperial");
            }
            using (MemoryStream repDataStream = new MemoryStream())
            {
                // Private representations require a signed request; all others go unsigned.
                var authType = availability == CaasAvailabilityType.Private
                    ? AuthenticationType.MustSign
                    : AuthenticationType.None;
                DownloadToStream(pathAndQuery.ToString(), repDataStream, authType);
                repDataStream.Flush();
                // Rewinds the buffer so the XML loader reads from the start.
                repDataStream.Position = 0;

                return SerializableUtil.Load<RepresentationData>(repDataStream);
            }
        }

        /// <summary>
        /// Saves every content piece flat into localFolder through the cache; unit and "2d"
        /// subfolders are not applied here.
        /// </summary>
        public static void DownloadRepresentationFile(string url, string localFolder, RepresentationFormat format,
            CaasAvailabilityType availability)
        {
            var repData = DownloadRepresentationData(url, format, availability);
            if ((repData != null) && (repData.Contents != null) && (repData.Contents.Count > 0))
            {
                foreach (var content in repData.Contents)
                {
                    var fileInfo = CreateAssetServerFileInfo(content, format, repData.UpdatedUTC);
                    DownloadFile(fileInfo, localFolder, fileInfo.EntityName);
                }
            }
        }

        /// <summary>
        /// Family, Image2d and Image3d are fetched once without a unit. Every other format is
        /// fetched once per unit type, and that unit is recorded on its files. All file infos are
        /// gathered with duplicates dropped and then downloaded by DownloadFiles. An empty formats
        /// list reports no progress, because the total is zero.
        /// </summary>
        public static void DownloadFamily(string url, string localFolder, CaasAvailabilityType availability,
            IList<RepresentationFormat> formats, IList<FactoryServerMeasureType> unitTypes, DownloadProcessArgument arg)
        {
            ConcurrentBag<AssetServerFileInfo> fileInfos = new ConcurrentBag<AssetServerFileInfo>();

            // Processes the calling thread's pending window messages once before the blocking
            // parallel work begins.
            System.Windows.Forms.Application.DoEvents();
            var parallelOptions = ParallelUtils.CreateDefaultDownloadParallelOption();
            Parallel.ForEach(formats, parallelOptions, format =>
            {
                switch (format)
                {
                    case RepresentationFormat.Family:
                    case RepresentationFormat.Image2d:
                    case RepresentationFormat.Image3d:
                        var repData = DownloadRepresentationData(url,
                            format, availability);
                        if ((repData != null) && (repData.Contents != null))
                        {
                            // A representation whose Contents is null is skipped, as in
                            // DownloadRepresentationFile.
                            foreach (var content in repData.Contents)
                            {
                                var fileInfo = CreateAssetServerFileInfo(content, format,
                                    repData.UpdatedUTC);
                                AddFileToDownloadWithoutDuplication(fileInfos, fileInfo);
                            }
                        }
                        break;
                    default:
                        foreach (var unitType in unitTypes)
                        {
                            var unitRepData = DownloadRepresentationData(url,
                                format, availability, unitType);
                            if ((unitRepData != null) && (unitRepData.Contents != null))
                            {
                                foreach (var unitContent in unitRepData.Contents)
                                {
                                    var unitFileInfo = CreateAssetServerFileInfo(unitContent,
                                        format, unitRepData.UpdatedUTC, unitType.ToString());
                                    AddFileToDownloadWithoutDuplication(fileInfos, unitFileInfo);
                                }
                            }
                        }
                        break;
                }
            });
            DownloadFiles(fileInfos.ToList(), localFolder, arg);
            // clear the fileInfos then set it to null
            fileInfos.Clear();
            fileInfos = null;
        }

        /// <summary>
        /// Two infos are duplicates when name, unit and relation type all match ignoring case; two
        /// nulls compare equal. The first one added is kept, and null arguments are ignored.
        /// </summary>
        private static void AddFileToDownloadWithoutDuplication(ConcurrentBag<AssetServerFileInfo> fileInfos, AssetServerFileInfo targetFileInfo)
        {
            if ((fileInfos == null) || (targetFileInfo == null))
            {
                return;
            }
            foreach (var fileInfo in fileInfos)
            {
                if (String.Compare(fileInfo.EntityName, targetFileInfo.EntityName,
                                     StringComparison.OrdinalIgnoreCase) == 0
                        &&
                        String.Compare(fileInfo.EntityUnit, targetFileInfo.EntityUnit,
                                        StringComparison.OrdinalIgnoreCase) == 0
                          &&
                        String.Compare(fileInfo.EntityRelType, targetFileInfo.EntityRelType,
                                        StringComparison.OrdinalIgnoreCase) == 0
                        )
                {
                    // there's already item in the target list, hence skip
                    return;
                }
            }
            // haven't found any duplicates, hence add it
            fileInfos.Add(targetFileInfo);
        }

        /// <summary>
        /// Unsigned GET of the asset's comments; assetId goes into the path with only
        /// EscapeUriString applied.
        /// </summary>
        public static IEnumerable<AssetComment> DownloadComments(string assetId)
        {
            var pathAndQuery = @"/API/factory/v3/assetcomments/" + assetId;
            using (var stream = new MemoryStream())
            {
                FactoryDownloadToStream(pathAndQuery, stream);
                stream.Flush();
                stream.Position = 0;

                return SerializableUtil.Load<AssetComment[]>(stream);
            }
        }

        /// <summary>
        /// Gathers every page through a handler that keeps only items passing predicate; no
        /// predicate keeps all. The overload used waits for all handler tasks, so the bag is
        /// complete on return, though the order across pages is not kept.
        /// </summary>
        public static IEnumerable<AssetBasicInfo> SearchAllAssets(CaasAvailabilityType availability, string ownerId,
            string language, Func<AssetBasicInfo, bool> predicate = null, bool filterByVersion = true)
        {
            var results = new ConcurrentBag<AssetBasicInfo>();
            SearchAllAssets(availability, ownerId, language, o => results.AddFromEnumerable(((List<AssetBasicInfo>) o)
                .Where(assetInfo => ((predicate != null) ? predicate(assetInfo) : true))),
                filterByVersion: filterByVersion);
            return results.AsEnumerable();
        }

        /// <summary>
        /// TaskScheduler.Current is the scheduler of the running task, or the default scheduler
        /// outside a task.
        /// </summary>
        public static void SearchAllAssets(CaasAvailabilityType availability, string ownerId, string language,
            Action<object> resultHandler, bool waitForResults = true, bool filterByVersion = true)
        {
            SearchAllAssets(availability, ownerId, language, resultHandler, TaskScheduler.Current, waitForResults,
                filterByVersion);
        }

        /// <summary>
        /// Builds the terms in a fixed order: language, owner, then version; the searcher then
        /// appends maxresults. Public availability uses the fixed owner name below, which DoSearch
        /// recognises to send unsigned. Private availability requires ownerId, and other kinds add
        /// an owner only when one is given.
        /// </summary>
        public static void SearchAllAssets(CaasAvailabilityType availability, string ownerId, string language,
            Action<object> resultHandler, TaskScheduler scheduler, bool waitForResults = true, bool filterByVersion = true)
        {

            var searchTerms = new List<Tuple<SearchParam, string>>();
            if (!string.IsNullOrEmpty(language))
                searchTerms.Add(Tuple.Create(SearchParam.Language, language));
            if (availability == CaasAvailabilityType.Public)
                searchTerms.Add(Tuple.Create(SearchParam.Owner, "Autodesk"));
            else
            {
                if((availability == CaasAvailabilityType.Private) && String.IsNullOrEmpty(ownerId))
                    throw new ArgumentException("ownerId must be provided if availability is Private");
                if(!String.IsNullOrEmpty(ownerId))
                    searchTerms.Add(Tuple.Create(SearchParam.Owner, ownerId));
            }
            if (filterByVersion)
            {
                searchTerms.Add(CreateVersionSearchTerm(FactoryServerConstants.CurrentProductVersion));
            }

            ParallelSearcher searcher = new ParallelSearcher(searchTerms, resultHandler, scheduler);
            searcher.DoSearch(waitForResults);
        }

        /// <summary>
        /// Empty input throws ArgumentNullException. Whitespace-only input passes the check and is
        /// sent as an empty query after Trim.
        /// </summary>
        public static IEnumerable<AssetBasicInfo> SearchAssets(string searchString, string language)
        {
            if (string.IsNullOrEmpty(searchString)) throw new ArgumentNullException("searchString");
            return SearchAssets(
                new List<Tuple<SearchParam, string>>
                {
                    Tuple.Create(SearchParam.Query, searchString.Trim())
                }, language);
        }

        /// <summary>
        /// Always adds the current version term before the caller's criteria and waits for every
        /// page before returning.
        /// </summary>
        public static IEnumerable<AssetBasicInfo> SearchAssets(
            IEnumerable<Tuple<SearchParam, string>> criteria, string language)
        {
            var searchTerms = new List<Tuple<SearchParam, string>>();
            if (!string.IsNullOrEmpty(language))
                searchTerms.Add(Tuple.Create(SearchParam.Language, language));
            searchTerms.Add(CreateVersionSearchTerm(FactoryServerConstants.CurrentProductVersion));
            searchTerms.AddRange(criteria);

            ConcurrentBag<AssetBasicInfo> results = new ConcurrentBag<AssetBasicInfo>();

            ParallelSearcher searcher = new ParallelSearcher(searchTerms, o => results.AddFromEnumerable((List<AssetBasicInfo>) o), TaskScheduler.Current);
            searcher.DoSearch(true);
            return results;
        }

        /// <summary>
        /// Searches sequentially in batches of up to 32 comma-joined ids: 70 ids give batches of
        /// 32, 32 and 6. Each batch sends no maxresults or start term, so one response is read per
        /// batch. A WebException stops the loop and returns what was gathered; other exceptions
        /// propagate.
        /// </summary>
        public static IEnumerable<AssetBasicInfo> SearchByFamilyIds(Guid[] familyIds, string language = null)
        {
            var results = new List<AssetBasicInfo>();
            int blockSize = 32;

            int familyIdIndex = 0;

            while (familyIdIndex < familyIds.Length)
            {
                var searchTerms = new List<Tuple<SearchParam, string>>();

                var sb = new StringBuilder();
                var numItems = 0;
                for (int i = familyIdIndex; i < familyIds.Length; i++)
                {
                    if (numItems >= blockSize) break;
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(familyIds[i].ToString());
                    numItems++;
                }
                searchTerms.Add(Tuple.Create(SearchParam.Id, sb.ToString()));

                searchTerms.Add(CreateVersionSearchTerm(FactoryServerConstants.CurrentProductVersion));

                try
                {
                    var foundResults = DoSearch(searchTerms);
                    if (foundResults != null)
                        results.AddRange(foundResults);
                }
                catch (WebException)
                {
                    // nothing to do - just bail out - we have whatever previous results we got.
                    break;
                }

                // Advancing by blockSize matches the ids consumed, because the inner loop takes at
                // most 32 and the last batch ends the loop.
                familyIdIndex += blockSize;
            }
            return results;
        }

        /// <summary>
        /// The path prefix is written together with the first term, so at least one term is
        /// required; every caller here supplies one. Requests are signed if possible unless an
        /// owner term carries the fixed public owner name.
        /// </summary>
        private static List<AssetBasicInfo> DoSearch(IEnumerable<Tuple<SearchParam, string>> searchTerms,
            int startAt = 0)
        {
            AuthenticationType authType = AuthenticationType.SignIfPossible;

            var pathAndQueryBuilder = new StringBuilder();

            foreach (var term in searchTerms)
            {
                if (pathAndQueryBuilder.Length == 0)
                    pathAndQueryBuilder.Append("/API/factory/v3/assets/?");
                else
                    pathAndQueryBuilder.Append(SearchTermSeparator);

                pathAndQueryBuilder.Append(SearchParamStrings[term.Item1]).Append(SearchValueSeparator).Append(term.Item2);

                if ((term.Item1 == SearchParam.Owner) && (term.Item2 == "Autodesk"))
                {
                    authType = AuthenticationType.None;
                }
            }

            AddSearchStart(startAt, pathAndQueryBuilder);

            using (var stream = new MemoryStream())
            {
                var pathAndQuery = pathAndQueryBuilder.ToString();
                FactoryDownloadToStream(pathAndQuery, stream, authType);
                stream.Flush();
                stream.Position = 0;
                var resultList = SerializableUtil.Load<ResultList<AssetBasicInfo>>(stream);
                // An empty or null response becomes an empty list.
                return resultList == null ? new List<AssetBasicInfo>() : resultList.ResultData;
            }
        }

        /// <summary>
        /// None yields an empty value, "productversion=". Otherwise it lists every version from
        /// V_2013 up to the desired one, stepping through consecutive enum values: a desired
        /// version two steps above V_2013 gives three comma-separated entries.
        /// </summary>
        private static Tuple<SearchParam, string> CreateVersionSearchTerm(FactoryServerProductVersion desireVersion)
        {
            if (desireVersion == FactoryServerProductVersion.None)
                return Tuple.Create(SearchParam.ProductVersion, string.Empty);

            var sb = new StringBuilder();
            for (var v = FactoryServerProductVersion.V_2013; v <= desireVersion; v++)
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append(v.ToPropertyString());
            }
            return Tuple.Create(SearchParam.ProductVersion, sb.ToString());

        }

        /// <summary>
        /// Offset 0 (the first page) adds nothing; 200 appends "&amp;start=200". The separator is
        /// always "&amp;" because terms already precede it.
        /// </summary>
        private static void AddSearchStart(int startAt, StringBuilder pathAndQueryBuilder)
        {
            if (startAt <= 0) return;

            pathAndQueryBuilder.Append(SearchTermSeparator).Append(SearchParamStrings[SearchParam.Start]).Append(SearchValueSeparator)
                .Append(startAt.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Unsigned GET; a null lang appends nothing and is sent as "lang=".
        /// </summary>
        public static ResultList<CategoryInfo> DownloadSystemCategories(string lang)
        {
            var pathAndQuery = new StringBuilder();
            pathAndQuery.Append(@"/API/factory/v3/systemcategories").Append("?");

            pathAndQuery.Append(SearchParamStrings[SearchParam.Language]).Append(@"=").Append(lang);
            using (var stream = new MemoryStream())
            {
                FactoryDownloadToStream(pathAndQuery.ToString(), stream);
                stream.Flush();
                stream.Position = 0;
                return SerializableUtil.Load<ResultList<CategoryInfo>>(stream);
            }
       }


        /// <summary>
        /// Lists connector classes of the fixed public owner in the given language, then downloads
        /// each through the cache into targetPath in parallel. Returning false from Handle rethrows
        /// all download failures wrapped in one AggregateException.
        /// </summary>
        public static void DownloadConnectorClasses(string lang, string targetPath)
        {
            var pathAndQuery = new StringBuilder();
            pathAndQuery.Append(@"/API/factory/v3/connectorclasses/").Append("?");
            pathAndQuery.Append(SearchParamStrings[SearchParam.Owner]).Append(@"=").Append(@"Autodesk");
            pathAndQuery.Append(SearchTermSeparator);
            pathAndQuery.Append(SearchParamStrings[SearchParam.Language]).Append(@"=").Append(lang);
            using (var stream = new MemoryStream())
            {
                try
                {
                    FactoryDownloadToStream(pathAndQuery.ToString(), stream);
                    stream.Flush();
                    stream.Position = 0;
                    ConnectorClass[] connectorClassObjects = SerializableUtil.Load<ConnectorClass[]>(stream);
                    try
                    {
                        var parallelOptions = ParallelUtils.CreateDefaultDownloadParallelOption();
                        Parallel.ForEach(connectorClassObjects, parallelOptions, (connectorClassObject) =>
                        {
                            DownloadFile(CreateAssetServerFileInfo(connectorClassObject), targetPath,
                                connectorClassObject.Name);
                        });
                    }
                    catch (AggregateException e)
                    {
                        e.Handle(ex =>
                        {
                            return false;
                        });
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks the class up by an id built from owner and name, signing if possible, and
        /// downloads only when exactly one match comes back; none or several do nothing.
        /// </summary>
        public static void DownloadConnectorClass(string ownerId, string connectorClassName, string targetPath)
        {
            var pathAndQuery = new StringBuilder();
            pathAndQuery.Append(@"/API/factory/v3/connectorclasses/").Append("?");
            pathAndQuery.Append(SearchParamStrings[SearchParam.Id]).Append(@"=")
                .Append(FactoryServerConstants.GetUserConnectorClassId(ownerId, connectorClassName));
            using (var stream = new MemoryStream())
            {
                FactoryDownloadToStream(pathAndQuery.ToString(), stream, AuthenticationType.SignIfPossible);
                stream.Flush();
                stream.Position = 0;
                var connectorClasses = SerializableUtil.Load<ConnectorClass[]>(stream);
                if (connectorClasses.Count() == 1)
                {
                    DownloadFile(CreateAssetServerFileInfo(connectorClasses[0]), targetPath, connectorClasses[0].Name);
                }

            }
        }

        /// <summary>
        /// Same lookup as DownloadConnectorClass but always signed; exactly one match counts as
        /// existing.
        /// </summary>
        private static bool DoesConnectorClassExist(string ownerId, string connectorClassName)
        {
            var pathAndQuery = new StringBuilder();
            pathAndQuery.Append(@"/API/factory/v3/connectorclasses/").Append("?");
            pathAndQuery.Append(SearchParamStrings[SearchParam.Id]).Append(@"=")
                .Append(FactoryServerConstants.GetUserConnectorClassId(ownerId, connectorClassName));
            var exist = false;
            using (var stream = new MemoryStream())
            {
                FactoryDownloadToStream(pathAndQuery.ToString(), stream, AuthenticationType.MustSign);
                stream.Flush();
                stream.Position = 0;
                var connectorClasses = SerializableUtil.Load<ConnectorClass[]>(stream);
                if (connectorClasses.Count() == 1)
                {
                    exist = true;
                }
            }
            return exist;
        }

        /// <summary>
        /// Missing input returns an empty ConnectorClass without contacting the server. Otherwise
        /// an existence check picks the request: PUT to ".../connectorclasses/{id}/" when the class
        /// exists, or POST to the list path. The server's reply is returned.
        /// </summary>
        public static ConnectorClass PublishConnectorClass(string ownerId, string connectorClassName,
            ConnectorClass connectorClassInfo)
        {
            var result = new ConnectorClass();
            if(string.IsNullOrEmpty(ownerId)) return result;
            if(string.IsNullOrEmpty(connectorClassName)) return result;
            if (connectorClassInfo == null) return result;

            var urlRequest = new StringBuilder();
            urlRequest.Append(@"/API/factory/v3/connectorclasses/");
            if (DoesConnectorClassExist(ownerId, connectorClassName))
            {
                // "PUT"
                urlRequest.Append(FactoryServerConstants.GetUserConnectorClassId(ownerId, connectorClassName));
                urlRequest.Append(@"/");
                using (new OperationTimer("UpdateConnectorClass"))
                {
                    result = SendRequest<ConnectorClass>(urlRequest.ToString(), @"PUT", connectorClassInfo,
                        SerializableUtil.XmlSettings.Readable);
                }
            }
            else
            {
                // "POST"
                using (new OperationTimer("CreateConnectorClass"))
                {
                    result = SendRequest<ConnectorClass>(urlRequest.ToString(), @"POST", connectorClassInfo,
                        SerializableUtil.XmlSettings.Readable);
                }
            }
            return result;
        }

        /// <summary>
        /// A blank prefix returns an empty sequence without a request; otherwise it sends an
        /// unsigned "key=prefix&amp;lang=language" query.
        /// </summary>
        public static IEnumerable<string> GetSearchSuggestions(string prefix, string language)
        {
            if (string.IsNullOrWhiteSpace(prefix))
            {
                return Enumerable.Empty<string>();
            }

            var query = new StringBuilder(@"/API/factory/v3/autosuggestions/?");
            query.Append(SearchParamStrings[SearchParam.Key]).Append(SearchValueSeparator).Append(prefix);
            query.Append(SearchTermSeparator).Append(SearchParamStrings[SearchParam.Language]).Append(SearchValueSeparator).Append(language);

            using (var stream = new MemoryStream())
            {
                FactoryDownloadToStream(query.ToString(), stream);
                stream.Flush();
                stream.Position = 0;
                return SerializableUtil.Load<string[]>(stream);
            }
        }

        /// <summary>
        /// Signed listing of one owner's collections; a null result list returns null.
        /// </summary>
        public static IList<CollectionBasicInfo> SearchCollections(string ownerId)
        {
            var pathAndQuery = new StringBuilder(@"/API/factory/v3/collections/").Append("?");
            pathAndQuery.Append(SearchParamStrings[SearchParam.Owner]).Append(SearchValueSeparator).Append(ownerId);

            using (var stream = new MemoryStream())
            {
                FactoryDownloadToStream(pathAndQuery.ToString(), stream, AuthenticationType.MustSign);
                stream.Flush();
                stream.Position = 0;
                var collections = SerializableUtil.Load<ResultList<CollectionBasicInfo>>(stream);
                return collections == null ? null : collections.ResultData;
            }
        }

        public static CollectionFullInfo GetCollection(string collectionId)
        {
            var pathAndQuery = @"/API/factory/v3/collections/" + collectionId;

            using (var stream = new MemoryStream())
            {
                FactoryDownloadToStream(pathAndQuery.ToString(), stream);
                stream.Flush();
                stream.Position = 0;
                return SerializableUtil.Load<CollectionFullInfo>(stream);
            }
        }

        /// <summary>
        /// Returns an existing collection whose name matches ignoring case. Otherwise it POSTs a
        /// new one with both timestamps set to the same UTC instant and returns the server's reply.
        /// </summary>
        public static CollectionBasicInfo PublishCollection(string ownerId, string collectionName)
        {
            var collection = SearchCollections(ownerId)
                .FirstOrDefault(o => o.Name.Equals(collectionName, StringComparison.OrdinalIgnoreCase));
            if (collection != null) return collection;

            var utcNow = DateTime.UtcNow;
            collection = new CollectionBasicInfo
            {
                Name = collectionName,
                OwnerID = ownerId,
                CreatedUTC = utcNow,
                UpdatedUTC = utcNow
            };
            using (new OperationTimer("PublishCollection"))
            {
                return SendRequest(@"/API/factory/v3/collections/", @"POST", collection,
                                                                   SerializableUtil.XmlSettings.Readable);      
                
            }
        }

        /// <summary>
        /// Signed DELETE with an empty body; the reply is discarded.
        /// </summary>
        public static void DeleteCollection(string collectionId)
        {
            string urlRequest = @"/API/factory/v3/collections/" + collectionId;
            using (new OperationTimer("DeleteCollection"))
            {
                SendRequest(urlRequest, @"DELETE");
                
            }
        }

        /// <summary>
        /// PUTs a whole collection object with the new name, and both timestamps are set to the
        /// current UTC time.
        /// </summary>
        public static CollectionBasicInfo RenameCollection(string ownerId, string collectionId, string newName)
        {
            var urlRequest = @"/API/factory/v3/collections/" + collectionId;
            var utcNow = DateTime.UtcNow;
            var collection = new CollectionBasicInfo
            {
                Name = newName,
                ID = collectionId,
                OwnerID = ownerId,
                CreatedUTC = utcNow,
                UpdatedUTC = utcNow
            };
            using (new OperationTimer("RenameCollection"))
            {
                return SendRequest(urlRequest, @"PUT", collection,SerializableUtil.XmlSettings.Readable);

            }
        }

        /// <summary>
        /// Signed POST with an empty body to ".../collections/{collectionId}/assets/{assetId}",
        /// returning the collection as the server reports it.
        /// </summary>
        public static CollectionFullInfo AddAssetToCollection(string assetId, string collectionId)
        {
            var urlRequest = new StringBuilder(@"/API/factory/v3/collections/");
            urlRequest.Append(collectionId).Append(@"/assets/").Append(assetId);
            using (new OperationTimer("AddAssetToCollection"))
            {
                return SendRequest<CollectionFullInfo>(urlRequest.ToString(), @"POST");
       
            }
        }

        /// <summary>
        /// The ratio runs from 0 to 1: 3 of 8 finished gives 0.375. A zero total returns early, so
        /// 0/0 never reaches the handler.
        /// </summary>
        private static void NotifyDownloadProgress(int nFinished, int nTotal, DownloadRatioDelegate downloadDelegate,
            Object callbackData)
        {
            if (nTotal == 0) return;
            var ratio = ((double) nFinished)/((double) nTotal);
            if (downloadDelegate != null)
            {
                downloadDelegate(ratio, callbackData);
            }
        }

        /// <summary>
        /// Puts the host in front of url, serializes the body to an XML string with the given
        /// settings and encoding, and always signs. Extra headers are copied onto the client before
        /// TryUploadString sends the body with the given method, and the reply text is deserialized
        /// as TResponse.
        /// </summary>
        public static TResponse SendRequest<TRequest, TResponse>(string url, string method, TRequest requestBody,
            SerializableUtil.XmlSettings xmlSetting = SerializableUtil.XmlSettings.Readable, Encoding encoding = null, NameValueCollection headers = null)
        {
            url = ServerHostUrl + url;
            var requestContent = SerializableUtil.SerializeToString(requestBody, xmlSetting, encoding);
            var request = new FactoryWebClient(AuthenticationType.MustSign, method, true)
            {
                ContentType = @"application/xml"
            };
            if (headers != null)
            {
                request.Headers.Add(headers);
            }
            var responseContent = request.TryUploadString(url, method, requestContent);

            return SerializableUtil.DeserializeFromString<TResponse>(responseContent);
        }

        /// <summary>
        /// Request and response share one type.
        /// </summary>
        public static T SendRequest<T>(string url, string method, T requestBody,
            SerializableUtil.XmlSettings xmlSetting = SerializableUtil.XmlSettings.Readable,
            Encoding encoding = null)
        {
            return SendRequest<T, T>(url, method, requestBody, xmlSetting, encoding);
        }

        /// <summary>
        /// Sends an empty body with the given method and deserializes the typed reply.
        /// </summary>
        private static T SendRequest<T>(string url, string method)
        {
            url = ServerHostUrl + url;
            var request = new FactoryWebClient(AuthenticationType.MustSign, method, true);
            var responseContent = request.TryUploadString(url, method, "");
            return SerializableUtil.DeserializeFromString<T>(responseContent);
        }

        /// <summary>
        /// Signed request with an empty body whose reply is ignored.
        /// </summary>
        public static void SendRequest(string url, string method)
        {
            url = ServerHostUrl + url;
            var request = new FactoryWebClient(AuthenticationType.MustSign, method, true);
            request.TryUploadString(url, method, "");
        }

        /// <summary>
        /// Signed GET that deserializes the reply text; unlike DownloadToStream, the URL is not
        /// passed through EscapeUriString.
        /// </summary>
        public static T DownloadString<T>(string url)
        {
            url = ServerHostUrl + url;
            var client = new FactoryWebClient(AuthenticationType.MustSign, "GET", true);
            var responseContent = client.DownloadString(url);
            return SerializableUtil.DeserializeFromString<T>(responseContent);
        }
    }
}
