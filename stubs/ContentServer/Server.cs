// Stands in for the content servers the web storage clients call: one HttpListener on 127.0.0.1 that serves
// storage v1 (and the content library kept on it), the content service and the drawing service from a data folder.
using System;
using System.Collections.Generic;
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
    /// </summary>
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly string _consumerSecret;
        private readonly StorageService _storage;
        private readonly ContentService _content;
        private readonly DrawingService _drawing;

        private Server(int port, string dataFolder, string consumerSecret)
        {
            Port = port;
            DataFolder = Path.GetFullPath(dataFolder);
            _consumerSecret = consumerSecret ?? string.Empty;
            Directory.CreateDirectory(DataFolder);
            _storage = new StorageService(this);
            _content = new ContentService(this);
            _drawing = new DrawingService(this);
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "ContentServer" };
            _thread.Start();
        }

        /// <summary>Starts a server on 127.0.0.1; port 0 picks a free port.</summary>
        public static Server Start(int port, string dataFolder, string consumerSecret)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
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

        internal StorageService Storage
        {
            get { return _storage; }
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
                _listener.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = new Request(context);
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

        private static void RequireSigned(bool signed)
        {
            if (!signed)
            {
                throw new HttpError(HttpStatusCode.Unauthorized, "The request is not signed");
            }
        }

        /// <summary>Recomputes the HMAC-SHA1 signature over the request as received (RFC 5849 3.4).</summary>
        private bool CheckSignature(Request request)
        {
            string header = request.Headers["Authorization"];
            if (!header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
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
            string signature = parameters.FirstOrDefault(p => p.Key == "oauth_signature").Value;
            string method = parameters.FirstOrDefault(p => p.Key == "oauth_signature_method").Value;
            string token = parameters.FirstOrDefault(p => p.Key == "oauth_token").Value;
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
            var url = new Uri(BaseUrl + request.RawUrl);
            string baseString = OAuthSignature.BaseString(request.Method, url, parameters);
            return new HmacSha1SigningBindingElement().GetSignature(baseString, _consumerSecret, tokenSecret) == signature;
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

    /// <summary>One request and its answer.</summary>
    internal class Request
    {
        private readonly HttpListenerContext _context;

        public Request(HttpListenerContext context)
        {
            _context = context;
            RawUrl = context.Request.RawUrl;
            int q = RawUrl.IndexOf('?');
            Path = q < 0 ? RawUrl : RawUrl.Substring(0, q);
            Segments = Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            Query = OAuthSignature.ParseForm(q < 0 ? string.Empty : RawUrl.Substring(q + 1))
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
        }

        public string RawUrl { get; }

        public string Path { get; }

        public string[] Segments { get; }

        public Dictionary<string, string> Query { get; }

        public string Method
        {
            get { return _context.Request.HttpMethod; }
        }

        public System.Collections.Specialized.NameValueCollection Headers
        {
            get { return _context.Request.Headers; }
        }

        public HttpListenerResponse Response
        {
            get { return _context.Response; }
        }

        public string QueryValue(string name)
        {
            return Query.TryGetValue(name, out var value) ? value : null;
        }

        public byte[] ReadBody()
        {
            if (!_context.Request.HasEntityBody)
            {
                return null;
            }
            using (var memory = new MemoryStream())
            {
                _context.Request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public XElement ReadXml()
        {
            byte[] body = ReadBody();
            return body == null || body.Length == 0 ? null : XElement.Load(new MemoryStream(body));
        }

        public void Reply(HttpStatusCode status)
        {
            Response.StatusCode = (int)status;
            Response.ContentLength64 = 0;
            Response.Close();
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
            if (offset > 0)
            {
                Response.StatusCode = (int)HttpStatusCode.PartialContent;
                Response.AddHeader("Content-Range", "bytes " + offset + "-" + (data.Length - 1) + "/" + data.Length);
            }
            long count = Math.Max(0, data.Length - offset);
            Response.ContentLength64 = count;
            if (Method != "HEAD" && count > 0)
            {
                Response.OutputStream.Write(data, (int)offset, (int)count);
            }
            Response.Close();
        }

        public void Fail(HttpStatusCode status, string message)
        {
            try
            {
                Response.StatusCode = (int)status;
                byte[] body = Encoding.UTF8.GetBytes(message ?? string.Empty);
                Response.ContentType = "text/plain";
                Response.ContentLength64 = Method == "HEAD" ? 0 : body.Length;
                if (Method != "HEAD")
                {
                    Response.OutputStream.Write(body, 0, body.Length);
                }
                Response.Close();
            }
            catch (Exception)
            {
                // The client has gone.
            }
        }

        /// <summary>The start of a "Range: bytes=N-" header, else 0.</summary>
        public long RangeStart()
        {
            string range = Headers["Range"];
            if (range == null || !range.StartsWith("bytes=", StringComparison.Ordinal))
            {
                return 0;
            }
            string start = range.Substring(6).Split('-')[0];
            return long.TryParse(start, out var value) ? value : 0;
        }
    }
}
