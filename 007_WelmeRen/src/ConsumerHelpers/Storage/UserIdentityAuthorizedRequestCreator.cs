/*
 * Builds an HttpWebRequest carrying an Authorization header that a caller-supplied static delegate
 * produces. The URL is split into its base path and query pairs, and the pairs may be re-encoded.
 * The delegate receives the base URL, the pairs and the method, and the request URL is then
 * rebuilt from those same pairs so that the parameters signed and the parameters sent match.
 * UrlSignerForHeader must be assigned before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.NetworkInformation;
using System.Net;

namespace ConsumerHelpers.Storage
{
    public class UserIdentityAuthorizedRequestCreator : IAuthorizedRequestCreator
    {

        public delegate string UrlSignerDelegate(string url, Tuple<string,string>[] parms, string method);
        /// <summary>
        /// Shared by all instances; while it is null, PrepareAuthorizedRequest throws
        /// ArgumentNullException.
        /// </summary>
        public static UrlSignerDelegate UrlSignerForHeader = null;

        public HttpWebRequest PrepareAuthorizedRequest( string url, string method, bool encoding = true)
        {
            if (UrlSignerForHeader == null)
            {
                throw new ArgumentNullException("UrlSignerForHeader");
            }

            Uri uri = new Uri(url);

            string sigUrl = url;
            Tuple<string, string>[] tupleParameters = null;

            if (!string.IsNullOrEmpty(uri.Query))
            {
                // Cuts at the first '?' so the signer sees the URL without its query string.
                sigUrl = url.Substring(0, url.IndexOf('?'));
                string queryString = uri.Query.TrimStart(new char[] { '?' });
                if (!string.IsNullOrEmpty(queryString))
                {
                    List<Tuple<string, string>> paramTuple = new List<Tuple<string, string>>();
                    string[] parameters = queryString.Split(new char[] { '&' });

                    foreach (string parameter in parameters)
                    {
                        string[] pair = parameter.Split(new char[] { '=' });
                        // Each piece needs exactly one '=': "a=1=2", a bare "flag", or the empty
                        // piece in "a=1&&b=2" all throw.
                        if (pair == null || pair.Length != 2)
                        {
                            throw new ArgumentOutOfRangeException("url-querystring", url);
                        }

                        if (encoding)
                        {
                            // Decodes, then re-encodes, so each key and value reaches one form:
                            // "a%2fb" and "a/b" both become "a%2Fb".
                            paramTuple.Add(Tuple.Create<string, string>(EncodeString(HttpUtility.UrlDecode(pair[0])), EncodeString(HttpUtility.UrlDecode(pair[1]))));
                        }
                        else
                        {
                            paramTuple.Add(Tuple.Create<string, string>(pair[0], pair[1]));
                        }
                    }

                    tupleParameters = paramTuple.ToArray();
                }
            }
            
            // tupleParameters stays null when the URL has no query.
            string authHeader = UrlSignerForHeader(sigUrl, tupleParameters, method);

            HttpWebRequest request = null;

            // A null header from the signer means no request is built and null is returned.
            if (authHeader != null)
            {
                if (tupleParameters != null)
                {
                    sigUrl += "?";
                    foreach (Tuple<string, string> parm in tupleParameters)
                    {
                        // Rebuilds the query in the original order from the possibly re-encoded
                        // pairs the signer saw.
                        sigUrl += parm.Item1 + "=" + parm.Item2 + "&";
                    }

                    sigUrl = sigUrl.TrimEnd('&');
                }

                request = (HttpWebRequest)WebRequest.Create(sigUrl);
                request.Headers.Add(HttpRequestHeader.Authorization, authHeader);
                request.Method = method;
            }

            return request;

        }

        /// <summary>
        /// Upper-cases the percent escapes produced by UrlEncode, e.g. "%3a" becomes "%3A"; text
        /// outside escapes is left unchanged.
        /// </summary>
        private string EncodeString(string input)
        {
            string encodeString = HttpUtility.UrlEncode(input);
            return Regex.Replace(encodeString, "(%[0-9a-f][0-9a-f])",
            c => c.Value.ToUpper());
        }
    }
}
