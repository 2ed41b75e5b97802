/*
 * Storage client that holds one shared OAuth web consumer and forwards file, listing and reference
 * calls to StorageRestClient. Create builds the single instance on its first call from environment
 * settings; later calls return that instance whatever arguments they pass. The private constructor
 * fills the static token manager and WebConsumer, so all calls share them. Each public call checks
 * some of its string arguments, and the storage calls then build their URL through
 * RestClientHelper from StorageLocation, UserId "@me", ServiceId "my" and the folder and file ids.
 */
using System;
using System.Collections.Generic;
using System.Net;
using WelmeRen.Web.Storage.Data;
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage.Response;
using ConsumerHelpers.TokenManagers;
using ConsumerHelpers.Utils;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth;
using DotNetOpenAuth.OAuth.ChannelElements;
using DotNetOpenAuth.OAuth.Messages;
using DotNetOpenAuth.OpenId.RelyingParty;
using ITokenManager = ConsumerHelpers.TokenManagers.ITokenManager;

namespace ConsumerHelpers.Storage
{
    public class WebStorageConsumer : IdentityOAuthConsumer
    {
        /// <summary>
        /// Static fields are set only by the constructor, which runs only from Create while
        /// _storageConsumer is still null.
        /// </summary>
        private static ITokenManager _tokenManager;
        private static WebConsumer _consumer;
        private static WebStorageConsumer _storageConsumer;

        public static WebStorageConsumer Create(WelmeRen.Web.Storage.Data.StorageEnums.NitrogenEnvironment env, ITokenManager tokenManager)
        {
            // env and tokenManager matter only on the first call; later calls ignore them and
            // return the cached instance.
            if (_storageConsumer == null)
            {
                var consumerSettings = new Settings(env);
                ConsumerSettings settings = ConsumerSettings.CreateFrom(consumerSettings);

                // Both base URLs come from the settings' SERVICE_INFO lookup.
                string storageLocation = consumerSettings.SERVICE_INFO["storageLocation"];
                string referenceLocation = consumerSettings.SERVICE_INFO["referenceServiceLocation"];

                _storageConsumer = new WebStorageConsumer(settings, tokenManager, storageLocation, referenceLocation);
            }
            
            return _storageConsumer;
        }

        public string StorageLocation { get; set; }
        public string ReferenceServiceLocation { get; set; }

        private WebStorageConsumer(ConsumerSettings consumerSettings, ITokenManager tokenManager, string storageLocation, string refereceServiceLocation) : base (consumerSettings)
        {
            // With no token manager given, falls back to an in-memory one from the factory and
            // gives it the consumer key and secret from the base class's settings.
            if (tokenManager == null)
            {
                _tokenManager = TokenManagerFactory.GetTokenManager(TokenManagerType.InMemoryTokenManager);
                _tokenManager.ConsumerKey = ConsumerSettings.ConsumerKey;
                _tokenManager.ConsumerSecret = ConsumerSettings.ConsumerSecret;
            }
            else
            {
                _tokenManager = tokenManager;
            }

            // WebConsumer takes the token manager, so it is created only after _tokenManager is
            // set.
            _consumer = new WebConsumer(ServiceDescription, _tokenManager);
            StorageLocation = storageLocation;
            ReferenceServiceLocation = refereceServiceLocation;
            // Fixed path segments passed to RestClientHelper when storage URLs are built.
            ServiceId = "my";
            UserId = "@me";
        }

        /// <summary>
        /// Exposes the shared WebConsumer as its DotNetOpenAuth base type for the REST helper
        /// calls.
        /// </summary>
        public ConsumerBase Consumer
        {
            get { return _consumer; }
        }
        
        public string ServiceId { get; set; }

        public string UserId { get; private set; }
        
        
        /// <summary>
        /// Same call as ProcessUserAuthorization: both hand the OpenID response to the shared
        /// WebConsumer.
        /// </summary>
        public AuthorizedTokenResponse ProcessUserAuthorizationWebConsumer(IAuthenticationResponse response)
        {
            return _consumer.ProcessUserAuthorization(response);
        }

