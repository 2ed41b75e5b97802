using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage.Response;
using ConsumerHelpers.Storage.Response.XML;
using ConsumerHelpers.Storage.Response.JSON;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth;
using ConsumerHelpers.Statistics;
using Newtonsoft.Json;

namespace ConsumerHelpers.Storage
{
    /// <summary>
    /// Response format requested from the service.
    /// </summary>
    public enum ResponseFormat
    {
        Xml ,
        Json ,
    }
}
