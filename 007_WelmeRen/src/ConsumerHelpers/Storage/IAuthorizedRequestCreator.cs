/*
 * Contract for building an authorized HttpWebRequest from a URL and method.
 */
using System.Net;

namespace ConsumerHelpers.Storage
{
    public interface IAuthorizedRequestCreator
    {
        HttpWebRequest PrepareAuthorizedRequest(string url, string method, bool encoding = true);
    }
}
