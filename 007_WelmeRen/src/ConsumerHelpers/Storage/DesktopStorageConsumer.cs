using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage.Response;
using ConsumerHelpers.TokenManagers;
using ConsumerHelpers.Utils;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth;
using DotNetOpenAuth.OAuth.Messages;
using DotNetOpenAuth.OAuth.ChannelElements;
using WelmeRen.Web.Storage.Utils;
using ITokenManager = ConsumerHelpers.TokenManagers.ITokenManager;

namespace ConsumerHelpers.Storage
{
    /// <summary>
    /// Desktop-side client for the storage service. It gets the user's authorization through
    /// DotNetOpenAuth's DesktopConsumer and builds signed HttpWebRequests for StorageRestClient,
    /// which it passes itself to as the IAuthorizedRequestCreator. ServiceId, UserId and
    /// StorageLocation are read on every call, so changing them affects all later requests.
    /// </summary>
    public class DesktopStorageConsumer : IdentityOAuthConsumer, IAuthorizedRequestCreator
    {
        private readonly DesktopConsumer _consumer;
        private readonly ITokenManager _tokenManager;

        /// <summary>
        /// This id is used for simulating the service account specific folders on first id tests.
        /// </summary>
        public string ServiceId { get; set; }

        /// <summary>
        /// Every user has a certain set of folders, even though unified id is used. Folder Ids are user specific.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The base url of the storage service without API version parameter included.
        /// </summary>
        public string StorageLocation { get; set; }

        /// <summary>
        /// Constructs a new instance of the DesktopStorageConsumer class for use by a desktop client.
        /// </summary>
        /// <param name="consumerSettings">Unified identity service consumer settings.</param>
        /// <param name="storageLocation">The storage service base url location.</param>
        /// <exception cref="ArgumentNullException"><c>ArgumentNullException</c>.</exception>
        public DesktopStorageConsumer(ConsumerSettings consumerSettings, string storageLocation)
            : base(consumerSettings)
        {
            // The base constructor has already run with this argument before this check executes,
            // because a base(...) call always runs before the constructor body.
            if (consumerSettings == null)
            {
                throw new ArgumentNullException("consumerSettings");
            }

            if (storageLocation == null)
            {
                throw new ArgumentNullException("storageLocation");
            }

            this.StorageLocation = storageLocation;
            // An in-memory token manager keeps request and access tokens only for the lifetime of
            // this instance. Authorization must be done again after a restart.
            this._tokenManager = TokenManagerFactory.GetTokenManager(TokenManagerType.InMemoryTokenManager);
            // The key and secret must be set before DesktopConsumer is constructed below.
            // PrepareAuthorizedRequest also reads them back from the token manager to sign
            // requests.
            this._tokenManager.ConsumerKey = consumerSettings.ConsumerKey;
            this._tokenManager.ConsumerSecret = consumerSettings.ConsumerSecret;
            this._consumer = new DesktopConsumer(this.ServiceDescription, this._tokenManager);
        }

        /// <summary>
        /// Request authority to access a protected resource.
        /// </summary>
        /// <param name="requestToken">The token that was obtained by the consumer.</param>
        /// <returns>The URL used to obtain authorization from the Service provider.</returns>
        public Uri RequestUserAuthorization(out string requestToken)
        {
            // _consumer is readonly and assigned in the constructor, so this only fails if
            // construction did not complete.
            if (this._consumer == null)
            {
                throw new InvalidOperationException("ConsumerType must be set.");
            }

            // Null callback and null extra parameters make the provider use its out-of-band flow.
            // The returned URL is opened by the user, and requestToken must be kept for
            // ProcessUserAuthorization.
            return this._consumer.RequestUserAuthorization(null, null, out requestToken);
        }

        /// <summary>
        /// Exchange an Authorized Request Token for an Access Token.
        /// </summary>
        /// <param name="requestToken">The Authorized Request Token.</param>
        /// <param name="verifier">Verification code.</param>
        /// <returns>An authorized token response message.</returns>
        public AuthorizedTokenResponse ProcessUserAuthorization(string requestToken, string verifier)
        {
            if (this._consumer == null)
            {
                throw new InvalidOperationException("ConsumerType must be set.");
            }

            return this._consumer.ProcessUserAuthorization(requestToken, verifier);
        }

