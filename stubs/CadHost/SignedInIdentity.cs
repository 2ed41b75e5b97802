// Stands in for the CAD host's sign-in side: a user already signed in, whose access token the host
// hands in (the sign-in service itself is not rebuilt). Login hands the signing over to the
// factory server client: its requests are signed with the user's token by the project's own
// OAuth 1.0a code (OAuthUtil).
using System;
using System.Linq;
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Utils;
using WelmeRen.Server.Storage;

namespace CadHost
{
    public sealed class SignedInIdentity : IUserIdentity
    {
        private readonly string m_consumerKey, m_consumerSecret, m_token, m_tokenSecret;
        private readonly TimeSpan m_lifetime;

        public SignedInIdentity(string userId, string name, string consumerKey, string consumerSecret, string token, string tokenSecret, TimeSpan lifetime)
        {
            UserId = userId;
            Name = name;
            m_consumerKey = consumerKey;
            m_consumerSecret = consumerSecret;
            m_token = token;
            m_tokenSecret = tokenSecret;
            m_lifetime = lifetime;
        }

        public string UserId { get; }

        public string Name { get; }

        public string FirstName => Name.Split(' ').First();

        public string LastName => Name.Contains(' ') ? Name.Substring(Name.IndexOf(' ') + 1) : string.Empty;

        public string Email => UserId + "@localhost";

        public bool IsLoggedIn { get; private set; }

        public bool IsLoginExpired => IsLoggedIn && DateTime.Now >= LoginExpiryDate;

        public bool IsLoginValid => IsLoggedIn && !IsLoginExpired;

        public DateTime LoginExpiryDate { get; private set; }

        public event LoggedInHandler OnLoggedIn;
        public event LoggedOutHandler OnLoggedOut;
        public event AccountCreatedHandler OnAccountCreated;
        public event AboutToLogoutHandler OnAboutToLogout;

        /// <summary>The sign-in hand-over: the factory server client signs its requests with the user's token.</summary>
        public bool Login()
        {
            FactoryWebClient.AuthorizedRequestCreator = new UserIdentityAuthorizedRequestCreator();
            UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = (url, parms, method) => OAuthUtil.GetOAuthHeader(
                new Uri(parms == null ? url : url + "?" + string.Join("&", parms.Select(p => p.Item1 + "=" + p.Item2))),
                m_consumerKey, m_consumerSecret, m_token, m_tokenSecret, method);
            IsLoggedIn = true;
            LoginExpiryDate = DateTime.Now + m_lifetime;
            OnLoggedIn?.Invoke();
            return true;
        }

        public bool Login(IntPtr parentWindow)
        {
            return Login();
        }

        public bool Logout()
        {
            if (!IsLoggedIn)
                return false;
            OnAboutToLogout?.Invoke();
            UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = null;
            IsLoggedIn = false;
            OnLoggedOut?.Invoke();
            return true;
        }
    }
}
