/*
 * Runs a full three-legged sign-in. DesktopStorageConsumer gets a request token and authorization
 * URL, the approval page is fetched with a user added to the query, and the verifier cut from the
 * page is exchanged for an access token. That token backs a SignedInIdentity whose Login lets
 * factory and storage requests resolve "@me" to that user. The finally block logs out and clears
 * the static FactoryWebClient.AuthorizedRequestCreator so later tests do not sign as this user.
 */
using System;
using System.Linq;
using System.Net;
using CadHost;
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage;
using WelmeRen.Server.Storage;
using WelmeRen.Tests.ServerStorage;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    /// <summary>Signing in against the server stand-in's sign-in endpoints.</summary>
    [Collection("FactoryServerStatics")]
    public class SignInTests
    {
        [Fact]
        public void AUserSignedInWithTheVerifierHasTheirRequestsAcceptedAsThemselves()
        {
            string host = FactoryServerRequests.ServerHostUrl;
            var consumer = new DesktopStorageConsumer(new ConsumerSettings
            {
                ConsumerKey = FactoryServerFixture.ConsumerKey,
                ConsumerSecret = FactoryServerFixture.ConsumerSecret,
                UseVersion10A = true,
                RequestTokenStr = host + "/OAuth/RequestToken",
                UserAuthStr = host + "/OAuth/Authorize",
                AccessTokenStr = host + "/OAuth/AccessToken",
            }, host);

            Uri authorize = consumer.RequestUserAuthorization(out string requestToken);
            // The user approves in the browser; the page shows the verifier they bring back.
            string page = new WebClient().DownloadString(authorize + "&user=ann");
            // Skips the 15 characters of "oauth_verifier=" and takes everything after them, so the
            // page must end with the verifier.
            var access = consumer.ProcessUserAuthorization(requestToken, page.Substring(page.IndexOf("oauth_verifier=") + 15));
            // The access token response names the approving user in its extra data.
            Assert.Equal("ann", access.ExtraData["x_oauth_user_name"]);

            // The host hands the token over: the factory server takes "@me" for the signed-in user, storage accepts it.
            var identity = new SignedInIdentity("ann", "Ann", FactoryServerFixture.ConsumerKey, FactoryServerFixture.ConsumerSecret, access.AccessToken, access.TokenSecret, TimeSpan.FromHours(1));
            identity.Login();
            try
            {
                FactoryServerRequests.PublishCollection("ann", "Ann's hall");
                Assert.Equal("Ann's hall", FactoryServerRequests.SearchCollections("@me").Single().Name);
                // Lists the "@root" folder of "@me" in the "my" space from index 0, signed through
                // UserIdentityAuthorizedRequestCreator.
                Assert.NotNull(StorageRestClient.List(new UserIdentityAuthorizedRequestCreator(), host, "my", "@me", "@root", 0).Response.Folders);
            }
            finally
            {
                identity.Logout();
                FactoryWebClient.AuthorizedRequestCreator = null;
            }
        }
    }
}
