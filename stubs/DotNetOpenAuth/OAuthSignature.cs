// Stands in for DotNetOpenAuth's OAuth 1.0a message signing (RFC 5849): percent-encoding, parameter
// normalization, the signature base string, nonce, timestamp and the Authorization header.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DotNetOpenAuth.OAuth.ChannelElements
{
    internal static class OAuthSignature
    {
        private const string Unreserved = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

        /// <summary>RFC 5849 3.6: UTF-8 bytes, all but the unreserved characters as %XX in upper case.</summary>
        internal static string PercentEncode(string value)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if (b < 128 && Unreserved.IndexOf((char)b) >= 0)
                {
                    sb.Append((char)b);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        /// <summary>Decodes a form-encoded text ("a=1&amp;b=x+y") into its pairs, in order.</summary>
        internal static List<KeyValuePair<string, string>> ParseForm(string text)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(text))
            {
                return pairs;
            }
            foreach (string part in text.TrimStart('?').Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                pairs.Add(new KeyValuePair<string, string>(Decode(name), Decode(value)));
            }
            return pairs;
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        /// <summary>RFC 5849 3.4.1.2: scheme and host in lower case, the port only when not the default, the path.</summary>
        internal static string BaseStringUri(Uri url)
        {
            string authority = url.Host.ToLowerInvariant();
            if (!url.IsDefaultPort)
            {
                authority += ":" + url.Port;
            }
            return url.Scheme.ToLowerInvariant() + "://" + authority + url.AbsolutePath;
        }

        /// <summary>
        /// RFC 5849 3.4.1: METHOD&amp;encoded URI&amp;encoded normalized parameters, where the parameters are the
        /// query's plus the given ones (oauth_signature and realm left out), encoded, sorted by name then value.
        /// </summary>
        internal static string BaseString(string method, Uri url, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var all = ParseForm(url.Query)
                .Concat(parameters)
                .Where(p => p.Key != "oauth_signature" && p.Key != "realm")
                .Select(p => new KeyValuePair<string, string>(PercentEncode(p.Key), PercentEncode(p.Value ?? string.Empty)))
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value);
            return method.ToUpperInvariant() + "&" + PercentEncode(BaseStringUri(url)) + "&" + PercentEncode(string.Join("&", all));
        }

        /// <summary>A random nonce, unique for each request.</summary>
        internal static string NewNonce()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        internal static string Timestamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
        }

        /// <summary>
        /// The oauth_* parameters of a request, signed: consumer key, token (when given), nonce, timestamp,
        /// version and the extra ones (callback, verifier), then oauth_signature over them and the URL's query.
        /// </summary>
        internal static List<KeyValuePair<string, string>> Sign(string method, Uri url, ITamperProtectionChannelBindingElement signer,
            string consumerKey, string consumerSecret, string token, string tokenSecret, IEnumerable<KeyValuePair<string, string>> extra)
        {
            var oauth = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_consumer_key", consumerKey),
                new KeyValuePair<string, string>("oauth_nonce", NewNonce()),
                new KeyValuePair<string, string>("oauth_signature_method", signer.SignatureMethod),
                new KeyValuePair<string, string>("oauth_timestamp", Timestamp()),
                new KeyValuePair<string, string>("oauth_version", "1.0"),
            };
            if (!string.IsNullOrEmpty(token))
            {
                oauth.Add(new KeyValuePair<string, string>("oauth_token", token));
            }
            if (extra != null)
            {
                oauth.AddRange(extra);
            }
            string signature = signer.GetSignature(BaseString(method, url, oauth), consumerSecret, tokenSecret);
            oauth.Add(new KeyValuePair<string, string>("oauth_signature", signature));
            return oauth;
        }

        /// <summary>RFC 5849 3.5.1: OAuth name="encoded value", ...</summary>
        internal static string AuthorizationHeader(IEnumerable<KeyValuePair<string, string>> oauthParameters)
        {
            return "OAuth " + string.Join(", ", oauthParameters.Select(p => PercentEncode(p.Key) + "=\"" + PercentEncode(p.Value) + "\""));
        }
    }
}
