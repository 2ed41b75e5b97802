/*
 * Builds storage v1 URLs, reads service replies and sends multipart uploads. The URL builders
 * escape each id segment. The ExtractStorageResponse overloads buffer the body with
 * ReadResponseStream and deserialize it with one shared XmlSerializer, while the JSON extractors
 * use Newtonsoft. PrepareMultiPartDataAndSend writes the form fields, then the local files, then
 * the posted files, through WriteText and WriteFilePart. It closes the request body before calling
 * GetResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Response;
using DotNetOpenAuth.Messaging;
using Newtonsoft.Json;
using WelmeRen.Web.Storage.Data;

namespace ConsumerHelpers.Utils
{
    /// <summary>
    /// URLs, bodies and replies of the storage v1 REST service.
    /// </summary>
    public static class RestClientHelper
    {
        /// <summary>
        /// Built once and shared by every XML extract call, since constructing an XmlSerializer for
        /// a type is costly.
        /// </summary>
        private static readonly XmlSerializer s_responseSerializer = new XmlSerializer(typeof(Storage.Response.XML.Response));

        /// <summary>
        /// {storageLocation}/files/v1/user/{userId}/service/{serviceId}/folder/{folderId}[/file[/{fileId}]][?format=xml|json];
        /// a file URL without an id is where new files are posted; no folder id (ResourceId.Null) is the root.
        /// </summary>
        public static string GetStoredItemUrl(string storageLocation, StoredItemType itemType, string userId, string serviceId,
                                              string folderId, string fileId = null, ResponseFormat? format = null)
        {
            // Trailing slashes on the location are trimmed, so the path never gets a double '/'.
            var url = new StringBuilder(storageLocation.TrimEnd('/'));
            url.Append("/files/v1/user/").Append(Uri.EscapeDataString(userId));
            url.Append("/service/").Append(Uri.EscapeDataString(serviceId));
            // A null or empty folder id stands for the root folder and is sent as the @root
            // segment.
            url.Append("/folder/").Append(Uri.EscapeDataString(string.IsNullOrEmpty(folderId) ? "@root" : folderId));
            // Any item type other than File stops at the folder segment.
            if (itemType == StoredItemType.File)
            {
                url.Append("/file");
                if (!string.IsNullOrEmpty(fileId))
                {
                    url.Append("/").Append(Uri.EscapeDataString(fileId));
                }
            }
            // With no format, the query string is left off entirely.
            if (format.HasValue)
            {
                url.Append("?format=").Append(GetFormatString(format.Value));
            }
            return url.ToString();
        }

        /// <summary>
        /// {referenceServiceLocation}/file/{fileId}
        /// </summary>
        public static string GetReferenceUrl(string referenceServiceLocation, string fileId)
        {
            return referenceServiceLocation.TrimEnd('/') + "/file/" + Uri.EscapeDataString(fileId);
        }

        public static string GetFormatString(ResponseFormat format)
        {
            // Every value other than Json maps to "xml".
            return format == ResponseFormat.Json ? "json" : "xml";
        }

        public static string GetContentType(string fileName)
        {
            // The type is picked from the file name's extension; the file is not read.
            return MimeMapping.GetMimeMapping(fileName);
        }

        public static byte[] ReadResponseStream(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Copies from the stream's current position to its end; disposing the stream is
                // left to the caller.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static StorageResponse ExtractStorageResponse(WebResponse response)
        {
            // The stream is disposed after parsing, even when deserializing throws.
            using (Stream stream = response.GetResponseStream())
            {
                return ExtractStorageResponse(stream);
            }
        }

        public static StorageResponse ExtractStorageResponse(IncomingWebResponse response)
        {
            // This overload disposes the whole IncomingWebResponse, so the caller must not read it
            // afterwards.
            using (response)
            {
                return ExtractStorageResponse(response.ResponseStream);
            }
        }

        /// <summary>
        /// An empty reply (e.g. to a delete) gives an empty Response.
        /// </summary>
        private static StorageResponse ExtractStorageResponse(Stream stream)
        {
            // The body is read in full first so an empty reply can be told apart from XML, since
            // deserializing zero bytes would throw.
            byte[] body = ReadResponseStream(stream);
            var response = body.Length == 0
                ? new Storage.Response.XML.Response()
                : (Storage.Response.XML.Response)s_responseSerializer.Deserialize(new MemoryStream(body));
            return new StorageResponse { Response = response };
        }

        /// <summary>
        /// The JSON form of a listing, read into the same Response shape as the XML one.
        /// </summary>
        public static object ExtractJsonResponse(IncomingWebResponse response)
        {
            using (response)
            using (var reader = new StreamReader(response.ResponseStream))
            {
                // The whole body is read as text before parsing, and both the reader and the
                // response are disposed afterwards.
                return new StorageResponse { Response = JsonConvert.DeserializeObject<Storage.Response.XML.Response>(reader.ReadToEnd()) };
            }
        }

        public static ReferenceRootObject ExtractFileReferenceResponse(WebResponse response)
        {
            // Disposing the reader also closes the response stream.
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JsonConvert.DeserializeObject<ReferenceRootObject>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Sends the local files, the posted files and the form fields as one multipart/form-data body.
        /// </summary>
        public static WebResponse PrepareMultiPartDataAndSend(HttpWebRequest request, string[] fileNames, HttpPostedFileBase[] files,
                                                              IDictionary<string, string> formFields)
        {
            // A new random boundary for each request, made of 32 hex digits.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // All parts go into the request stream, which must be closed before GetResponse sends
            // the request.
            using (Stream body = request.GetRequestStream())
            {
                if (formFields != null)
                {
                    foreach (KeyValuePair<string, string> field in formFields)
                    {
                        // Each form field is one part: the boundary line, a Content-Disposition
                        // header, a blank line, the value, then CRLF.
                        WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                    }
                }
                if (fileNames != null)
                {
                    foreach (string fileName in fileNames)
                    {
                        // Each local file is opened and closed in turn. A posted file's
                        // InputStream is read from its current position and left open.
                        using (FileStream fileStream = System.IO.File.OpenRead(fileName))
                        {
                            WriteFilePart(body, boundary, Path.GetFileName(fileName), GetContentType(fileName), fileStream);
                        }
                    }
                }
                if (files != null)
                {
                    foreach (HttpPostedFileBase file in files)
                    {
                        WriteFilePart(body, boundary, Path.GetFileName(file.FileName), file.ContentType, file.InputStream);
                    }
                }
                // The closing boundary has '--' after it and ends the body.
                WriteText(body, "--" + boundary + "--\r\n");
            }
            return request.GetResponse();
        }

        private static void WriteFilePart(Stream body, string boundary, string fileName, string contentType, Stream content)
        {
            // Every file part uses the field name "file". Its Content-Type comes from the posted
            // file or from the local file's extension.
            WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName +
                            "\"\r\nContent-Type: " + contentType + "\r\n\r\n");
            content.CopyTo(body);
            // This CRLF ends the content before the next boundary line.
            WriteText(body, "\r\n");
        }

        private static void WriteText(Stream body, string text)
        {
            // Text is written as UTF-8, so non-ASCII names and values go out as UTF-8 bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}
