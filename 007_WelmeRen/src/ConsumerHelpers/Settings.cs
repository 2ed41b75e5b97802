using System.Collections.Generic;
using WelmeRen.Web.Storage.Data;
using static WelmeRen.Web.Storage.Data.StorageEnums;

namespace ConsumerHelpers
{
    /// <summary>
    /// The service settings of one environment: the storage and reference service locations, the service id
    /// and the identity (OAuth) endpoints and consumer. SERVICE_INFO is shared by every Settings of an
    /// environment, so a value set in it (for example a local storageLocation) holds for all clients made
    /// afterwards.
    /// </summary>
    public class Settings
    {
        private static readonly Dictionary<NitrogenEnvironment, Dictionary<string, string>> s_serviceInfo =
            new Dictionary<NitrogenEnvironment, Dictionary<string, string>>
            {
                { NitrogenEnvironment.Production, CreateServiceInfo("api.vendor.example", "accounts.vendor.example") },
                { NitrogenEnvironment.Staging, CreateServiceInfo("api-staging.vendor.example", "accounts-staging.vendor.example") },
                { NitrogenEnvironment.Dev, CreateServiceInfo("api-dev.vendor.example", "accounts-dev.vendor.example") },
            };

        public Settings(NitrogenEnvironment environment)
        {
            Environment = environment;
        }

        public NitrogenEnvironment Environment { get; private set; }

        public Dictionary<string, string> SERVICE_INFO
        {
            get { return s_serviceInfo[Environment]; }
        }

        /// <summary>
        /// The user that owns the factory content space of the environment.
        /// </summary>
        public string FactorySpace_UserId
        {
            get
            {
                return Environment == NitrogenEnvironment.Production
                    ? StorageConstants.FactorySpaceUserId_N2Production
                    : StorageConstants.FactorySpaceUserId_N2Staging;
            }
        }

        private static Dictionary<string, string> CreateServiceInfo(string storageHost, string identityHost)
        {
            // The consumer key and secret are issued to the client and are not held in the code.
            return new Dictionary<string, string>
            {
                { "storageLocation", "https://" + storageHost },
                { "referenceServiceLocation", "https://" + storageHost + "/references/v1" },
                { "serviceId", "digitalfactory" },
                { "identityOAuthRequestTokenURL", "https://" + identityHost + "/OAuth/RequestToken" },
                { "identityOAuthAuthorizeUserURL", "https://" + identityHost + "/OAuth/Authorize" },
                { "identityOAuthAccessTokenURL", "https://" + identityHost + "/OAuth/AccessToken" },
                { "identityOAuthConsumerKey", string.Empty },
                { "identityOAuthConsumerSecret", string.Empty },
                { "identityOAuthUseVersion10a", "true" },
            };
        }
    }
}
