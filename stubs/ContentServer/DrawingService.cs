// Stands in for the drawing service's compress (shard a drawing for web viewing) and openState requests.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace ContentServer
{
    internal class DrawingService
    {
        private static readonly XNamespace Ns = "http://ns.vendor.example/aws/v1";

        private readonly Server _server;
        private readonly Dictionary<string, string> _drawings = new Dictionary<string, string>();

        public DrawingService(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// POST .../compress with header urlList: each drawing is fetched and gets a drawing id from its content.
        /// GET .../openState with header drawingIdList: tells which drawing ids exist.
        /// </summary>
        public void Handle(Request request)
        {
            bool compress = request.Path.EndsWith("/compress");
            string header = request.Headers[compress ? "urlList" : "drawingIdList"]
                ?? throw new HttpError(HttpStatusCode.BadRequest, "file list header missing");
            var reply = new XElement(Ns + "files");
            foreach (var file in XElement.Parse(header).Elements().Where(e => e.Name.LocalName == "file"))
            {
                string url = Value(file, "url");
                string drawingId = Value(file, "drawingId");
                if (compress)
                {
                    drawingId = "dwg" + Hash(Fetch(url));
                    lock (_drawings)
                    {
                        _drawings[drawingId] = url;
                    }
                }
                bool exists;
                lock (_drawings)
                {
                    exists = drawingId != null && _drawings.ContainsKey(drawingId);
                }
                reply.Add(new XElement(Ns + "file",
                    new XElement(Ns + "url", url),
                    new XElement(Ns + "filename", Value(file, "filename")),
                    new XElement(Ns + "drawingId", drawingId),
                    new XElement(Ns + "drawingEntryExists", exists ? 1 : 0),
                    new XElement(Ns + "openState", exists ? "ready" : "unknown")));
            }
            request.ReplyXml(reply);
        }

        private static string Value(XElement file, string name)
        {
            return file.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        }

        /// <summary>A link to this server's /shared/ files is read directly, any other is downloaded.</summary>
        private byte[] Fetch(string url)
        {
            string shared = _server.BaseUrl + "/shared/";
            byte[] data = url != null && url.StartsWith(shared) ? _server.Storage.ReadShared(url.Substring(shared.Length)) : null;
            if (data == null)
            {
                using (var client = new WebClient())
                {
                    data = client.DownloadData(url);
                }
            }
            return data;
        }

        private static string Hash(byte[] data)
        {
            using (var sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }
    }
}
