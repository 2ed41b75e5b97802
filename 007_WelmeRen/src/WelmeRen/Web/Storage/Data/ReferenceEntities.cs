/*
 * Plain data holders for a set of assets. Each asset has a locator and links, and each link
 * carries from/to URNs, a type and path metadata.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelmeRen.Web.Storage.Data
{
    public class ReferenceRootObject
    {
        public List<ReferenceAsset> assets { get; set; }
    }

    public class ReferenceAsset
    {
        public string locator { get; set; }
        public List<ReferenceLink> links { get; set; }
    }

    public class ReferenceLink
    {
        public string from { get; set; }
        public string to { get; set; }
        public string type { get; set; }
        public ReferenceMetadata metadata { get; set; }

        public string fromId
        {
            get { return extractFromUrn(from); }
        }

        public string toId
        {
            get { return extractFromUrn(to); }
        }

        /// <summary>
        /// Returns the text after the last colon, so "urn:a:b:123" gives "123". A value with no
        /// colon comes back whole, and null or empty gives null.
        /// </summary>
        private static string extractFromUrn(string urn)
        {
            return string.IsNullOrEmpty(urn)
                ? null
                : urn.Split(':').ToList().Last();
        }
    }

    public class ReferenceMetadata
    {
        public string childPath { get; set; }
        public string parentPath { get; set; }
        public string refId { get; set; }
    }
}
