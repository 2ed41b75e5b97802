// Stands in for the DotNetOpenAuth OAuth 1.0a consumers the code calls (service description, desktop and web
// consumers): signed requests and the request-token / authorize / access-token flow over plain HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth.ChannelElements;
using DotNetOpenAuth.OAuth.Messages;
using DotNetOpenAuth.OpenId.RelyingParty;

namespace DotNetOpenAuth.OAuth
{
    public enum ProtocolVersion
    {
        V10,
        V10a,
    }

    /// <summary>The service provider's endpoints and how messages to it are signed.</summary>
    public class ServiceProviderDescription
    {
        public MessageReceivingEndpoint RequestTokenEndpoint { get; set; }

        public MessageReceivingEndpoint UserAuthorizationEndpoint { get; set; }

        public MessageReceivingEndpoint AccessTokenEndpoint { get; set; }

        public ITamperProtectionChannelBindingElement[] TamperProtectionElements { get; set; }

        public ProtocolVersion ProtocolVersion { get; set; }
    }

    /// <summary>An OAuth consumer: gets tokens from the service provider and signs requests with them.</summary>
    public abstract class ConsumerBase
    {
        protected ConsumerBase(ServiceProviderDescription serviceDescription, IConsumerTokenManager tokenManager)
        {
            ServiceProvider = serviceDescription ?? throw new ArgumentNullException("serviceDescription");
            TokenManager = tokenManager ?? throw new ArgumentNullException("tokenManager");
        }

        protected ServiceProviderDescription ServiceProvider { get; }

        protected IConsumerTokenManager TokenManager { get; }

        private ITamperProtectionChannelBindingElement Signer
        {
            get { return ServiceProvider.TamperProtectionElements?.FirstOrDefault() ?? new HmacSha1SigningBindingElement(); }
        }

        /// <summary>A request to the endpoint signed with the access token, not yet sent.</summary>
        public HttpWebRequest PrepareAuthorizedRequest(MessageReceivingEndpoint endpoint, string accessToken)
        {
            return CreateSignedRequest(endpoint, accessToken, TokenManager.GetTokenSecret(accessToken), null);
        }

        /// <summary>Sends a request signed with the access token; a refused request throws WebException.</summary>
        public IncomingWebResponse PrepareAuthorizedRequestAndSend(MessageReceivingEndpoint endpoint, string accessToken)
        {
            return new IncomingWebResponse((HttpWebResponse)PrepareAuthorizedRequest(endpoint, accessToken).GetResponse());
        }

        /// <summary>
        /// The OAuth parameters go in the Authorization header when the endpoint allows it, else in the query.
        /// </summary>
        private HttpWebRequest CreateSignedRequest(MessageReceivingEndpoint endpoint, string token, string tokenSecret, IEnumerable<KeyValuePair<string, string>> extra)
        {
            string method = endpoint.HttpMethod;
            Uri url = endpoint.Location;
            var oauth = OAuthSignature.Sign(method, url, Signer, TokenManager.ConsumerKey, TokenManager.ConsumerSecret, token, tokenSecret, extra);
            HttpWebRequest request;
            if (endpoint.UsesAuthorizationHeader)
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers.Add(HttpRequestHeader.Authorization, OAuthSignature.AuthorizationHeader(oauth));
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(AppendQuery(url, oauth));
            }
            request.Method = method;
            return request;
        }

        private static Uri AppendQuery(Uri url, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            if (parameters == null || !parameters.Any())
            {
                return url;
            }
            string query = string.Join("&", parameters.Select(p => OAuthSignature.PercentEncode(p.Key) + "=" + OAuthSignature.PercentEncode(p.Value ?? string.Empty)));
            var builder = new UriBuilder(url);
            builder.Query = string.IsNullOrEmpty(url.Query) ? query : url.Query.Substring(1) + "&" + query;
            return builder.Uri;
        }

        /// <summary>Sends a token request and reads the form-encoded reply.</summary>
        private Dictionary<string, string> SendTokenRequest(MessageReceivingEndpoint endpoint, string token, string tokenSecret, IEnumerable<KeyValuePair<string, string>> extra)
        {
            HttpWebRequest request = CreateSignedRequest(endpoint, token, tokenSecret, extra);
            if (request.Method == "POST" || request.Method == "PUT")
            {
                request.ContentLength = 0;
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var reply = new Dictionary<string, string>();
                foreach (var pair in OAuthSignature.ParseForm(reader.ReadToEnd()))
                {
                    reply[pair.Key] = pair.Value;
                }
                return reply;
            }
        }