        /// <summary>
        /// Get all the information on a file except the contents.
        /// </summary>
        /// <param name="folderId">The ID of the folder.</param>
        /// <param name="fileId">The ID of the file.</param>
        /// <returns>The file headers information.</returns>
        public WebHeaderCollection GetFileHeaders(string folderId, string fileId)
        {
            try
            {
                return StorageRestClient.GetFileHeaders(this, this.StorageLocation, this.ServiceId, this.UserId, folderId, fileId);
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads a file from the storage service.
        /// </summary>
        /// <param name="folderId">The ID of the folder.</param>
        /// <param name="fileId">The ID of the file.</param>
        /// <param name="headers">File headers information.</param>
        /// <returns>The file in a byte array.</returns>
        public byte[] GetFile(string folderId, string fileId, out WebHeaderCollection headers)
        {
            try
            {
                return StorageRestClient.GetFile(this, this.StorageLocation, this.ServiceId, this.UserId, folderId, fileId, out headers);
            }
            catch (Exception)
            {
                // When the download fails, callers that catch the exception see headers as null
                // rather than a partly filled collection.
                headers = null;
                throw;
            }            
        }
        
        public Stream GetFileStream(string folderId, string fileId, out WebHeaderCollection headers)
        {
            try
            {
                return StorageRestClient.GetFileStream(this, this.StorageLocation, this.ServiceId, this.UserId, folderId, fileId, out headers);
            }
            catch (Exception)
            {
                // As with GetFile, headers is cleared so that a failed call never hands out a
                // partly filled collection.
                headers = null;
                throw;
            }
        }

        /// <summary>
        /// startFrom is passed through unchanged to StorageRestClient. This overload does not
        /// return the response headers.
        /// </summary>
        public Stream GetFileStream(string folderId, string fileId, long startFrom)
        {
            try
            {
                return StorageRestClient.GetFileStream(this, this.StorageLocation, this.ServiceId, this.UserId, folderId, fileId, startFrom);
            }
            catch (Exception)
            {
                throw;
            }
        }        

        /// <summary>
        /// Deletes a file from the storage service.
        /// </summary>
        /// <param name="folderId">The ID of the folder.</param>
        /// <param name="fileId">The ID of the file.</param>
        /// <returns>The operation response.</returns>
        public StorageResponse DeleteFile(string folderId, string fileId)
        {
            // The cast assumes ExecuteWebMethod returns the StorageResponse produced by the
            // delegate.
            return (StorageResponse)WebUtils.ExecuteWebMethod(() =>
            {
                return StorageRestClient.DeleteFile(this, StorageLocation, ServiceId, UserId, folderId, fileId);
            }, true);
        }

        ///<summary>
        /// Delete directory.
        /// </summary>
        /// <param name="folderId">The ID of the folder.</param>
        /// <returns>The operation response.</returns>
        public StorageResponse DeleteFolder(string folderId)
        {
            return (StorageResponse)WebUtils.ExecuteWebMethod(() =>
            {
                return StorageRestClient.DeleteFolder(this, StorageLocation, ServiceId, UserId, folderId);
            }, true);
        }
    
        /// <summary>
        /// Lists a directory content.
        /// </summary>
        /// <param name="folderId">The ID of the folder.</param>
        /// <returns>Operation response.</returns>
        public StorageResponse List(string folderId)
        {
            try
            {
                return (StorageResponse)WebUtils.ExecuteWebMethod(() =>
                {
                    // The trailing 0L is passed to List unchanged on every call. This method
                    // exposes no way to pass a different value.
                    return StorageRestClient.List(this, StorageLocation, ServiceId, UserId, folderId, 0L);
                }, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Upload a file to the storage service.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="folderId">The ID of the folder.</param>
        /// <param name="fileId">The ID of the file.</param>
        /// <param name="format">The name of the data format used for sending the file.</param>
        /// <param name="metadata">File metadata.</param>
        /// <param name="makePublic"> If true, public links will be generated to the file.</param>
        /// <returns>Operation response.</returns>
        public StorageResponse PutFile(string fileName, string folderId, string fileId, string format, Dictionary<string, string> metadata, bool makePublic)
        {
            byte[] data = null;
            // The local file is read only when a name is given. Otherwise data stays null and
            // metadata is passed through unchanged, which may be null.
            if (!String.IsNullOrEmpty(fileName))
            {
                if (metadata == null)
                {
                    // An empty dictionary is created so that GetFileBytesNameCRC always gets a
                    // non-null dictionary. The helper receives this same dictionary and may add
                    // entries to it, which are then sent with the upload.
                    metadata = new Dictionary<string, string>();
                }

                // The bytes are read before the web call, so a missing or unreadable local file
                // fails here and no request is sent.
                data = FileUtils.GetFileBytesNameCRC(fileName, metadata);
            }

            return (StorageResponse)WebUtils.ExecuteWebMethod(() =>
            {
                return StorageRestClient.PutFile(this, this.StorageLocation, this.ServiceId, this.UserId, fileId, folderId, data, metadata, makePublic);
            }, true);
        }

        /// <summary>
        /// Uploads a file to the storage service. This method will generate a new Id for the file and return it.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="folderId">The ID of the folder.</param>
        /// <param name="metadata">File metadata.</param>
        /// <param name="makePublic">If true, public links will be generated to the file.</param>
        /// <returns>Operation response.</returns>
        public StorageResponse PostFile(string fileName, string folderId, Dictionary<string, string> metadata, bool makePublic)
        {
            StorageResponse response = (StorageResponse)WebUtils.ExecuteWebMethod(() =>
            {
                return StorageRestClient.PostFile(this, this.StorageLocation, this.ServiceId, this.UserId, folderId, fileName, metadata);
            }, true);

            // Making files public is a second round trip for each file returned by the upload. If
            // one of those calls throws, the earlier files stay public and the uploaded files are
            // not rolled back.
            if (makePublic)
            {
                foreach (string fileId in response.Response.Files.Select(fileInfo => fileInfo.id))
                {
                    WebUtils.ExecuteWebMethod(() =>
                    {
                        // Null data and null metadata send only the public flag for a file that
                        // already exists. No content is uploaded again.
                        return StorageRestClient.PutFile(this, this.StorageLocation, this.ServiceId, this.UserId, fileId, folderId, null, null, true);
                    }, true);
                }
            }

            // The response is the one from the original POST, so it does not reflect the later
            // public-flag updates.
            return response;
        }

        /// <summary>
        /// Creates a folder with the specified name in the public section.
        /// </summary>
        /// <param name="folderName">Folder name.</param>
        /// <param name="metadata">Folder metadata.</param>
        /// <param name="folderId">The ID of the folder.</param>
        /// <returns>Operation response.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <c>folderName</c> is <c>null</c>.</exception>
        /// <exception cref="NullReferenceException">Thrown if the <c>ConsumerType</c> is not initialized.</exception>
        /// <exception cref="StorageRestClientException">Thrown if the operation fails.</exception>
        public StorageResponse PutFolder(string folderName, Dictionary<string, string> metadata, string folderId)
        {
            if (this._consumer == null)
            {
                // This throws NullReferenceException instead of InvalidOperationException, which
                // matches the exception type this method documents.
                throw new NullReferenceException("ConsumerType must be set.");
            }
            if (folderName == null)
            {
                throw new ArgumentNullException("folderName");
            }
            return (StorageResponse)WebUtils.ExecuteWebMethod(() =>
            {
                return StorageRestClient.PutFolder(this, this.StorageLocation, this.ServiceId, this.UserId, folderName, metadata, folderId);
            }, true);
        }

        /// <summary>
        /// Renames a file with the specified name in the public section.
        /// </summary>
        /// <param name="newFileName">New file name.</param>
        /// <param name="metadata">File metadata.</param>
        /// <param name="folderId">The ID of the folder.</param>
        /// <param name="fileId">The ID of the file.</param>
        /// <returns>Operation response.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <c>newFileName</c> is <c>null</c>.</exception>
        /// <exception cref="NullReferenceException">Thrown if the <c>ConsumerType</c> is not initialized.</exception>
        /// <exception cref="StorageRestClientException">Thrown if the operation fails.</exception>
        public StorageResponse RenameFile(string newFileName, Dictionary<string, string> metadata, string folderId, string fileId)
        {
            // As in PutFolder, the consumer is checked before the name, so an uninitialized
            // consumer is reported first.
            if (this._consumer == null)
            {
                throw new NullReferenceException("ConsumerType must be set.");
            }
            if (newFileName == null)
            {
                throw new ArgumentNullException("newFileName");
            }
            return (StorageResponse)WebUtils.ExecuteWebMethod(() =>
            {
                // The argument order differs from the method's own parameter order: metadata comes
                // before newFileName, and fileId comes last.
                return StorageRestClient.RenameFile(this, this.StorageLocation, this.ServiceId, this.UserId, folderId, metadata, newFileName, fileId);
            }, true);
        }

        /// <summary>
        /// Creates a folder with the specified name in the public section.
        /// </summary>
        /// <param name="folderName">Folder name.</param>
        /// <param name="metadata">Folder metadata.</param>
        /// <param name="folderId">The ID of the folder.</param>
        /// <returns>Operation response.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <c>folderName</c> is <c>null</c>.</exception>
        /// <exception cref="NullReferenceException">Thrown if the <c>ConsumerType</c> is not initialized.</exception>
        /// <exception cref="StorageRestClientException">Thrown if the operation fails.</exception>
        public StorageResponse PostFolder(string folderName, Dictionary<string, string> metadata, string folderId)
        {
            if (this._consumer == null)
            {
                throw new NullReferenceException("ConsumerType must be set.");
            }
            if (folderName == null)
            {
                throw new ArgumentNullException("folderName");
            }
            return (StorageResponse)WebUtils.ExecuteWebMethod(() =>
            {
                return StorageRestClient.PostFolder(this, this.StorageLocation, this.ServiceId, this.UserId, folderName, metadata, folderId);
            }, true);
        }

        /// <summary>
        /// Moves a list of Items to a target destination.
        /// </summary>
        /// <param name="folderId">The ID of the destination folder.</param>
        /// <param name="movedItems">The Ids of the items and their types.</param>
        /// <returns>Operation response.</returns>
        /// <exception cref="StorageRestClientException">Thrown if the operation fails.</exception>
        /// <exception cref="NullReferenceException">Thrown if the <c>ConsumerType</c> is not initialized.</exception>
        public StorageResponse MoveStoredItems(string folderId, IEnumerable<KeyValuePair<StoredItemType, string>> movedItems)
        {
            // Unlike the other operations, the move is not wrapped in WebUtils.ExecuteWebMethod.
            // Exceptions from StorageRestClient reach the caller directly, and the result is not
            // cast.
            if (this._consumer == null)
            {
                throw new NullReferenceException("ConsumerType must be set.");
            }

            return StorageRestClient.MoveStoredItems(this, this.StorageLocation, this.ServiceId, this.UserId, folderId, movedItems);
        }

        /// <summary>
        /// Creates a request carrying a valid OAuth header, without adding other headers or payload.
        /// Headers and payload must be added by methods that use this to create requests.
        /// </summary>
        /// <param name="strurl">The remote site's URL that requests should be sent to.</param>
        /// <param name="method">The HTTP method to use for the outbound request</param>
        /// <param name="encoding">true for UTF-8 encoding of the header; otherwise, false. The default value is true.</param>
        /// <returns>Fresh HttpWebRequest with the valid OAuth header.</returns>
        public HttpWebRequest PrepareAuthorizedRequest(string strurl, string method, bool encoding = true)
        {
            // An empty string is rejected the same way as null, with ArgumentNullException,
            // because new Uri would fail on it anyway.
            if (String.IsNullOrEmpty(strurl))
            {
                throw new ArgumentNullException("strurl");
            }
            if (String.IsNullOrEmpty(method))
            {
                throw new ArgumentNullException("method");
            }

            Uri url = new Uri(strurl);
            // The signature uses the consumer key and secret with an empty token and token secret.
            // It covers this exact URL, including its query string, and this method. If the URL or
            // method is changed after this point, the header no longer matches and the server will
            // reject the request.
            string authHeader = OAuthUtil.GetOAuthHeader(url, this._tokenManager.ConsumerKey, this._tokenManager.ConsumerSecret, String.Empty, String.Empty, method);
            // The request is created from the same Uri object that was signed, so the signed
            // address and the sent address are the same.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Only the Authorization header is set here. Callers add content type, body and any
            // other headers after this returns.
            request.Headers.Add(HttpRequestHeader.Authorization, authHeader);

            return request;
        }

        /// <summary>
        /// Parses the HTTP method.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>HTTP DeliveryMethods enumeration element.</returns>
        private HttpDeliveryMethods ParseHttpMethod(string method)
        {
            // Zero means no delivery flag is set. Unrecognized methods, such as PATCH or OPTIONS,
            // return this value instead of throwing.
            HttpDeliveryMethods methods = 0;

            // Matching is case-insensitive and independent of culture, so "get" and "GET" map to
            // the same value. A null method throws here.
            switch (method.ToUpperInvariant())
            {
                case "HEAD":
                    methods = HttpDeliveryMethods.HeadRequest;
                    break;
                case "GET":
                    methods = HttpDeliveryMethods.GetRequest;
                    break;
                case "POST":
                    methods = HttpDeliveryMethods.PostRequest;
                    break;
                case "PUT":
                    methods = HttpDeliveryMethods.PutRequest;
                    break;
                case "DELETE":
                    methods = HttpDeliveryMethods.DeleteRequest;
                    break;
                default:
                    break;
            }

            return methods;
        }
    }
}
