/*
 * Flattens one storage entry into a single model, built either from a deserialized File or Folder
 * XML element or from the x-ads-* HTTP headers of a response. The File and Folder constructors
 * copy the shared fields and set IsFolder to match. The header constructor fills only name, id,
 * parent, owner and metadata attributes. Attributes is non-null after any of the three data-taking
 * constructors, but the empty constructor leaves it null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ConsumerHelpers.Storage.Response.XML;
using Attribute = ConsumerHelpers.Storage.Response.XML.Attribute;

namespace ConsumerHelpers.Storage.Response
{
    public class StorageItem
    {
        public StorageItem()
        {

        }

        public StorageItem(File fileElement)
        {
            IsFolder = false;
            Id = fileElement.id;
            Name = fileElement.name;
            Parent = fileElement.parentId;
            FolderPath = fileElement.folderPath;
            MimeType = fileElement.mimeType;

            // Any conversion failure leaves Size at 0 instead of stopping construction.
            try
            {
                Size = Convert.ToInt64(fileElement.fileSize);
            }
            catch (FormatException)
            {
                this.Size = 0;
            }
            catch (OverflowException)
            {
                this.Size = 0;
            }
            catch (NullReferenceException)
            {
                this.Size = 0;
            }
            
            this.Modified = fileElement.modified;
            // ToList copies the array into a new list, so adding to Attributes does not change the
            // XML object; a null array becomes an empty list.
            Attributes = fileElement.Attributes != null ? fileElement.Attributes.ToList() : new List<Attribute>();
        }

        public StorageItem(Folder folderElement)
        {
            IsFolder = true;
            Id = folderElement.id;
            Name = folderElement.name;
            Parent = folderElement.parentId;
            FolderPath = folderElement.folderPath;
            Modified = folderElement.modified;
            Attributes = folderElement.Attributes != null ? folderElement.Attributes.ToList() : new List<Attribute>();
        }

        /// <summary>
        /// Size, Modified, MimeType and IsFolder keep their defaults here: 0, DateTime.MinValue,
        /// null and false.
        /// </summary>
        public StorageItem(NameValueCollection headers)
        {
            Name = headers.Get("x-ads-name");
            Id = headers.Get("x-ads-id");
            Parent = headers.Get("x-ads-parentid");
            // ModifiedBy takes the owner id header.
            ModifiedBy = headers.Get("x-ads-ownerid");
            Attributes = new List<Attribute>();
            foreach (string s in headers.Keys)
            {
                // Case-sensitive prefix test; each attribute keeps the full header name, e.g.
                // x-ads-meta-crc, which is the name File.crc looks up.
                if (s.StartsWith("x-ads-meta-"))
                {
                    Attribute a = new Attribute() {name = s, value = headers.Get(s)};
                    Attributes.Add(a);
                }
            }
        }

        public string Name { get; set; }

        public long Size { get; set; }
        
        public DateTime Modified { get; set; }

        public string ModifiedBy { get; set; }

        public List<string> Tags { get; set; }

        public int Version { get; set; }

        public string MimeType { get; set; }

        public string Parent { get; set; }
        
        public string FolderPath { get; set; }

        public string IconUrl { get; set; }

        public string Id { get; set; }

        public bool IsFolder { get; set; }

        public List<Attribute> Attributes { get; set; }

    }
}
