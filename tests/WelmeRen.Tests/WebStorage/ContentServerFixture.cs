using System;
using System.IO;
using ConsumerHelpers;
using WelmeRen.Web.Storage;
using WelmeRen.Web.Storage.AWS;
using WelmeRen.Web.Storage.CaaS;
using Xunit;
using static WelmeRen.Web.Storage.Data.StorageEnums;

namespace WelmeRen.Tests.WebStorage
{
    /// <summary>
    /// The web storage tests set the clients' statics (settings, environments, hosts): they run alone, one after another.
    /// </summary>
    [CollectionDefinition("ContentServer", DisableParallelization = true)]
    public class ContentServerCollection : ICollectionFixture<ContentServerFixture>
    {
    }

    /// <summary>
    /// The content server stand-in on a free port, with the Staging storage settings, the Development content
    /// service and the Development drawing service pointed at it.
    /// </summary>
    public sealed class ContentServerFixture : IDisposable
    {
        public const NitrogenEnvironment Env = NitrogenEnvironment.Staging;
        public const string ConsumerKey = "web-key", ConsumerSecret = "web-secret", Token = "ann-token", TokenSecret = "ann-token-secret";

        public ContentServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "content-server-" + Guid.NewGuid().ToString("N"));
            ContentLibraryTests.Seed(DataFolder);
            Server = ContentServer.Server.Start(0, DataFolder, ConsumerSecret);
            Server.TokenSecrets[Token] = TokenSecret;
            Host = new Uri(Server.BaseUrl).Authority;

            var info = new Settings(Env).SERVICE_INFO;
            info["storageLocation"] = Server.BaseUrl;
            info["referenceServiceLocation"] = Server.BaseUrl + "/references/v1";
            info["identityOAuthConsumerKey"] = ConsumerKey;
            info["identityOAuthConsumerSecret"] = ConsumerSecret;
            EnvironmentSetting.CurrentNitrogenEnvironment = Env;
            NitrogenService.CurrentEnvironment = Env;
            NitrogenService.CurrentServerHost = Host;
            NitrogenService.AssetManagerHost = Host;
            CaasConstants.CaasDevelopmentHost = Host;
            CaasSettings.CaasHostEnv = CaasHostEnv.Development;
            AwsSettings.AwsDevelopmentHost = Host;
            EnvironmentSetting.CurrentAWSEnvironment = AutoCADWSHostEnv.Development;
        }

        public ContentServer.Server Server { get; }

        public string DataFolder { get; }

        /// <summary>127.0.0.1:port</summary>
        public string Host { get; }

        /// <summary>A new empty local folder.</summary>
        public string NewFolder()
        {
            string folder = Path.Combine(DataFolder, "local", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(DataFolder, true);
        }
    }
}
