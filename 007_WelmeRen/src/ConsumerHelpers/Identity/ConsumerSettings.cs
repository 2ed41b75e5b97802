namespace ConsumerHelpers.Identity
{
    using System;
    


    /// <summary>
    /// Represents a simple Consumer Configuration
    /// </summary>
    public class ConsumerSettings
    {
        #region Properties

        /// <summary>
        /// Gets an issued a global token used to identify
        /// your tool with the AutoCAD260 Platform
        /// </summary>
        public String ConsumerKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the consumer secret.
        /// </summary>
        /// <value>The consumer secret.</value>
        public String ConsumerSecret
        {
            get;
            set;

        }

        /// <summary>
        /// Gets or sets a value indicating whether [use 1.0 A].
        /// </summary>
        /// <value><c>true</c> if [use 1.0 A]; otherwise, <c>false</c>.</value>
        public Boolean UseVersion10A
        {
            get;
            set;

        }

        /// <summary>
        /// Gets or sets the request token STR.
        /// </summary>
        /// <value>The request token STR.</value>
        public string RequestTokenStr
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user auth STR.
        /// </summary>
        /// <value>The user auth STR.</value>
        public string UserAuthStr
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the access token STR.
        /// </summary>
        /// <value>The access token STR.</value>
        public string AccessTokenStr
        {
            get;
            set;
        }
        #endregion

        #region Static Methods


        /// <summary>
        /// Creates a settings consumer instance from a settings instance
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static ConsumerSettings CreateFrom(Settings settings)
        {
            // Each key must exist in SERVICE_INFO; the values are copied once, so later changes to
            // settings are not seen here.
            return new ConsumerSettings()
            {
                UseVersion10A = Convert.ToBoolean(settings.SERVICE_INFO["identityOAuthUseVersion10a"]),
                RequestTokenStr = settings.SERVICE_INFO["identityOAuthRequestTokenURL"],
                UserAuthStr = settings.SERVICE_INFO["identityOAuthAuthorizeUserURL"],
                AccessTokenStr = settings.SERVICE_INFO["identityOAuthAccessTokenURL"],
                ConsumerKey = settings.SERVICE_INFO["identityOAuthConsumerKey"],
                ConsumerSecret = settings.SERVICE_INFO["identityOAuthConsumerSecret"],                
            };
        }

        #endregion        
    }

}
