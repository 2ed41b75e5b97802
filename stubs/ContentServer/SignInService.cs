// Stands in for the sign-in service's OAuth 1.0a endpoints that ConsumerHelpers.Settings names (the sign-in service
// itself is not rebuilt): POST /OAuth/RequestToken issues a request token, GET /OAuth/Authorize?oauth_token=T&user=NAME
// is the user approving it (the page answers the verifier), POST /OAuth/AccessToken trades the approved token and its
// verifier for an access token of that user. The token requests are signed and checked like every other request; the
// access token is then one the server accepts (TokenSecrets) for that user (FactoryApiService.TokenUsers).
// Tokens are kept in memory: a restarted server knows none.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ContentServer
{
    internal class SignInService
    {
        private readonly Server _server;
        // Each request token issued: the user who approved it and the verifier, null until approved.
        private readonly Dictionary<string, Tuple<string, string>> _requestTokens = new Dictionary<string, Tuple<string, string>>();

        public SignInService(Server server)
        {
            _server = server;
        }

        public void Handle(Request request, bool signed)
        {
            lock (_requestTokens)
            {
                switch (request.Method + " " + request.Path)
                {
                    case "POST /OAuth/RequestToken":
                        Server.RequireSigned(signed);
                        string requestToken = NewToken(out string secret);
                        _requestTokens[requestToken] = null;
                        Reply(request, "oauth_token", requestToken, "oauth_token_secret", secret, "oauth_callback_confirmed", "true");
                        return;
                    case "GET /OAuth/Authorize":
                        string token = request.QueryValue("oauth_token") ?? string.Empty;
                        string user = request.QueryValue("user");
                        if (!_requestTokens.ContainsKey(token) || string.IsNullOrEmpty(user))
                        {
                            throw new HttpError(HttpStatusCode.BadRequest, "Give a request token (oauth_token) and the user who approves it (user)");
                        }
                        string verifier = Guid.NewGuid().ToString("N").Substring(0, 8);
                        _requestTokens[token] = Tuple.Create(user, verifier);
                        Reply(request, "oauth_token", token, "oauth_verifier", verifier);
                        return;
                    case "POST /OAuth/AccessToken":
                        Server.RequireSigned(signed);
                        var oauth = Server.OAuthParameters(request).ToDictionary(p => p.Key, p => p.Value);
                        oauth.TryGetValue("oauth_token", out string approved);
                        oauth.TryGetValue("oauth_verifier", out string given);
                        if (approved == null || !_requestTokens.TryGetValue(approved, out var approval) || approval == null || approval.Item2 != given)
                        {
                            throw new HttpError(HttpStatusCode.Unauthorized, "The request token is not approved with this verifier");
                        }
                        _requestTokens.Remove(approved);
                        string accessToken = NewToken(out string accessSecret);
                        lock (_server.TokenSecrets)
                        {
                            _server.TokenSecrets.Remove(approved);
                        }
                        lock (_server.Factory.TokenUsers)
                        {
                            _server.Factory.TokenUsers[accessToken] = approval.Item1;
                        }
                        Reply(request, "oauth_token", accessToken, "oauth_token_secret", accessSecret, "x_oauth_user_name", approval.Item1);
                        return;
                    default:
                        throw new HttpError(HttpStatusCode.NotFound, "No such request: " + request.Method + " " + request.Path);
                }
            }
        }

        /// <summary>A new token, whose secret the server then checks signatures with.</summary>
        private string NewToken(out string secret)
        {
            string token = Guid.NewGuid().ToString("N");
            secret = Guid.NewGuid().ToString("N");
            lock (_server.TokenSecrets)
            {
                _server.TokenSecrets[token] = secret;
            }
            return token;
        }

        /// <summary>Token answers are form-encoded.</summary>
        private static void Reply(Request request, params string[] pairs)
        {
            var form = new StringBuilder();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                form.Append(i == 0 ? string.Empty : "&").Append(Uri.EscapeDataString(pairs[i])).Append('=').Append(Uri.EscapeDataString(pairs[i + 1]));
            }
            request.Response.ContentType = "application/x-www-form-urlencoded";
            request.ReplyBytes(Encoding.UTF8.GetBytes(form.ToString()), 0);
        }
    }
}