        /// <summary>
        /// Gets a request token (1.0a asks for the out-of-band callback) and keeps it in the token manager;
        /// returns the URL where the user authorizes it.
        /// </summary>
        protected Uri RequestUserAuthorization(IDictionary<string, string> requestParameters, IDictionary<string, string> redirectParameters, out string requestToken)
        {
            var extra = new List<KeyValuePair<string, string>>();
            if (ServiceProvider.ProtocolVersion == ProtocolVersion.V10a)
            {
                extra.Add(new KeyValuePair<string, string>("oauth_callback", "oob"));
            }
            MessageReceivingEndpoint endpoint = ServiceProvider.RequestTokenEndpoint;
            if (requestParameters != null && requestParameters.Count > 0)
            {
                endpoint = new MessageReceivingEndpoint(AppendQuery(endpoint.Location, requestParameters).AbsoluteUri, endpoint.AllowedMethods);
            }
            var reply = SendTokenRequest(endpoint, null, null, extra);
            requestToken = reply["oauth_token"];
            TokenManager.StoreNewRequestToken(requestToken, reply.TryGetValue("oauth_token_secret", out var secret) ? secret : string.Empty);

            var authorize = new Dictionary<string, string> { { "oauth_token", requestToken } };
            if (redirectParameters != null)
            {
                foreach (var pair in redirectParameters)
                {
                    authorize[pair.Key] = pair.Value;
                }
            }
            return AppendQuery(ServiceProvider.UserAuthorizationEndpoint.Location, authorize);
        }

        /// <summary>
        /// Trades an authorized request token (with the verifier under 1.0a) for an access token, which the
        /// token manager keeps in place of the request token.
        /// </summary>
        protected AuthorizedTokenResponse ProcessUserAuthorization(string requestToken, string verifier)
        {
            var extra = new List<KeyValuePair<string, string>>();
            if (ServiceProvider.ProtocolVersion == ProtocolVersion.V10a && !string.IsNullOrEmpty(verifier))
            {
                extra.Add(new KeyValuePair<string, string>("oauth_verifier", verifier));
            }
            var reply = SendTokenRequest(ServiceProvider.AccessTokenEndpoint, requestToken, TokenManager.GetTokenSecret(requestToken), extra);
            var response = new AuthorizedTokenResponse(reply);
            TokenManager.ExpireRequestTokenAndStoreNewAccessToken(TokenManager.ConsumerKey, requestToken, response.AccessToken, response.TokenSecret);
            return response;
        }
    }

    /// <summary>A consumer for a desktop program: the user authorizes in a browser and brings back the verifier.</summary>
    public class DesktopConsumer : ConsumerBase
    {
        public DesktopConsumer(ServiceProviderDescription serviceDescription, IConsumerTokenManager tokenManager)
            : base(serviceDescription, tokenManager)
        {
        }

        public new Uri RequestUserAuthorization(IDictionary<string, string> requestParameters, IDictionary<string, string> redirectParameters, out string requestToken)
        {
            return base.RequestUserAuthorization(requestParameters, redirectParameters, out requestToken);
        }

        public new AuthorizedTokenResponse ProcessUserAuthorization(string requestToken, string verifier)
        {
            return base.ProcessUserAuthorization(requestToken, verifier);
        }
    }

    /// <summary>A consumer for a web site, whose request token was approved along with the user's sign-in.</summary>
    public class WebConsumer : ConsumerBase
    {
        public WebConsumer(ServiceProviderDescription serviceDescription, IConsumerTokenManager tokenManager)
            : base(serviceDescription, tokenManager)
        {
        }

        /// <summary>Null when the sign-in approved no request token.</summary>
        public AuthorizedTokenResponse ProcessUserAuthorization(IAuthenticationResponse openIdAuthenticationResponse)
        {
            string requestToken = openIdAuthenticationResponse.ApprovedRequestToken;
            if (requestToken == null)
            {
                return null;
            }
            var openIdTokenManager = TokenManager as IOpenIdOAuthTokenManager;
            if (openIdTokenManager == null)
            {
                throw new InvalidOperationException("The token manager does not implement IOpenIdOAuthTokenManager.");
            }
            openIdTokenManager.StoreOpenIdAuthorizedRequestToken(TokenManager.ConsumerKey, requestToken);
            return ProcessUserAuthorization(requestToken, null);
        }
    }
}

namespace DotNetOpenAuth.OAuth.Messages
{
    /// <summary>The service provider's access-token reply.</summary>
    public class AuthorizedTokenResponse
    {
        internal AuthorizedTokenResponse(IDictionary<string, string> reply)
        {
            AccessToken = reply["oauth_token"];
            TokenSecret = reply.TryGetValue("oauth_token_secret", out var secret) ? secret : string.Empty;
            ExtraData = new ExtraDataDictionary();
            foreach (var pair in reply.Where(p => p.Key != "oauth_token" && p.Key != "oauth_token_secret"))
            {
                ExtraData.Add(pair.Key, pair.Value);
            }
        }

        public string AccessToken { get; }

        public string TokenSecret { get; }

        /// <summary>The reply's other parameters (lifetimes, session handle, user name...).</summary>
        public ExtraDataDictionary ExtraData { get; }
    }

    /// <summary>The reply's other parameters; a parameter the reply lacks reads as null.</summary>
    public class ExtraDataDictionary : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
        }
    }
}

namespace DotNetOpenAuth.OpenId.RelyingParty
{
    /// <summary>A sign-in reply; the sign-in service itself is not rebuilt.</summary>
    public interface IAuthenticationResponse
    {
        /// <summary>The OAuth request token the user approved along with the sign-in, or null.</summary>
        string ApprovedRequestToken { get; }
    }
}
