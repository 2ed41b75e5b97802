// Stands in for the DotNetOpenAuth messaging members the code calls (endpoints, delivery methods, responses).
using System;
using System.IO;
using System.Net;

namespace DotNetOpenAuth.Messaging
{
    /// <summary>How a message is sent: the HTTP verb, and whether the OAuth parameters go in the Authorization header.</summary>
    [Flags]
    public enum HttpDeliveryMethods
    {
        None = 0,
        AuthorizationHeaderRequest = 0x1,
        GetRequest = 0x2,
        PostRequest = 0x4,
        PutRequest = 0x8,
        DeleteRequest = 0x10,
        HeadRequest = 0x20,
    }

    /// <summary>A URL and the ways a request may be sent to it.</summary>
    public class MessageReceivingEndpoint
    {
        public MessageReceivingEndpoint(string locationUri, HttpDeliveryMethods method)
        {
            Location = new Uri(locationUri);
            AllowedMethods = method;
        }

        public Uri Location { get; }

        public HttpDeliveryMethods AllowedMethods { get; }

        /// <summary>The HTTP verb the allowed methods name (GET when none is named).</summary>
        internal string HttpMethod
        {
            get
            {
                if ((AllowedMethods & HttpDeliveryMethods.PostRequest) != 0) return "POST";
                if ((AllowedMethods & HttpDeliveryMethods.PutRequest) != 0) return "PUT";
                if ((AllowedMethods & HttpDeliveryMethods.DeleteRequest) != 0) return "DELETE";
                if ((AllowedMethods & HttpDeliveryMethods.HeadRequest) != 0) return "HEAD";
                return "GET";
            }
        }

        internal bool UsesAuthorizationHeader
        {
            get { return (AllowedMethods & HttpDeliveryMethods.AuthorizationHeaderRequest) != 0; }
        }
    }

    /// <summary>The answer to a sent request; the caller owns ResponseStream and disposes the response.</summary>
    public class IncomingWebResponse : IDisposable
    {
        private readonly HttpWebResponse _response;

        internal IncomingWebResponse(HttpWebResponse response)
        {
            _response = response;
            ResponseStream = response.GetResponseStream();
        }

        public WebHeaderCollection Headers
        {
            get { return _response.Headers; }
        }

        public HttpStatusCode Status
        {
            get { return _response.StatusCode; }
        }

        public Stream ResponseStream { get; }

        public void Dispose()
        {
            _response.Close();
        }
    }
}
