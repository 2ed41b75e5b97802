/*
 * Wraps a content service reached over HTTP. It builds query URIs from SearchParam/value pairs,
 * turns XML responses into CaaSContent objects, writes changes with PUT, POST and DELETE requests,
 * and downloads asset files to disk. Searches go from the public methods into term lists, then
 * through one of three paths: DoSearch for a single page, DoSearchAll for sequential paging, or
 * the nested ParallelSearcher, which fetches 100-item blocks on several tasks and hands each page
 * to a caller's result handler. Every URI built by DoSearch gets default language and visibility
 * terms unless the caller set them, and the visibility default reads the three static subscription
 * properties at call time. Family downloads first gather (files, folder) groups from a family's
 * payloads, drop name clashes per folder, then fetch the files in parallel with progress
 * callbacks.
 */
namespace WelmeRen.Web.Storage.CaaS
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    using WelmeRen.Core.Misc;
    using WelmeRen.Utils;
    using WelmeRen.Web.Storage.AWS;
    using WelmeRen.Web.Storage.IO;
    using WelmeRen.Web.Storage.Utils;

    /// <summary>
    /// Provides access to CaaS server
    /// </summary>
    public static class CaasRequests
    {
        /// <summary>
        /// Joins terms in a query string; together with SearchValueSeparator it yields
        /// key=value&amp;key=value pairs.
        /// </summary>
        private const string SearchTermSeparator = "&";
        private const string SearchValueSeparator = "=";

        /// <summary>
        /// Read on every search through DefaultVisibilityParameter; when true, the current
        /// subscription visibility value is added to the default visibility list.
        /// </summary>
        public static bool AllowSubscriptionContent { get; set; }

        /// <summary>
        /// Appended to the default visibility list only while AllowSubscriptionContent is true.
        /// </summary>
        public static string CurrentSubscriptionOnlyParameter { get; set; }

        /// <summary>
        /// Appended after DEFAULT in the default visibility list whatever AllowSubscriptionContent
        /// holds; a null value adds nothing after the comma.
        /// </summary>
        public static string PreviousSubscriptionOnlyParameters { get; set; }

        /// <summary>
        /// Local file cache shared by all downloads in the process; it maps each file URL to a
        /// relative cache path through GetCacheRelativePath.
        /// </summary>
        private static StorageCache CaasFileCache = new StorageCache(GetCacheRelativePath);

        /// <summary>
        /// Captures the host and everything after the /shared/ path segment of an http, https or
        /// ftp URL; GetCacheRelativePath uses these two groups as the cache folder and file path.
        /// </summary>
        private static Regex urlRegex = new Regex(@"(?<protocol>http|ftp|https):\/\/(?<host>[\w\-_]+(\.[\w\-_]+)+)(:\d+)?/shared/(?<hash>[\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?", RegexOptions.Singleline);

        /// <summary>
        /// Maps each search parameter to its query-string key. DoSearch and AddRequiredSearchTerms
        /// look keys up here, so a SearchParam without an entry makes the lookup throw
        /// KeyNotFoundException. The dictionary is public, mutable and shared by all callers.
        /// </summary>
        public static Dictionary<SearchParam, string> SearchParamStrings = new Dictionary<SearchParam, string>()
            {
                { SearchParam.ContentType, "content-type" },
                { SearchParam.ContentSubType, "content-sub-type" },
                { SearchParam.Availability, "availability" },
                { SearchParam.Query, "q" },
                { SearchParam.Category, "category" },
                { SearchParam.Collection, "collection" },
                { SearchParam.Language, "ln" },
                { SearchParam.MaxResults, "maxResults" },
                { SearchParam.Start, "start" },
                { SearchParam.ParentId, "parentid" },
                { SearchParam.Id, "id" },
                { SearchParam.Owner, "owner" },
                { SearchParam.Visibility, "visibility" },
                { SearchParam.ServiceId, "serviceid" },
                { SearchParam.PublishStatus, "mode" },
                { SearchParam.ProductVersion, "productversion" },
            };

        /// <summary>
        /// Prefix for GET searches; DoSearch adds it only before the first term.
        /// </summary>
        internal static string SearchUriPrefix
        {
            get { return CaasConstants.CaasBaseUri + "/search?"; }
        }

        internal static string PostUriPrefix
        {
            get { return CaasConstants.CaasBaseUri; }
        }

        internal static string PostSearchUrl
        {
            get { return CaasConstants.CaasBaseUri + "/search/"; }
        }

        /// <summary>
        /// Deletes use the plain item URI plus mode=all, e.g. item id X gives the base URI followed
        /// by ?id=X&amp;mode=all.
        /// </summary>
        internal static string GetDeleteItemUri(string itemId)
        {
            return GetItemUri(itemId) + "&mode=all";
        }

        internal static string GetAppStoreDeleteItemUri(string itemId)
        {
            return "http://appstore-content.example/files/v1/user/default/service/appstore/content?id=" + itemId + "&mode=all";
        }

        internal static string GetAppStoreDeleteAssetsUri(string itemId, string assetId)
        {
            return "http://appstore-content.example/files/v1/user/default/service/appstore/content/assets?id=$" + itemId;
        }

        /// <summary>
        /// Item ids are appended as given; previewMode adds &amp;mode=preview after the id.
        /// </summary>
        internal static string GetItemUri(string itemId, bool previewMode = false)
        {
            string val = CaasConstants.CaasBaseUri + "?id=" + itemId;

            if (!previewMode)
            {
                return val;
            }

            return val + "&mode=preview";
        }

        /// <summary>
        /// Image and asset upload URIs always carry mode=preview.
        /// </summary>
        internal static string GetPutImageUri(string itemId)
        {
            return CaasConstants.CaasBaseUri + "/images?id=" + itemId + "&mode=preview";
        }

        internal static string GetPutAssetUri(string itemId)
        {
            return CaasConstants.CaasBaseUri + "/assets?id=" + itemId + "&mode=preview";
        }

        internal static string GetPutCommentUri(string itemId)
        {
            return CaasConstants.CaasBaseUri + "/comments?id=" + itemId;
        }

        /// <summary>
        /// The link path segment is the enum member name lowercased, so a member named Foo targets
        /// /foo?id=...
        /// </summary>
        internal static string GetPutLinkUri(string itemId, CaasLinkType linkType)
        {
            return CaasConstants.CaasBaseUri + "/" + linkType.ToString().ToLower() + "?id=" + itemId;
        }

        /// <summary>
        /// Fetches the URI with a new CaasWebClient, which is disposed after the call, and returns
        /// the body as text.
        /// </summary>
        internal static string GetCaasResponseString(string uri)
        {
            var encodedUri = HttpUtility.UrlPathEncode(uri);
            using (var client = new CaasWebClient())
            {
                return client.DownloadString(uri);
            }
        }

        /// <summary>
        /// GET plus deserialize: SerializableUtil turns the body text into T, so T must match the
        /// shape of the serialized response.
        /// </summary>
        internal static T GetCaasResponse<T>(string uri)
        {
            var responseString = GetCaasResponseString(uri);
            return ExtractCaasResponse<T>(responseString);
        }

        /// <summary>
        /// Reads the whole response body as UTF-8 before deserializing; disposing the reader also
        /// closes the response stream.
        /// </summary>
        internal static T ExtractCaasResponse<T>(WebResponse response)
        {
            string strResponse;
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                strResponse = reader.ReadToEnd();
            }
            return ExtractCaasResponse<T>(strResponse);
        }

        private static T ExtractCaasResponse<T>(string responseString)
        {
            return SerializableUtil.DeserializeFromString<T>(responseString);
        }

        /// <summary>
        /// Provides the path of the cached file on the local file system.
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        private static string GetCacheRelativePath(string fileUrl)
        {
            // The result is relative, with the host first and then the part after /shared/, so
            // files from different hosts keep separate folders under the cache.
            var match = urlRegex.Match(fileUrl);
            var host = match.Groups["host"].Value;
            var hash = match.Groups["hash"].Value;
            return Path.Combine(host, hash);
        }

        /// <summary>
        /// Gets an item with a caasIdentity from CaaS.
        /// </summary>
        /// <param name="itemId">CaaS item id</param>
        /// <param name="previewMode">if true, item will be queried in preview mode</param>
        /// <param name="throwException">whether to throw exception if the item can't be found</param>
        /// <returns>CaaS item</returns> 
        public static CaaSContent GetItem(string itemId, bool previewMode = false, bool throwException = false)
        {
            // A WebException yields null unless throwException is set, so callers must handle null
            // for both a missing item and a failed request.
            var uri = GetItemUri(itemId, previewMode);
            try
            {
                var response = GetCaasResponse<Response>(uri);
                // Only the first object is returned, even if the server sends several; a response
                // without objects gives null.
                return response.CaaSObjects != null ? response.CaaSObjects[0] : null;
            }
            catch (WebException)
            {
                if (throwException)
                {
                    // Rethrow the exception to be caught by caller.
                    throw;
                }

                // We are in reviewer mode and the item could not be located in preview server. 
                // For now we will return null to indicate that the item could not be located.
                return null;
            }
        }

        /// <summary>
        /// Gets the system assets.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>Array of CaaS objects</returns>
        public static CaaSContent[] GetSystemAssets(string itemId)
        {
            // Fetches a single page of system assets in the collection named by itemId. No paging
            // is done, so at most MaxMaxResults objects come back.
            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:fdsasset"));
            searchTerms.Add(Tuple.Create(SearchParam.Collection, itemId));
            // Passing Language and Visibility with empty values stops AddRequiredSearchTerms from
            // adding its defaults, so the query carries ln= and visibility= with nothing after
            // them.
            searchTerms.Add(Tuple.Create(SearchParam.Language, String.Empty));
            searchTerms.Add(Tuple.Create(SearchParam.Visibility, String.Empty));
            searchTerms.Add(Tuple.Create(SearchParam.Availability, CaasAvailabilityType.System.ToPropertyString()));
            searchTerms.Add(Tuple.Create(SearchParam.MaxResults, CaasConstants.MaxMaxResults.ToString()));

            var response = DoSearch(searchTerms, 0);
            // A response with no objects yields an empty array, never null.
            return response.CaaSObjects ?? new CaaSContent[0];
        }

        /// <summary>
        /// Gets all system assets.
        /// </summary>
        /// <param name="lang">The language.</param>
        /// <returns></returns>
        public static IEnumerable<CaaSContent> GetAllSystemAssets(string lang = "en-US")
        {
            // Blocks until every page of the parallel search has been handled, then returns the
            // collected assets.
            return GetAllAssets(CaasAvailabilityType.System, lang);
        }

        /// <summary>
        /// Gets all user assets.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<CaaSContent> GetUserAssets(string userId)
        {
            // A ConcurrentBag is used because result handlers run as separate tasks and may add at
            // the same time; the order of the returned items is not defined.
            var results = new ConcurrentBag<CaaSContent>();

            // Call the common CaaS request method to do the searches in parallel
            GetSpecificUserAssets(
                userId,
                (o) => { results.AddFromEnumerable((CaaSContent[])o); },
                null,
                TaskScheduler.Current);

            // Return the results
            return results.AsEnumerable();
        }

        /// <summary>
        /// Gets all assets for the specified category.
        /// </summary>
        /// <param name="path">The category.</param>
        /// <param name="lang">The language.</param>
        /// <returns></returns>
        public static IEnumerable<CaaSContent> GetSystemAssetsForCategory(string path, string lang = "en-US")
        {
            // Collects the pages of the parallel search for one category; waitForResults defaults
            // to true in the helper, so the bag is complete before it is returned.
            var results = new ConcurrentBag<CaaSContent>();

            // Call the common CaaS request method to do the searches in parallel
            GetSystemAssetsForPath(
                path,
                lang,
                (o) => { results.AddFromEnumerable((CaaSContent[])o); },
                null,
                TaskScheduler.Current);

            // Return the results
            return results.AsEnumerable();
        }

        private static void GetSpecificUserAssets(string userId,
            Action<Object> resultHandler, Action searchCompletedHandler, TaskScheduler scheduler, bool waitForResults = true)
        {
            // User assets are found by owner; the empty Visibility term means DoSearch adds no
            // default visibility list.
            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.Owner, userId));
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:fdsasset"));
            searchTerms.Add(Tuple.Create(SearchParam.Visibility, string.Empty));
            searchTerms.Add(Tuple.Create(SearchParam.Availability, (CaasAvailabilityType.Shared | CaasAvailabilityType.Private).ToPropertyString()));

            // The searcher appends its own maxResults term to this list and then pages through the
            // results on worker tasks.
            ParallelSearcher searcher = new ParallelSearcher(searchTerms, resultHandler, searchCompletedHandler, scheduler);

            searcher.DoSearch(waitForResults);
        }

        private static void GetSystemAssetsForPath(string path, string lang,
            Action<Object> resultHandler, Action searchCompletedHandler, TaskScheduler scheduler, bool waitForResults = true)
        {
            // No Visibility term is set here, so DoSearch adds the default visibility list built
            // from the subscription properties.
            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.Language, lang));
            searchTerms.Add(Tuple.Create(SearchParam.Category, path));
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:fdsasset"));
            searchTerms.Add(Tuple.Create(SearchParam.Availability, CaasAvailabilityType.System.ToPropertyString()));

            ParallelSearcher searcher = new ParallelSearcher(searchTerms, resultHandler, searchCompletedHandler, scheduler);

            searcher.DoSearch(waitForResults);
        }

        public static void GetAllSystemAssets(Action<Object> resultHandler, Action searchCompletedHandler, bool waitForResults = true)
        {
            // Result handlers and the completion handler run on the caller's current task
            // scheduler.
            GetAllSystemAssets(resultHandler, searchCompletedHandler, TaskScheduler.Current, waitForResults);
        }

        public static void GetAllSystemAssets(Action<Object> resultHandler, Action searchCompletedHandler, TaskScheduler scheduler, bool waitForResults = true)
        {
            // This overload uses CaasConstants.DefaultLanguage, while the enumerable
            // GetAllSystemAssets defaults to en-US.
            GetAllAssets(CaasAvailabilityType.System, CaasConstants.DefaultLanguage, resultHandler, searchCompletedHandler, scheduler, waitForResults);
        }

        /// <summary>
        /// Gets all user assets.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<CaaSContent> GetAllUserAssets()
        {
            // User assets are searched with the language value DEFAULT and with both Shared and
            // Private availability.
            return GetAllAssets(CaasAvailabilityType.Shared | CaasAvailabilityType.Private, "DEFAULT");
        }

        public static void GetAllUserAssets(Action<Object> resultHandler, Action searchCompletedHandler,  bool waitForResults = true)
        {
            GetAllUserAssets(resultHandler, searchCompletedHandler, TaskScheduler.Current, waitForResults);
        }

        public static void GetAllUserAssets(Action<Object> resultHandler, Action searchCompletedHandler, TaskScheduler scheduler, bool waitForResults = true, bool includeTrash = false, bool includeProcessing = false)
        {
            // Availability is a flag set; trash and processing items are included only when asked
            // for, by OR-ing their flags in.
            var availability = CaasAvailabilityType.Shared | CaasAvailabilityType.Private;
            if (includeTrash)
            {
                availability = availability | CaasAvailabilityType.Trash;
            }
            if (includeProcessing)
            {
                availability = availability | CaasAvailabilityType.Processing;
            }
            GetAllAssets(availability, "DEFAULT", resultHandler, searchCompletedHandler, scheduler, waitForResults);
        }

        private static IEnumerable<CaaSContent> GetAllAssets(CaasAvailabilityType availability, string language)
        {
            // Fills a bag through the handler-based overload and returns it once the searcher has
            // finished.
            var results = new ConcurrentBag<CaaSContent>();

            // Call the common CaaS request method to do the searches in parallel
            GetAllAssets(
                availability,
                language,
                (o) => { results.AddFromEnumerable((CaaSContent[])o); },
                null);

            // Return the results
            return results.AsEnumerable();
        }

        private static void GetAllAssets(CaasAvailabilityType availability, string language,
            Action<Object> resultHandler, Action searchCompletedHandler, bool waitForResults = true)
        {
            GetAllAssets(availability, language, resultHandler, searchCompletedHandler, TaskScheduler.Current, true);
        }

        private static void GetAllAssets(CaasAvailabilityType availability, string language,
            Action<Object> resultHandler, Action searchCompletedHandler, TaskScheduler scheduler, bool waitForResults = true)
        {
            // Common terms for the GetAll* searches: the asset content type, the given language,
            // an empty Visibility that suppresses the default visibility list, and the
            // availability flags.
            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:fdsasset"));
            searchTerms.Add(Tuple.Create(SearchParam.Language, language));
            searchTerms.Add(Tuple.Create(SearchParam.Visibility, string.Empty));
            searchTerms.Add(Tuple.Create(SearchParam.Availability, availability.ToPropertyString()));

            ParallelSearcher searcher = new ParallelSearcher(searchTerms, resultHandler, searchCompletedHandler, scheduler);

            searcher.DoSearch(waitForResults);
        }

        public static IEnumerable<CaaSContent> SearchAllAssets(CaasAvailabilityType availability, string ownerId, string language, Func<CaaSContent, bool> predicate = null, bool filterByVersion = true)
        {
            // The optional predicate runs on each item inside the result handler, so filtering
            // happens as each page arrives; a null predicate keeps every item.
            var results = new ConcurrentBag<CaaSContent>();

            // Call the common CaaS request method to do the searches in parallel
            SearchAllAssets(
                availability,
                ownerId,
                language,
                (o) => { results.AddFromEnumerable( ((CaaSContent[])o).Where(cprobj => ((predicate != null) ? predicate(cprobj) : true))); },
                true,
                filterByVersion);

            // Return the results
            return results.AsEnumerable();
        }

        public static void SearchAllAssets(CaasAvailabilityType availability, string ownerId, string language,
            Action<Object> resultHandler, bool waitForResults = true, bool filterByVersion = true)
        {
            SearchAllAssets(availability, ownerId, language, resultHandler, null, TaskScheduler.Current, waitForResults, filterByVersion);
        }

        /// <summary>
        /// The caller's criteria list is handed to ParallelSearcher, which appends a maxResults
        /// term to it, so this call changes the list.
        /// </summary>
        public static IEnumerable<CaaSContent> SearchAllAssets(List<Tuple<SearchParam, string>> searchCriteria, bool waitForResults = true)
        {
            var results = new ConcurrentBag<CaaSContent>();

            ParallelSearcher searcher = new ParallelSearcher(searchCriteria, (o) => { results.AddFromEnumerable((CaaSContent[])o); }, null, TaskScheduler.Current);

            searcher.DoSearch(waitForResults);
            return results.AsEnumerable();
        }

        public static void SearchAllAssets(CaasAvailabilityType availability, string ownerId, string language,
            Action<Object> resultHandler, Action searchCompletedHandler, TaskScheduler scheduler, bool waitForResults = true, bool filterByVersion = true)
        {
            // Terms are added in this order: content type, optional language, availability, owner,
            // then version.
            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:fdsasset"));
            // An empty language adds no ln term, so DoSearch supplies its default language term.
            if (!String.IsNullOrEmpty(language))
            {
                searchTerms.Add(Tuple.Create(SearchParam.Language, language));
            }

            searchTerms.Add(Tuple.Create(SearchParam.Availability, availability.ToPropertyString()));
            // Owner applies only to non-System searches. Private alone needs an owner, while
            // combined flags such as Shared|Private accept a missing one and then search without
            // an owner term.
            if (availability != CaasAvailabilityType.System)
            {
                if (availability == CaasAvailabilityType.Private && string.IsNullOrEmpty(ownerId))
                {
                    throw new ArgumentException("ownerId must be provided if availability is Private");
                }

                if (!string.IsNullOrEmpty(ownerId))
                {
                    searchTerms.Add(Tuple.Create(SearchParam.Owner, ownerId));
                }
            }

            // With filterByVersion, the productversion term lists every version up to the current
            // one.
            if (filterByVersion)
            {
                searchTerms.Add(CreateVersionSearchTerm(CaasConstants.CurrentCaasVersion));
            }

            var searcher = new ParallelSearcher(searchTerms, resultHandler, searchCompletedHandler, scheduler);
            searcher.DoSearch(waitForResults);
        }

        public static IEnumerable<CaaSContent> SearchAssets(string searchString, string language)
        {
            // Null or empty throws; a whitespace-only string passes this check and is sent as an
            // empty query after Trim.
            if (String.IsNullOrEmpty(searchString))
            {
                throw new ArgumentNullException("searchString");
            }

            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.Query, searchString.Trim()));

            searchTerms.Add(Tuple.Create(
                SearchParam.Availability,
                (CaasAvailabilityType.Default | CaasAvailabilityType.System | CaasAvailabilityType.Shared | CaasAvailabilityType.Private).ToPropertyString()));

            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:fdsasset"));

            // The language gets DEFAULT appended, e.g. fr-FR becomes fr-FR,DEFAULT.
            if (!String.IsNullOrEmpty(language))
            {
                var lang = language + ",DEFAULT";
                searchTerms.Add(Tuple.Create(SearchParam.Language, lang));
            }

            searchTerms.Add(CreateVersionSearchTerm(CaasConstants.CurrentCaasVersion));

            var results = new ConcurrentBag<CaaSContent>();
            var searcher = new ParallelSearcher(searchTerms, (o) => { results.AddFromEnumerable((CaaSContent[])o); }, null, TaskScheduler.Current);
            // Waits for all pages, then returns the bag itself.
            searcher.DoSearch(true);
            return results;
        }


        public static IEnumerable<CaaSContent> SearchPublicAssets(IEnumerable<Tuple<SearchParam, string>> criteria, string language, Func<CaaSContent, bool> predicate = null)
        {
            // Public search: only Shared availability and current-version items, with the caller's
            // criteria appended after these defaults.
            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:fdsasset"));
            if (!String.IsNullOrEmpty(language))
            {
                var lang = language + ",DEFAULT";
                searchTerms.Add(Tuple.Create(SearchParam.Language, lang));
            }
            searchTerms.Add(Tuple.Create(SearchParam.Availability, CaasAvailabilityType.Shared.ToPropertyString()));
            searchTerms.Add(CreateVersionSearchTerm(CaasConstants.CurrentCaasVersion));

            // Caller criteria come last; a criterion with a key that is already present adds a
            // second term with that key rather than replacing the first.
            searchTerms.AddRange(criteria);

            var results = new ConcurrentBag<CaaSContent>();
            var searcher = new ParallelSearcher(searchTerms, (o) => { results.AddFromEnumerable(((CaaSContent[])o).Where(cprobj => ((predicate != null) ? predicate(cprobj) : true))); }, null, TaskScheduler.Current);
            searcher.DoSearch(true);
            return results;
        }

        /// <summary>
        /// Searches the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="subType">The sub type.</param>
        /// <param name="availability">The availability.</param>
        /// <param name="useParallel">if set to <c>true</c> [use parallel].</param>
        /// <returns></returns>
        public static IEnumerable<CaaSContent> SearchByTypeAndSubType(string type,
                string subType, CaasAvailabilityType availability = CaasAvailabilityType.None, bool useParallel = true)
        {
            // Type and subtype are always sent; availability is sent only when it is not None.
            var searchTerms = new List<Tuple<SearchParam, string>>(new Tuple<SearchParam, string>[]{
                Tuple.Create(SearchParam.ContentType, type),
                Tuple.Create(SearchParam.ContentSubType, subType)});

            if (availability != CaasAvailabilityType.None)
            {
                searchTerms.Add(Tuple.Create(SearchParam.Availability, availability.ToPropertyString()));
            }

            var results = new ConcurrentBag<CaaSContent>();

            // The parallel path pages in blocks of 100 across tasks; the sequential path asks for
            // MaxMaxResults per request through DoSearchAll.
            if (useParallel)
            {
                ParallelSearcher searcher = new ParallelSearcher(
                    searchTerms,
                    (o) => { results.AddFromEnumerable((CaaSContent[])o); },
                    null,
                    TaskScheduler.Current);

                searcher.DoSearch(true);
            }
            else
            {
                var resultSets = DoSearchAll(searchTerms);
                foreach (var response in resultSets)
                {
                    // In the sequential path, pages are added in request order, though the bag
                    // gives no order when it is read.
                    results.AddFromEnumerable(response.CaaSObjects);
                }
            }

            return results;
        }

        public static SearchResponse SearchAssetCollections(string ownerId, string language)
        {
            var searchTerms = new List<Tuple<SearchParam, string>>();
            // One page only: collections owned by ownerId, returned as the raw SearchResponse.
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:collection"));
            searchTerms.Add(Tuple.Create(SearchParam.Owner, ownerId));
            if (!String.IsNullOrEmpty(language))
            {
                searchTerms.Add(Tuple.Create(SearchParam.Language, language));
            }

            return DoSearch(searchTerms);
        }

        /// <summary>
        /// Builds the GET search URI: the prefix before the first term, &amp; between terms, then
        /// the default language and visibility terms if missing, then start when startAt is above
        /// zero. E.g. terms (ContentType, t) and (Owner, u) with startAt 200 give the prefix plus
        /// content-type=t&amp;owner=u&amp;ln=&amp;visibility=DEFAULT,...&amp;start=200. Values are
        /// appended as given, without URL escaping.
        /// </summary>
        public static SearchResponse DoSearch(IEnumerable<Tuple<SearchParam, string>> searchTerms, int startAt = 0)
        {
            var bldr = new StringBuilder();

            foreach (var pair in searchTerms)
            {
                if (bldr.Length == 0)
                {
                    bldr.Append(SearchUriPrefix);
                }
                else
                {
                    bldr.Append(SearchTermSeparator);
                }

                bldr.Append(SearchParamStrings[pair.Item1]).Append(SearchValueSeparator).Append(pair.Item2);
            }

            // Required terms are added only for parameters the caller did not set, so a caller's
            // value, even an empty one, takes precedence.
            AddRequiredSearchTerms(searchTerms, bldr);
            AddSearchStart(startAt, bldr);

            // Do the search and return the response
            return GetCaasResponse<SearchResponse>(bldr.ToString());
        }

        /// <summary>
        /// Sequential paging: each request asks for MaxMaxResults items, and each next request
        /// starts MaxMaxResults later. Paging stops when a page reports fewer items per page than
        /// that, or when a null response arrives. With M as MaxMaxResults, requests go out at start
        /// 0, M, 2M and so on.
        /// </summary>
        public static IEnumerable<SearchResponse> DoSearchAll(IEnumerable<Tuple<SearchParam, string>> searchTerms)
        {
            // Make a mutable copy of the search terms
            var terms = new List<Tuple<SearchParam, string>>(searchTerms);

            // Add the max number of results to the mix
            terms.Add(Tuple.Create(SearchParam.MaxResults, CaasConstants.MaxMaxResults.ToString(CultureInfo.InvariantCulture)));

            var searchResponses = new List<SearchResponse>();

            SearchResponse response = null;

            int startAt = 0;
            do
            {
                response = DoSearch(terms, startAt);

                if (response == null)
                {
                    break;
                }

                searchResponses.Add(response);
                // Advances by a full page; the loop condition then checks whether the page just
                // fetched was full.
                startAt += CaasConstants.MaxMaxResults;
            }
            while (response.itemsPerPage >= CaasConstants.MaxMaxResults);

            return searchResponses;
        }

        /// <summary>
        /// Lists every product version from V_2013 up to and including desireVersion, comma
        /// separated, by stepping the enum with ++. This depends on the versions being consecutive
        /// enum values. E.g. a desired version two steps after V_2013 gives three entries; None
        /// gives an empty value.
        /// </summary>
        private static Tuple<SearchParam, string> CreateVersionSearchTerm(CaasProductVersion desireVersion)
        {
            if (desireVersion == CaasProductVersion.None)
            {
                return Tuple.Create(SearchParam.ProductVersion, string.Empty);
            }

            StringBuilder versions = new StringBuilder();
            for (CaasProductVersion prodVersion = CaasProductVersion.V_2013; prodVersion <= desireVersion; ++prodVersion)
            {
                if (versions.Length > 0)
                {
                    versions.Append(",");
                }

                versions.Append(prodVersion.ToPropertyString());
            }

            return Tuple.Create(SearchParam.ProductVersion, versions.ToString());
        }

        /// <summary>
        /// A term counts as present by its parameter alone, whatever its value, because the check
        /// compares only Item1.
        /// </summary>
        private static void AddRequiredSearchTerms(IEnumerable<Tuple<SearchParam, string>> searchTerms, StringBuilder uriBuilder)
        {
            // Add in the required search terms that were not specified by the caller 
            var requiredTerms = new[]{
                Tuple.Create(SearchParam.Language, String.Empty),
                Tuple.Create(SearchParam.Visibility, DefaultVisibilityParameter)
            };

            foreach (var param in requiredTerms)
            {
                var match = searchTerms.Any((term) => term.Item1 == param.Item1);
                if (!match)
                {
                    // Append the search term to the end of the search request
                    if (uriBuilder.Length > 0)
                    {
                        uriBuilder.Append(SearchTermSeparator);
                    }
                    uriBuilder.Append(SearchParamStrings[param.Item1]).Append(SearchValueSeparator).Append(param.Item2);
                }
            }
        }

        /// <summary>
        /// E.g. startAt 300 appends &amp;start=300; zero or a negative value adds nothing, so the
        /// first page request carries no start term.
        /// </summary>
        private static void AddSearchStart(int startAt, StringBuilder uriBuilder)
        {
            // Add in the search start range (the caller mind didn't specify a value).
            if (startAt <= 0)
            {
                return;
            }

            uriBuilder.Append(SearchTermSeparator).Append(SearchParamStrings[SearchParam.Start]).Append(SearchValueSeparator).Append(startAt.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns up to 10 search suggestions that begin with the specified search text.
        /// </summary>
        /// <param name="prefix">The letters that are used to search for completions.</param>
        /// <param name="language">The language to be used for the search.</param>
        /// <returns>An enumerator of match criteria</returns>
        public static IEnumerable<string> GetSearchSuggestions(string prefix, string language)
        {
            // A blank prefix returns no suggestions without contacting the server.
            if (string.IsNullOrWhiteSpace(prefix))
            {
                return Enumerable.Empty<string>();
            }

            // Suggestion requests are built by hand with their own keys (queryString, serviceId,
            // language) rather than SearchParamStrings, and get no default language or visibility
            // terms.
            StringBuilder bldr = new StringBuilder("http://" + CaasConstants.CaasHost + "/search/suggestions?");
            bldr.Append("queryString").Append(SearchValueSeparator).Append(prefix);
            bldr.Append(SearchTermSeparator).Append("serviceId").Append(SearchValueSeparator).Append(CaasConstants.FdsServiceId);
            bldr.Append(SearchTermSeparator).Append("content-type").Append(SearchValueSeparator).Append("caas:fdsasset");
            bldr.Append(SearchTermSeparator).Append("language").Append(SearchValueSeparator).Append(language);

            // A null deserialized response gives an empty sequence; otherwise the Suggestions
            // property is returned as it is.
            var response = GetCaasResponse<SuggestionsResponse>(bldr.ToString());
            if (response == null)
            {
                return Enumerable.Empty<string>();
            }
            return response.Suggestions;
        }

        /// <summary>
        /// Built fresh on each search from the static subscription properties. E.g. with previous
        /// value P, AllowSubscriptionContent true and current value C, the result is DEFAULT,P,C;
        /// with the flag false it is DEFAULT,P.
        /// </summary>
        private static string DefaultVisibilityParameter
        {
            get
            {
                var bldr = new StringBuilder();
                bldr.Append("DEFAULT")
                    .Append(",")
                    .Append(PreviousSubscriptionOnlyParameters);

                if (AllowSubscriptionContent)
                {
                    bldr.Append(",").Append(CurrentSubscriptionOnlyParameter);
                }

                return bldr.ToString();
            }
        }

        /// <summary>
        /// Looks up families by id in bins of at most 100 ids per request. Without a language, each
        /// family adds one id, its DEFAULT identity; with a language it adds two, localized then
        /// DEFAULT, so a bin holds 50 families. E.g. 120 families with a language go out as bins of
        /// 50, 50 and 20; without a language, as 100 and 20.
        /// </summary>
        public static IEnumerable<CaaSContent> SearchByFamilyIds(Guid[] familyIds, string language = null)
        {
            var results = new List<CaaSContent>();

            int binSize = 100;

            int startAt = 0;
            // An empty array makes no request and returns an empty list.
            while (startAt < familyIds.Length)
            {
                var searchTerms = new List<Tuple<SearchParam, string>>();
                searchTerms.Add(Tuple.Create(
                    SearchParam.Availability,
                    (CaasAvailabilityType.Default | CaasAvailabilityType.System | CaasAvailabilityType.Shared | CaasAvailabilityType.Private).ToPropertyString()));

                var builder = new StringBuilder();
                int numberProcessed = 0;
                int i = startAt;
                for (; i < familyIds.Length; i++)
                {
                    // The limit is checked before a family is added, so a bin never splits one
                    // family's ids.
                    if (numberProcessed >= binSize)
                    {
                        break;
                    }

                    if (builder.Length > 0)
                    {
                        builder.Append(",");
                    }

                    if (!String.IsNullOrEmpty(language))
                    {
                        var localeFamilyId = CaasConstants.GetFamilyCaasIdentity(familyIds[i], language);
                        // Localized and DEFAULT identities are joined with commas, e.g. two
                        // families give L1,D1,L2,D2.
                        builder.Append(localeFamilyId).Append(",");
                        numberProcessed = numberProcessed + 1;
                    }

                    var defaultFamilyId = CaasConstants.GetFamilyCaasIdentity(familyIds[i], "DEFAULT");
                    builder.Append(defaultFamilyId);
                    numberProcessed = numberProcessed + 1;
                }

                // The whole bin goes into one id term; availability covers Default, System, Shared
                // and Private.
                searchTerms.Add(Tuple.Create(SearchParam.Id, builder.ToString()));

                try
                {
                    // Do the search and process the response
                    var response = DoSearch(searchTerms);
                    if (response.CaaSObjects != null)
                    {
                        results.AddRange(response.CaaSObjects);
                    }
                }
                catch (WebException)
                {
                    // A failed request stops the loop; results from earlier bins are still
                    // returned.
                    break;
                }

                // The next bin starts at the first family not sent; with a language each family
                // takes two ids, so a bin holds fewer families.
                startAt = i;
            }

            return results;
        }

        /// <summary>
        /// The stream overloads always go through the cache; the file overloads can bypass it.
        /// </summary>
        public static void DownloadFile(Binary asset, Stream outputStream)
        {
            DownloadFile(CreateFileInfo(asset), outputStream);
        }

        public static void DownloadFile(ServerFileInfo serverFileInfo, Stream outputStream)
        {
            CaasFileCache.DownloadViaCache(serverFileInfo, outputStream, DownloadAssetToStream);
        }

        public static void DownloadFile(Binary asset, string targetDirectory, bool useCache = true)
        {
            DownloadFile(CreateFileInfo(asset), targetDirectory, asset.name, useCache);
        }

        /// <summary>
        /// Writes the file to targetName inside targetDirectory, creating the folder first. The
        /// name is checked by CombineWithinFolder so it cannot lead outside the folder. With
        /// useCache the cache writes the path; otherwise the server stream goes straight into a
        /// file opened with FileMode.Create, which replaces any existing file.
        /// </summary>
        public static void DownloadFile(ServerFileInfo serverFileInfo, string targetDirectory, string targetName, bool useCache = true)
        {
            string filePath = CombineWithinFolder(targetDirectory, targetName);

            PathUtilities.EnsureDirectoryExists(targetDirectory);

            if (useCache)
            {
                CaasFileCache.DownloadViaCache(serverFileInfo, filePath, DownloadAssetToStream);
            }
            else
            {
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    DownloadAssetToStream(serverFileInfo, fileStream);
                }
            }

            // check the CRC
            var crc = CrcUtil.CalcCrc(filePath);
            // The CRC of the written file is compared with the value carried by the server file
            // info.
            if (crc != serverFileInfo.CRC)
            {
                string crcMismatchError = string.Format(
                    "** CRC Mismatch - Server File = {0} ({1}), Target File = {2} ({3})",
                    serverFileInfo.FileUrl,
                    serverFileInfo.CRC,
                    filePath,
                    crc);
            }
        }

        /// <summary>
        /// Combines a folder with a relative name and ensures the result stays inside that folder.
        /// </summary>
        private static string CombineWithinFolder(string baseFolder, string relativePath)
        {
            // Compares full paths after appending a separator to the base, so a sibling folder
            // whose name starts with the base name does not pass. E.g. base out with name ..\x
            // resolves outside out and throws, while sub\x passes and the unresolved combined path
            // is returned. A rooted name replaces the base in Path.Combine and so fails the check.
            // An empty base resolves to the current directory, and case is ignored.
            var combined = Path.Combine(baseFolder, relativePath);
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The path '" + relativePath + "' is outside of the target folder.");
            }

            return combined;
        }

        /// <summary>
        /// Downloads every asset of the object in parallel into one folder, through the cache
        /// unless useCache is false; assets with the same name write to the same path.
        /// </summary>
        public static void DownloadAllAssets(CaaSContent parentObject, string targetDirectory, bool useCache = true)
        {
            PathUtilities.EnsureDirectoryExists(targetDirectory);

            Parallel.ForEach(parentObject.CaaSAssets, (asset) =>
            {
                DownloadFile(asset, targetDirectory, useCache);
            });
        }

        /// <summary>
        /// Creates a ServerFileInfo from an asset.
        /// </summary>
        /// <param name="asset"></param>
        private static ServerFileInfo CreateFileInfo(Binary asset)
        {
            // asset.via becomes FileUrl; size, modification time and CRC are taken from the asset.
            return new ServerFileInfo() { FileUrl = asset.via, FileSize = asset.size, ModificationTimeUtc = asset.TimeLastModified(), CRC = asset.CRC() };
        }

        public static AssetServerFileInfo CreateAssetFileServerInfo(Binary asset)
        {
            // Also carries the asset name and relation type, which DownloadAssets uses as the file
            // name and subfolder.
            return new AssetServerFileInfo() { FileUrl = asset.via, FileSize = asset.size, ModificationTimeUtc = asset.TimeLastModified(), CRC = asset.CRC(), EntityName = asset.name, EntityRelType = asset.RelType()  };
        }

        /// <summary>
        /// Copies the server stream into the caller's stream; the caller owns and closes
        /// outputStream.
        /// </summary>
        private static void DownloadAssetToStream(ServerFileInfo serverFileInfo, Stream outputStream)
        {
            CaasWebClient webClient = new CaasWebClient();
            using (var fileStream = webClient.GetFileStream(serverFileInfo.FileUrl))
            {
                // Write the response stream into the output stream that the caller provided; closing it gives its connection back
                fileStream.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Finds the system family object by id, then its payloads. It downloads three groups: the
        /// family objects' assets and images, one thumbnail and one DwfPreview, and the payload
        /// files for the current product version. No family object, or no payloads, raises
        /// OperationCanceledException before anything is downloaded.
        /// </summary>
        public static void DownloadSystemFamily(Guid familyId, string localFolder, DownloadProcessArgument arg)
        {
            CaaSContent[] systemFamilys = CaasRequests.GetSystemAssets(familyId.ToString());
            if (systemFamilys.Length == 0)
            {
                throw new OperationCanceledException();
            }

            // Payloads are looked up under the first family object's identity only.
            CaaSContent[] payloads = GetFamilyPayloads(systemFamilys[0].caasIdentity); //should be only 1 system payload
            if (payloads.Length == 0)
            {
                throw new OperationCanceledException();
            }

            List<Tuple<IEnumerable<Binary>, string>> assetsToDownload = new List<Tuple<IEnumerable<Binary>, string>>();

            // 1) The preview UserAsset and Image
            //    Note: We guarantee that for each payload, only 1 pair of preview UserAsset and Image will be available for download.
            List<Binary> previewImages = new List<Binary>();
            List<Binary> previewUserAssets = new List<Binary>();
            foreach (var payload in systemFamilys)
            {
                //Preview user asset
                var validAssets = payload.CaaSAssets.Where(asset => asset.label != CaasBinaryType.DwfPreview.ToString());
                // Everything except DwfPreview assets goes to localFolder.
                if (validAssets.Count() > 0)
                {
                    assetsToDownload.Add(Tuple.Create(validAssets.Cast<Binary>(), localFolder));
                }
                
                // Preview user asset will be downloaded with payload base on the measuretype of payload, so exclude them from the ToDownload list
                previewUserAssets.AddRange(payload.CaaSAssets.Where(asset => asset.label == CaasBinaryType.DwfPreview.ToString()));

                //Preview image
                var validImages = payload.CaaSImages.Where(image=>image.label != CaasBinaryType.Thumbnail.ToString());
                // Thumbnail images are held back so that only one is downloaded.
                if(validImages.Count()>0)
                {
                    assetsToDownload.Add(Tuple.Create(validImages.Cast<Binary>(), localFolder));
                }
                
                previewImages.AddRange(payload.CaaSImages.Where(image => image.label == CaasBinaryType.Thumbnail.ToString()));//we only need one preview image
            }

            // Take(1) keeps the first thumbnail and the first DwfPreview found across all family
            // objects.
            if (previewImages.Count > 0)
            {
                assetsToDownload.Add(Tuple.Create(previewImages.Take(1), localFolder));
            }
            if (previewUserAssets.Count > 0)
            {
                assetsToDownload.Add(Tuple.Create(previewUserAssets.Take(1), localFolder));
            }

            // 2) Other payload files: we want to download all existing measureType for the latest product version.
            assetsToDownload.AddRange(GetPayloadAssetsToDownload(payloads, localFolder, CaasConstants.CurrentCaasVersion));

            // 4) Download the user assets and images
            DownloadAssets(assetsToDownload, arg);
        }

        /// <summary>
        /// Same flow for a user family whose assets the caller already has. They are added to
        /// localFolder first, so in DownloadAssets' name check they win over payload files with the
        /// same name in the same folder.
        /// </summary>
        public static void DownloadUserFamily(string familyObjectId, IEnumerable<Binary> familyAssets, string localFolder, DownloadProcessArgument arg)
        {
            // Special case the payloads 
            CaaSContent[] payloads = GetFamilyPayloads(familyObjectId);
            if (payloads.Length == 0)
            {
                throw new OperationCanceledException();
            }

            List<Tuple<IEnumerable<Binary>, string>> assetsToDownload = new List<Tuple<IEnumerable<Binary>, string>>();
            assetsToDownload.Add(Tuple.Create(familyAssets, localFolder));

            // Download other payload files that have the same measureType
            assetsToDownload.AddRange(GetPayloadAssetsToDownload(payloads, localFolder, CaasConstants.CurrentCaasVersion));

            // Download the family assets and images
            DownloadAssets(assetsToDownload, arg);
        }

        /// <summary>
        /// Variant working on AssetServerFileInfo, so file names and subfolders come from
        /// EntityName and EntityRelType rather than from a Binary.
        /// </summary>
        public static void DownloadUserFamily(string familyObjectId, IEnumerable<AssetServerFileInfo> familyAssets, string localFolder, DownloadProcessArgument arg)
        {
            // Special case the payloads 
            CaaSContent[] payloads = GetFamilyPayloads(familyObjectId);
            if (payloads.Length == 0)
            {
                throw new OperationCanceledException();
            }

            List<Tuple<IEnumerable<AssetServerFileInfo>, string>> assetsToDownload = new List<Tuple<IEnumerable<AssetServerFileInfo>, string>>();
            assetsToDownload.Add(Tuple.Create(familyAssets, localFolder));

            // Download other payload files that have the same measureType
            assetsToDownload.AddRange(GetPayloadAssetsToDownload2(payloads, localFolder, CaasConstants.CurrentCaasVersion));

            // Download the family assets and images
            DownloadAssets(assetsToDownload, arg);
        }

        /// <summary>
        /// Get only payloads assets
        /// </summary>
        private static IEnumerable<Tuple<IEnumerable<AssetServerFileInfo>, string>> GetPayloadAssetsToDownload2(
            IEnumerable<CaaSContent> familyPayloads,
            string localFolder,
            CaasProductVersion desireVersion)
        {
            // Same selection as GetPayloadAssetsToDownload, but each chosen asset is converted at
            // once into a materialized AssetServerFileInfo list instead of a lazy Where sequence.
            List<Tuple<IEnumerable<AssetServerFileInfo>, string>> assetsToDownload = new List<Tuple<IEnumerable<AssetServerFileInfo>, string>>();

            // for each measureType, we only download the latest payload that is not newer than the product version we want to download
            List<CaaSContent> payloadsToDownload = new List<CaaSContent>();
            List<Binary> givenFamilyDoc = new List<Binary>();

            // Since all the payloads here are under the same family with version specified, we just check about the measure type
            // Note: base on application code, now max of 2 payloads under one family: Model View for Model design and 2D View for 
            // 2D drawing, for Product family,  the export type is set incorrectly as 3D view but it should be Model View. 
            var payloadsGroupByVersion = familyPayloads.GroupBy(p => p.productVersions[0]);
            IGrouping<string, CaaSContent> targetGroup = null;
            foreach (var payloadsByVersion in payloadsGroupByVersion)
            {
                CaasProductVersion productVersion = payloadsByVersion.Key.ToCaasProductVersion();
                if (productVersion <= desireVersion && (targetGroup == null || productVersion > targetGroup.Key.ToCaasProductVersion()))
                {
                    targetGroup = payloadsByVersion;
                }
            }

            // No group at or below desireVersion throws InvalidOperationException.
            if (targetGroup == null)
            {
                // CaasProductVersion are expected to be modified as more product are released so this exception should not happen
                throw new InvalidOperationException();
            }

            // Within the chosen version, one payload per measure type is kept: the most recently
            // updated.
            var payloadsGroupByMeasureType = targetGroup.GroupBy(p => CaasExtensions.GetMeasureType(p));
            foreach (var payloadsByMeasureType in payloadsGroupByMeasureType)
            {
                var measureType = payloadsByMeasureType.Key;
                // Find the latest revision payload, ignore if somehow two payloads have same measure type and version but have different export time. 
                var currentPayload = payloadsByMeasureType.OrderByDescending(p => p.dateUpdated).First();
                payloadsToDownload.Add(currentPayload);

                // Model3D and Model2D payloads go to a subfolder named after the measure type;
                // others go to localFolder.
                string subFolder = GetPayloadSubfolder(localFolder, currentPayload.GetMeasureType());

                // FamilyXml is split off so that only one copy goes to localFolder.
                var validAssets = currentPayload.CaaSAssets.Where(asset => asset.label != CaasBinaryType.FamilyXml.ToString());

                IList<AssetServerFileInfo> cprList = new List<AssetServerFileInfo>();
                foreach (var asset in validAssets)
                {
                    AssetServerFileInfo cpr = CreateAssetFileServerInfo(asset);
                    cprList.Add(cpr);
                }
                IEnumerable<AssetServerFileInfo> cprAssets = cprList;
                assetsToDownload.Add(Tuple.Create(cprAssets, subFolder));

                // Take FamilyXml from all payload since only the model view has the latest one
                givenFamilyDoc.AddRange(currentPayload.CaaSAssets.Where(asset => asset.label == CaasBinaryType.FamilyXml.ToString()));
            }

            // Family documents are the same for all payloads so take only one
            if (givenFamilyDoc.Count > 0)
            {
                // Only the first FamilyXml found, in measure-type group order, is downloaded, and
                // it goes into localFolder rather than a subfolder.
                var firstDoc = givenFamilyDoc.FirstOrDefault();

                IList<AssetServerFileInfo> cprList = new List<AssetServerFileInfo>();
                AssetServerFileInfo cpr = CreateAssetFileServerInfo(firstDoc);
                cprList.Add(cpr);
                IEnumerable<AssetServerFileInfo> cprAssets = cprList;
                assetsToDownload.Add(Tuple.Create(cprAssets, localFolder));
            }

            return assetsToDownload;
        }

        /// <summary>
        /// Flattens the (files, folder) groups into single pairs, drops any later pair whose name
        /// and folder match an earlier one ignoring case, then downloads the pairs in parallel
        /// without the cache. Progress goes to arg's handler as finished/total, starting from 0.
        /// </summary>
        private static void DownloadAssets(IEnumerable<Tuple<IEnumerable<AssetServerFileInfo>, string>> assetsToDownload, DownloadProcessArgument arg)
        {
            // Create the full list of ToDownload. We only download the affected items
            List<Tuple<AssetServerFileInfo, string>> packs = new List<Tuple<AssetServerFileInfo, string>>();
            foreach (var pack in assetsToDownload)
            {
                foreach (var asset in pack.Item1)
                {
                    // The first occurrence wins, so the order of the groups decides which file is
                    // kept.
                    var exist = packs.FirstOrDefault(it => string.Equals(asset.EntityName, it.Item1.EntityName, StringComparison.OrdinalIgnoreCase) && string.Equals(it.Item2, pack.Item2, StringComparison.OrdinalIgnoreCase));
                    if (exist == null)
                    {
                        packs.Add(Tuple.Create(asset, pack.Item2));
                    }
                }
            }

            var downloadFinished = 0;
            var total = packs.Count;

            // arg may be null; then no progress is reported and no cancellation is checked.
            var downloadRatioHandler = arg != null ? arg.DownloadRatioHandler : null;
            var callbackData = arg != null ? arg.CallbackData : null;
            NotifyDownloadProgress(downloadFinished, total, downloadRatioHandler, callbackData);
            Parallel.ForEach(packs, (info) =>
            {
                var asset = info.Item1;
                var folder = info.Item2;

                // Cancellation is checked before each file starts, so files already downloading
                // finish.
                if (arg != null)
                {
                    arg.CancellationToken.ThrowIfCancellationRequested();
                }

                var dest_folder = folder;
                // A non-empty relation type becomes a subfolder under the pack folder, checked so
                // it cannot lead outside that folder.
                if (asset.EntityRelType.Length > 0)
                    dest_folder = CombineWithinFolder(folder, asset.EntityRelType);

                DownloadFile(asset, dest_folder, asset.EntityName, false);
                // Interlocked keeps the count correct when several files finish at once.
                Interlocked.Increment(ref downloadFinished);
                NotifyDownloadProgress(downloadFinished, total, downloadRatioHandler, callbackData);

            });
        }

        /// <summary>
        /// This method is used to get only the payloads assets of the specified product version and measure types
        /// </summary>
        private static IEnumerable<Tuple<IEnumerable<Binary>, string>> GetPayloadAssetsToDownload(
            IEnumerable<CaaSContent> familyPayloads,
            string localFolder,
            CaasProductVersion desireVersion)
        {
            // Returns lazy Where sequences over the chosen payloads' assets; they are enumerated
            // later, inside DownloadAssets.
            List<Tuple<IEnumerable<Binary>, string>> assetsToDownload = new List<Tuple<IEnumerable<Binary>, string>>();

            // for each measureType, we only download the latest payload which is not new than the product version we want to download
            List<CaaSContent> payloadsToDownload = new List<CaaSContent>();
            List<Binary> givenFamilyDoc = new List<Binary>();

            // Since all the payloads here are under the same family with version specified, we just check about the measure type
            // Note: base on application code, now max of 2 payloads under one family: Model View for Model design and 2D View for 
            // 2D drawing, for Product family,  the export type is set incorrectly as 3D view but it should be Model View. 
            var payloadsGroupByVersion = familyPayloads.GroupBy(p => p.productVersions[0]);
            IGrouping<string, CaaSContent> targetGroup = null;
            foreach (var payloadsByVersion in payloadsGroupByVersion)
            {
                CaasProductVersion productVersion = payloadsByVersion.Key.ToCaasProductVersion();
                if (productVersion <= desireVersion && (targetGroup == null || productVersion > targetGroup.Key.ToCaasProductVersion()))
                {
                    targetGroup = payloadsByVersion;
                }
            }

            if (targetGroup == null)
            {
                // CaasProductVersion are expected to be modified as more product are released so this exception should not happen
                throw new InvalidOperationException();
            }

            var payloadsGroupByMeasureType = targetGroup.GroupBy(p => CaasExtensions.GetMeasureType(p));
            foreach (var payloadsByMeasureType in payloadsGroupByMeasureType)
            {
                var measureType = payloadsByMeasureType.Key;
                // Find the latest revision payload, ignore if somehow two payloads have same measure type and version but have different export time. 
                var currentPayload = payloadsByMeasureType.OrderByDescending(p => p.dateUpdated).First();
                payloadsToDownload.Add(currentPayload);

                string subFolder = GetPayloadSubfolder(localFolder, currentPayload.GetMeasureType());

                IEnumerable<Binary> validAssets = currentPayload.CaaSAssets.Where(asset => asset.label != CaasBinaryType.FamilyXml.ToString());
                assetsToDownload.Add(Tuple.Create(validAssets, subFolder));

                // Take FamilyXml from all payload since only the model view has the latest one
                givenFamilyDoc.AddRange(currentPayload.CaaSAssets.Where(asset => asset.label == CaasBinaryType.FamilyXml.ToString()));
            }

            // Family documents are the same for all payloads so take only one
            if (givenFamilyDoc.Count > 0)
            {
                // Take(1) is lazy too; the list is complete by the time DownloadAssets reads it.
                assetsToDownload.Add(Tuple.Create(givenFamilyDoc.Take(1), localFolder));
            }

            return assetsToDownload;
        }

        /// <summary>
        /// Only the two model measure types get a subfolder, e.g. Model3D gives baseFolder combined
        /// with Model3D.
        /// </summary>
        private static string GetPayloadSubfolder(string baseFolder, CaasMeasureType measureType)
        {
            switch (measureType)
            {
                case CaasMeasureType.Model3D:
                case CaasMeasureType.Model2D:
                    return Path.Combine(baseFolder, measureType.ToString());
                default:
                    return baseFolder;
            }
        }

        /// <summary>
        /// Binary variant of DownloadAssets: pairs match on asset.name, subfolders come from
        /// RelType(), and the file name inside the folder comes from the Binary overload of
        /// DownloadFile.
        /// </summary>
        private static void DownloadAssets(IEnumerable<Tuple<IEnumerable<Binary>, string>> assetsToDownload, DownloadProcessArgument arg)
        {
            // Create the full list of ToDownload. We only download the affected items
            List<Tuple<Binary, string>> packs = new List<Tuple<Binary, string>>();
            foreach (var pack in assetsToDownload)
            {
                foreach (var asset in pack.Item1)
                {
                    // Pairs match on name and folder, both compared without case.
                    var exist = packs.FirstOrDefault(it => string.Equals(asset.name, it.Item1.name, StringComparison.OrdinalIgnoreCase) && string.Equals(it.Item2, pack.Item2, StringComparison.OrdinalIgnoreCase));
                    if (exist == null)
                    {
                        packs.Add(Tuple.Create(asset, pack.Item2));
                    }
                }
            }

            var downloadFinished = 0;
            var total = packs.Count;

            var downloadRatioHandler = arg != null ? arg.DownloadRatioHandler : null;
            var callbackData = arg != null ? arg.CallbackData : null;
            NotifyDownloadProgress(downloadFinished, total, downloadRatioHandler, callbackData);

            Parallel.ForEach(packs, (info) =>
            {
                var asset = info.Item1;
                var folder = info.Item2;

                if (arg != null)
                {
                    arg.CancellationToken.ThrowIfCancellationRequested();
                }

                var dest_folder = folder;
                if (asset.RelType().Length>0)
                    dest_folder = CombineWithinFolder(folder, asset.RelType());

                // With useCache false, payload files are fetched directly and replace any file
                // already at the path.
                DownloadFile(asset, dest_folder, false);
                Interlocked.Increment(ref downloadFinished);
                NotifyDownloadProgress(downloadFinished, total, downloadRatioHandler, callbackData);
                
            });
        }

        /// <summary>
        /// Payloads are found by parent id, one page only. An error response and a response with no
        /// objects both give an empty array, which the download methods turn into
        /// OperationCanceledException.
        /// </summary>
        public static CaaSContent[] GetFamilyPayloads(string familyObjectId)
        {
            var searchTerms = new List<Tuple<SearchParam, string>>();
            searchTerms.Add(Tuple.Create(SearchParam.ContentType, "caas:payload"));
            searchTerms.Add(Tuple.Create(SearchParam.ParentId, familyObjectId));

            var response = DoSearch(searchTerms, 0);
            if (response.HasErrors())
            {
                return new CaaSContent[0];
            }

            return response.CaaSObjects ?? new CaaSContent[0];
        }

        /// <summary>
        /// A total of zero returns early, which avoids a 0/0 ratio; e.g. 3 of 4 files gives 0.75.
        /// </summary>
        private static void NotifyDownloadProgress(int nFinished, int nTotal, DownloadRatioDelegate downloadDelegate, object callbackData)
        {
            if (nTotal == 0)
            {
                return;
            }
            var ratio = ((double)nFinished) / nTotal;
            if (downloadDelegate != null)
            {
                downloadDelegate(ratio, callbackData);
            }
        }

        /// <summary>
        /// makeLive sets publishStatus on the caller's object before sending. The request carries
        /// the object and cprPath and goes by POST to the base URI, and the first object of the
        /// response is returned.
        /// </summary>
        public static CaaSContent PostCaasContent(CaaSContent caasObject, string cprPath, bool makeLive = false)
        {
            if (makeLive)
            {
                caasObject.publishStatus = "live";
            }

            Request request = new Request() { path = cprPath, CaaSObject = caasObject };

            var response = CaasRequests.SendCommonRequest(
                CaasRequests.PostUriPrefix,
                "POST",
                request,
                SerializableUtil.XmlSettings.UseKnownTypesAttribute);

            return response.CaaSObjects[0];
        }

        /// <summary>
        /// Runs the status change and the DELETE together through WebUtils.ExecuteWebMethod; the
        /// lambda returns true once the DELETE response has arrived, and the result is cast back to
        /// bool.
        /// </summary>
        public static bool DeleteCaasObject(string caasIdentity)
        {
            Func<Object> deleteMethod = () =>
            {
                //Modify publish status from live to preview, otherwise couldn't delete it.
                PutPublishStatus(caasIdentity, false);

                var req = (WebRequest.Create(CaasRequests.GetDeleteItemUri(caasIdentity)) as HttpWebRequest);
                req.Method = "DELETE";
                // The response is disposed at once; only the success of the call matters.
                using (WebResponse resp = req.GetResponse())
                {
                }
                return true;
            };

            return (bool)WebUtils.ExecuteWebMethod(deleteMethod, true);
        }

        /// <summary>
        /// Same two steps as DeleteCaasObject, with the DELETE sent to the app store content URI.
        /// </summary>
        public static bool DeleteAppStoreCaasObject(string caasIdentity)
        {
            Func<Object> deleteMethod = () =>
            {
                //Modify publish status from live to preview, otherwise couldn't delete it.
                PutPublishStatus(caasIdentity, false);

                var req = (WebRequest.Create(CaasRequests.GetAppStoreDeleteItemUri(caasIdentity)) as HttpWebRequest);
                req.Method = "DELETE";
                using (WebResponse resp = req.GetResponse())
                {
                }
                return true;
            };

            return (bool)WebUtils.ExecuteWebMethod(deleteMethod, true);
        }

        /// <summary>
        /// Status change, then a DELETE to the app store assets URI built from the identity.
        /// </summary>
        public static bool DeleteAppStoreAssets(string caasIdentity)
        {
            Func<Object> deleteMethod = () =>
            {
                //Modify publish status from live to preview, otherwise couldn't delete it.
                PutPublishStatus(caasIdentity, false);

                var req = (WebRequest.Create(CaasRequests.GetAppStoreDeleteAssetsUri(caasIdentity, "")) as HttpWebRequest);
                req.Method = "DELETE";
                using (WebResponse resp = req.GetResponse())
                {
                }
                return true;
            };

            return (bool)WebUtils.ExecuteWebMethod(deleteMethod, true);
        }

        /// <summary>
        /// The comment is posted under its first parent id, so parentIds must hold at least one
        /// entry.
        /// </summary>
        public static Response PostComment(Comment caasComment, string cprPath)
        {
            Request request = new Request() { path = cprPath, Comment = caasComment };
            string postUrl = CaasRequests.GetPutCommentUri(caasComment.parentIds[0]);

            return CaasRequests.SendCommonRequest(
                postUrl,
                "POST",
                request,
                SerializableUtil.XmlSettings.UseKnownTypesAttribute);
        }

        /// <summary>
        /// updateToLive sets the comment live before the PUT to the item URI.
        /// </summary>
        public static Response PutComment(string caasIdentity, Comment comment, bool updateToLive = true)
        {
            if (updateToLive)
            {
                comment.publishStatus = "live";
            }

            Request request = new Request() { Comment = comment };
            return CaasRequests.SendCommonRequest(
                CaasRequests.GetItemUri(caasIdentity),
                "PUT",
                request,
                SerializableUtil.XmlSettings.UseKnownTypesAttribute);
        }

        /// <summary>
        /// Sends a CaaSContent with only the title set, so no other field is filled in the request.
        /// </summary>
        public static CaaSContent PutTitle(string caasIdentity, string newTitle, bool updateToLive = true)
        {
            var caasContent = new CaaSContent() { title = newTitle };

            return CaasRequests.PutContent(caasIdentity, caasContent, updateToLive);
        }

        public static CaaSContent PutCaasImages(string caasIdentity, Image[] images, bool updateToLive = true)
        {
            CaaSContent caasContent = new CaaSContent()
            {
                CaaSImages = images
            };

            return CaasRequests.PutContent(caasIdentity, caasContent, updateToLive);
        }

        public static CaaSContent PutCaasAssets(string caasIdentity, Asset[] assets, bool updateToLive = true)
        {
            CaaSContent caasContent = new CaaSContent()
            {
                CaaSAssets = assets
            };

            return CaasRequests.PutContent(caasIdentity, caasContent, updateToLive);
        }

        /// <summary>
        /// Each linked id becomes a Content holding one referringDoc; ToArray runs the Select, and
        /// all of them are sent in a single PUT to the link URI.
        /// </summary>
        public static void PutContentLinks(string caasIdentity, string[] linkCaasIds, CaasLinkType linkType)
        {
            var contentList = linkCaasIds.Select((it) => {
                var content = new Content();
                content.referringDocs = new referringDoc[] { new referringDoc() { caasIdentity = it } };
                return content;
            });

            Request request = new Request() { ContentSet = contentList.ToArray() };

            var response = CaasRequests.SendCommonRequest(
                CaasRequests.GetPutLinkUri(caasIdentity, linkType),
                "PUT",
                request,
                SerializableUtil.XmlSettings.UseKnownTypesAttribute);
        }

        /// <summary>
        /// Passes updateToLive false so that PutContent does not overwrite the status chosen here
        /// with live.
        /// </summary>
        public static CaaSContent PutPublishStatus(string caasIdentity, bool toLive)
        {
            string value = toLive ? "live" : "preview";

            var caasContent = new CaaSContent() { publishStatus = value };

            return CaasRequests.PutContent(caasIdentity, caasContent, false);
        }

        public static CaaSContent PutMetadatas(string caasIdentity, TopLevelMetadata[] toplevelMetadatas, bool updateToLive = true)
        {
            CaaSContent caasContent = new CaaSContent() { TopLevelMetadatas = toplevelMetadatas };

            return CaasRequests.PutContent(caasIdentity, caasContent, updateToLive);
        }

        public static CaaSContent PutCollection(string caasIdentity, string[] collectionids, bool updateToLive = true)
        {
            CaaSContent caasContent = new CaaSContent() { collections = collectionids };
            return CaasRequests.PutContent(caasIdentity, caasContent, updateToLive);
        }

        /// <summary>
        /// Unsharing sets the availability to Private.
        /// </summary>
        public static CaaSContent PutShareStatus(string caasIdentity, bool toShare)
        {
            return CaasRequests.PutAvailability(caasIdentity, toShare ? CaasAvailabilityType.Shared : CaasAvailabilityType.Private);
        }

        /// <summary>
        /// Taking an item out of trash sets Private, whatever its availability was before.
        /// </summary>
        public static CaaSContent PutTrashStatus(string caasIdentity, bool toTrash)
        {
            return CaasRequests.PutAvailability(caasIdentity, toTrash ? CaasAvailabilityType.Trash : CaasAvailabilityType.Private);
        }

        /// <summary>
        /// Availability is sent as a one-entry array of its property string.
        /// </summary>
        public static CaaSContent PutAvailability(string caasIdentity, CaasAvailabilityType availability, bool updateToLive = true)
        {
            var value = availability.ToPropertyString();
            var caasContent = new CaaSContent() { availabilities = new string[] { value } };

            return CaasRequests.PutContent(caasIdentity, caasContent, updateToLive);
        }

        /// <summary>
        /// Central PUT for partial updates: updateToLive changes the caller's object, and the
        /// request goes to the item URI without preview mode. The first returned object, or null,
        /// comes back.
        /// </summary>
        public static CaaSContent PutContent(string caasIdentity, CaaSContent caasContent, bool updateToLive)
        {
            if (updateToLive)
            {
                caasContent.publishStatus = "live";
            }

            Request request = new Request() { CaaSObject = caasContent };

            var response = CaasRequests.SendCommonRequest(
                CaasRequests.GetItemUri(caasIdentity),
                "PUT",
                request,
                SerializableUtil.XmlSettings.UseKnownTypesAttribute);

            if (response.CaaSObjects == null)
            {
                return null;
            }

            return response.CaaSObjects.First();
        }

        /// <summary>
        /// Serializes the request to XML with the given settings and encoding, then sends it as a
        /// string.
        /// </summary>
        public static Response SendCommonRequest(string url, string method, Request requestBody,
            SerializableUtil.XmlSettings xmlSetting = SerializableUtil.XmlSettings.UseKnownTypesAttribute,
            Encoding encoding = null)
        {
            string requestContent = SerializableUtil.SerializeToString<Request>(requestBody, xmlSetting, encoding);
            return SendCommonRequest<Response>(url, method, requestContent);
        }

        /// <summary>
        /// Runs inside WebUtils.ExecuteWebMethod. The body is sent as UTF-8 bytes whatever encoding
        /// the serializer was given, and ContentLength must be set before the request stream is
        /// opened.
        /// </summary>
        private static T SendCommonRequest<T>(string url, string method, string xmlString)
        {
            Func<Object> actionMethod = () =>
            {
                var req = CreateCommonRequest(url);
                req.Method = method;

                byte[] dataBytes = Encoding.UTF8.GetBytes(xmlString);
                req.ContentLength = dataBytes.Length;

                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(dataBytes, 0, dataBytes.Length);
                }

                using (WebResponse resp = req.GetResponse())
                {
                    return ExtractCaasResponse<T>(resp);
                }
            };

            return (T)WebUtils.ExecuteWebMethod(actionMethod, true);
        }

        /// <summary>
        /// Each request opens a new connection (KeepAlive false) and carries the client's headers
        /// and an XML content type.
        /// </summary>
        private static HttpWebRequest CreateCommonRequest(string url)
        {
            var req = (WebRequest.Create(url) as HttpWebRequest);

            req.KeepAlive = false;
            CaasWebClient.AdjustRequestHeaders(req);
            req.ContentType = "application/xml";

            return req;
        }

        /// <summary>
        /// Returns null when there is no value or the first value is null; otherwise builds
        /// internal text metadata that is not indexed.
        /// </summary>
        private static TopLevelMetadata CreateSystemAssetsRevisionMetadata(params string[] values)
        {
            if (values == null || values.Length == 0 || values[0] == null)
            {
                return null;
            }

            var id = RevisionMetadataId();
            var name = "RevisonId";

            return new TopLevelMetadata()
            {
                id = id,
                name = name,
                value = values,
                includeInIndex = false,
                includeInIndexSpecified = false,
                availability = new String[] { CaasMetadataAvailabilityType.Internal.ToString() },
                valueType = CaasMetadataValueType.Text.ToString()
            };
        }

        private static string RevisionMetadataId()
        {
            return CaasConstants.GetMetadataId(CaasMetadataNamespace.Internal, "RevisonId");
        }

        /// <summary>
        /// Identity of the single document that holds the system assets revision.
        /// </summary>
        private static string SystemAssetsRevisionIdentity()
        {
            return CaasConstants.GetCaasIdentity("SystemAssetsRevision", string.Empty);
        }

        /// <summary>
        /// Deletes the revision document only if GetItem finds it; returns false when it is absent
        /// or cannot be read.
        /// </summary>
        public static bool DeleteSystemAssetsRevision()
        {
            var systemAssetsRevisionIdentity = SystemAssetsRevisionIdentity();
            var systemAssetsRevisionDoc = CaasRequests.GetItem(systemAssetsRevisionIdentity);
            if (systemAssetsRevisionDoc != null)
            {
                return CaasRequests.DeleteCaasObject(systemAssetsRevisionIdentity);
            }

            return false;
        }

        /// <summary>
        /// With no revision given, a new GUID is used. An existing document gets its metadata
        /// replaced by PUT; otherwise a new live meta document is created by POST.
        /// </summary>
        public static CaaSContent UpdateSystemAssetsRevisionId(string revision = null)
        {
            var tagList = new List<TopLevelMetadata>();

            var strSystemAssetsRevision = string.IsNullOrEmpty(revision) ? Guid.NewGuid().ToString() : revision;
            tagList.Add(CreateSystemAssetsRevisionMetadata(new[] { strSystemAssetsRevision }));

            var systemAssetsRevisionIdentity = SystemAssetsRevisionIdentity();
            var systemAssetsRevisionDoc = CaasRequests.GetItem(systemAssetsRevisionIdentity);

            if (systemAssetsRevisionDoc != null)
            {
                return CaasRequests.PutMetadatas(SystemAssetsRevisionIdentity(), tagList.OfType<TopLevelMetadata>().ToArray());
            }

            return CaasRequests.PostCaasContent(
                new CaaSContent()
                {
                    TopLevelMetadatas = tagList.OfType<TopLevelMetadata>().ToArray(),
                    languages = new string[] { String.Empty },
                    id = "SystemAssetsRevision",
                    @namespace = "fds.autodesk.com",
                    contentType = "caas:meta",
                    title = "SystemAssetsRevision",
                    publishStatus = "live",
                    availabilities = new string[] { "DEFAULT" },
                    visibilities = new string[] { "DEFAULT" }
                },
                CaasConstants.MetaPath
                );
        }

        /// <summary>
        /// Returns an empty string when the document or its revision metadata is missing;
        /// SingleOrDefault throws if the id appears twice.
        /// </summary>
        public static string GetSystemAssetsRevisionId()
        {
            var systemAssetsRevisionIdentity = SystemAssetsRevisionIdentity();
            var systemAssetsRevisionDoc = CaasRequests.GetItem(systemAssetsRevisionIdentity);
            if (systemAssetsRevisionDoc != null)
            {
                var revisionId_id = RevisionMetadataId();
                var revisionMetadata = systemAssetsRevisionDoc.TopLevelMetadatas.SingleOrDefault(o => o.id == revisionId_id);

                var strRetVal = string.Empty;
                if (revisionMetadata != null)
                {
                    strRetVal = revisionMetadata.value[0];
                }
                return strRetVal;
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps the most recently updated payload for each measure type, with no version filter.
        /// </summary>
        private static IEnumerable<CaaSContent> FilterPayloadAssets(
            IEnumerable<CaaSContent> familyPayloads)
        {
            List<CaaSContent> payloadsToDownload = new List<CaaSContent>();

            // Since all the payloads here are under the same family with version specified, we just check about the measure type
            // Note: base on application code, now max of 2 payloads under one family: Model View for Model design and 2D View for 
            // 2D drawing, for Product family,  the export type is set incorrectly as 3D view but it should be Model View. 
            var payloadsGroupByMeasureType = familyPayloads.GroupBy(p => CaasExtensions.GetMeasureType(p));
            foreach (var payloadsByMeasureType in payloadsGroupByMeasureType)
            {
                // Find the latest revision payload, ignore if somehow two payloads have same measure type and version but have different export time. 
                var currentPayload = payloadsByMeasureType.OrderByDescending(p => p.dateUpdated).First();
                payloadsToDownload.Add(currentPayload);
            }

            return payloadsToDownload;
        }

        /// <summary>
        /// Sends each payload's single DWG file to the sharding service, stores the returned
        /// drawing id on the payload as metadata, and returns the drawing ids by measure type.
        /// Payloads that already carry an id are reused unless forceOverride is set.
        /// </summary>
        public static IDictionary<CaasMeasureType, string> GenerateShardedRep(string CprObjectCaasIdentity, bool forceOverride = false, string shardingVersion = null)
        {
            Dictionary<CaasMeasureType, string> drawingIds = new Dictionary<CaasMeasureType, string>();

            List<ShardFile> files = new List<ShardFile>();
            Dictionary<string, CaaSContent> matchingUrl = new Dictionary<string, CaaSContent>();

            var payloads = GetFamilyPayloads(CprObjectCaasIdentity);
            var payloadsToDownload = FilterPayloadAssets(payloads);
            int index_first = CprObjectCaasIdentity.IndexOf(":");
            int index_last = CprObjectCaasIdentity.LastIndexOf(":");
            // Takes the text between the first and last colon of the identity, e.g. a:b:c gives b
            // and a:b:c:d gives b:c. Fewer than two colons makes the length negative, and
            // Substring throws.
            string cprFullName = CprObjectCaasIdentity.Substring(index_first + 1, index_last - index_first - 1);

            foreach (var eachDownloadPayload in payloadsToDownload)
            {                
                if (!forceOverride)
                {
                    // Reused ids go straight into the result without calling the sharding service.
                    var shardId = eachDownloadPayload.GetTopLevelMetaDataValueById(ShardedDrawingIdName(eachDownloadPayload));
                    if (!string.IsNullOrEmpty(shardId))
                    {
                        //already have sharded file, put into the return dic
                        drawingIds.Add(eachDownloadPayload.GetMeasureType(), shardId);
                        continue;
                    }
                }
                
                // Get the required model asset for sharding, ignore the preview/image/publish log
                var validAssets = eachDownloadPayload.CaaSAssets.Where(asset => asset.name.EndsWith(".DWG", StringComparison.InvariantCultureIgnoreCase));
                var matchingAsset = validAssets.FirstOrDefault();
                // Only payloads with exactly one DWG asset are sharded; payloads with none or
                // several are skipped.
                if (validAssets.Count() == 1 && matchingAsset != null)
                {
                    // E.g. name part Door, asset front.dwg and measure type Model3D give
                    // Door_front_Model3D.dwg.
                    string filename = cprFullName + "_" + System.IO.Path.GetFileNameWithoutExtension(matchingAsset.name) + "_" + eachDownloadPayload.GetMeasureType().ToString() + System.IO.Path.GetExtension(matchingAsset.name);

                    ShardFile eachfile = new ShardFile()
                    {
                        url = matchingAsset.via,
                        filename = filename
                    };
                    // Files are keyed by URL, so a URL already queued keeps its first payload, and
                    // the later payload is not sharded.
                    if (!matchingUrl.Keys.Contains(eachfile.url))
                    {
                        files.Add(eachfile);
                        matchingUrl.Add(eachfile.url, eachDownloadPayload);
                    }
                }
            }
                        
            if (files.Count() == 0) //nothing needs to be sharded
            {
                return drawingIds;
            }

            // One call shards all files; the results are matched back to payloads by URL.
            ShardFiles shardFiles = AwsService.AwsConsumer.ShardDwgFiles(files, shardingVersion);
            foreach (ShardFile eachResult in shardFiles.file)
            {
                var payloadInfo = matchingUrl[eachResult.url];
                string drawingId = eachResult.drawingId;
                // A result without a drawing id stays out of the dictionary and writes no
                // metadata.
                if (!string.IsNullOrEmpty(drawingId))
                {
                    drawingIds.Add(payloadInfo.GetMeasureType(), drawingId);

                    List<TopLevelMetadata> metaDataList = new List<TopLevelMetadata>();
                    TopLevelMetadata metaData = CreateDrawingIdTopLevelMetadata(payloadInfo, drawingId);
                    metaDataList.Add(metaData);
                    // The drawing id is saved on the payload; PutMetadatas' default also marks the
                    // payload live.
                    CaasRequests.PutMetadatas(payloadInfo.caasIdentity, metaDataList.OfType<TopLevelMetadata>().ToArray());
                }
            }

            return drawingIds;
        }

        /// <summary>
        /// Returns the value from the first payload of the given measure type, which may be empty
        /// if that payload has none; no payload of that type gives an empty string.
        /// </summary>
        public static string GetShardedRepId(string CprObjectCaasIdentity, CaasMeasureType uom)
        {
            var payloads = GetFamilyPayloads(CprObjectCaasIdentity);
            foreach (var eachPayload in payloads)
            {
                if (eachPayload.GetMeasureType() == uom)
                {
                    return eachPayload.GetTopLevelMetaDataValueById(ShardedDrawingIdName(eachPayload));
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Reads the stored ids without sharding. All payloads are scanned, so two payloads of one
        /// measure type that both carry an id make Dictionary.Add throw.
        /// </summary>
        public static IDictionary<CaasMeasureType, string> GetAllShardedRepIds(string CprObjectCaasIdentity)
        {
            Dictionary<CaasMeasureType, string> drawingIds = new Dictionary<CaasMeasureType, string>();

            var payloads = GetFamilyPayloads(CprObjectCaasIdentity);
            foreach (var eachPayload in payloads)
            {
                var sharedId = eachPayload.GetTopLevelMetaDataValueById(ShardedDrawingIdName(eachPayload));
                if (!string.IsNullOrEmpty(sharedId))
                {
                    //already have sharded file, put into the return dic
                    drawingIds.Add(eachPayload.GetMeasureType(), sharedId);
                }
            }

            return drawingIds;
        }

        /// <summary>
        /// Builds the metadata id for each measure type from the internal namespace, a colon,
        /// ShardedDWGId- and the short measure string.
        /// </summary>
        private static string ShardedDrawingIdName(CaaSContent payload)
        {
            CaasMeasureType uom = payload.GetMeasureType();
            return CaasMetadataNamespace.Internal + ":" + "ShardedDWGId-" + CaasConstants.GetMeasureStringShort(uom);
        }

        private static TopLevelMetadata CreateDrawingIdTopLevelMetadata(CaaSContent payload, string drawingId)
        {
            var value = new[] { drawingId };
            return new TopLevelMetadata()
            {
                id = ShardedDrawingIdName(payload),
                name = "ShardedDWGId",
                value = value,
                includeInIndex = false,
                includeInIndexSpecified = false,
                availability = new String[] { CaasMetadataAvailabilityType.Internal.ToString() },
                valueType = CaasMetadataValueType.Text.ToString()
            };
        }

        /// <summary>
        /// Runs a paged search with several blocks requested in parallel.
        /// </summary>
        private class ParallelSearcher
        {
            /// <summary>
            /// Page size for every block; block n starts at n * 100.
            /// </summary>
            private const int MaxResults = 100;

            private readonly List<Tuple<SearchParam, string>> searchTerms;
            private readonly Action<Object> resultHandler;
            private readonly Action searchCompletedHandler;
            private readonly TaskScheduler resultHandlerScheduler;
            /// <summary>
            /// Next block to request; it is advanced only under _sync.
            /// </summary>
            private int blockIndex;
            /// <summary>
            /// Blocks requested but not yet handled; the search completes when this reaches zero
            /// after a short page.
            /// </summary>
            private int numActiveSearchTasks;
            /// <summary>
            /// Created only when the caller waits; otherwise it stays null and completion signals
            /// nothing.
            /// </summary>
            private ManualResetEvent resultsWaitHandle;
            /// <summary>
            /// Handler tasks are kept so that completion can wait for all of them before releasing
            /// the caller.
            /// </summary>
            private readonly List<Task> resultHandlerTasks = new List<Task>();
            /// <summary>
            /// Number of blocks fetched at once at the start: twice the processor count, capped at
            /// 5, e.g. 2 processors give 4.
            /// </summary>
            private int _numParallelSearchTasks = Math.Min(Environment.ProcessorCount * 2, 5);
            private readonly object _sync = new object();
            private readonly object _resultsSync = new object();

            /// <summary>
            /// The maxResults term is added to the caller's own list, not to a copy.
            /// </summary>
            public ParallelSearcher(List<Tuple<SearchParam, string>> searchTerms, Action<Object> resultHandler, Action searchCompletedHandler, TaskScheduler scheduler)
            {
                this.resultHandler = resultHandler;
                resultHandlerScheduler = scheduler;
                this.searchCompletedHandler = searchCompletedHandler;
                this.searchTerms = searchTerms;
                searchTerms.Add(Tuple.Create(SearchParam.MaxResults, MaxResults.ToString(CultureInfo.InvariantCulture)));
            }

            public int NumParallelSearchTasks
            {
                get { return _numParallelSearchTasks; }
                set { _numParallelSearchTasks = value; }
            }

            /// <summary>
            /// Starts the first blocks on a separate thread. With waitForResults, the calling
            /// thread blocks until every page has been handed to the result handler and those
            /// handler tasks have run.
            /// </summary>
            public void DoSearch(bool waitForResults = false)
            {
                Trace.WriteLine("In CaasRequests.DoSearch - waitForResults = " + waitForResults.ToString());

                if (waitForResults)
                {
                    resultsWaitHandle = new ManualResetEvent(false);
                }

                var starter = new Thread(StartInitialSearchTasks);
                starter.Start();

                if (waitForResults)
                {
                    resultsWaitHandle.WaitOne();
                }
            }

            private void StartInitialSearchTasks()
            {
                // Holding _sync while the first blocks start stops a fast response from seeing the
                // active count at zero before all initial blocks are counted.
                lock (_sync)
                {
                    for (int i = 0; i < NumParallelSearchTasks; i++)
                    {
                        StartSearchTask(blockIndex++);
                        numActiveSearchTasks++;
                    }
                }
            }

            private void StartSearchTask(int block)
            {
                Task.Factory.StartNew(SearchTask, block);
            }

            private void SearchTask(object block)
            {
                // E.g. block 0 starts at 0 and block 3 at 300.
                int startAt = (int)block * MaxResults;
                SearchResponse response = null;
                try
                {
                    response = CaasRequests.DoSearch(searchTerms, startAt);
                }
                catch (WebException)
                {
                    // A failed block ends like an empty one, so the search still completes.
                }

                lock (_sync)
                {
                    // Responses are handled one at a time under _sync, so the counters and the
                    // task list are only changed there.
                    HandleSearchResponse(response);
                }
            }

            /// <summary>
            /// Each response, even an empty or failed one, is handed to the result handler on its
            /// scheduler. A full page starts another block at the next unused index. E.g. with 5
            /// blocks started and 250 results, blocks 0 and 1 are full and start blocks 5 and 6,
            /// block 2 holds 50, and the search ends once blocks 3 to 6 return short pages.
            /// </summary>
            private void HandleSearchResponse(SearchResponse response)
            {
                numActiveSearchTasks--;

                var results = response?.CaaSObjects ?? new CaaSContent[0];
                resultHandlerTasks.Add(Task.Factory.StartNew(resultHandler, results, CancellationToken.None, TaskCreationOptions.None, resultHandlerScheduler));

                // A null response, left by a WebException, counts as a last page.
                if (response != null && response.itemsPerPage >= MaxResults)
                {
                    // There may be more results, so search the next block
                    StartSearchTask(blockIndex++);
                    numActiveSearchTasks++;
                    return;
                }

                // The search ends only when no block is still outstanding, so a short page from an
                // early block does not end it while later blocks are running.
                if (numActiveSearchTasks <= 0)
                {
                    if (searchCompletedHandler != null)
                    {
                        // The completion handler is queued on the same scheduler as the result
                        // handlers, but it is not awaited before the wait handle is set.
                        Task.Factory.StartNew(searchCompletedHandler, CancellationToken.None, TaskCreationOptions.None, resultHandlerScheduler);
                    }

                    if (resultsWaitHandle != null)
                    {
                        // A caller waiting for the results gets them all handled first.
                        Task.WaitAll(resultHandlerTasks.ToArray());
                        resultsWaitHandle.Set();
                    }
                }
            }
        }
    }
}
