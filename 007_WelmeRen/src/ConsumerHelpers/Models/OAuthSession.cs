/*
 * Builds an OAuth session from either a token response's extra data or a name-value collection.
 * The access token and the session handle each become an OAuthToken with a lifetime in seconds,
 * and the user name and guid are kept alongside.
 */
using System;
using System.Collections.Specialized;
using DotNetOpenAuth.OAuth.Messages;

namespace ConsumerHelpers.Models
{
    [Serializable]
    public class OAuthSession
    {
        public OAuthToken RefreshToken { get; set; }
        public OAuthToken AccessToken { get; set; }
        public string UserName { get; private set; }
        public string UserGuid { get; private set; }

        public OAuthSession(AuthorizedTokenResponse oauthAccessToken)
        {
            // Convert.ToInt64 turns a null string into 0, so a missing lifetime gives a token that
            // counts as expired almost at once; non-numeric text throws FormatException.
            AccessToken = new OAuthToken(oauthAccessToken.AccessToken, Convert.ToInt64(oauthAccessToken.ExtraData["oauth_expires_in"]));
            RefreshToken = new OAuthToken(oauthAccessToken.ExtraData["oauth_session_handle"],
                Convert.ToInt64(oauthAccessToken.ExtraData["oauth_authorization_expires_in"]));
            UserName = oauthAccessToken.ExtraData["x_oauth_user_name"];
            UserGuid = oauthAccessToken.ExtraData["x_oauth_user_guid"];
        }

        /// <summary>
        /// NameValueCollection.Get returns null for absent keys, so missing fields leave null
        /// tokens or names and zero lifetimes instead of throwing.
        /// </summary>
        public OAuthSession(NameValueCollection nv)
        {
            string accessToken = nv.Get("oauth_token");
            string accessExpiration = nv.Get("oauth_expires_in");
            string refreshToken = nv.Get("oauth_session_handle");
            string refreshExpiration = nv.Get("oauth_authorization_expires_in");

            AccessToken = new OAuthToken(accessToken, Convert.ToInt64(accessExpiration));
            RefreshToken = new OAuthToken(refreshToken, Convert.ToInt64(refreshExpiration));
            UserName = nv.Get("x_oauth_user_name");
            UserGuid = nv.Get("x_oauth_user_guid");
        }
    }
}
