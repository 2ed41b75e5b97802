using ConsumerHelpers.Storage.Response;
using ConsumerHelpers.Storage.Response.XML;
using ConsumerHelpers.Utils;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using WelmeRen.Core.Misc;
using WelmeRen.Web.Storage.Utils;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Utils;

namespace ConsumerHelpers.Storage
{

    /// <summary>
    /// Static helper class to work with the storage backend
    /// </summary>
    public static class StorageRestClient
    {
        #region Public Methods

        #region GetFile

        /// <summary>
        /// Gets a file from the storage Location and returns the data of the file in a byte array. (2-legged oauth)
        /// </summary>
        /// <param name="consumer">Consumer used to make the oauth signature to connect to storage.</param>
        /// <param name="url">Url of the file you are requesting.</param>
        /// <param name="accessToken">Token to allow access to the file</param>
        /// <param name="headers">Filled with the headers returned by the file request.</param>
        /// <returns>returns a byte array containing the data of the file.</returns>
        /// <exception cref="ArgumentException">Throws when Url is null or empty, or when consumer or tokenmanger is missing </exception>
        /// <exception cref="Exception">throws exception on unexpected behaviour.</exception>
        public static byte[] GetFile(ConsumerBase consumer, string url, string accessToken, out WebHeaderCollection headers)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }

            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException("url");
            }
            // GetFileStream checks consumer and repeats these argument checks. The stream it
            // returns is owned here and is closed in the finally block, even when reading fails.
            Stream stream = GetFileStream(consumer, url, accessToken, out headers);
            try
            {
                return RestClientHelper.ReadResponseStream(stream);
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Gets a file from the storage Location and returns a stream with the data of the file. Used for large files. (2-legged oauth).
        /// </summary>
        /// <param name="consumer">Consumer used to make the oauth signature to connect to storage.</param>
        /// <param name="url">Url of the file you are requesting.</param>
        /// <param name="accessToken">Token to allow access to the file</param>
        /// <param name="headers">Filled with the headers returned by the file request.</param>
        /// <returns>returns a stream with the response data</returns>
        /// <exception cref="ArgumentException">Throws when Url is null or empty, or when consumer or tokenmanger is missing </exception>
        /// <exception cref="Exception">throws exception on unexpected behaviour.</exception>
        public static Stream GetFileStream(ConsumerBase consumer, string url, string accessToken, out WebHeaderCollection headers)
        {
            if (null == consumer)
            {
                throw new ArgumentException("consumer");
            }
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }

            MessageReceivingEndpoint dataEndpoint = new MessageReceivingEndpoint(url, HttpDeliveryMethods.GetRequest | HttpDeliveryMethods.AuthorizationHeaderRequest);
            IncomingWebResponse response = consumer.PrepareAuthorizedRequestAndSend(dataEndpoint, accessToken);

            // The out headers are assigned before the caller reads the body, so they are available
            // even if reading the stream later fails.
            headers = response.Headers;

            // The live response stream is returned unbuffered, so the caller owns it and must
            // close it to release the connection.
            return response.ResponseStream;
        }

        /// <summary>
        /// Makes a Http HEAD request to get a file headers.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="fileId">ID of the file (unencoded).</param>
        /// <returns>Returns the file's headers.</returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        /// <exception cref="Exception">throws when there was an error extracting the headers from the response</exception>
        public static WebHeaderCollection GetFileHeaders(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }

            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId);

            // The method passed to the request creator and the one set on the request must stay
            // the same, since the request is prepared for that method.
            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "HEAD", true);
            req.Method = "HEAD";

            using (WebResponse resp = req.GetResponse())
            {
                // The header collection is returned after the response is disposed. Only the
                // headers of a HEAD response are read, and it has no body.
                return resp.Headers;
            }

        }

        /// <summary>
        /// Gets a file from the storage Location and returns the data of the file in a byte array.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="fileId">ID of the file (unencoded).</param>
        /// <param name="headers">Out collection of headers returned from the server.</param>
        /// <returns>returns a byte array containing the data of the file.</returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        /// <exception cref="Exception">throws when there was an error extracting the file from the response</exception>
        public static byte[] GetFile(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, string fileId, out WebHeaderCollection headers)
        {
            using (Stream stream = GetFileStream(requestCreator, storageLocation, serviceId, userId, folderId, fileId, out headers))
            {
                return RestClientHelper.ReadResponseStream(stream);
            }
        }

        public static Stream GetFileStream(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, string fileId, long startFrom)
        {

            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }
            // A negative offset is rejected here, before any request is built.
            if (startFrom < 0)
            {
                throw new ArgumentOutOfRangeException("startFrom must not be less than 0");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "GET", true);
            req.Method = "GET";

            // Sends "Range: bytes=startFrom-", asking for everything from that byte offset to the
            // end. A startFrom of 0 asks for the whole file.
            req.AddRange(startFrom);

            using (WebResponse resp = req.GetResponse())
            {
                HttpWebResponse httpResponse = resp as HttpWebResponse;
                MemoryStream responseStream = new MemoryStream();
                // The body is copied into memory before the response is disposed, because the
                // returned stream must outlive the using block. The whole remaining file is
                // therefore held in memory.
                StreamMethods.CopyStream(resp.GetResponseStream(), responseStream);
                // Rewinds so the caller reads from the first copied byte, not from the end where
                // the copy left the position.
                responseStream.Seek(0, SeekOrigin.Begin);
                return responseStream;
            }


        }

        /// <summary>
        /// Gets a file from the storage Location and returns a stream with the data of the file. Used for large files.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="fileId">ID of the file (unencoded).</param>
        /// <param name="headers">Out collection of headers returned from the server.</param>
        /// <returns>returns a stream with the response data</returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        public static Stream GetFileStream(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, string fileId, out WebHeaderCollection headers)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }
            
            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "GET", true);
            req.Method = "GET";

            using (WebResponse resp = req.GetResponse())
            {
                headers = resp.Headers;
                HttpWebResponse httpResponse = resp as HttpWebResponse;
                MemoryStream responseStream = new MemoryStream();
                // Headers are captured first, then the body is buffered into memory so that the
                // stream stays readable after the response is disposed.
                StreamMethods.CopyStream(resp.GetResponseStream(), responseStream);
                responseStream.Seek(0, SeekOrigin.Begin);
                return responseStream;
            }
        }

        /// <summary>
        /// Gets a file from the storage Location and returns a stream with the data of the file. Used for large files. (2LO)
        /// </summary>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="fileId">ID of the file (unencoded).</param>
        /// <param name="headers">Out collection of headers returned from the server.</param>
        /// <returns>returns a stream with the response data</returns>
        /// <exception cref="ArgumentNullException">Throws when an argument is null or empty</exception>
        /// <exception cref="Exception"></exception>
        public static Stream GetFileStream2LeggedOAuth(string consumerKey, string consumerSecret, string storageLocation, string serviceId, string userId, string folderId, string fileId, out WebHeaderCollection headers)
        {
            if (string.IsNullOrEmpty(consumerKey))
            {
                throw new ArgumentNullException("consumerKey");
            }
            if (string.IsNullOrEmpty(consumerSecret))
            {
                throw new ArgumentNullException("consumerSecret");
            }
            if (string.IsNullOrEmpty(serviceId))
            {
                throw new ArgumentNullException("serviceId");
            }
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("userId");
            }
            if (string.IsNullOrEmpty(folderId))
            {
                throw new ArgumentNullException("folderId");
            }
            if (string.IsNullOrEmpty(folderId))
            {
                throw new ArgumentNullException("fileId");
            }


            Uri url = new Uri(RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId));
            string method = "GET";

            // The signature uses the consumer key and secret only, with no token and no token
            // secret. It also covers the method and the URL, so both must match the request sent
            // below.
            string oauthHeader = OAuthUtil.GetOAuthHeader(url, consumerKey, consumerSecret, string.Empty, string.Empty, method);

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.Headers.Add(HttpRequestHeader.Authorization, oauthHeader);

            // The response is not disposed here. Closing the returned stream is the caller's job,
            // and that is what frees the connection.
            WebResponse resp = req.GetResponse();
            headers = resp.Headers;
            return resp.GetResponseStream();

        }



        #endregion

        #region List



        /// <summary>
        /// Makes a REST Client GET call to get file data for the input fileId and returns an object of type ReferenceRootObject
        /// </summary>
        /// <param name="consumer">Consumer used to make the oauth signature to connect to cdp storage.</param>
        /// <param name="accessToken">AccessToken used to make the oauth signature to connect to storage.</param>
        /// <param name="referenceServiceLocation">Reference serive URL</param>
        /// <param name="fileId">file ID</param>
        /// <returns>ReferenceRootObject which is a deserialized object to represent the JSON data.</returns>
        public static ReferenceRootObject GetFileReferenceData(ConsumerBase consumer, string accessToken, string referenceServiceLocation,  string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }

            string url = RestClientHelper.GetReferenceUrl(referenceServiceLocation, fileId);

            MessageReceivingEndpoint dataEndpoint = new MessageReceivingEndpoint(url, HttpDeliveryMethods.GetRequest | HttpDeliveryMethods.AuthorizationHeaderRequest);
            HttpWebRequest request = consumer.PrepareAuthorizedRequest(dataEndpoint, accessToken);
            request.Method = "GET";

            try
            {
                using (WebResponse resp = request.GetResponse())
                {
                    return RestClientHelper.ExtractFileReferenceResponse(resp);
                }
        }
            catch (Exception)
            {
                // Any failure, whether network, authorization or parsing, comes back as null
                // instead of an exception, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        /// Makes a REST Client GET call to list folder contents recursively
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the folder container is stored in.</param>
        /// <param name="userId">ID of the user the folder container belongs to.</param>
        /// <param name="folderId">ID of the folder, not encoded.</param>
        /// <param name="startIndex">page start index</param>
        /// <returns>StorageResponse object representing the storage response</returns>
        /// <exception cref="ArgumentNullException">Throws when an argument is null or empty</exception>
        /// <exception cref="Exception"></exception>
        public static StorageResponse List(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, long startIndex = 0)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.Folder, userId, serviceId, folderId);

            // A startIndex of 0 adds no query string, so the first page uses the bare folder URL.
            if (startIndex > 0)
            {
                // Invariant culture keeps the number free of group separators, whatever the thread
                // culture.
                url += "?startIndex=" + startIndex.ToString(CultureInfo.InvariantCulture);
            }

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "GET", true);
            req.Method = "GET";

            try
            {
                using (WebResponse resp = req.GetResponse())
                {
                    var storageResponse = RestClientHelper.ExtractStorageResponse(resp);
                    Response.XML.Response response = storageResponse.Response;
                    // The next page starts where this one ends: startIndex 0 with itemsPerPage 50
                    // and totalResults 120 requests 50, then 100, then stops because 150 is not
                    // below 120.
                    long currentIndex = response.startIndex + response.itemsPerPage;
                    if (currentIndex < response.totalResults)
                    {
                        //make next call and combine result
                        StorageResponse nextPageResponse = List(requestCreator, storageLocation, serviceId, userId, folderId, currentIndex);
                        Response.XML.Response nextResponse = nextPageResponse.Response;
                        var folders = new List<Folder>();
                        var files = new List<Response.XML.File>();
                        // This page's items come first and the later pages' items follow, so the
                        // merged order matches the server's paging order. List.AddRange throws on
                        // a null array, so every page must supply non-null Folders and Files.
                        folders.AddRange(response.Folders);
                        folders.AddRange(nextResponse.Folders);
                        response.Folders = folders.ToArray();
                        files.AddRange(response.Files);
                        files.AddRange(nextResponse.Files);
                        response.Files = files.ToArray();
                    }

                    // The merged arrays were written back into storageResponse.Response, so the
                    // first page's object carries every page's items.
                    return storageResponse;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Makes a REST Client GET call to list folder contents
        /// </summary>
        /// <param name="consumer">Consumer used to make the oauth signature to connect to storage.</param>
        /// <param name="url">url to the storage location</param>
        /// <param name="accessToken">parameter to get list of items.</param>
        /// <param name="format">request response format.</param>
        /// <param name="filter">Optional filter parameter on the listing.</param>
        /// <param name="count">Optional count parameter on the listing.</param>
        /// <param name="startIndex">Optional start Index parameter of the listing.</param>
        /// <param name="sortBy">Optional sequential sort by parameter.</param>
        /// <param name="sortOrder">Optional sequential sort order parameter.</param>
        /// <returns>Object representing the response.</returns>
        /// <exception cref="ArgumentException">Throws when Url is null or empty, or when consumer or tokenmanger is missing </exception>
        /// <exception cref="InvalidOperationException">Throws when an error occurs during the list process. Check service for more details.</exception>
        /// <exception cref="ArgumentNullException">Throws when required parameters are null.</exception>
        public static object List(ConsumerBase consumer, string url, string accessToken, ResponseFormat format, string filter, string count, string startIndex, string sortBy, string sortOrder)
        {
            if (null == consumer)
            {
                throw new ArgumentException("consumer");
            }

            if (null == url)
            {
                throw new ArgumentException("url");
            }
            
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }

            // "?" marks that no parameter has been added yet. Each later parameter checks for it
            // to choose between no separator and "&". For example, count=10 and sortBy=name give
            // "?count=10&sortBy=name".
            StringBuilder queryString = new StringBuilder("?");
            if (!string.IsNullOrEmpty(count))
            {
                // Only filter is URL-encoded; count, startIndex, sortBy and sortOrder are appended
                // exactly as given.
                queryString.Append("count=" + count);
            }
            if (!string.IsNullOrEmpty(startIndex))
            {
                if (queryString.ToString().Equals("?"))
                {
                    queryString.Append("startIndex=" + startIndex);
                }
                else
                {
                    queryString.Append("&startIndex=" + startIndex);
                }
            }
            if (!string.IsNullOrEmpty(sortBy))
            {
                if (queryString.ToString().Equals("?"))
                {
                    queryString.Append("sortBy=" + sortBy);
                }
                else
                {
                    queryString.Append("&sortBy=" + sortBy);
                }
            }
            if (!string.IsNullOrEmpty(sortOrder))
            {
                if (queryString.ToString().Equals("?"))
                {
                    queryString.Append("sortOrder=" + sortOrder);
                }
                else
                {
                    queryString.Append("&sortOrder=" + sortOrder);
                }
            }
            if (!string.IsNullOrEmpty(filter))
            {
                if (queryString.ToString().Equals("?"))
                {
                    queryString.Append("filter=" + HttpUtility.UrlEncode(filter));
                }
                else
                {
                    queryString.Append("&filter=" + HttpUtility.UrlEncode(filter));
                }
            }
            // Format is added only when the URL has no format parameter in its query, so a URL
            // that already carries a format keeps it.
            if (!url.Contains("?format=") && !url.Contains("&format="))
            {
                if (queryString.ToString().Equals("?"))
                {
                    queryString.Append("format=" + RestClientHelper.GetFormatString(format));
                }
                else
                {
                    queryString.Append("&format=" + RestClientHelper.GetFormatString(format));
                }
            }

            StringBuilder requestUrl = new StringBuilder(url);
            // When nothing was added, the URL is sent unchanged, with no trailing "?".
            if (!queryString.ToString().Equals("?"))
            {
                requestUrl.Append(queryString);
            }

            MessageReceivingEndpoint dataEndpoint = new MessageReceivingEndpoint(requestUrl.ToString(), HttpDeliveryMethods.GetRequest | HttpDeliveryMethods.AuthorizationHeaderRequest);
            var response = consumer.PrepareAuthorizedRequestAndSend(dataEndpoint, accessToken);

            // XML is parsed into a StorageResponse and Json is parsed separately. Any other format
            // is still requested, but this method returns null for it.
            if (format == ResponseFormat.Xml)
            {
                return RestClientHelper.ExtractStorageResponse(response);
            }
            return format == ResponseFormat.Json ? RestClientHelper.ExtractJsonResponse(response) : null;
        }

        /// <summary>
        /// Makes a REST Client GET call to list the folder content. (2-legged oauth)
        /// </summary>
        /// <param name="consumerKey">Consumer key used to make the oauth signature to connect to storage.</param>
        /// <param name="consumerSecret">Consumer secret used to make the oauth signature to connect to storage.</param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">Name of the service that the folder container is stored in.</param>
        /// <param name="userId">Name of the user the folder container belongs to.</param>
        /// <param name="folderId">Name of the folder to list the content of.</param>
        /// <returns>Object representing the response.</returns>
        public static StorageResponse List2LeggedOAuth(string consumerKey, string consumerSecret, string storageLocation, string serviceId, string userId, string folderId)
        {
            if (string.IsNullOrEmpty(consumerKey))
            {
                throw new ArgumentNullException("consumerKey");
            }
            if (string.IsNullOrEmpty(consumerSecret))
            {
                throw new ArgumentNullException("consumerSecret");
            }
            if (string.IsNullOrEmpty(serviceId))
            {
                throw new ArgumentNullException("serviceId");
            }
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("userId");
            }
            if (string.IsNullOrEmpty(folderId))
            {
                throw new ArgumentNullException("folderId");
            }

            Uri url = new Uri(RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.Folder, userId, serviceId, folderId));
            string method = "GET";

            string oauthHeader = OAuthUtil.GetOAuthHeader(url, consumerKey, consumerSecret, string.Empty, string.Empty, method);

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.Headers.Add(HttpRequestHeader.Authorization, oauthHeader);

            WebResponse resp = req.GetResponse();
            return RestClientHelper.ExtractStorageResponse(resp);
        }

        /// <summary>
        /// Makes a REST Client GET call to list folder contents using format response.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the folder container is stored in.</param>
        /// <param name="userId">ID of the user the folder container belongs to.</param>
        /// <param name="folderId">ID of the folder, not encoded.</param>
        /// <param name="format">Class representing the format to return the listing in</param>
        /// <returns>string with the formated response</returns>
        /// <exception cref="ArgumentNullException">Throws when an argument is null or empty</exception>
        /// <exception cref="Exception"></exception>
        public static string ListFormated(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, ResponseFormat format)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }

            // Format goes into the URL builder here, so the body comes back as raw text in that
            // format and is not parsed.
            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.Folder, userId, serviceId, folderId, null, format);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "GET", true);
            req.Method = "GET";

            using (WebResponse resp = req.GetResponse())
            {
                StringBuilder output = new StringBuilder();
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    // ReadToEnd drains the stream on the first pass, so this loop normally runs
                    // only once.
                    while (reader.Peek() != -1)
                    {
                        output.Append(reader.ReadToEnd());
                    }
                }
                return output.ToString();
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Makes a Http DELETE request to remove a file from storage.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="fileId">ID of the file (unencoded).</param>
        /// <returns>Returns an object representing the delete response</returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        /// <exception cref="Exception">throws when there was an error extracting the response</exception>
        public static StorageResponse DeleteFile(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, string fileId)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "DELETE", true);
            // Each delete sends a purge delete mode. The header is added before the response is
            // requested.
            req.Headers.Add("x-ads-deletemode", "purge");          
            req.Method = "DELETE";

            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }

        }

        /// <summary>
        /// Makes a Http DELETE request to remove a folder from storage.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage Location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder (unencoded).</param>
        /// <returns>Returns an object representing the delete reponse</returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        /// <exception cref="Exception">throws when there was an error extracting the response</exception>
        public static StorageResponse DeleteFolder(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.Folder, userId, serviceId, folderId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "DELETE", true);
            // The folder is deleted in purge mode, the same as a file delete.
            req.Headers.Add("x-ads-deletemode", "purge");
            req.Method = "DELETE";

            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        #endregion

        #region PUT

        /// <summary>
        /// makes a Http PUT request to place file on the storageLocation.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="fileId">ID of the file (unencoded).</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="data">data to store as a byte array</param>
        /// <param name="metadata">Collection of key value pairs representing metadata fields to be added to the server.</param>
        /// <param name="makePublic">Sets the file to be public, if true.</param>
        /// <returns>Returns an object representing the server's response.</returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        /// <exception cref="Exception">throws when there was an error extracting the response</exception>
        public static StorageResponse PutFile(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string fileId, string folderId, byte[] data, IDictionary<string, string> metadata, bool makePublic)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId);
            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "PUT", true);
            req.Method = "PUT";

            // Metadata is sent as request headers, which must be added before the request stream
            // is opened.
            AddMetadata(req, metadata);
            if (makePublic)
            {
                // Adds a public read permission for the stored file, when asked.
                req.Headers.Add("x-ads-acl-allow", "public get");
            }

            if (data != null)
            { 
                // ContentLength must be set before GetRequestStream. When data is null, no body is
                // written and only the headers are sent.
                req.ContentLength = data.Length;
                // 10485760 bytes is 10 MiB. Larger bodies get a timeout of 3600000 ms, which is
                // one hour, instead of the default.
                if (req.ContentLength > 10485760)
                {
                    req.Timeout = 3600000;
                }
                // Disposing the writer closes the request stream, and that must happen before
                // GetResponse.
                using (BinaryWriter writer = new BinaryWriter(req.GetRequestStream()))
                {
                    writer.Write(data);
                }
            }
            else
            {
                req.ContentLength = 0; // no body: an empty one is stated
            }

            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        #endregion

        #region POST
        /// <summary>
        /// Makes a Http POST request to place files on tie storageLocation.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage Location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="fileNames">Array of filenames.</param>
        /// <param name="metadata">Collection of key value pairs representing metadata fields to be added to the server.</param>
        /// <param name="makePublic">Sets the file to be public, if true.</param>
        /// <returns>Returns an object representing the servers response.</returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        /// <exception cref="Exception">throws when there was an error extracting the response</exception>
        public static StorageResponse PostFiles(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, string[] fileNames, Dictionary<string, string> metadata, bool makePublic)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (fileNames == null)
            {
                throw new ArgumentNullException("fileNames");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId);
            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "POST", true);
            req.Method = "POST";

            AddMetadata(req, metadata);
            if (makePublic)
            {
                req.Headers.Add("x-ads-acl-allow", "public get");
            }

            // The local files named in fileNames are sent as one multipart body. An empty array
            // passes the null check.
            using (WebResponse resp = RestClientHelper.PrepareMultiPartDataAndSend(req, fileNames, null, null))
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        public static StorageResponse PostFile(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, string fileName, Dictionary<string, string> metadata)
        {
            if (requestCreator == null)
            {
                throw new ArgumentException("requestCreator");
            }


            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName");
            }
            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "POST", true);
            req.Method = "POST";
            // The body is sent without waiting for a 100-Continue reply, and the connection is
            // closed after this request.
            req.ServicePoint.Expect100Continue = false;
            req.KeepAlive = false;
            req.AllowWriteStreamBuffering = true;
            // Chunked transfer is used, so no ContentLength is set even though the size is known.
            req.SendChunked = true;

            // Only the file name part, without its directory, is URL-encoded and sent as the
            // stored name.
            string fileNameEncoded = HttpUtility.UrlEncode(Path.GetFileName(fileName));
            req.Headers.Add("x-ads-name", fileNameEncoded);
            if (metadata != null)
            {
                foreach (var kvp in metadata)
                {
                    // Metadata keys are used as raw header names. Any header that
                    // WebHeaderCollection does not allow to be added here makes this throw before
                    // sending.
                    req.Headers.Add(kvp.Key, kvp.Value);
                }
            }
            // The CRC is computed by reading the file once before the upload. The file is then
            // read again below, so it must not change in between.
            string fileCrc = CrcUtil.CalcCrc(fileName);
            req.Headers.Add("x-ads-meta-crc", fileCrc);
            
            long size = new FileInfo(fileName).Length;

            req.ContentType = RestClientHelper.GetContentType(Path.GetFileName(fileName));

            // The same 10 MiB threshold and one-hour timeout apply as for byte uploads, here based
            // on the file size on disk.
            if (size > 10485760)
            {
                req.Timeout = 3600000;
            }

            using (var requestStream = req.GetRequestStream())
            {
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var buffer = new byte[4096];
                    int bytesRead = 0;
                    // Copies in 4096-byte blocks until Read returns 0 at end of file, so the file
                    // is never fully loaded into memory.
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                    }
                }
            }

            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        /// <summary>
        /// makes a Http POST request to place files on the storageLocation.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage Location</param>
        /// <param name="serviceId">ID of the service that the files are stored in.</param>
        /// <param name="userId">ID of the user that uploaded the files.</param>
        /// <param name="files">Array of HttpPostedFiles.</param>
        /// <param name="folderId">ID of the folder that contains the file (unencoded).</param>
        /// <param name="metadata">Collection of key value pairs representing metadata fields to be added to the server.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">throws when the an argument is null</exception>
        /// <exception cref="Exception">throws when there was an error extracting the response</exception>
        public static StorageResponse PostFile(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, HttpPostedFileBase[] files, string folderId, Dictionary<string, string> metadata)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            // An empty array is rejected the same way as null.
            if (files == null || files.Length == 0)
            {
                throw new ArgumentNullException("files");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "POST", true);
            req.Method = "POST";
            AddMetadata(req, metadata);

            // The posted files are sent as one multipart body. Metadata headers are added before
            // that body is written.
            using (WebResponse resp = RestClientHelper.PrepareMultiPartDataAndSend(req, null, files, null))
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        #endregion

        #region Custom Methods

        /// <summary>
        /// Makes a REST Client GET call to get file details.
        /// </summary>
        /// <param name="consumer">Consumer used to make the oauth signature to connect to storage.</param>
        /// <param name="accessToken">AccessToken used to make the oauth signature to connect to storage.</param>
        /// <param name="storageLocation">URL storage Location</param>
        /// <param name="serviceId">Name of the service that the folder container is stored in.</param>
        /// <param name="userId">ID of the user the file belongs to.</param>
        /// <param name="folderId">Name of the folder to list the content of.</param>
        /// <param name="fileId">identifying the file.</param>
        /// <returns>StorageResponse object</returns>
        /// <exception cref="ArgumentNullException">Throws when an argument is null or empty</exception>
        public static StorageResponse GetFileDetails(ConsumerBase consumer, string accessToken, string storageLocation, string serviceId, string userId, string folderId, string fileId)
        {
            if (string.IsNullOrEmpty(serviceId))
            {
                throw new ArgumentNullException("serviceId");
            }
            if (string.IsNullOrEmpty(folderId))
            {
                throw new ArgumentNullException("folderId");
            }

            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }

            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId);

            // The details resource sits under the file's URL, and the suffix is appended after the
            // URL is built.
            url += "/details";

            MessageReceivingEndpoint dataEndpoint = new MessageReceivingEndpoint(url, HttpDeliveryMethods.GetRequest | HttpDeliveryMethods.AuthorizationHeaderRequest);
            // The request is signed for GET. The method set below must stay GET to match.
            HttpWebRequest request = consumer.PrepareAuthorizedRequest(dataEndpoint, accessToken);
            request.Method = "GET";

            using (WebResponse resp = request.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        /// <summary>
        /// Makes a Http PUT request to create a new folder in the storage location
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>        
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderName">Name of the new folder.</param>
        /// <param name="metadata">Metadata fields to add to the folder.</param>
        /// <param name="folderId">Name of the parent Folder</param>
        /// <returns>Returns a StorageResponse object representing the response from the server.</returns>
        public static StorageResponse PutFolder(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderName, Dictionary<string, string> metadata, string folderId)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (folderName == null)
            {
                throw new ArgumentNullException("folderName");
            }
            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.Folder, userId, serviceId, folderId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "PUT", true);

            req.Method = "PUT";

            // The folder name is URL-encoded so that it can travel in a header. The parent is
            // given by folderId in the URL.
            req.Headers.Add("x-ads-name", HttpUtility.UrlEncode(folderName));
            AddMetadata(req, metadata);


            req.ContentLength = 0; // no body: an empty one is stated
            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        /// <summary>
        /// Makes a Http PUT request to rename an existing file
        /// </summary>
        /// <param name="requestCreator">The request creator.</param>
        /// <param name="storageLocation">The storage location.</param>
        /// <param name="serviceId">The service identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="folderId">The identifier of the folder containing the files</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="fileNewName">The file name to change to.</param>
        /// <param name="fileId">The file identifier.</param>
        /// <returns></returns>
        public static StorageResponse RenameFile(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId
            ,string folderId, Dictionary<string, string> metadata, string fileNewName, string fileId)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (fileNewName == null)
            {
                throw new ArgumentNullException("fileNewName");
            }
            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.File, userId, serviceId, folderId, fileId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "PUT", true);

            req.Method = "PUT";
            // A rename is a PUT on the file's own URL carrying the new name. The file ID in the
            // URL stays the same.
            req.Headers.Add("x-ads-name", HttpUtility.UrlEncode(fileNewName));
            
            AddMetadata(req, metadata);


            req.ContentLength = 0; // no body: an empty one is stated
            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        /// <summary>
        /// Makes a Http POST request to create a new folder in the storage location.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderName">Name of the new folder.</param>
        /// <param name="metadata">Metadata fields to add to the folder.</param>
        /// <param name="folderId">Name of the parent Folder.</param>
        /// <returns>Returns a StorageResponse object representing the response from the server.</returns>
        public static StorageResponse PostFolder(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderName, Dictionary<string, string> metadata, string folderId)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            if (folderName == null)
            {
                throw new ArgumentNullException("folderName");
            }
            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.Folder, userId, serviceId, folderId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "POST", true);

            req.Method = "POST";

            // This builds the same request as PutFolder, but sends it as a POST.
            req.Headers.Add("x-ads-name", HttpUtility.UrlEncode(folderName));
            AddMetadata(req, metadata);


            req.ContentLength = 0; // no body: an empty one is stated
            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        /// <summary>
        /// Makes a Http PUT request to move items to a new parent folder.
        /// </summary>
        /// <param name="requestCreator"></param>
        /// <param name="storageLocation">URL storage location</param>
        /// <param name="serviceId">ID of the service that the file is stored in.</param>
        /// <param name="userId">ID of the user that uploaded the file.</param>
        /// <param name="folderId">ID of the folder where the items went (unencoded).</param>
        /// <param name="movedItems">Collection of storeditem ids.</param>
        /// <returns>Returns a storageResponse object rpresenting the server's response.</returns>
        public static StorageResponse MoveStoredItems(IAuthorizedRequestCreator requestCreator, string storageLocation, string serviceId, string userId, string folderId, IEnumerable<KeyValuePair<StoredItemType, string>> movedItems)
        {
            if (requestCreator == null)
            {
                throw new ArgumentNullException("requestCreator");
            }
            string url = RestClientHelper.GetStoredItemUrl(storageLocation, StoredItemType.Folder, userId, serviceId, folderId);

            HttpWebRequest req = requestCreator.PrepareAuthorizedRequest(url, "PUT", true);

            req.Method = "PUT";
            StringBuilder sb = new StringBuilder();
            // The header value is a comma-separated list of "id Type" pairs, for example "a1
            // File,b2 Folder". An empty sequence sends an empty header, and a null sequence throws
            // at the foreach.
            foreach (var item in movedItems)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }

                sb.Append(item.Value);
                sb.Append(" ");
                // The type is written with its enum name, so renaming StoredItemType members
                // changes what is sent.
                sb.Append(item.Key.ToString());
            }
            req.Headers.Add("x-ads-move-items", sb.ToString());

            req.ContentLength = 0; // no body: an empty one is stated
            using (WebResponse resp = req.GetResponse())
            {
                return RestClientHelper.ExtractStorageResponse(resp);
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds each pair as a request header, and does nothing for null. WebHeaderCollection.Add
        /// appends to an existing header of the same name instead of replacing it. It throws for
        /// headers that cannot be set this way.
        /// </summary>
        private static void AddMetadata(HttpWebRequest req, IDictionary<string, string> metadata)
        {
            if (metadata != null)
            {
                foreach (var kvp in metadata)
                {
                    req.Headers.Add(kvp.Key, kvp.Value);
                }
            }
        }

        #endregion


    }
}
