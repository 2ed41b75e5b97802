/*
 * Token manager contract that joins the DotNetOpenAuth consumer, token manager and OpenID-OAuth
 * interfaces, and adds a consumer key and secret, a write-only map of pre-authenticated users,
 * secret lookup by token, and replacement of an expired access token.
 */
using System.Collections.Generic;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth.ChannelElements;

namespace ConsumerHelpers.TokenManagers
{
    public interface ITokenManager : IConsumerTokenManager, DotNetOpenAuth.OAuth.ChannelElements.ITokenManager, IOpenIdOAuthTokenManager
    {
        string ConsumerKey
        {
            get;
            set;
        }

        string ConsumerSecret
        {
            get;
            set;
        }

        Dictionary<string, string> PreAuthenticatedUsers
        {
            set;
        }

        string GetTokenSecret(string token);

        void ExpireAccessTokenAndStoreNewAccessToken(string consumerKey, string expiredAccessToken, string accessToken, string accessTokenSecret);
    }
}
