/*
 * Builds OAuth 1.0a Authorization headers signed with HMAC-SHA1. The public GetOAuthHeader
 * supplies a nonce and a timestamp to the internal overload. That overload collects the oauth
 * parameters, builds the base string with GetSignatureBase, signs it with Sign, and formats every
 * pair with Encode. The URL's query pairs are merged into the base string, so a changed query
 * changes the signature.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ConsumerHelpers.Utils
{
    /// <summary>
    /// OAuth 1.0a request signing (HMAC-SHA1) for the Authorization header.
    /// </summary>
    public static class OAuthUtil
    {
        /// <summary>
        /// Encode escapes every byte outside this set. IndexOf on a byte cast to char only matches
        /// ASCII, so every non-ASCII UTF-8 byte is escaped.
        /// </summary>
        private const string UnreservedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

        /// <summary>
        /// Signs the request with a fresh nonce and the current time; an empty token leaves oauth_token out
        /// (2-legged signing).
        /// </summary>
        public static string GetOAuthHeader(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret, string httpMethod)
        {
            // Format "N" gives 32 hex digits with no dashes, so the nonce needs no escaping.
            string nonce = Guid.NewGuid().ToString("N");
            // Whole seconds since the Unix epoch in UTC; the cast drops any fraction.
            long seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return GetOAuthHeader(url, consumerKey, consumerSecret, token, tokenSecret, httpMethod, nonce, seconds.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Nonce and timestamp are taken as given, so the same inputs always give the same header.
        /// </summary>
        internal static string GetOAuthHeader(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret, string httpMethod, string nonce, string timestamp)
        {
            var oauthParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_consumer_key", consumerKey),
                new KeyValuePair<string, string>("oauth_nonce", nonce),
                new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"),
                new KeyValuePair<string, string>("oauth_timestamp", timestamp),
                new KeyValuePair<string, string>("oauth_version", "1.0"),
            };
            // A null or empty token leaves oauth_token out of both the base string and the header.
            if (!string.IsNullOrEmpty(token))
            {
                oauthParams.Add(new KeyValuePair<string, string>("oauth_token", token));
            }

            // The signature is computed before oauth_signature is added, so it never covers
            // itself.
            string signature = Sign(GetSignatureBase(url, httpMethod, oauthParams), consumerSecret, tokenSecret);
            oauthParams.Add(new KeyValuePair<string, string>("oauth_signature", signature));

            // Only values are escaped; the keys are fixed ASCII names.
            return "OAuth " + string.Join(",", oauthParams.Select(p => p.Key + "=\"" + Encode(p.Value) + "\""));
        }

        /// <summary>
        /// The signature base string: method, normalized URL and the sorted, encoded query and oauth parameters.
        /// </summary>
        public static string GetSignatureBase(Uri url, string httpMethod, IEnumerable<KeyValuePair<string, string>> oauthParams)
        {
            var parameters = new List<KeyValuePair<string, string>>(oauthParams);
            string query = url.Query.TrimStart('?');
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A pair with no '=' counts as a name with an empty value.
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                // Pairs are decoded here and re-encoded below, so raw and escaped forms in the URL
                // normalize alike.
                parameters.Add(new KeyValuePair<string, string>(Decode(name), Decode(value)));
            }

            // Sorting runs on the encoded forms, ordinally, by key and then by value; repeated
            // keys are kept.
            string normalized = string.Join("&", parameters
                .Select(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));

            string baseUrl = url.Scheme.ToLowerInvariant() + "://" + url.Host.ToLowerInvariant();
            // The port is added only when it is not the scheme's default. For example, 443 under
            // https is dropped while 8443 is kept. The query stays out of the base URL because its
            // pairs are already in normalized.
            if (!url.IsDefaultPort)
            {
                baseUrl += ":" + url.Port.ToString(CultureInfo.InvariantCulture);
            }
            baseUrl += url.AbsolutePath;

            return httpMethod.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(normalized);
        }

        /// <summary>
        /// HMAC-SHA1 of the base string with the key "consumerSecret&amp;tokenSecret", Base64 encoded.
        /// </summary>
        public static string Sign(string signatureBase, string consumerSecret, string tokenSecret)
        {
            // A null secret counts as empty, so with no token secret the key still ends in '&'.
            string key = Encode(consumerSecret ?? string.Empty) + "&" + Encode(tokenSecret ?? string.Empty);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                // ASCII suffices because the key and the base string hold only encoded characters.
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
        }

        /// <summary>
        /// RFC 3986 percent-encoding of the UTF-8 bytes, unreserved characters kept.
        /// </summary>
        public static string Encode(string value)
        {
            var result = new StringBuilder();
            // A space gives %20, and é (UTF-8 C3 A9) gives %C3%A9; null encodes as empty.
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                if (UnreservedChars.IndexOf((char)b) >= 0)
                {
                    result.Append((char)b);
                }
                else
                {
                    result.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return result.ToString();
        }

        private static string Decode(string value)
        {
            // '+' becomes a space before unescaping, as in form-encoded queries, so it is
            // re-encoded as %20.
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
