using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WelmeRen.Utils.Exceptions;

namespace WelmeRen.Server.Storage
{
    [DesignerCategory("Code")]
    public class FactoryWebClient : WebClient
    {
        private static string apiClientName;
        private string m_Method = "GET";
        private AuthenticationType m_AuthType;
        private bool addExtraInfoToUrl = true;

        static FactoryWebClient()
        {
            // The main module can be unreadable for some hosts; the name then stays null and the
            // apiclient parameter is skipped.
            try
            {
                //Get the name of the app that this API is being consumed from
                apiClientName = Process.GetCurrentProcess().MainModule.ModuleName.Replace(".exe", string.Empty).ToLowerInvariant();                    
            }
            catch (Exception e)
            {
                //Don't add this to the log, because it's quite sketchy, and it will add
                //an awful amount of clutter to the log. Silently fail.
            }
        }

        internal FactoryWebClient(AuthenticationType authType = AuthenticationType.None, string method = "GET", bool addExtraInfoToUrl = true)
        {
            this.m_AuthType = authType;
            this.m_Method = method;
            this.Encoding = Encoding.UTF8;
            // Empty means no Content-Type is forced onto requests.
            this.ContentType = string.Empty;
            this.addExtraInfoToUrl = addExtraInfoToUrl;
        }

        private const string DIAGNOSTIC_HEADER_NAME = "x-ads-factory-diagnostic-key";

        //Wherever you see a new header name below that seems somewhat arbitrary, check the Factory web back end code.
        //This historically has been where the header names were defined.

        internal string ContentType { private get; set; }

        //Setup so that this can be configured externally by a DLL that has authentication
        //libraries linked in
        public static ConsumerHelpers.Storage.IAuthorizedRequestCreator AuthorizedRequestCreator { get; set; }

        /// <summary>
        /// The API Client name query string param name.
        /// </summary>
        const string API_CLIENT_NAME_QUERYSTRING_PARAM_NAME = "apiclient";
        /// <summary>
        /// The Factory version querystring param name.
        /// </summary>
        const string FACTORY_VERSION_QUERYSTRING_PARAM_NAME = "factoryversion";

        private void AdjustRequestHeaders(WebRequest request)
        {
            HttpWebRequest webRequest = request as HttpWebRequest;

            // it's OK to use this always as resources are stored in zip
            // Also, we not really need to support deflate method as we
            // never send any deflate request anyway.
            webRequest.AutomaticDecompression = DecompressionMethods.GZip;

            // An empty ContentType, the constructor default, leaves the request's own content type
            // untouched.
            if ( !String.IsNullOrEmpty( ContentType ) )
            {
                webRequest.ContentType = ContentType;
            }

            // adding a diagnostic key will help debugging on the web Server side by identifying this request
            if (!string.IsNullOrWhiteSpace(GlobalExceptionLogger.DiagnosticKey))
            {
                webRequest.Headers[DIAGNOSTIC_HEADER_NAME] = GlobalExceptionLogger.DiagnosticKey;
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            if (addExtraInfoToUrl)
            {
                // The Uri is rebuilt with the extra query parameters before signing, so the
                // signature covers the final URL.
                address = new Uri(AddInfoToURL(address.AbsoluteUri));
            }
            HttpWebRequest webRequest = null;
            if (this.m_AuthType == AuthenticationType.MustSign || this.m_AuthType == AuthenticationType.SignIfPossible)
            {
                if (AuthorizedRequestCreator == null)
                {
                    // A signing mode with no creator configured fails on every request, even
                    // SignIfPossible.
                    throw new ArgumentException("AuthorizedRequestCreator is null.");
                }

                webRequest = AuthorizedRequestCreator.PrepareAuthorizedRequest( address.AbsoluteUri, m_Method, true );
                if ( webRequest == null)
                {
                    // With SignIfPossible a null signed request is not an error; the unsigned
                    // request from the base class is used instead.
                    if (this.m_AuthType == AuthenticationType.MustSign)
                    {
                        throw new ArgumentException("AuthorizedRequestCreator.PrepareAuthorizedRequest returns null.");
                    }
                }
                else 
                {
                    //Add headers that may exist
                    webRequest.Headers.Add(this.Headers);
                }
            }

            // Reached for AuthenticationType.None and for SignIfPossible when signing yielded
            // nothing.
            if (webRequest == null)
            {
                webRequest = (HttpWebRequest)base.GetWebRequest(address);
            }

            // adjust request
            AdjustRequestHeaders(webRequest);
            return webRequest;
        }

        /// <summary>
        /// Adds metadata to the url, like the app we are consuming the service from.
        /// </summary>
        private static string AddInfoToURL(string url)
        {
            Uri uri = new Uri(url);
            // Existing query pairs are kept in order; empty pieces from "a=1&&b=2" or a bare "?"
            // are dropped. Parameters already present are not replaced, so a URL that already has
            // apiclient gets a second copy.
            var query = new List<string>((string.IsNullOrWhiteSpace(uri.Query) ? string.Empty : uri.Query).TrimStart(new char[] { '?' }).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries));                        

            if (!string.IsNullOrWhiteSpace(apiClientName))
            {
                //Add the current app name
                query.Add(string.Format(CultureInfo.InvariantCulture, "{0}={1}", API_CLIENT_NAME_QUERYSTRING_PARAM_NAME, apiClientName));
            }

            // The version parameter is always appended, even when the client name is unknown.
            query.Add(string.Format(CultureInfo.InvariantCulture, "{0}={1}", FACTORY_VERSION_QUERYSTRING_PARAM_NAME, FactoryServerConstants.CurrentProductVersion.ToPropertyString()));
                                    
            var uriBuilder = new UriBuilder(uri)
            {
                Query = String.Join( "&", query.ToArray() )
            };

            return uriBuilder.Uri.AbsoluteUri;
        }

