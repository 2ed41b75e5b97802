/*
 * Downloads content over HTTP as UTF-8 text, with GZip responses decompressed. The client's
 * request hook applies that setting to every request it creates, and GetFileStream opens a
 * readable stream, retrying on network failures.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.ComponentModel;

namespace WelmeRen.Web.Storage.CaaS
{
    [DesignerCategory("Code")]
    class CaasWebClient : WebClient
    {
       
        internal CaasWebClient()
            : base()
        {
            Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// The cast means only HTTP(S) requests are accepted; any other request type throws
        /// InvalidCastException.
        /// </summary>
        internal static void AdjustRequestHeaders(WebRequest request)
        {
            ((HttpWebRequest)request).AutomaticDecompression = DecompressionMethods.GZip;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            AdjustRequestHeaders(request);
            return request;
        }

        public Stream GetFileStream(string fileUri)
        {
            int retries = 3;

            while (true)
            {
                try
                {
                    return OpenRead(fileUri);
                }
                catch (WebException we)
                {
                    System.Diagnostics.Trace.WriteLine(String.Format("Exception during GetFileStream on URI = {0}: {1}", fileUri, we.Message));
                    // Decrementing before the check gives four attempts in all: failures leave 2,
                    // 1, 0, then -1 rethrows the last WebException. Exceptions that are not
                    // WebException are never retried.
                    if (--retries < 0)
                    {
                        throw;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(" -- Retrying");
                        continue;
                    }
                }
            }
        }
    }
}
