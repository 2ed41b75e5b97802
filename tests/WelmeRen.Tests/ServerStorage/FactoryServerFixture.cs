/*
 * Builds a temporary factory data folder on disk and serves it from a local ContentServer.Server
 * for the FactoryServerStatics collection, so its test classes share one server and run one after
 * another. The constructor writes asset.xml records, representation files, comments, categories
 * and a connector class, then calls Start. Start also registers the token secret and the token's
 * user. SignIn sets the static product version and request signer that FactoryServerRequests
 * relies on, and FactoryServerJobsTests calls it from its constructor. Dispose stops the server
 * and deletes the data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Utils;
using WelmeRen.Server.CoreData;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;
using WelmeRen.Utils;
using Xunit;

namespace WelmeRen.Tests.ServerStorage
{
    /// <summary>
    /// The tests that set the factory server client's statics run one after another, with the server
    /// stand-in started on the port the shipped configuration names.
    /// </summary>
    [CollectionDefinition("FactoryServerStatics")]
    public class FactoryServerCollection : ICollectionFixture<FactoryServerFixture>
    {
    }

    /// <summary>
    /// xUnit makes one instance for the whole collection and disposes it after the collection's
    /// last test. A test that stops the server or rewrites its files must therefore put them back
    /// itself.
    /// </summary>
    public sealed class FactoryServerFixture : IDisposable
    {
        /// <summary>
        /// UserId owns the conveyor and is the user the token maps to. The consumer secret must be
        /// the one Start hands the server, or signed requests are refused.
        /// </summary>
        public const string UserId = "user1", ConsumerKey = "factory-key", ConsumerSecret = "factory-secret";
        private const string Token = "user1-token", TokenSecret = "user1-token-secret";

        public FactoryServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "factory-server-" + Guid.NewGuid().ToString("N"));
            // Host is read from the client's static ServerHostUrl, so the server listens on
            // exactly the port the client already calls.
            Host = FactoryServerRequests.ServerHostUrl;
            string factory = Path.Combine(DataFolder, "factory");
            // 105 pumps are enough that a search has to fetch more than one page to return them
            // all, as the search test expects.
            for (int i = 0; i < 105; i++)
            {
                AddAsset(factory, Guid.NewGuid().ToString(), "Pump " + i.ToString("000"), "Autodesk", "2019");
            }
            // Only pumps exist at this point, so the first folder listed is a pump; which one does
            // not matter.
            PumpId = Directory.GetDirectories(Path.Combine(factory, "assets")).Select(Path.GetFileName).First();
            // A newer product version than the one SignIn sets, so the public search is expected
            // to leave this valve out.
            AddAsset(factory, Guid.NewGuid().ToString(), "Valve Next", "Autodesk", "2021");
            ConveyorId = Guid.NewGuid().ToString();
            // The only asset owned by UserId, which gives the private search exactly one result.
            string conveyor = AddAsset(factory, ConveyorId, "Conveyor Belt", UserId, "2020");
            Write(Path.Combine(conveyor, "Family", "conveyor.ipt"), "conveyor model");
            // One unit file per unit, so a download can be checked to place each file under its
            // own unit folder.
            Write(Path.Combine(conveyor, "Family", "family.unit.Imperial.xml"), "<unit>in</unit>");
            Write(Path.Combine(conveyor, "Family", "family.unit.Metric.xml"), "<unit>mm</unit>");
            Write(Path.Combine(conveyor, "Image2d", "conveyor.png"), "png");
            // The video sits in a Metric folder, and the download test expects it in Metric/2d.
            Write(Path.Combine(conveyor, "OverViewVideo", "Metric", "overview.mp4"), "mp4");
            // Two comments saved in this order; the comments test expects them back in the same
            // order.
            SerializableUtil.Save(new[]
            {
                new AssetComment { OwnerID = "u2", OwnerName = "Ann", Comment = "Runs well", CreatedUTC = DateTime.UtcNow },
                new AssetComment { OwnerID = "u3", OwnerName = "Bo", Comment = "Too long", CreatedUTC = DateTime.UtcNow }
            }, Path.Combine(conveyor, "comments.xml"));
            // Two top-level categories, one of them with a child, so the categories come back as a
            // tree.
            Directory.CreateDirectory(Path.Combine(factory, "categories", "Pumps", "Centrifugal"));
            Directory.CreateDirectory(Path.Combine(factory, "categories", "Conveyors"));
            Write(Path.Combine(factory, "connectorfiles", "Duct.xml"), "<duct/>");
            Directory.CreateDirectory(Path.Combine(factory, "connectorclasses"));
            // A system connector class whose AbsolutePath points at this server's files route for
            // Duct.xml. Size 7 is the length of <duct/>.
            SerializableUtil.Save(new ConnectorClass { Name = "Duct.xml", AbsolutePath = Host + "/API/factory/v3/files/connectorfiles/Duct.xml", Size = 7 },
                Path.Combine(factory, "connectorclasses", "Autodesk.Duct.xml"));
            Start();
        }

        public string DataFolder { get; }

        public string Host { get; }

        public string PumpId { get; }

        public string ConveyorId { get; }

        public ContentServer.Server Server { get; private set; }

        public void Start()
        {
            // Kept for Dispose and for tests that stop and restart the server. Requests must be
            // signed with the consumer secret given here.
            Server = ContentServer.Server.Start(new Uri(Host).Port, DataFolder, ConsumerSecret);
            // Registered again on every start, so a restarted server still accepts the token and
            // maps it to UserId.
            Server.TokenSecrets[Token] = TokenSecret;
            Server.Factory.TokenUsers[Token] = UserId;
        }

        /// <summary>The sign-in hand-over the host does: requests are signed with the user's access token.</summary>
        public void SignIn(string consumerSecret = ConsumerSecret)
        {
            // Requests carry this product version, and the search test relies on it to leave out
            // the newer valve.
            FactoryServerConstants.CurrentProductVersion = FactoryServerProductVersion.InventorFactory2020;
            FactoryWebClient.AuthorizedRequestCreator = new UserIdentityAuthorizedRequestCreator();
            // The query parameters are joined back onto the URL before signing. A wrong
            // consumerSecret gives a signature the server rejects, which the refusal test uses.
            UserIdentityAuthorizedRequestCreator.UrlSignerForHeader = (url, parms, method) => OAuthUtil.GetOAuthHeader(
                new Uri(parms == null ? url : url + "?" + string.Join("&", parms.Select(p => p.Item1 + "=" + p.Item2))),
                ConsumerKey, consumerSecret, Token, TokenSecret, method);
        }

        /// <summary>
        /// Missing parent folders are made first, so callers can write nested paths directly.
        /// </summary>
        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Writes only asset.xml with a single product version and returns the asset folder, so
        /// callers can add representation files to it.
        /// </summary>
        private static string AddAsset(string factory, string id, string name, string owner, string version)
        {
            string folder = Path.Combine(factory, "assets", id);
            Directory.CreateDirectory(folder);
            SerializableUtil.Save(new AssetBasicInfo { ID = id, Name = name, OwnerID = owner, ProductVersions = new List<string> { version } },
                Path.Combine(folder, "asset.xml"));
            return folder;
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(DataFolder, true);
        }
    }
}
