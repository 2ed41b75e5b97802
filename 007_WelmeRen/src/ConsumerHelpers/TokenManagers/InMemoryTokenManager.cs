using System.Collections.Generic;

namespace ConsumerHelpers.TokenManagers
{
    /// <summary>
    /// Keeps the consumer key and secret and the request and access tokens with their secrets in memory,
    /// for the life of the instance.
    /// </summary>
    public class InMemoryTokenManager : ITokenManager
    {
        private readonly Dictionary<string, string> _tokensAndSecrets = new Dictionary<string, string>();
        private readonly object _syncRoot = new object();

        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        /// <summary>
        /// Access tokens (and their secrets) of users already signed in elsewhere.
        /// </summary>
        public Dictionary<string, string> PreAuthenticatedUsers
        {
            set
            {
                lock (_syncRoot)
                {
                    foreach (KeyValuePair<string, string> kvp in value)
                    {
                        _tokensAndSecrets[kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        public string GetTokenSecret(string token)
        {
            lock (_syncRoot)
            {
                string secret;
                return _tokensAndSecrets.TryGetValue(token, out secret) ? secret : null;
            }
        }

        public void StoreNewRequestToken(string requestToken, string requestTokenSecret)
        {
            lock (_syncRoot)
            {
                _tokensAndSecrets[requestToken] = requestTokenSecret;
            }
        }

        public void ExpireRequestTokenAndStoreNewAccessToken(string consumerKey, string requestToken, string accessToken, string accessTokenSecret)
        {
            ExpireAccessTokenAndStoreNewAccessToken(consumerKey, requestToken, accessToken, accessTokenSecret);
        }

        public void ExpireAccessTokenAndStoreNewAccessToken(string consumerKey, string expiredAccessToken, string accessToken, string accessTokenSecret)
        {
            lock (_syncRoot)
            {
                _tokensAndSecrets.Remove(expiredAccessToken);
                _tokensAndSecrets[accessToken] = accessTokenSecret;
            }
        }

        /// <summary>
        /// A request token approved with a sign-in has no secret of its own.
        /// </summary>
        public void StoreOpenIdAuthorizedRequestToken(string consumerKey, string requestToken)
        {
            lock (_syncRoot)
            {
                if (!_tokensAndSecrets.ContainsKey(requestToken))
                {
                    _tokensAndSecrets[requestToken] = string.Empty;
                }
            }
        }
    }
}
