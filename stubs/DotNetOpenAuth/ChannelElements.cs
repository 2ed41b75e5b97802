// Stands in for the DotNetOpenAuth OAuth channel elements the code calls: token manager contracts and HMAC-SHA1 signing.
using System;
using System.Security.Cryptography;
using System.Text;

namespace DotNetOpenAuth.OAuth.ChannelElements
{
    /// <summary>Keeps the tokens and token secrets the consumer gets.</summary>
    public interface ITokenManager
    {
        /// <summary>The secret of a request or access token.</summary>
        string GetTokenSecret(string token);

        /// <summary>Keeps a request token the service provider handed out.</summary>
        void StoreNewRequestToken(string requestToken, string requestTokenSecret);

        /// <summary>The request token is used up; keeps the access token that replaces it.</summary>
        void ExpireRequestTokenAndStoreNewAccessToken(string consumerKey, string requestToken, string accessToken, string accessTokenSecret);
    }

    /// <summary>A token manager that also holds the consumer's key and secret.</summary>
    public interface IConsumerTokenManager : ITokenManager
    {
        string ConsumerKey { get; }

        string ConsumerSecret { get; }
    }

    /// <summary>A token manager that accepts a request token approved along with a sign-in.</summary>
    public interface IOpenIdOAuthTokenManager
    {
        void StoreOpenIdAuthorizedRequestToken(string consumerKey, string requestToken);
    }

    /// <summary>Signs OAuth messages.</summary>
    public interface ITamperProtectionChannelBindingElement
    {
        /// <summary>The oauth_signature_method value.</summary>
        string SignatureMethod { get; }

        /// <summary>The oauth_signature of a signature base string.</summary>
        string GetSignature(string signatureBaseString, string consumerSecret, string tokenSecret);
    }

    /// <summary>HMAC-SHA1 signatures (RFC 5849 3.4.2).</summary>
    public class HmacSha1SigningBindingElement : ITamperProtectionChannelBindingElement
    {
        public string SignatureMethod
        {
            get { return "HMAC-SHA1"; }
        }

        /// <summary>The key is the encoded consumer secret and token secret joined by '&amp;'.</summary>
        public string GetSignature(string signatureBaseString, string consumerSecret, string tokenSecret)
        {
            string key = OAuthSignature.PercentEncode(consumerSecret ?? string.Empty) + "&" + OAuthSignature.PercentEncode(tokenSecret ?? string.Empty);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBaseString)));
            }
        }
    }
}
