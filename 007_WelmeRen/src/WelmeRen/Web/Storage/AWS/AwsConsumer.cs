/*
 * Calls a drawing service over HTTP to shard drawing files and to check their open state. Each
 * public call serializes the given ShardFile list to one-line XML and puts it in a request header.
 * It then passes the headers to SendCommonRequest, which gets an authorized HttpWebRequest from a
 * DesktopStorageConsumer, adds the headers, sends the request and hands the response to
 * ExtractAwsResponse. That method reparses the reply under the namespace ShardFiles expects and
 * returns it. The endpoints come from AwsSettings, chosen by host environment.
 */
using System.Net;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using ConsumerHelpers;
using ConsumerHelpers.Identity;
using ConsumerHelpers.TokenManagers;
using WelmeRen.Utils;
using System;
using System.Text;
using System.Linq;
using ConsumerHelpers.Storage;
using DotNetOpenAuth.Messaging;

namespace WelmeRen.Web.Storage.AWS
{
    #region Other

    /// <summary>
    /// Header names the service reads; the file list travels in a header rather than in a body.
    /// </summary>
    internal class AwsConstants
    {
        public const string UrlListHeader = "urlList";

        public const string DrawingIdListHeader = "drawingIdList";

        public const string shardingVersion = "shardingVersion";
    }

    #endregion

    public class AwsConsumer : IdentityOAuthConsumer
    {
       
        private readonly ConsumerHelpers.TokenManagers.ITokenManager _tokenManager;

        private readonly AwsSettings _awsSettings;

        private readonly ConsumerHelpers.Storage.IAuthorizedRequestCreator authorizedRequestCreator;

        /// <summary>
        /// The base constructor receives consumerSettings before the null checks below run.
        /// </summary>
        public AwsConsumer(ConsumerHelpers.Identity.ConsumerSettings consumerSettings, AwsSettings awsSettings)
            : base(consumerSettings)
        {
            if (consumerSettings == null)
            {
                throw new ArgumentNullException("consumerSettings");
            }

            if (awsSettings == null)
            {
                throw new ArgumentNullException("awsSettings");
            }
           
            
            // Every request is authorized by this helper, which is built from the same consumer
            // settings.
            this.authorizedRequestCreator          = new ConsumerHelpers.Storage.DesktopStorageConsumer(consumerSettings, string.Empty);
            
            _awsSettings           = awsSettings;
            // An in-memory token manager that is given this consumer's key and secret.
            _tokenManager          = ConsumerHelpers.TokenManagers.TokenManagerFactory.GetTokenManager(ConsumerHelpers.TokenManagers.TokenManagerType.InMemoryTokenManager);
            _tokenManager.ConsumerKey = consumerSettings.ConsumerKey;
            _tokenManager.ConsumerSecret = consumerSettings.ConsumerSecret;
        }


       

        /// <summary>
        /// POSTs the files to the shard URL. The sharding version header is added only when the
        /// value is non-empty, so both null and empty leave it out.
        /// </summary>
        public ShardFiles ShardDwgFiles(IEnumerable<ShardFile> shardFiles, string shardingVersion = null)
        {
            IDictionary<string, string> header = new Dictionary<string, string>();
            string urlListHeaderValue = this.urlListHeaderValue(shardFiles);
            header.Add(AwsConstants.UrlListHeader, urlListHeaderValue);

            if (!string.IsNullOrEmpty(shardingVersion))
            {
                header.Add(AwsConstants.shardingVersion, shardingVersion);
            }

            return SendCommonRequest(_awsSettings.ShardDwgUrl, HttpDeliveryMethods.PostRequest, header);
        }

        /// <summary>
        /// Sends the same one-line XML as ShardDwgFiles, but under the drawingIdList header and as
        /// a GET to the open-state URL.
        /// </summary>
        public ShardFiles CheckOpenState(IEnumerable<ShardFile> shardFiles)
        {
            IDictionary<string, string> header = new Dictionary<string, string>();
            string urlListHeaderValue = this.urlListHeaderValue(shardFiles);
            header.Add(AwsConstants.DrawingIdListHeader, urlListHeaderValue);

            return SendCommonRequest(_awsSettings.OpenStateUrl, HttpDeliveryMethods.GetRequest, header);
        }

