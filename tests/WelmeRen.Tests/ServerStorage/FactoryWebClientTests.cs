/*
 * Checks how FactoryWebClient builds requests from the static AuthorizedRequestCreator and
 * UrlSignerForHeader, without contacting any server. Probe exposes the protected GetWebRequest so
 * a test can inspect the built request's headers and URI. The constructor sets the product version
 * the client appends as factoryversion. Dispose clears both signing statics, so later tests in the
 * collection stay unsigned until they sign in again.
 */
using System;
using System.Net;
using ConsumerHelpers.Storage;
using WelmeRen.Server.Storage;
using Xunit;

namespace WelmeRen.Tests.ServerStorage
{
    /// <summary>
    /// The signing hand-over: the sign-in side sets FactoryWebClient.AuthorizedRequestCreator and
    /// UserIdentityAuthorizedRequestCreator.UrlSignerForHeader; requests are built without a server.
    /// </summary>
    [Collection("FactoryServerStatics")]
    public class FactoryWebClientTests : IDisposable
    {
        /// <summary>
        /// A subclass only to reach the protected GetWebRequest, with GET as the method and true
        /// for the last base argument.
        /// </summary>
        private sealed class Probe : FactoryWebClient
        {
            public Probe(AuthenticationType authType) : base(authType, "GET", true) { }

            public HttpWebRequest Build(string url)
            {
                return (HttpWebRequest)GetWebRequest(new Uri(url));
            }
        }

        public FactoryWebClientTests()
        {
            FactoryServerConstants.CurrentProductVersion = FactoryServerProductVersion.InventorFactory2020;
        }

        public void Dispose()
        {
            FactoryWebClient.AuthorizedRequestCreator = null;
            UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = null;
        }

        [Fact]
        public void ASignedRequestIsSignedOverTheFinalUrl()
        {
            string signedUrl = null, signedMethod = null;
            Tuple<string, string>[] signedParams = null;
            // The signer records what it receives and returns a fixed header, so the test can
            // compare what was signed with what was sent.
            FactoryWebClient.AuthorizedRequestCreator = new UserIdentityAuthorizedRequestCreator();
            UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = (url, parms, method) =>
            {
                signedUrl = url; signedParams = parms; signedMethod = method;
                return "OAuth oauth_signature=\"x\"";
            };

            // The URL carries lang=en, and the client adds factoryversion=2020 itself.
            var request = new Probe(AuthenticationType.Materials).Build("http://127.0.0.1:9/API/factory/v3/assets/a1?lang=en");

            Assert.Equal("OAuth oauth_signature=\"x\"", request.Headers[HttpRequestHeader.Authorization]);
            // The signer gets the URL without its query. The query items arrive separately as
            // parameters, and they already include the added factoryversion.
            Assert.Equal("http://127.0.0.1:9/API/factory/v3/assets/a1", signedUrl);
            Assert.Equal("GET", signedMethod);
            Assert.Contains(Tuple.Create("lang", "en"), signedParams);
            Assert.Contains(Tuple.Create("factoryversion", "2020"), signedParams);
            // The added version parameter also appears on the request's final URI.
            Assert.Contains("factoryversion=2020", request.RequestUri.Query);
        }

        [Fact]
        public void WithoutTheSignInHandOverSigningFails()
        {
            // With no creator set, both MustSign and SignIfPossible throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new Probe(AuthenticationType.MustSign).Build("http://127.0.0.1:9/"));
            Assert.Throws<ArgumentException>(() => new Probe(AuthenticationType.SignIfPossible).Build("http://127.0.0.1:9/"));
            // Anonymous requests need no sign-in.
            var request = new Probe(AuthenticationType.NoAuthentication).Build("http://127.0.0.1:9/?q=pump");
            Assert.Null(request.Headers[HttpRequestHeader.Authorization]);
            // The version parameter is appended after the existing query with &.
            Assert.StartsWith("?q=pump&", request.RequestUri.Query);
            Assert.EndsWith("&factoryversion=2020", request.RequestUri.Query);
        }

        [Fact]
        public void SignIfPossibleFallsBackToAnUnsignedRequestWhenTheSignerGivesNothing()
        {
            FactoryWebClient.AuthorizedRequestCreator = new UserIdentityAuthorizedRequestCreator();
            // A signer that returns null means no header can be made.
            UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = (url, parms, method) => null;

            var request = new Probe(AuthenticationType.SignIfPossible).Build("http://127.0.0.1:9/x");

            // SignIfPossible still builds the request, without an Authorization header, while
            // MustSign throws.
            Assert.Null(request.Headers[HttpRequestHeader.Authorization]);
            Assert.Throws<ArgumentException>(() => new Probe(AuthenticationType.MustSign).Build("http://127.0.0.1:9/x"));
        }
    }
}