        /// <summary>
        /// Desktop flows are unsupported here: this method and RequestUserAuthorization always
        /// throw NotImplementedException.
        /// </summary>
        public AuthorizedTokenResponse ProcessUserAuthorizationDesktopConsumer(string requestToken, string verifier)
        {
            throw new NotImplementedException("No Implementation for Desktop Authorization in Web Consumer");
        }

        public Uri RequestUserAuthorization(out string requestToken)
        {
            throw new NotImplementedException("No Implementation for Desktop Authorization in Web Consumer");
        }

        public AuthorizedTokenResponse ProcessUserAuthorization(IAuthenticationResponse response)
        {
            return _consumer.ProcessUserAuthorization(response);
        }

        /// <summary>
        /// Marked obsolete with error set to true, so code calling it fails to compile; the body
        /// sends an authorized HEAD request and returns its status and headers.
        /// </summary>
        [Obsolete("Use List with an id filter", true)]
        public HttpStatusCode HeadFile(string accessToken, string folderId, string fileId, out WebHeaderCollection headers)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }
            
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentException("fileId");
            }

            string requestUrl = RestClientHelper.GetStoredItemUrl(StorageLocation, StoredItemType.File, UserId, ServiceId,
                                                            folderId, fileId);
            // The flags ask for a HEAD request with credentials sent in the Authorization header.
            MessageReceivingEndpoint endpoint = new MessageReceivingEndpoint(requestUrl, HttpDeliveryMethods.HeadRequest | HttpDeliveryMethods.AuthorizationHeaderRequest);
            IncomingWebResponse httpResponseMessage = Consumer.PrepareAuthorizedRequestAndSend(endpoint, accessToken);
            headers = httpResponseMessage.Headers;
            return httpResponseMessage.Status;
        }

        /// <summary>
        /// Returns the file bytes and passes the response headers out; folderId is not checked, so
        /// null or empty goes on to the URL builder.
        /// </summary>
        public byte[] GetFile(string accessToken, string folderId, string fileId, out WebHeaderCollection headers)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }

            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentException("fileId");
            }

            string requestUrl = RestClientHelper.GetStoredItemUrl(StorageLocation, StoredItemType.File, UserId, ServiceId, folderId, fileId);
            return StorageRestClient.GetFile(Consumer, requestUrl, accessToken, out headers);
        }

        public StorageResponse GetFileDetails(string accessToken, string fileId, string folderId = "@any")
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }

            // folderId defaults to "@any" and, unlike in GetFile, must not be null or empty here.
            if (string.IsNullOrEmpty(folderId))
            {
                throw new ArgumentException("folderId");
            }

            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentException("fileId");
            }

            return StorageRestClient.GetFileDetails(_consumer, accessToken, StorageLocation, ServiceId, UserId, folderId, fileId);
        }

        public StorageResponse List(string accessToken, string folderId)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }

            // Passes ResponseFormat.Xml and null for every filter, paging and sort option, then
            // casts the result; the cast throws InvalidCastException if the object returned is not
            // a StorageResponse.
            return (StorageResponse) List(accessToken, ResponseFormat.Xml, folderId, null, null, null, null, null);
        }

    
        public object List(string accessToken, ResponseFormat format, string folderId, string filter,
                                    string count, string startIndex, string sortBy, string sortOrder)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("accessToken");
            }

            // Builds a folder URL with no file id; folderId is not checked.
            string listUrl = RestClientHelper.GetStoredItemUrl(StorageLocation, StoredItemType.Folder, UserId, ServiceId,
                                                        folderId, null);

            // Options pass through as given, nulls included; the return type depends on format, so
            // callers cast according to the format they asked for.
            return StorageRestClient.List(Consumer, listUrl.ToString(), accessToken, format, filter, count, startIndex, sortBy, sortOrder);
        }

        /// <summary>
        /// Uses ReferenceServiceLocation, not StorageLocation, and checks only fileId; accessToken
        /// is passed on unchecked.
        /// </summary>
        public ReferenceRootObject GetFileReferenceData(string accessToken, string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentException("fileId");
            }

            return StorageRestClient.GetFileReferenceData(_consumer, accessToken, ReferenceServiceLocation, fileId);
        }
    }

}