        private string urlListHeaderValue(IEnumerable<ShardFile> shardFiles)
        {
            ShardFiles allShardFiles = new ShardFiles()
            {
                file = shardFiles.ToArray()
            };

            string result;
            result = SerializableUtil.SerializeToString(allShardFiles);
            string[] resultParts = result.Split(Environment.NewLine.ToCharArray());
            StringBuilder resultBuilder = new StringBuilder();
            foreach (string part in resultParts)
            {
                resultBuilder.Append(part);
            }
            result = resultBuilder.ToString();

            return result;
        }

        /// <summary>
        /// Headers are added after the request is prepared, so they sit beside the authorization
        /// set up there. GetResponse throws WebException on a failing status, and the response is
        /// disposed once it has been parsed.
        /// </summary>
        private ShardFiles SendCommonRequest(string url, HttpDeliveryMethods method, IDictionary<string, string> headers)
        {
            HttpWebRequest request = PrepareAuthorizedRquest(url, method);
            foreach (KeyValuePair<string, string> header in headers)
            {
                request.Headers.Add(header.Key, header.Value);
            }
            if (request.Method == "POST")
            {
                request.ContentLength = 0; // no body: an empty one is stated
            }
            using (WebResponse resp = request.GetResponse())
            {
                
                return ExtractAwsResponse(resp);
            }
            
    }

        /// <summary>
        /// Turns the delivery method flags into a verb string before asking the request creator.
        /// </summary>
        private HttpWebRequest PrepareAuthorizedRquest(string url, HttpDeliveryMethods method)
        {
            return this.authorizedRequestCreator.PrepareAuthorizedRequest(url, this.GetHttpVerb(method));
        }

        /// <summary>
        /// Masks out every non-verb flag before comparing, so PostRequest combined with
        /// AuthorizationHeaderRequest gives POST. A value with two verb bits, or with none, matches
        /// no verb. It then gives GET if AuthorizationHeaderRequest is set and otherwise throws
        /// InvalidOperationException.
        /// </summary>
        private string GetHttpVerb(HttpDeliveryMethods httpMethod)
        {
            HttpDeliveryMethods verbMask = HttpDeliveryMethods.PostRequest | HttpDeliveryMethods.GetRequest | HttpDeliveryMethods.PutRequest | HttpDeliveryMethods.DeleteRequest | HttpDeliveryMethods.HeadRequest;
            if ((httpMethod & verbMask) == HttpDeliveryMethods.GetRequest)
            {
                return "GET";
            }
            if ((httpMethod & verbMask) == HttpDeliveryMethods.PostRequest)
            {
                return "POST";
            }
            if ((httpMethod & verbMask) == HttpDeliveryMethods.PutRequest)
            {
                return "PUT";
            }
            if ((httpMethod & verbMask) == HttpDeliveryMethods.DeleteRequest)
            {
                return "DELETE";
            }
            if ((httpMethod & verbMask) == HttpDeliveryMethods.HeadRequest)
            {
                return "HEAD";
            }
            if ((httpMethod & HttpDeliveryMethods.AuthorizationHeaderRequest) != HttpDeliveryMethods.None)
            {
                return "GET";
            }
            else
            {
                throw new System.InvalidOperationException(string.Format("httpMethod {0} is not supported", httpMethod.ToString()));
            }
            
        }

        /// <summary>
        /// Reads the body as UTF-8 and parses it. Setting xmlns on the root does not move the
        /// loaded nodes into that namespace. OuterXml does write the attribute out, though, so
        /// reparsing it puts the unprefixed root and its children in the namespace that the
        /// ShardFiles root attribute demands. Deserialize throws if the root is not files in that
        /// namespace.
        /// </summary>
        private ShardFiles ExtractAwsResponse(WebResponse response)
        {
            
            string xmlContent;
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                xmlContent = sr.ReadToEnd();
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlContent);
            xml.DocumentElement.SetAttribute("xmlns", "http://ns.vendor.example/aws/v1");
            XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ShardFiles));
            using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(new StringReader(xml.OuterXml)))
            {
                return (ShardFiles)xmlSerializer.Deserialize(xmlReader);
            }
        }
    }
}
