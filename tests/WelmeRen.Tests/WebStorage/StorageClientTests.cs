/*
 * Runs signed requests and OpenAuthIO file operations against the ContentServer fixture, which the
 * constructor receives so a test can make local folders and change the server's page size. The
 * first test signs three ways: a desktop consumer with only the consumer key, a token manager
 * holding an access token, and a replaced static header signer. A wrong secret must get 401 in the
 * first and third. The second test walks a GUID-named tree through create, paged listing,
 * download, rename, move and delete. Static or server state a test changes is put back in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ConsumerHelpers;
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Response.XML;
using ConsumerHelpers.TokenManagers;
using ConsumerHelpers.Utils;
using WelmeRen.Web.Storage.Data;
using WelmeRen.Web.Storage.IO;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    /// <summary>Request signing and the storage file system, against the content server stand-in.</summary>
    [Collection("ContentServer")]
    public class StorageClientTests
    {
        private readonly ContentServerFixture _server;

        public StorageClientTests(ContentServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Runs the call, expects a WebException and returns the status of its HTTP response. A
        /// failure that carries no HttpWebResponse makes the cast throw instead.
        /// </summary>
        private static HttpStatusCode Refused(Action call)
        {
            var e = Assert.Throws<WebException>(call);
            return ((HttpWebResponse)e.Response).StatusCode;
        }

        [Fact]
        public void SignedRequestsAreAcceptedAndAWrongSecretIsRefused()
        {
            var settings = new Settings(ContentServerFixture.Env);
            string storage = settings.SERVICE_INFO["storageLocation"];
            // Builds desktop clients that differ only in consumer secret; null keeps the
            // configured secret.
            Func<string, DesktopStorageConsumer> desktop = secret =>
            {
                var consumerSettings = ConsumerSettings.CreateFrom(settings);
                consumerSettings.ConsumerSecret = secret ?? consumerSettings.ConsumerSecret;
                return new DesktopStorageConsumer(consumerSettings, storage) { ServiceId = "digitalfactory", UserId = settings.FactorySpace_UserId };
            };
            Assert.NotNull(desktop(null).List("@root").Response.Folders);
            Assert.Equal(HttpStatusCode.Unauthorized, Refused(() => desktop("wrong").List("@root")));

            // The signed-in user's requests carry the access token (the host hands the signer in).
            var tokens = TokenManagerFactory.GetTokenManager(TokenManagerType.InMemoryTokenManager);
            tokens.ConsumerKey = ContentServerFixture.ConsumerKey;
            tokens.ConsumerSecret = ContentServerFixture.ConsumerSecret;
            // Stores the fixture token and secret as the access token, retiring the request token
            // named "request".
            tokens.ExpireRequestTokenAndStoreNewAccessToken(ContentServerFixture.ConsumerKey, "request", ContentServerFixture.Token, ContentServerFixture.TokenSecret);
            Assert.NotNull(WebStorageConsumer.Create(ContentServerFixture.Env, tokens).List(ContentServerFixture.Token, "@root").Response.Folders);

            // The static signer is saved so the finally block can restore it for other tests.
            var signer = UserIdentityAuthorizedRequestCreator.UrlSignerForHeader;
            try
            {
                string tokenSecret = ContentServerFixture.TokenSecret;
                // The lambda reads tokenSecret when it signs, not when it is created, so the
                // assignment below makes the same creator sign with "wrong". Parameters are joined
                // into a query string without further escaping.
                UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = (url, parms, method) => OAuthUtil.GetOAuthHeader(
                    new Uri(parms == null ? url : url + "?" + string.Join("&", parms.Select(p => p.Item1 + "=" + p.Item2))),
                    ContentServerFixture.ConsumerKey, ContentServerFixture.ConsumerSecret, ContentServerFixture.Token, tokenSecret, method);
                var creator = new UserIdentityAuthorizedRequestCreator();
                Assert.NotNull(StorageRestClient.List(creator, storage, "my", "@me", "@root", 0).Response.Folders);
                tokenSecret = "wrong";
                Assert.Equal(HttpStatusCode.Unauthorized, Refused(() => StorageRestClient.List(creator, storage, "my", "@me", "@root", 0)));
            }
            finally
            {
                UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = signer;
            }
        }

        [Fact]
        public void FoldersAndFilesAreMadeListedInPagesDownloadedRenamedMovedAndDeleted()
        {
            var io = new OpenAuthIO(ContentServerFixture.Env, null);
            string local = _server.NewFolder();
            string top = "/folders-" + Guid.NewGuid().ToString("N") + "/";
            StoredItem item = null;
            ResourceId topId = io.NewFolder("/", top.Trim('/'), ref item);
            ResourceId subId = io.NewFolder(top, "Doors", ref item);
            Assert.Equal(topId, io.PathIdConverter.GetId(top));
            for (int i = 0; i < 3; i++)
            {
                System.IO.File.WriteAllText(Path.Combine(local, "f" + i + ".txt"), "content " + i);
                io.UploadFile(Path.Combine(local, "f" + i + ".txt"), top, false, false);
            }

            // With two entries per page, the four entries span two pages, so List must follow the
            // pages to return them all.
            _server.Server.PageSize = 2;
            try
            {
                // The entries are sorted ordinally so that the check does not depend on the
                // server's order.
                Assert.Equal(new[] { top + "Doors/", top + "f0.txt", top + "f1.txt", top + "f2.txt" }, io.List(top, false).Keys.OrderBy(k => k, StringComparer.Ordinal));
            }
            finally
            {
                _server.Server.PageSize = 100;
            }
            io.GetFile(top + "f1.txt", Path.Combine(local, "copy.txt"));
            Assert.Equal("content 1", System.IO.File.ReadAllText(Path.Combine(local, "copy.txt")));

            io.RenameFolder(top + "Doors/", "Gates");
            Assert.Equal(subId, io.PathIdConverter.GetId(top + "Gates/"));
            // Moves f2.txt by id into the renamed folder, named by its unchanged subId.
            io.MoveStoredItems(subId, new[] { new KeyValuePair<StoredItemType, ResourceId>(StoredItemType.File, io.PathIdConverter.GetId(top + "f2.txt")) });
            Assert.Equal(new[] { top + "Gates/f2.txt" }, io.List(top + "Gates/", true).Keys);

            // DownloadFolder recreates the subfolders locally, so the moved file lands under
            // down/Gates.
            Assert.True(io.DownloadFolder(top, Path.Combine(local, "down")));
            Assert.Equal("content 2", System.IO.File.ReadAllText(Path.Combine(local, "down", "Gates", "f2.txt")));

            io.DeleteFolder(top);
            // After the delete, a lookup that is told not to throw returns a null id.
            Assert.True(io.PathIdConverter.GetId(top, false).IsNull);
        }
    }
}
