// Stands in for the factory API v3 server that WelmeRen.Server.Storage (FactoryServerRequests, FactoryWebClient) calls:
// assets (search, get, create, update, delete, upload of their files, representation files, comments), search
// suggestions, system categories, connector classes and collections, kept under <data folder>/factory and answered
// in the XML of the WelmeRen.Server.CoreData classes:
//   assets/{id}/asset.xml                    AssetBasicInfo (or AssetFullInfo once the asset is published)
//   assets/{id}/comments.xml                 AssetComment[]
//   assets/{id}/{format}/[{unit}/]{file}     the files of a representation (unit: Metric or Imperial); the files
//                                            uploaded for an asset's recipe are its Family representation
//   categories/{name}/{name}/...             the system category tree, one folder a category
//   connectorclasses/{owner}.{name}.xml      ConnectorClass
//   connectorclasses/{owner}.{name}/{file}   the file uploaded for a user's connector class
//   collections/{id}.xml                     CollectionFullInfo
// Every file below that folder is served at /API/factory/v3/files/{relative path}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using WelmeRen.Core.Misc;
using WelmeRen.Server.CoreData;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Utils;

namespace ContentServer
{
    public class FactoryApiService
    {
        public const string BasePath = "/API/factory/v3/";
        private const int MaxResults = 100;

        private readonly object _lock = new object();
        private readonly string _root;
        // The upload URLs handed out, each by its key: the relative path its file is written to.
        private readonly Dictionary<string, string> _uploads = new Dictionary<string, string>();

        internal FactoryApiService(Server server)
        {
            _root = Path.Combine(server.DataFolder, "factory");
            Directory.CreateDirectory(_root);
        }

        /// <summary>The folder the factory data is kept in.</summary>
        public string DataFolder
        {
            get { return _root; }
        }

        /// <summary>The user id of each access token: the owner of what a signed request creates, and "@me".</summary>
        public IDictionary<string, string> TokenUsers { get; } = new Dictionary<string, string>();

        /// <summary>/API/factory/v3/{assets|assetcomments|autosuggestions|systemcategories|connectorclasses|collections|files|uploads}/...</summary>
        internal void Handle(Request request, bool signed)
        {
            string[] s = request.Segments;
            string part = s.Length > 3 ? s[3] : null;
            string id = s.Length > 4 ? s[4] : null;
            // An upload URL carries its own key, as a handed-out upload URL does.
            if (request.Method != "GET" && request.Method != "HEAD" && part != "uploads" && !signed)
            {
                throw new HttpError(HttpStatusCode.Unauthorized, "The request is not signed");
            }
            lock (_lock)
            {
                switch (request.Method + " " + part)
                {
                    case "GET assets":
                        if (id == null) Reply(request, new ResultList<AssetBasicInfo> { ResultData = SearchAssets(request) });
                        else if (s.Length == 7 && s[5] == "Representations") Reply(request, Representation(request, id, s[6]));
                        else if (s.Length == 5) Reply(request, As<AssetFullInfo>(AssetXml(request, id)));
                        else throw NotFound(request);
                        return;
                    case "POST assets":
                        if (s.Length == 7 && s[5] == "storage" && s[6] == "uploadurls") Reply(request, UploadUrls(request, "assets/" + id + "/" + RepresentationFormat.Family));
                        else if (id == null) Reply(request, SaveAsset(request, null));
                        else throw NotFound(request);
                        return;
                    case "PUT assets":
                        Reply(request, SaveAsset(request, id));
                        return;
                    case "DELETE assets":
                        DeleteAsset(request, id, s.Length == 6 && s[5] == "storage");
                        return;
                    case "PUT uploads":
                        Reply(request, Upload(request, id));
                        return;
                    case "GET assetcomments":
                        LoadAsset(request, id);
                        string comments = Path.Combine(_root, "assets", id, "comments.xml");
                        Reply(request, File.Exists(comments) ? SerializableUtil.Load<AssetComment[]>(comments) : new AssetComment[0]);
                        return;
                    case "GET autosuggestions":
                        Reply(request, Suggestions(request.QueryValue("key") ?? string.Empty));
                        return;
                    case "GET systemcategories":
                        string categories = Path.Combine(_root, "categories");
                        Reply(request, new ResultList<CategoryInfo> { ResultData = Directory.Exists(categories) ? Categories(categories, string.Empty) : new List<CategoryInfo>() });
                        return;
                    case "GET connectorclasses":
                        Reply(request, FindConnectorClasses(request).ToArray());
                        return;
                    case "POST connectorclasses" when s.Length == 7 && s[5] == "storage" && s[6] == "uploadurls":
                        Reply(request, UploadUrls(request, "connectorclasses/" + id));
                        return;
                    case "POST connectorclasses":
                    case "PUT connectorclasses":
                        Reply(request, SaveConnectorClass(request, id));
                        return;
                    case "GET collections":
                        if (id == null) Reply(request, new ResultList<CollectionBasicInfo> { ResultData = FindCollections(Owner(request, request.QueryValue("ownerid"))).Select(Basic).ToList() });
                        else Reply(request, LoadCollection(request, id));
                        return;
                    case "POST collections":
                    case "PUT collections":
                    case "DELETE collections":
                        ChangeCollection(request, id);
                        return;
                    case "GET files":
                    case "HEAD files":
                        string file = FilePath(string.Join("/", s.Skip(4)));
                        if (!File.Exists(file)) throw NotFound(request);
                        request.ReplyBytes(File.ReadAllBytes(file), request.RangeStart());
                        return;
                    default:
                        throw NotFound(request);
                }
            }
        }

