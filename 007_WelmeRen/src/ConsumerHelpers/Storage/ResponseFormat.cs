/*
 * Two response formats, XML and JSON, that storage callers choose between.
 */
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage.Response;
using ConsumerHelpers.Storage.Response.XML;
using Newtonsoft.Json;

namespace ConsumerHelpers.Storage
{
    public enum ResponseFormat
    {
        Xml ,
        Json ,
    }
}
