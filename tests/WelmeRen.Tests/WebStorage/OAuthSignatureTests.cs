/*
 * Checks request signing at three levels: the HMAC-SHA1 signature of a fixed base string, the
 * Authorization header that OAuthUtil builds from a URL and OAuth values, and the header a
 * DesktopStorageConsumer attaches to a prepared request. The first two tests share one set of
 * example values, so both must produce the same signature. The third test rebuilds the base string
 * from the parsed header and signs it again with DotNetOpenAuth's HmacSha1SigningBindingElement,
 * so the two signing paths have to agree. ParseHeader turns a header back into name/value pairs
 * for the last two tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConsumerHelpers.Identity;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Utils;
using DotNetOpenAuth.OAuth.ChannelElements;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    public class OAuthSignatureTests
    {
        // The worked example of the OAuth 1.0 specification (appendix A.5).
        private const string ExampleBase =
            "GET&http%3A%2F%2Fphotos.example.net%2Fphotos&file%3Dvacation.jpg%26oauth_consumer_key%3Ddpf43f3p2l4k3l03" +
            "%26oauth_nonce%3Dkllo9940pd9333jh%26oauth_signature_method%3DHMAC-SHA1%26oauth_timestamp%3D1191242096" +
            "%26oauth_token%3Dnnch734d00sl2jdk%26oauth_version%3D1.0%26size%3Doriginal";

        [Fact]
        public void AKnownBaseStringAndKeyGiveTheHmacSha1Signature()
        {
            // The last two arguments are the consumer secret and the token secret. The expected
            // value is the same one asserted for the header below, because both tests sign the
            // same inputs.
            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", OAuthUtil.Sign(ExampleBase, "kd94hf93k423kf44", "pfsferu6ol9j7j98"));
        }

        [Fact]
        public void TheHeaderSignsTheSortedQueryAndOAuthParameters()
        {
            // The query lists size before file. The signature only matches if GetOAuthHeader sorts
            // these pairs together with the oauth_ values into the ExampleBase order (file, the
            // oauth_ values, then size). The nonce and timestamp are passed in so that the result
            // is fixed.
            string header = OAuthUtil.GetOAuthHeader(new Uri("http://photos.example.net/photos?size=original&file=vacation.jpg"),
                "dpf43f3p2l4k3l03", "kd94hf93k423kf44", "nnch734d00sl2jdk", "pfsferu6ol9j7j98", "GET",
                "kllo9940pd9333jh", "1191242096");

            Assert.StartsWith("OAuth ", header);
            // Header values are percent-encoded, so the signature is unescaped before it is
            // compared.
            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", Uri.UnescapeDataString(ParseHeader(header)["oauth_signature"]));
        }

        [Fact]
        public void TheDesktopConsumerSignsTwoLeggedWithItsConsumerSecret()
        {
            var settings = new ConsumerSettings
            {
                ConsumerKey = "factory-key",
                ConsumerSecret = "factory-secret",
                UseVersion10A = true,
                RequestTokenStr = "http://127.0.0.1:1/OAuth/RequestToken",
                UserAuthStr = "http://127.0.0.1:1/OAuth/Authorize",
                AccessTokenStr = "http://127.0.0.1:1/OAuth/AccessToken",
            };
            var consumer = new DesktopStorageConsumer(settings, "http://127.0.0.1:1");
            var url = new Uri("http://127.0.0.1:1/files/v1/user/u/service/s/folder/%40root?startIndex=100");

            // No token is set, so the request is two-legged: the header carries the consumer key
            // and no oauth_token.
            var request = consumer.PrepareAuthorizedRequest(url.ToString(), "GET");

            Dictionary<string, string> parameters = ParseHeader(request.Headers["Authorization"]);
            Assert.Equal("factory-key", parameters["oauth_consumer_key"]);
            Assert.False(parameters.ContainsKey("oauth_token"));
            // The base string is rebuilt from the URL, including its startIndex=100 query, and
            // from every header value except the signature. Each value is unescaped because the
            // header holds them percent-encoded.
            string signatureBase = OAuthUtil.GetSignatureBase(url, "GET",
                parameters.Where(p => p.Key != "oauth_signature")
                          .Select(p => new KeyValuePair<string, string>(p.Key, Uri.UnescapeDataString(p.Value))));
            var signer = new HmacSha1SigningBindingElement();
            string signature = Uri.UnescapeDataString(parameters["oauth_signature"]);
            // An empty token secret is the two-legged case. The NotEqual check shows that the
            // signature depends on the consumer secret.
            Assert.Equal(signer.GetSignature(signatureBase, "factory-secret", string.Empty), signature);
            Assert.NotEqual(signer.GetSignature(signatureBase, "other-secret", string.Empty), signature);
        }

        /// <summary>
        /// Strips the "OAuth " prefix, splits on commas, and splits each pair only at its first
        /// '='. Names are trimmed of spaces and values of quotes. A repeated name would make
        /// ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> ParseHeader(string header)
        {
            return header.Substring("OAuth ".Length).Split(',')
                         .Select(p => p.Split(new[] { '=' }, 2))
                         .ToDictionary(p => p[0].Trim(), p => p[1].Trim('"'));
        }
    }
}
