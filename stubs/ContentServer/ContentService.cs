// Stands in for the content service: search, get, post, put and delete content, links, images, assets,
// comments and search suggestions, kept as content objects in <data folder>/content.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ContentServer
{
    internal class ContentService
    {
        private static readonly XNamespace Ns = "http://ns.autodesk.com/caas/v1";

        private readonly object _lock = new object();
        private readonly string _file;
        private readonly List<XElement> _objects;

        public ContentService(Server server)
        {
            _file = Path.Combine(server.DataFolder, "content.xml");
            _objects = File.Exists(_file) ? XElement.Load(_file).Elements(Ns + "CaaSObject").ToList() : new List<XElement>();
        }

        private void Save()
        {
            new XElement(Ns + "CaaSObjects", _objects).Save(_file);
        }

        /// <summary>
        /// .../content[/search|/comments|/{link type}]?... and /search/suggestions?...
        /// </summary>
        public void Handle(Request request)
        {
            string[] s = request.Segments;
            int c = Array.IndexOf(s, "content");
            string sub = c >= 0 && c + 1 < s.Length ? s[c + 1] : null;
            lock (_lock)
            {
                if (c < 0)
                {
                    request.ReplyXml(Suggestions(request.QueryValue("queryString") ?? string.Empty));
                }
                else if (sub == "search" && request.Method == "GET")
                {
                    request.ReplyXml(Search(request));
                }
                else if (sub == null)
                {
                    HandleContent(request);
                }
                else if (sub == "comments" && request.Method == "POST")
                {
                    request.ReplyXml(ResponseXml(PostComment(request)));
                }
                else if (request.Method == "PUT")
                {
                    request.ReplyXml(ResponseXml(PutPart(request, sub)));
                }
                else
                {
                    throw new HttpError(HttpStatusCode.NotFound, "No such content request: " + request.Method + " " + request.Path);
                }
            }
        }

        private void HandleContent(Request request)
        {
            switch (request.Method)
            {
                case "GET":
                    request.ReplyXml(ResponseXml(Find(request.QueryValue("id"))));
                    return;
                case "POST":
                    var posted = Body(request).Element(Ns + "CaaSObject") ?? throw new HttpError(HttpStatusCode.BadRequest, "CaaSObject missing");
                    request.ReplyXml(ResponseXml(Add(posted)));
                    return;
                case "PUT":
                    var target = Find(request.QueryValue("id"));
                    var body = Body(request);
                    var partial = body.Element(Ns + "CaaSObject") ?? body.Element(Ns + "Comment") ?? throw new HttpError(HttpStatusCode.BadRequest, "CaaSObject missing");
                    foreach (var element in partial.Elements().Where(e => e.Name.LocalName != "id"))
                    {
                        Set(target, element);
                    }
                    Touch(target);
                    request.ReplyXml(ResponseXml(target));
                    return;
                case "DELETE":
                    var obj = Find(request.QueryValue("id"));
                    _objects.RemoveAll(o => o == obj || IsCommentOf(o, obj));
                    Save();
                    request.ReplyXml(ResponseXml());
                    return;
                default:
                    throw new HttpError(HttpStatusCode.MethodNotAllowed, request.Method);
            }
        }

        private static XElement Body(Request request)
        {
            return request.ReadXml() ?? throw new HttpError(HttpStatusCode.BadRequest, "Request body missing");
        }

        /// <summary>Keeps a new object (a new id and caas identity where it has none), created and updated now.</summary>
        private XElement Add(XElement posted)
        {
            var obj = new XElement(Ns + "CaaSObject", posted.Attributes().Where(a => a.IsNamespaceDeclaration), posted.Elements());
            if (string.IsNullOrEmpty(Text(obj, "id")))
            {
                Set(obj, new XElement(Ns + "id", Guid.NewGuid().ToString("N")));
            }
            if (string.IsNullOrEmpty(Text(obj, "caasIdentity")))
            {
                Set(obj, new XElement(Ns + "caasIdentity", Text(obj, "id")));
            }
            Set(obj, new XElement(Ns + "dateCreated", DateTime.UtcNow));
            _objects.Add(obj);
            Touch(obj);
            return obj;
        }

        private void Touch(XElement obj)
        {
            Set(obj, new XElement(Ns + "dateUpdated", DateTime.UtcNow));
            Save();
        }

        /// <summary>Replaces the object's elements of that name by the given one.</summary>
        private static void Set(XElement obj, XElement element)
        {
            var existing = obj.Elements(element.Name).ToList();
            if (existing.Count > 0)
            {
                existing[0].ReplaceWith(new XElement(element));
                existing.Skip(1).Remove();
            }
            else
            {
                obj.Add(new XElement(element));
            }
        }

        /// <summary>An id is the object's id or caas identity, or "namespace:id[:language]".</summary>
        private XElement Find(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                var parts = id.Split(':');
                foreach (var obj in _objects)
                {
                    string objId = Text(obj, "id");
                    if (objId == id || Text(obj, "caasIdentity") == id || (objId != null && parts.Length > 1 && parts.Contains(objId)))
                    {
                        return obj;
                    }
                }
            }
            throw new HttpError(HttpStatusCode.NotFound, "No content " + id);
        }

        /// <summary>A comment becomes an object of its own (caas:comment) whose parent is the commented one.</summary>
        private XElement PostComment(Request request)
        {
            var parent = Find(request.QueryValue("id"));
            var comment = Body(request).Element(Ns + "Comment") ?? throw new HttpError(HttpStatusCode.BadRequest, "Comment missing");
            var obj = Add(comment);
            Set(obj, new XElement(Ns + "contentType", "caas:comment"));
            if (Values(obj, "parentIds").Count == 0)
            {
                Set(obj, new XElement(Ns + "parentIds", new XElement(Ns + "parentId", Text(parent, "caasIdentity"))));
            }
            Save();
            return obj;
        }

        /// <summary>
        /// PUT .../content/{images|assets}?id=X adds the Image or Asset to X; any other part (payloads,
        /// comments... links) makes X a parent of each referring document of the content set.
        /// </summary>
        private XElement PutPart(Request request, string part)
        {
            var target = Find(request.QueryValue("id"));
            var body = Body(request);
            if (part == "images" || part == "assets")
            {
                string list = part == "images" ? "CaaSImages" : "CaaSAssets";
                string item = part == "images" ? "CaaSImage" : "CaaSAsset";
                var source = body.Element(Ns + (part == "images" ? "Image" : "Asset")) ?? throw new HttpError(HttpStatusCode.BadRequest, "Image or Asset missing");
                var holder = target.Element(Ns + list);
                if (holder == null)
                {
                    target.Add(holder = new XElement(Ns + list));
                }
                holder.Add(new XElement(Ns + item, source.Elements()));
            }
            else
            {
                string targetId = Text(target, "caasIdentity");
                foreach (var doc in body.Descendants(Ns + "referringDoc"))
                {
                    var linked = Find(Text(doc, "caasIdentity"));
                    if (!Values(linked, "parentIds").Contains(targetId))
                    {
                        var parents = linked.Element(Ns + "parentIds");
                        if (parents == null)
                        {
                            linked.Add(parents = new XElement(Ns + "parentIds"));
                        }
                        parents.Add(new XElement(Ns + "parentId", targetId));
                    }
                }
            }
            Touch(target);
            return target;
        }

        #region Search

        private XElement Search(Request request)
        {
            var matches = _objects.Where(o => Matches(o, request)).ToList();
            int start = int.TryParse(request.QueryValue("start"), out var st) ? st : 0;
            int max = int.TryParse(request.QueryValue("maxResults"), out var m) && m > 0 ? m : 100;
            var page = matches.Skip(start).Take(max).ToList();
            return new XElement(Ns + "SearchResponse",
                new XAttribute("itemsPerPage", page.Count),
                new XAttribute("startIndex", start),
                new XAttribute("totalResults", matches.Count),
                new XElement(Ns + "CaaSObjects", page.Select(WithComments)),
                new XElement(Ns + "Facets"),
                new XElement(Ns + "Errors"));
        }

        /// <summary>Every given search term must hold; an empty term holds for all.</summary>
        private bool Matches(XElement obj, Request request)
        {
            foreach (var term in request.Query.Where(t => !string.IsNullOrEmpty(t.Value)))
            {
                var wanted = term.Value.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
                bool ok;
                switch (term.Key)
                {
                    case "content-type": ok = wanted.Contains(Text(obj, "contentType")); break;
                    case "content-sub-type": ok = AnyOf(Values(obj, "contentSubTypes"), wanted); break;
                    case "availability": ok = AnyOf(Values(obj, "availabilities"), wanted); break;
                    case "category": ok = Values(obj, "categories").Any(v => wanted.Any(w => v == w || v.StartsWith(w.TrimEnd('/') + "/"))); break;
                    case "collection": ok = AnyOf(Values(obj, "collections"), wanted); break;
                    case "parentid": ok = AnyOf(Values(obj, "parentIds"), wanted); break;
                    case "id": ok = wanted.Contains(Text(obj, "id")) || wanted.Contains(Text(obj, "caasIdentity")); break;
                    case "owner": ok = wanted.Contains(Text(obj, "owner")); break;
                    case "serviceid": ok = AnyOf(Values(obj, "serviceIds"), wanted); break;
                    // These hold for objects that name none.
                    case "ln": ok = NoneOrAnyOf(Values(obj, "languages"), wanted); break;
                    case "visibility": ok = NoneOrAnyOf(Values(obj, "visibilities"), wanted); break;
                    case "productversion": ok = NoneOrAnyOf(Values(obj, "productVersions"), wanted); break;
                    case "q": ok = QueryMatches(obj, term.Value); break;
                    default: ok = true; break;
                }
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool AnyOf(IEnumerable<string> values, List<string> wanted)
        {
            return values.Any(v => wanted.Contains(v, StringComparer.OrdinalIgnoreCase));
        }

        private static bool NoneOrAnyOf(List<string> values, List<string> wanted)
        {
            return values.Count == 0 || AnyOf(values, wanted);
        }

        /// <summary>Each word of the query is found in the title, a tag or a metadata value.</summary>
        private static bool QueryMatches(XElement obj, string query)
        {
            var text = new List<string> { Text(obj, "title") ?? string.Empty };
            text.AddRange(Values(obj, "tags"));
            text.AddRange(obj.Elements(Ns + "TopLevelMetadatas").Descendants(Ns + "value").Select(v => v.Value));
            return query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .All(word => text.Any(t => t.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>Suggestions: title and tag words that start with the prefix.</summary>
        private XElement Suggestions(string prefix)
        {
            var words = _objects.SelectMany(o => (Text(o, "title") ?? string.Empty).Split(' ').Concat(Values(o, "tags")))
                .Where(w => w.Length > 0 && w.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(w => w, StringComparer.OrdinalIgnoreCase).ToList();
            return new XElement(Ns + "SuggestionsResponse",
                new XElement(Ns + "numSuggestions", words.Count),
                new XElement(Ns + "prefix", prefix),
                new XElement(Ns + "Suggestions", words.Select(w => new XElement(Ns + "Suggestion", w))));
        }

        #endregion

        #region XML (the shapes of WelmeRen.Web.Storage.CaaS.Response)

        /// <summary>The object with its comments as Comment elements.</summary>
        private XElement WithComments(XElement obj)
        {
            var copy = new XElement(obj);
            copy.Elements(Ns + "Comment").Remove();
            foreach (var comment in _objects.Where(o => IsCommentOf(o, obj)))
            {
                copy.Add(new XElement(Ns + "Comment", comment.Elements()));
            }
            return copy;
        }

        private static bool IsCommentOf(XElement comment, XElement obj)
        {
            var parents = Values(comment, "parentIds");
            return Text(comment, "contentType") == "caas:comment" && (parents.Contains(Text(obj, "id")) || parents.Contains(Text(obj, "caasIdentity")));
        }

        private XElement ResponseXml(params XElement[] objects)
        {
            return new XElement(Ns + "Response", new XElement(Ns + "CaaSObjects", objects.Select(WithComments)));
        }

        private static string Text(XElement obj, string name)
        {
            return obj.Element(Ns + name)?.Value;
        }

        /// <summary>The items of a list element such as categories/category.</summary>
        private static List<string> Values(XElement obj, string list)
        {
            return obj.Elements(Ns + list).Elements().Select(e => e.Value).ToList();
        }

        #endregion
    }
}
