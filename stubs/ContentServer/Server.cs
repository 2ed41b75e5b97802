// Stands in for the content servers the web storage clients call: one small HTTP server on 127.0.0.1 that serves
// storage v1 (and the content library kept on it), the content service, the drawing service, the factory API v3,
// the sign-in (OAuth 1.0a token) endpoints and the web asset manager's terms-of-use check from a data folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DotNetOpenAuth.OAuth.ChannelElements;

namespace ContentServer
{
    /// <summary>
    /// The server. Requests signed with OAuth 1.0a (HMAC-SHA1) are checked against the consumer secret it is
    /// given (and the token secrets in TokenSecrets); storage and drawing requests must be signed.
    /// HTTP is read on a TcpListener: Mono's HttpListener answers 411 to the bodyless PUT and POST that
    /// HttpWebRequest sends without Content-Length under Mono.
    /// </summary>
    public class Server : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Thread _thread;
        private readonly string _consumerSecret;
        private readonly StorageService _storage;
        private readonly ContentService _content;
        private readonly DrawingService _drawing;
        private readonly SignInService _signIn;

        private Server(int port, string dataFolder, string consumerSecret)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            DataFolder = Path.GetFullPath(dataFolder);
            _consumerSecret = consumerSecret ?? string.Empty;
            Directory.CreateDirectory(DataFolder);
            _storage = new StorageService(this);
            _content = new ContentService(this);
            _drawing = new DrawingService(this);
            Factory = new FactoryApiService(this);
            _signIn = new SignInService(this);
            _thread = new Thread(Listen) { IsBackground = true, Name = "ContentServer" };
            _thread.Start();
        }

        /// <summary>Starts a server on 127.0.0.1; port 0 picks a free port.</summary>
        public static Server Start(int port, string dataFolder, string consumerSecret)
        {
            return new Server(port, dataFolder, consumerSecret);
        }

        /// <summary>ContentServer.exe port dataFolder consumerSecret</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ContentServer.exe <port> <data folder> <consumer secret>");
                return 2;
            }
            using (var server = Start(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("Content server on " + server.BaseUrl + " serving " + server.DataFolder + " (Ctrl+C stops it)");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        public int Port { get; }

        public string DataFolder { get; }

        /// <summary>http://127.0.0.1:port (no trailing slash).</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>Folder listings give at most this many items a page.</summary>
        public int PageSize { get; set; } = 100;

        /// <summary>Access tokens the server accepts in signed requests, with their secrets.</summary>
        public IDictionary<string, string> TokenSecrets { get; } = new Dictionary<string, string>();

        /// <summary>The factory API v3 (its data under the data folder's "factory" folder).</summary>
        public FactoryApiService Factory { get; }

        internal StorageService Storage
        {
            get { return _storage; }
        }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
        }

        private volatile bool _stopped;

        public void Dispose()
        {
            Stop();
        }

        private void Listen()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = Request.Read(stream);
                    if (request != null)
                    {
                        Handle(request);
                    }
                }
                catch (Exception)
                {
                    // A broken connection ends its request.
                }
            }
        }

        private void Handle(Request request)
        {
            try
            {
                bool signed = request.Headers["Authorization"] != null;
                if (signed && !CheckSignature(request))
                {
                    request.Fail(HttpStatusCode.Unauthorized, "OAuth signature refused");
                    return;
                }
                string path = request.Path;
                if (path.StartsWith("/shared/", StringComparison.Ordinal))
                {
                    _storage.HandleShared(request);
                }
                else if (path.StartsWith("/OAuth/", StringComparison.Ordinal))
                {
                    _signIn.Handle(request, signed);
                }
                else if (path == "/TermsOfUse/UserInfo" && request.Method == "GET")
                {
                    TermsOfUse(request);
                }
                else if (path.StartsWith(FactoryApiService.BasePath, StringComparison.Ordinal))
                {
                    Factory.Handle(request, signed);
                }
                else if (path.EndsWith("/compress", StringComparison.Ordinal) || path.EndsWith("/openState", StringComparison.Ordinal))
                {
                    RequireSigned(signed);
                    _drawing.Handle(request);
                }
                else if (path.EndsWith("/search/suggestions", StringComparison.Ordinal) || request.Segments.Contains("content"))
                {
                    _content.Handle(request);
                }
                else if (request.Segments.Contains("folder"))
                {
                    RequireSigned(signed);
                    _storage.Handle(request);
                }
                else if (path == "/" && (request.Method == "HEAD" || request.Method == "GET"))
                {
                    request.Reply(HttpStatusCode.OK);
                }
                else
                {
                    request.Fail(HttpStatusCode.NotFound, "No such request: " + request.Method + " " + path);
                }
            }
            catch (HttpError e)
            {
                request.Fail(e.Status, e.Message);
            }
            catch (Exception e)
            {
                request.Fail(HttpStatusCode.InternalServerError, e.ToString());
            }
        }

        /// <summary>
        /// The web asset manager's TermsOfUse/UserInfo?userid=X: whether X is one of the user ids listed (one a line)
        /// in the data folder's termsofuse.accepted.txt.
        /// </summary>
        private void TermsOfUse(Request request)
        {
            string file = Path.Combine(DataFolder, "termsofuse.accepted.txt");
            string user = request.QueryValue("userid") ?? string.Empty;
            bool accepted = File.Exists(file) && File.ReadAllLines(file).Any(l => l.Trim() == user);
            byte[] json = Encoding.UTF8.GetBytes("{\"Accepted\":" + (accepted ? "true" : "false") + ",\"UserId\":\"" + user.Replace("\"", string.Empty) + "\"}");
            request.Response.ContentType = "application/json";
            request.ReplyBytes(json, 0);
        }

        internal static void RequireSigned(bool signed)
        {
            if (!signed)
            {
                throw new HttpError(HttpStatusCode.Unauthorized, "The request is not signed");
            }
        }

        /// <summary>Recomputes the HMAC-SHA1 signature over the request as received (RFC 5849 3.4).</summary>
        private bool CheckSignature(Request request)
        {
            var parameters = OAuthParameters(request);
            if (parameters == null)
            {
                return false;
            }
            string signature = parameters.FirstOrDefault(p => p.Key == "oauth_signature").Value;
            string method = parameters.FirstOrDefault(p => p.Key == "oauth_signature_method").Value;
            string token = parameters.FirstOrDefault(p => p.Key == "oauth_token").Value;
            // Only the signature method, the signature and the token's secret are checked. RFC
            // 5849 also has the server make sure that a nonce, timestamp and token combination has
            // not been used before, and it may reject stale timestamps. This server reads neither
            // oauth_nonce nor oauth_timestamp. It also refuses PLAINTEXT and RSA-SHA1, which that
            // RFC defines alongside HMAC-SHA1.
            if (signature == null || method != "HMAC-SHA1")
            {
                return false;
            }
            string tokenSecret = string.Empty;
            if (!string.IsNullOrEmpty(token))
            {
                lock (TokenSecrets)
                {
                    if (!TokenSecrets.TryGetValue(token, out tokenSecret))
                    {
                        return false;
                    }
                }
            }
            var url = new Uri("http://" + (request.Headers["Host"] ?? "127.0.0.1:" + Port) + request.RawUrl);
            string baseString = OAuthSignature.BaseString(request.Method, url, parameters);
            return new HmacSha1SigningBindingElement().GetSignature(baseString, _consumerSecret, tokenSecret) == signature;
        }

        /// <summary>The parameters of the request's "Authorization: OAuth ..." header; null without one.</summary>
        internal static List<KeyValuePair<string, string>> OAuthParameters(Request request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var parameters = new List<KeyValuePair<string, string>>();
            foreach (string part in header.Substring(6).Split(','))
            {
                string item = part.Trim();
                int eq = item.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string value = item.Substring(eq + 1).Trim('"');
                parameters.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(item.Substring(0, eq)), Uri.UnescapeDataString(value)));
            }
            return parameters;
        }
    }

    /// <summary>An error answered with its HTTP status.</summary>
    internal class HttpError : Exception
    {
        public HttpError(HttpStatusCode status, string message) : base(message)
        {
            Status = status;
        }

        public HttpStatusCode Status { get; }
    }

    /// <summary>
    /// One HTTP/1.1 request, read whole (Content-Length or chunked body), and its answer, sent on Connection: close.
    /// A POST or PUT may come without Content-Length and without body.
    /// </summary>
    internal class Request
    {
        private readonly Stream _stream;
        private readonly byte[] _body;
        private bool _sent;

        private Request(Stream stream, string method, string rawUrl, NameValueCollection headers, byte[] body)
        {
            _stream = stream;
            Method = method;
            // A request sent through a proxy names the whole URL.
            RawUrl = rawUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? new Uri(rawUrl).PathAndQuery : rawUrl;
            Headers = headers;
            _body = body;
            int q = RawUrl.IndexOf('?');
            Path = q < 0 ? RawUrl : RawUrl.Substring(0, q);
            Segments = Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            Query = OAuthSignature.ParseForm(q < 0 ? string.Empty : RawUrl.Substring(q + 1))
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
        }

        /// <summary>Reads the request from the connection; null when it closed first.</summary>
        public static Request Read(Stream stream)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
            {
                return null;
            }
            string[] parts = requestLine.Split(' ');
            var headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
            if (string.Equals(headers["Expect"], "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] proceed = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(proceed, 0, proceed.Length);
            }
            byte[] body = null;
            if (string.Equals(headers["Transfer-Encoding"], "chunked", StringComparison.OrdinalIgnoreCase))
            {
                var memory = new MemoryStream();
                for (int size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16); size > 0; size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16))
                {
                    memory.Write(ReadExactly(stream, size), 0, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream)))
                {
                }
                body = memory.ToArray();
            }
            else if (long.TryParse(headers["Content-Length"], out long length) && length > 0)
            {
                body = ReadExactly(stream, (int)length);
            }
            return new Request(stream, parts[0], parts.Length > 1 ? parts[1] : "/", headers, body);
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0; b = stream.ReadByte())
            {
                if (b == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }
                line.Append((char)b);
            }
            return line.Length > 0 ? line.ToString() : null;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return data;
        }

        public string RawUrl { get; }

        public string Path { get; }

        public string[] Segments { get; }

        public Dictionary<string, string> Query { get; }

        public string Method { get; }

        public NameValueCollection Headers { get; }

        /// <summary>The headers of the answer.</summary>
        public ResponseHeaders Response { get; } = new ResponseHeaders();

        public string QueryValue(string name)
        {
            return Query.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>True when the request sends content (a body, chunked, or a content type).</summary>
        public bool HasContent
        {
            get { return _body != null || Headers["Transfer-Encoding"] != null || !string.IsNullOrEmpty(Headers["Content-Type"]); }
        }

        public byte[] ReadBody()
        {
            return _body;
        }

        public XElement ReadXml()
        {
            return _body == null || _body.Length == 0 ? null : XElement.Load(new MemoryStream(_body));
        }

        public void Reply(HttpStatusCode status)
        {
            Send((int)status, new byte[0], 0, 0);
        }

        public void ReplyXml(XElement xml)
        {
            var settings = new System.Xml.XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            using (var memory = new MemoryStream())
            {
                using (var writer = System.Xml.XmlWriter.Create(memory, settings))
                {
                    xml.Save(writer);
                }
                Response.ContentType = "application/xml";
                ReplyBytes(memory.ToArray(), 0);
            }
        }

        /// <summary>Sends the bytes from offset on (206 when offset > 0); HEAD sends the length only.</summary>
        public void ReplyBytes(byte[] data, long offset)
        {
            int status = 200;
            if (offset > 0)
            {
                status = (int)HttpStatusCode.PartialContent;
                Response.AddHeader("Content-Range", "bytes " + offset + "-" + (data.Length - 1) + "/" + data.Length);
            }
            Send(status, data, (int)Math.Min(offset, data.Length), (int)Math.Max(0, data.Length - offset));
        }

        public void Fail(HttpStatusCode status, string message)
        {
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(message ?? string.Empty);
                Response.ContentType = "text/plain";
                Send((int)status, body, 0, body.Length);
            }
            catch (Exception)
            {
                // The client has gone.
            }
        }

        private void Send(int status, byte[] data, int offset, int count)
        {
            if (_sent)
            {
                return;
            }
            _sent = true;
            var head = new StringBuilder();
            // The reason phrase is the HttpStatusCode name, such as NotFound or PartialContent,
            // where the HTTP standard lists Not Found and Partial Content. HTTP clients are meant
            // to ignore the reason phrase.
            head.Append("HTTP/1.1 ").Append(status).Append(' ').Append(((HttpStatusCode)status).ToString()).Append("\r\n");
            if (Response.ContentType != null)
            {
                head.Append("Content-Type: ").Append(Response.ContentType).Append("\r\n");
            }
            foreach (string key in Response.Headers.AllKeys)
            {
                head.Append(key).Append(": ").Append(Response.Headers[key]).Append("\r\n");
            }
            head.Append("Content-Length: ").Append(count).Append("\r\n");
            head.Append("Connection: close\r\n\r\n");
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            _stream.Write(headBytes, 0, headBytes.Length);
            if (Method != "HEAD" && count > 0)
            {
                _stream.Write(data, offset, count);
            }
            _stream.Flush();
        }

        /// <summary>The start of a "Range: bytes=N-" header, else 0.</summary>
        public long RangeStart()
        {
            string range = Headers["Range"];
            if (range == null || !range.StartsWith("bytes=", StringComparison.Ordinal))
            {
                return 0;
            }
            // Only the first number of the Range header is used. For example, bytes=100-199 sends
            // from byte 100 to the end with 206, and a suffix range such as bytes=-500 yields 0,
            // so the whole body goes out with 200. An HTTP server that honours the full range
            // syntax would send just the requested bytes in both cases.
            string start = range.Substring(6).Split('-')[0];
            return long.TryParse(start, out var value) ? value : 0;
        }
    }

    internal class ResponseHeaders
    {
        public string ContentType { get; set; }

        public NameValueCollection Headers { get; } = new NameValueCollection();

        public void AddHeader(string name, string value)
        {
            Headers[name] = value;
        }
    }
}