        internal Stream TryOpenRead(string fileUri)
        {
            // Three retries after the first attempt: the counter goes 3,2,1,0 without throwing and
            // the fourth failure takes it to -1 and rethrows, so a read is tried four times. There
            // is no delay between attempts.
            int tryCount = 3;
            while (true)
            {
                try
                {
                    return this.OpenRead(fileUri);
                }
                //Catch transient errors                        
                catch (SocketException)
                {
                    // A SocketException is retried without logging, unlike a WebException.
                    if ((--tryCount) < 0)
                    {
                        throw;
                    }
                }
                catch (WebException e)
                {
                    this.LogException(fileUri, "GET", e);

                    if ((--tryCount) < 0)
                    {
                        throw;
                    }
                }
            }
        }

        internal string TryUploadString(string url, string requestMethod, string data)
        {
            // Same count as TryOpenRead: up to four attempts, with each WebException logged before
            // the retry. Other exception types propagate at once.
            int tryCount = 3;
            while (true)
            {
                try
                {
                    return this.UploadString(url, requestMethod, data);
                }
                catch (WebException e)
                {
                    this.LogException(url, requestMethod, e);

                    if ((--tryCount) < 0)
                    {
                        throw;
                    }
                }
            }
        }

        private void LogException(string url, string method, WebException ex)
        {
            string technicalDetails = ex.ToString();
            try
            {
                // Throws InvalidCastException for a non-HTTP response; the catch below then logs
                // the generic text.
                HttpWebResponse webResponse = (HttpWebResponse)ex.Response;
                if (webResponse == null)
                {
                    // With no response, such as a timeout or DNS failure, the log gets the
                    // WebException's full ToString.
                    return;
                }

                string errorBody = null;
                Stream webResponseStream = webResponse.GetResponseStream();
                if (webResponseStream != null)
                {
                    // Reading the body consumes the error response stream, so callers that inspect
                    // ex.Response after the rethrow find it already read.
                    using (webResponseStream)
                    {
                        using (var streamReader = new StreamReader(webResponseStream))
                        {
                            errorBody = streamReader.ReadToEnd();
                        }
                    }
                }                

                technicalDetails = string.Format(CultureInfo.InvariantCulture, "Server response resulted in a WebException. '{0} {1}'. Status code: '{2}'", method, url, webResponse.StatusCode);
                if(!string.IsNullOrWhiteSpace(errorBody))
                {
                    technicalDetails += Environment.NewLine + "Response body:" + Environment.NewLine + errorBody;
                }
                else
                {
                    technicalDetails += Environment.NewLine + "Response body was empty";
                }                
            }
            catch (Exception)
            {
                //We are already in a catch, and caught an exception, logging from it. Respect stack frame.
                //All we can do is ignore the exception...
                try
                {
                    // Formatting should not fail here, but the nested catch makes sure logging
                    // never throws out of a retry loop.
                    technicalDetails = string.Format(CultureInfo.InvariantCulture, "Server response resulted in a WebException. '{0} {1}.  Exception: '{2}''.", method, url, ex.ToString());
                }
                catch (Exception){ }
                
            }
            GlobalExceptionLogger.Log(technicalDetails);            
        }

    }

}
