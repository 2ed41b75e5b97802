namespace ConsumerHelpers.Identity
{
    using DotNetOpenAuth.Messaging;
    using DotNetOpenAuth.OAuth;
    using DotNetOpenAuth.OAuth.ChannelElements;
    using System;



    /// <summary>
    /// Represents a OAuth consumer that can be used to access your linked
    /// AutoCAD Online account. 1.0A Consumer..
    /// </summary>
    // I considered deriving WebConsumer but I didnt want to be forced to deal
    // with the prerequisite code that it inherits. Like consumerKey, securitySettings etc.
    public class IdentityOAuthConsumer
    {
        private ConsumerSettings _consumerSettings;
        private ServiceProviderDescription _serviceDescription;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityOAuthConsumer"/> class.
        /// </summary>
        /// <param name="consumerSettings">The consumer settings.</param>
        public IdentityOAuthConsumer(ConsumerSettings consumerSettings)
        {
            // Fail at construction, since every endpoint below reads from these settings.
            if (consumerSettings == null)
            {
                throw new ArgumentNullException("consumerSettings");
            }

            _consumerSettings = consumerSettings;

            // The description is built once; changing ConsumerSettings afterwards does not update
            // the endpoints already created.
            _serviceDescription =
                new ServiceProviderDescription
                {
                    RequestTokenEndpoint =
                        new MessageReceivingEndpoint(
                            _consumerSettings.RequestTokenStr,
                            HttpDeliveryMethods.AuthorizationHeaderRequest | HttpDeliveryMethods.PostRequest),
                    UserAuthorizationEndpoint =
                        new MessageReceivingEndpoint(
                             _consumerSettings.UserAuthStr,
                            HttpDeliveryMethods.AuthorizationHeaderRequest | HttpDeliveryMethods.GetRequest),
                    AccessTokenEndpoint =
                        new MessageReceivingEndpoint(
                            _consumerSettings.AccessTokenStr,
                            HttpDeliveryMethods.AuthorizationHeaderRequest | HttpDeliveryMethods.PostRequest),
                    TamperProtectionElements = new ITamperProtectionChannelBindingElement[] { new HmacSha1SigningBindingElement() },

                    ProtocolVersion = _consumerSettings.UseVersion10A ? ProtocolVersion.V10a : ProtocolVersion.V10,
                };
        }

        /// <summary>
        /// Gets the service description.
        /// </summary>
        /// <value>The service description.</value>
        public ServiceProviderDescription ServiceDescription
        {
            get
            {
                // Returns the shared instance, so edits made by a caller affect every later use of
                // this consumer.
                return _serviceDescription;
            }
        }

        /// <summary>
        /// Gets the consumer settings.
        /// </summary>
        /// <value>The consumer settings.</value>
        public ConsumerSettings ConsumerSettings
        {
            get
            {
                return _consumerSettings;
            }
        }
    }

}