        #region Assets

        private List<AssetBasicInfo> SearchAssets(Request request)
        {
            string owner = Owner(request, request.QueryValue("ownerid"));
            var ids = Values(request.QueryValue("id"));
            var versions = Values(request.QueryValue("productversion"));
            var words = (request.QueryValue("q") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int start = int.TryParse(request.QueryValue("start"), out var st) ? st : 0;
            int max = int.TryParse(request.QueryValue("maxresults"), out var m) && m > 0 ? Math.Min(m, MaxResults) : MaxResults;
            return AllAssets(request)
                .Where(a => owner == null || string.Equals(a.OwnerID, owner, StringComparison.OrdinalIgnoreCase))
                .Where(a => ids.Count == 0 || ids.Contains(a.ID, StringComparer.OrdinalIgnoreCase))
                // An asset that names no product version holds for all.
                .Where(a => versions.Count == 0 || a.ProductVersions == null || a.ProductVersions.Count == 0 || a.ProductVersions.Intersect(versions).Any())
                .Where(a => words.All(w => (a.Name ?? string.Empty).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ThenBy(a => a.ID, StringComparer.Ordinal)
                .Skip(start).Take(max).ToList();
        }

        private IEnumerable<AssetBasicInfo> AllAssets(Request request)
        {
            string assets = Path.Combine(_root, "assets");
            if (!Directory.Exists(assets))
            {
                return Enumerable.Empty<AssetBasicInfo>();
            }
            return Directory.GetDirectories(assets).Where(d => File.Exists(Path.Combine(d, "asset.xml")))
                .Select(d => LoadAsset(request, Path.GetFileName(d)));
        }

        /// <summary>The stored asset, its AbsolutePath the URL its representations are below.</summary>
        private AssetBasicInfo LoadAsset(Request request, string id)
        {
            return As<AssetBasicInfo>(AssetXml(request, id));
        }

        private XElement AssetXml(Request request, string id)
        {
            string file = AssetFile(id);
            if (!File.Exists(file))
            {
                throw new HttpError(HttpStatusCode.NotFound, "No asset " + id);
            }
            var xml = XElement.Load(file);
            xml.SetElementValue("ID", id);
            xml.SetElementValue("AbsolutePath", BaseUrl(request) + BasePath + "assets/" + id);
            return xml;
        }

        private string AssetFile(string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new HttpError(HttpStatusCode.NotFound, "No asset " + id);
            }
            return Path.Combine(_root, "assets", id, "asset.xml");
        }

        /// <summary>
        /// The asset classes extend one another: their XML differs in the root name, and a reader skips the
        /// members its class lacks.
        /// </summary>
        private static T As<T>(XElement xml)
        {
            xml.Name = typeof(T).Name;
            return SerializableUtil.Load<T>(xml.CreateReader());
        }

        /// <summary>
        /// POST assets/ creates the asset the AssetCreateInfo names, PUT assets/{id} replaces it; the signed-in
        /// user owns it, "x-ads-acl-allow: public get" makes it public, its representations are the folders it has.
        /// </summary>
        private AssetFullInfo SaveAsset(Request request, string id)
        {
            byte[] body = request.ReadBody() ?? throw new HttpError(HttpStatusCode.BadRequest, "AssetCreateInfo missing");
            var asset = As<AssetFullInfo>(XElement.Parse(Encoding.UTF8.GetString(body).TrimStart('\uFEFF')));
            asset.ID = id ?? asset.ID;
            string file = AssetFile(asset.ID);
            asset.OwnerID = User(request);
            asset.ExtraInfo = new AssetExtraInfo { IsPublic = request.Headers["x-ads-acl-allow"] == "public get" };
            asset.UpdatedUTC = DateTime.UtcNow;
            asset.RepresentationFormats = Enum.GetValues(typeof(RepresentationFormat)).Cast<RepresentationFormat>()
                .Where(f => Directory.Exists(Path.Combine(_root, "assets", asset.ID, f.ToString()))).ToList();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            SerializableUtil.Save(asset, file);
            asset.AbsolutePath = BaseUrl(request) + BasePath + "assets/" + asset.ID;
            return asset;
        }

        /// <summary>DELETE assets/{id} deletes the asset, DELETE assets/{id}/storage/ its files.</summary>
        private void DeleteAsset(Request request, string id, bool files)
        {
            string file = AssetFile(id);
            string folder = Path.GetDirectoryName(file);
            if (!files)
            {
                File.Delete(File.Exists(file) ? file : throw NotFound(request));
            }
            else if (Directory.Exists(folder))
            {
                foreach (string representation in Directory.GetDirectories(folder))
                {
                    Directory.Delete(representation, true);
                }
            }
            if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
            {
                Directory.Delete(folder);
            }
            request.Reply(HttpStatusCode.OK);
        }

        /// <summary>
        /// An upload URL for each file: a PUT there stores it in the folder (relative to the data folder): an asset's
        /// Family representation, or connectorclasses/{owner}.{name} for a connector class's file.
        /// </summary>
        private FactoryFileUploadUrlInfo UploadUrls(Request request, string folder)
        {
            var files = Body<FactoryFileUploadUrlsRequestInfo>(request)?.FactoryFileInfos ?? new List<FactoryFileInfo>();
            return new FactoryFileUploadUrlInfo
            {
                UploadUrlInfos = files.Select(f =>
                {
                    string key = Guid.NewGuid().ToString("N");
                    _uploads[key] = folder + "/" + Path.GetFileName(f.FileName);
                    return new FileUploadUrlInfo { FileName = f.FileName, AbsoluteUrl = BaseUrl(request) + BasePath + "uploads/" + key, HttpMethod = "PUT" };
                }).ToList()
            };
        }

        /// <summary>PUT uploads/{key}: the file's bytes, answered with the stored piece.</summary>
        private AssetRepresentationContentPiece Upload(Request request, string key)
        {
            if (key == null || !_uploads.TryGetValue(key, out string relative))
            {
                throw NotFound(request);
            }
            _uploads.Remove(key);
            var file = new FileInfo(FilePath(relative));
            Directory.CreateDirectory(file.DirectoryName);
            File.WriteAllBytes(file.FullName, request.ReadBody() ?? new byte[0]);
            file.Refresh();
            return new AssetRepresentationContentPiece { Name = file.Name, AbsolutePath = BaseUrl(request) + BasePath + "files/" + relative, Size = file.Length, CRC = CrcUtil.CalcCrc(file) };
        }

        /// <summary>The files of assets/{id}/{format}[/{unit}] (none when the asset has no such representation).</summary>
        private RepresentationData Representation(Request request, string id, string format)
        {
            var asset = LoadAsset(request, id);
            if (!Enum.TryParse(format, out RepresentationFormat parsed) || parsed.ToString() != format)
            {
                throw new HttpError(HttpStatusCode.NotFound, "No representation " + format);
            }
            string relative = "assets/" + id + "/" + format;
            string unit = request.QueryValue("unit");
            if (unit == "Metric" || unit == "Imperial")
            {
                relative += "/" + unit;
            }
            var folder = new DirectoryInfo(FilePath(relative));
            var files = folder.Exists ? folder.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).ToList() : new List<FileInfo>();
            return new RepresentationData
            {
                Contents = files.Select(f => new AssetRepresentationContentPiece
                {
                    Name = f.Name,
                    AbsolutePath = BaseUrl(request) + BasePath + "files/" + relative + "/" + f.Name,
                    Size = f.Length,
                    CRC = CrcUtil.CalcCrc(f)
                }).ToList(),
                CreatedUTC = asset.CreatedUTC,
                UpdatedUTC = files.Count > 0 ? files.Max(f => f.LastWriteTimeUtc) : asset.UpdatedUTC
            };
        }

        /// <summary>The words of asset names that begin with the prefix.</summary>
        private string[] Suggestions(string prefix)
        {
            return AllAssets(null).SelectMany(a => (a.Name ?? string.Empty).Split(' '))
                .Where(w => w.Length > 0 && w.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(w => w, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private static List<CategoryInfo> Categories(string folder, string path)
        {
            return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(d => new CategoryInfo
            {
                Name = Path.GetFileName(d),
                DisplayName = Path.GetFileName(d),
                Path = path + "/" + Path.GetFileName(d),
                Children = Categories(d, path + "/" + Path.GetFileName(d))
            }).ToList();
        }

        #endregion

        #region Connector classes

        /// <summary>?id={owner}.{name} gives that class (or none), ?ownerid=X every class of X.</summary>
        private IEnumerable<ConnectorClass> FindConnectorClasses(Request request)
        {
            string folder = Path.Combine(_root, "connectorclasses");
            string id = request.QueryValue("id");
            string owner = Owner(request, request.QueryValue("ownerid"));
            if (!Directory.Exists(folder) || (id == null && owner == null))
            {
                return Enumerable.Empty<ConnectorClass>();
            }
            return Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal)
                .Where(f => id != null ? Path.GetFileNameWithoutExtension(f) == id : Path.GetFileName(f).StartsWith(owner + ".", StringComparison.Ordinal))
                .Select(SerializableUtil.Load<ConnectorClass>);
        }

        /// <summary>POST creates the signed-in user's class named after the file; PUT .../{owner}.{name}/ replaces that class.</summary>
        private ConnectorClass SaveConnectorClass(Request request, string id)
        {
            var connectorClass = Body<ConnectorClass>(request);
            if (string.IsNullOrEmpty(connectorClass?.Name))
            {
                throw new HttpError(HttpStatusCode.BadRequest, "ConnectorClass missing");
            }
            string name = id ?? User(request) + "." + Path.GetFileNameWithoutExtension(connectorClass.Name);
            string file = Path.Combine(_root, "connectorclasses", name + ".xml");
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || File.Exists(file) != (id != null))
            {
                throw new HttpError(id == null ? HttpStatusCode.Conflict : HttpStatusCode.NotFound, "Connector class " + Path.GetFileName(file));
            }
            connectorClass.UpdatedUTC = DateTime.UtcNow;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            SerializableUtil.Save(connectorClass, file);
            return connectorClass;
        }

        #endregion

        #region Collections

        private IEnumerable<CollectionFullInfo> FindCollections(string owner)
        {
            string folder = Path.Combine(_root, "collections");
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<CollectionFullInfo>();
            }
            return Directory.GetFiles(folder, "*.xml").Select(SerializableUtil.Load<CollectionFullInfo>)
                .Where(c => owner == null || string.Equals(c.OwnerID, owner, StringComparison.OrdinalIgnoreCase))
                .OrderBy(c => c.CreatedUTC);
        }

        private CollectionFullInfo LoadCollection(Request request, string id)
        {
            string file = CollectionFile(id);
            if (!File.Exists(file))
            {
                throw NotFound(request);
            }
            return SerializableUtil.Load<CollectionFullInfo>(file);
        }

        private string CollectionFile(string id)
        {
            return Path.Combine(_root, "collections", (id ?? string.Empty).Replace("/", string.Empty).Replace("\\", string.Empty).Replace(".", string.Empty) + ".xml");
        }

        /// <summary>POST creates, PUT {id} renames, DELETE {id} deletes, POST {id}/assets/{asset id} adds an asset.</summary>
        private void ChangeCollection(Request request, string id)
        {
            var now = DateTime.UtcNow;
            if (request.Method == "POST" && id == null)
            {
                var posted = Body<CollectionBasicInfo>(request) ?? throw new HttpError(HttpStatusCode.BadRequest, "CollectionBasicInfo missing");
                var created = new CollectionFullInfo { ID = Guid.NewGuid().ToString("N"), Name = posted.Name, OwnerID = posted.OwnerID ?? User(request), CreatedUTC = now, UpdatedUTC = now, AssetIDs = new List<string>() };
                Save(created);
                Reply(request, Basic(created));
                return;
            }
            var collection = LoadCollection(request, id);
            if (request.Method == "DELETE")
            {
                File.Delete(CollectionFile(id));
                request.Reply(HttpStatusCode.OK);
                return;
            }
            if (request.Method == "PUT")
            {
                collection.Name = (Body<CollectionBasicInfo>(request) ?? throw new HttpError(HttpStatusCode.BadRequest, "CollectionBasicInfo missing")).Name;
                collection.UpdatedUTC = now;
                Save(collection);
                Reply(request, Basic(collection));
                return;
            }
            string[] s = request.Segments;
            if (s.Length != 7 || s[5] != "assets")
            {
                throw NotFound(request);
            }
            string assetId = LoadAsset(request, s[6]).ID;
            collection.AssetIDs = collection.AssetIDs ?? new List<string>();
            if (!collection.AssetIDs.Contains(assetId))
            {
                collection.AssetIDs.Add(assetId);
            }
            collection.UpdatedUTC = now;
            Save(collection);
            Reply(request, collection);
        }

        private void Save(CollectionFullInfo collection)
        {
            Directory.CreateDirectory(Path.Combine(_root, "collections"));
            SerializableUtil.Save(collection, CollectionFile(collection.ID));
        }

        /// <summary>Lists and writes answer plain CollectionBasicInfo objects.</summary>
        private static CollectionBasicInfo Basic(CollectionFullInfo c)
        {
            return new CollectionBasicInfo { ID = c.ID, Name = c.Name, OwnerID = c.OwnerID, CreatedUTC = c.CreatedUTC, UpdatedUTC = c.UpdatedUTC };
        }

        #endregion

        #region Requests and answers

        /// <summary>A file below the data folder, from its relative path with / separators.</summary>
        private string FilePath(string relative)
        {
            string full = Path.GetFullPath(Path.Combine(_root, relative.Replace('/', Path.DirectorySeparatorChar)));
            if (!full.StartsWith(Path.GetFullPath(_root) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new HttpError(HttpStatusCode.NotFound, "No file " + relative);
            }
            return full;
        }

        /// <summary>"@me" stands for the user of the request's access token.</summary>
        private string Owner(Request request, string owner)
        {
            return owner == "@me" ? User(request) : (string.IsNullOrEmpty(owner) ? null : owner);
        }

        /// <summary>The user whose access token signed the request.</summary>
        private string User(Request request)
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            int at = header.IndexOf("oauth_token=\"", StringComparison.Ordinal);
            string token = at < 0 ? null : Uri.UnescapeDataString(header.Substring(at + 13).Split('"')[0]);
            lock (TokenUsers)
            {
                if (token == null || !TokenUsers.TryGetValue(token, out var user))
                {
                    throw new HttpError(HttpStatusCode.Unauthorized, "No signed-in user");
                }
                return user;
            }
        }

        private static List<string> Values(string list)
        {
            return (list ?? string.Empty).Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }

        private static string BaseUrl(Request request)
        {
            return "http://" + request?.Headers["Host"];
        }

        private static HttpError NotFound(Request request)
        {
            return new HttpError(HttpStatusCode.NotFound, "No such request: " + request.Method + " " + request.Path);
        }

        /// <summary>The client sends UTF-8 bytes of XML that declares utf-16, so it is read as a string.</summary>
        private static T Body<T>(Request request)
        {
            byte[] body = request.ReadBody();
            return body == null ? default(T) : SerializableUtil.DeserializeFromString<T>(Encoding.UTF8.GetString(body).TrimStart('\uFEFF'));
        }

        private static void Reply<T>(Request request, T answer)
        {
            string xml = SerializableUtil.SerializeToString(answer, SerializableUtil.XmlSettings.Readable, Encoding.UTF8);
            request.Response.ContentType = "application/xml";
            request.ReplyBytes(new UTF8Encoding(false).GetBytes(xml), 0);
        }

        #endregion
    }
}
