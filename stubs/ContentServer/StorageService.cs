// Stands in for the storage v1 service (folders and files addressed by id, the content library kept on it, and
// the anonymous /shared/{hash} downloads). Files live under <data folder>/storage; ids, hashes and metadata
// in <data folder>/storage.index.xml (which may be written beforehand to give items fixed ids or hashes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace ContentServer
{
    /// <summary>
    /// Keeps an in-memory catalog of folders and files that mirrors the directory tree under the
    /// storage folder. Ids, share hashes, timestamps, the public flag and metadata attributes are
    /// kept in an XML index. Load reads that index at construction, matching entries by their path
    /// relative to the root and giving unmatched ones new ids and hashes, and Save rewrites it
    /// after changes. Handle takes the folder id, file id and details flag from the path segments
    /// and, holding one lock, dispatches to the right step. That step is a paged listing (folders
    /// first, then names in ordinal order, pages capped at the server's PageSize), folder creation,
    /// upload, rename, move, metadata update, delete or download. Renames and moves first change
    /// the item's Name or ParentId, then move the disk entry from the old physical path to the new
    /// one. Files can also be reached by hash alone through HandleShared and ReadShared, and
    /// SharedUrl builds that link from the server's BaseUrl.
    /// </summary>
    internal class StorageService
    {
        private static readonly XNamespace Ns = "http://ns.autodesk.com/storage/v1";
        internal const string RootId = "@root";

        private readonly object _lock = new object();
        private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        private readonly Server _server;
        private readonly string _root;
        private readonly string _indexFile;

        private class Item
        {
            public string Id;
            public string Name;
            public string ParentId;
            public bool IsFolder;
            public string Hash;
            public string Owner = "owner";
            public DateTime Created;
            public DateTime Modified;
            public bool Public;
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        }

        public StorageService(Server server)
        {
            _server = server;
            _root = Path.Combine(server.DataFolder, "storage");
            _indexFile = Path.Combine(server.DataFolder, "storage.index.xml");
            Directory.CreateDirectory(_root);
            Load();
        }

        #region Catalog

        private void Load()
        {
            var known = new Dictionary<string, XElement>(StringComparer.Ordinal);
            if (File.Exists(_indexFile))
            {
                foreach (var e in XElement.Load(_indexFile).Elements("Item"))
                {
                    known[(string)e.Attribute("path")] = e;
                }
            }
            _items[RootId] = new Item { Id = RootId, Name = string.Empty, IsFolder = true, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
            LoadFolder(_root, RootId, string.Empty, known);
            Save();
        }

        private void LoadFolder(string dir, string parentId, string relative, Dictionary<string, XElement> known)
        {
            foreach (string entry in Directory.GetFileSystemEntries(dir).OrderBy(e => e, StringComparer.Ordinal))
            {
                bool isFolder = Directory.Exists(entry);
                string name = Path.GetFileName(entry);
                string rel = relative + "/" + name;
                known.TryGetValue(rel, out var e);
                var item = new Item
                {
                    Id = (string)e?.Attribute("id") ?? NewId(),
                    Name = name,
                    ParentId = parentId,
                    IsFolder = isFolder,
                    Hash = isFolder ? null : (string)e?.Attribute("hash") ?? NewHash(),
                    Created = e?.Attribute("created") != null ? (DateTime)e.Attribute("created") : File.GetCreationTimeUtc(entry),
                    Modified = e?.Attribute("modified") != null ? (DateTime)e.Attribute("modified") : File.GetLastWriteTimeUtc(entry),
                    Public = (bool?)e?.Attribute("public") ?? false,
                };
                if (e != null)
                {
                    foreach (var a in e.Elements("Attribute"))
                    {
                        item.Attributes[(string)a.Attribute("name")] = (string)a.Attribute("value");
                    }
                }
                _items[item.Id] = item;
                if (isFolder)
                {
                    LoadFolder(entry, item.Id, rel, known);
                }
            }
        }

        private void Save()
        {
            var index = new XElement("Items", _items.Values.Where(i => i.Id != RootId).Select(i =>
                new XElement("Item",
                    new XAttribute("path", RelativePath(i)),
                    new XAttribute("id", i.Id),
                    i.Hash == null ? null : new XAttribute("hash", i.Hash),
                    new XAttribute("created", i.Created),
                    new XAttribute("modified", i.Modified),
                    new XAttribute("public", i.Public),
                    i.Attributes.Select(a => new XElement("Attribute", new XAttribute("name", a.Key), new XAttribute("value", a.Value))))));
            index.Save(_indexFile);
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>The short code of a file's /shared/{hash} link; it stays when the content changes.</summary>
        private static string NewHash()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[10];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        private string RelativePath(Item item)
        {
            var names = new List<string>();
            for (var i = item; i.Id != RootId; i = _items[i.ParentId])
            {
                names.Insert(0, i.Name);
            }
            return "/" + string.Join("/", names);
        }

        private string PhysicalPath(Item item)
        {
            return item.Id == RootId ? _root : Path.Combine(_root, RelativePath(item).Substring(1).Replace('/', Path.DirectorySeparatorChar));
        }

        private IEnumerable<Item> Children(string folderId)
        {
            return _items.Values.Where(i => i.ParentId == folderId);
        }

        private Item Find(string id, bool folder)
        {
            if (id != null && _items.TryGetValue(id, out var item) && item.IsFolder == folder)
            {
                return item;
            }
            throw new HttpError(HttpStatusCode.NotFound, (folder ? "Folder " : "File ") + id + " not found");
        }

        private void ReadMetadata(Request request, Item item)
        {
            foreach (string key in request.Headers.AllKeys.Where(k => k.StartsWith("x-ads-meta-", StringComparison.OrdinalIgnoreCase)))
            {
                item.Attributes[key.ToLowerInvariant()] = request.Headers[key];
            }
            if (request.Headers["x-ads-acl-allow"] == "public get")
            {
                item.Public = true;
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// .../folder/{folderId}[/file[/{fileId}[/details]]]. A POST to a folder that carries content uploads a file
        /// into it; one without content makes a child folder.
        /// </summary>
        public void Handle(Request request)
        {
            string[] s = request.Segments;
            int f = Array.IndexOf(s, "folder");
            string folderId = f + 1 < s.Length ? s[f + 1] : throw new HttpError(HttpStatusCode.NotFound, "No folder id");
            bool file = f + 2 < s.Length && s[f + 2] == "file";
            string fileId = file && f + 3 < s.Length ? s[f + 3] : null;
            bool details = fileId != null && f + 4 < s.Length && s[f + 4] == "details";

            lock (_lock)
            {
                if (!file)
                {
                    HandleFolder(request, folderId);
                }
                else if (fileId == null)
                {
                    if (request.Method != "POST")
                    {
                        throw new HttpError(HttpStatusCode.MethodNotAllowed, request.Method);
                    }
                    PostFile(request, Find(folderId, true));
                }
                else
                {
                    HandleFile(request, folderId, fileId, details);
                }
            }
        }

        private void HandleFolder(Request request, string folderId)
        {
            Item folder = Find(folderId, true);
            switch (request.Method)
            {
                case "GET":
                    long start = long.TryParse(request.QueryValue("startIndex"), out var s) ? s : 0;
                    int count = int.TryParse(request.QueryValue("count"), out var c) && c > 0 ? Math.Min(c, _server.PageSize) : _server.PageSize;
                    var all = Children(folder.Id).OrderBy(i => i.IsFolder ? 0 : 1).ThenBy(i => i.Name, StringComparer.Ordinal).ToList();
                    var page = all.Skip((int)start).Take(count).ToList();
                    request.ReplyXml(ResponseXml(page, count, start, all.Count));
                    return;
                case "POST" when request.HasContent:
                    PostFile(request, folder);
                    return;
                case "POST":
                    request.ReplyXml(ResponseXml(new[] { CreateFolder(request, folder) }));
                    return;
                case "PUT":
                    if (request.Headers["x-ads-move-items"] != null)
                    {
                        request.ReplyXml(ResponseXml(Move(request.Headers["x-ads-move-items"], folder)));
                    }
                    else
                    {
                        string name = request.Headers["x-ads-name"];
                        if (name != null && folder.Id != RootId)
                        {
                            Rename(folder, HttpUtility.UrlDecode(name));
                        }
                        ReadMetadata(request, folder);
                        folder.Modified = DateTime.UtcNow;
                        Save();
                        request.ReplyXml(ResponseXml(new[] { folder }));
                    }
                    return;
                case "DELETE":
                    if (folder.Id == RootId)
                    {
                        throw new HttpError(HttpStatusCode.Forbidden, "The root folder stays");
                    }
                    Directory.Delete(PhysicalPath(folder), true);
                    RemoveTree(folder);
                    Save();
                    request.ReplyXml(ResponseXml(new Item[0]));
                    return;
                default:
                    throw new HttpError(HttpStatusCode.MethodNotAllowed, request.Method);
            }
        }

        /// <summary>A child folder named by x-ads-name; an existing one of that name is answered as it is.</summary>
        private Item CreateFolder(Request request, Item parent)
        {
            string name = HttpUtility.UrlDecode(request.Headers["x-ads-name"] ?? throw new HttpError(HttpStatusCode.BadRequest, "x-ads-name missing"));
            Item folder = Children(parent.Id).FirstOrDefault(i => i.IsFolder && i.Name == name);
            if (folder == null)
            {
                folder = new Item { Id = NewId(), Name = name, ParentId = parent.Id, IsFolder = true, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
                _items[folder.Id] = folder;
                Directory.CreateDirectory(PhysicalPath(folder));
            }
            ReadMetadata(request, folder);
            Save();
            return folder;
        }

        /// <summary>x-ads-move-items: "id1 File,id2 Folder".</summary>
        private List<Item> Move(string header, Item target)
        {
            var moved = new List<Item>();
            foreach (string entry in header.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Trim().Split(' ');
                Item item = Find(parts[0], parts.Length > 1 && parts[1] == "Folder");
                string from = PhysicalPath(item);
                item.ParentId = target.Id;
                string to = PhysicalPath(item);
                if (item.IsFolder)
                {
                    Directory.Move(from, to);
                }
                else
                {
                    File.Move(from, to);
                }
                moved.Add(item);
            }
            Save();
            return moved;
        }

        private void Rename(Item item, string name)
        {
            string from = PhysicalPath(item);
            item.Name = name;
            string to = PhysicalPath(item);
            if (item.IsFolder)
            {
                Directory.Move(from, to);
            }
            else
            {
                File.Move(from, to);
            }
        }

        private void RemoveTree(Item item)
        {
            foreach (var child in Children(item.Id).ToList())
            {
                RemoveTree(child);
            }
            _items.Remove(item.Id);
        }

        /// <summary>A new file named by x-ads-name; a file of that name in the folder gets the new content.</summary>
        private void PostFile(Request request, Item folder)
        {
            string name = HttpUtility.UrlDecode(request.Headers["x-ads-name"] ?? throw new HttpError(HttpStatusCode.BadRequest, "x-ads-name missing"));
            Item file = Children(folder.Id).FirstOrDefault(i => !i.IsFolder && i.Name == name);
            if (file == null)
            {
                file = new Item { Id = NewId(), Name = name, ParentId = folder.Id, Hash = NewHash(), Created = DateTime.UtcNow };
                _items[file.Id] = file;
            }
            WriteContent(file, request.ReadBody() ?? new byte[0]);
            ReadMetadata(request, file);
            Save();
            request.ReplyXml(ResponseXml(new[] { file }));
        }

        private void WriteContent(Item file, byte[] data)
        {
            File.WriteAllBytes(PhysicalPath(file), data);
            file.Modified = DateTime.UtcNow;
        }

        /// <summary>A file is found only under the folder that holds it.</summary>
        private void HandleFile(Request request, string folderId, string fileId, bool details)
        {
            Item file = Find(fileId, false);
            if (file.ParentId != folderId)
            {
                throw new HttpError(HttpStatusCode.NotFound, "File " + fileId + " not found in folder " + folderId);
            }
            switch (request.Method)
            {
                case "GET" when details:
                    request.ReplyXml(ResponseXml(new[] { file }));
                    return;
                case "GET":
                case "HEAD":
                    AddFileHeaders(request, file);
                    request.ReplyBytes(File.ReadAllBytes(PhysicalPath(file)), request.RangeStart());
                    return;
                case "PUT":
                    string name = request.Headers["x-ads-name"];
                    if (name != null)
                    {
                        Rename(file, HttpUtility.UrlDecode(name));
                    }
                    byte[] body = request.ReadBody();
                    if (body != null)
                    {
                        WriteContent(file, body);
                    }
                    ReadMetadata(request, file);
                    file.Modified = DateTime.UtcNow;
                    Save();
                    request.ReplyXml(ResponseXml(new[] { file }));
                    return;
                case "DELETE":
                    File.Delete(PhysicalPath(file));
                    _items.Remove(file.Id);
                    Save();
                    request.ReplyXml(ResponseXml(new Item[0]));
                    return;
                default:
                    throw new HttpError(HttpStatusCode.MethodNotAllowed, request.Method);
            }
        }

        private static void AddFileHeaders(Request request, Item file)
        {
            var r = request.Response;
            r.ContentType = MimeMapping.GetMimeMapping(file.Name);
            r.AddHeader("x-ads-name", file.Name);
            r.AddHeader("x-ads-id", file.Id);
            r.AddHeader("x-ads-parentid", file.ParentId);
            r.AddHeader("x-ads-ownerid", file.Owner);
            r.AddHeader("x-ads-modifiedtime", XmlConvert.ToString(file.Modified, XmlDateTimeSerializationMode.Utc));
            foreach (var a in file.Attributes)
            {
                r.AddHeader(a.Key, a.Value);
            }
        }

        /// <summary>GET or HEAD /shared/{hash}: a file by its hash, without signature, with Range.</summary>
        public void HandleShared(Request request)
        {
            if (request.Method != "GET" && request.Method != "HEAD")
            {
                throw new HttpError(HttpStatusCode.MethodNotAllowed, request.Method);
            }
            string hash = request.Segments.Length > 1 ? request.Segments[1] : null;
            byte[] data;
            Item file;
            lock (_lock)
            {
                file = _items.Values.FirstOrDefault(i => !i.IsFolder && i.Hash == hash)
                    ?? throw new HttpError(HttpStatusCode.NotFound, "No file has hash " + hash);
                data = File.ReadAllBytes(PhysicalPath(file));
            }
            AddFileHeaders(request, file);
            request.ReplyBytes(data, request.RangeStart());
        }

        /// <summary>The link other services hand out for a stored file.</summary>
        public string SharedUrl(string hash)
        {
            return _server.BaseUrl + "/shared/" + hash;
        }

        /// <summary>The content of the file with the given hash, or null.</summary>
        public byte[] ReadShared(string hash)
        {
            lock (_lock)
            {
                var file = _items.Values.FirstOrDefault(i => !i.IsFolder && i.Hash == hash);
                return file == null ? null : File.ReadAllBytes(PhysicalPath(file));
            }
        }

        #endregion

        #region XML (the shapes of ConsumerHelpers.Storage.Response.XML)

        private XElement ResponseXml(IEnumerable<Item> items, int? itemsPerPage = null, long? startIndex = null, long? totalResults = null)
        {
            var list = items.ToList();
            return new XElement(Ns + "Response",
                itemsPerPage == null ? null : new XElement(Ns + "itemsPerPage", itemsPerPage),
                startIndex == null ? null : new XElement(Ns + "startIndex", startIndex),
                totalResults == null ? null : new XElement(Ns + "totalResults", totalResults),
                new XElement(Ns + "Files", list.Where(i => !i.IsFolder).Select(i => ItemXml(i, "File"))),
                new XElement(Ns + "Folders", list.Where(i => i.IsFolder).Select(i => ItemXml(i, "Folder"))));
        }

        private XElement ItemXml(Item item, string element)
        {
            var x = new XElement(Ns + element,
                new XElement(Ns + "Attributes", item.Attributes.Select(a =>
                    new XElement(Ns + "Attribute", new XElement(Ns + "name", a.Key), new XElement(Ns + "value", a.Value)))),
                new XElement(Ns + "name", item.Name),
                new XElement(Ns + "id", item.Id),
                item.ParentId == null ? null : new XElement(Ns + "parentId", item.ParentId),
                new XElement(Ns + "ownerId", item.Owner),
                new XElement(Ns + "created", XmlConvert.ToString(item.Created, XmlDateTimeSerializationMode.Utc)),
                new XElement(Ns + "modified", XmlConvert.ToString(item.Modified, XmlDateTimeSerializationMode.Utc)),
                item.Hash == null ? null : new XElement(Ns + "hash", item.Hash),
                item.Public ? new XElement(Ns + "acl", "public get") : null,
                item.IsFolder ? null : new XElement(Ns + "fileExtension", Path.GetExtension(item.Name).TrimStart('.')),
                new XElement(Ns + "folderPath", FolderPath(item)));
            if (!item.IsFolder)
            {
                x.Add(new XElement(Ns + "fileSize", new FileInfo(PhysicalPath(item)).Length),
                    new XElement(Ns + "mimeType", MimeMapping.GetMimeMapping(item.Name)));
            }
            return x;
        }

        private string FolderPath(Item item)
        {
            string path = RelativePath(item);
            return item.IsFolder ? path.TrimEnd('/') + "/" : path.Substring(0, path.LastIndexOf('/') + 1);
        }

        #endregion
    }
}
