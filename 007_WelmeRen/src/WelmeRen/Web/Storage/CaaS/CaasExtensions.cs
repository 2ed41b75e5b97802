using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ConsumerHelpers.Storage.Response.XML;
using File = ConsumerHelpers.Storage.Response.XML.File;

namespace WelmeRen.Web.Storage.CaaS
{
    /// <summary>
    /// Extension methods for caas content.
    /// </summary>
    public static class CaasExtensions
    {
        /// <summary>
        /// Gets a value indicating whether the CaaS request returned errors; currently always false.
        /// </summary>
        /// <param name="response">caas HTTP response.</param>
        /// <returns>Always false.</returns>
        public static bool HasErrors(this Response response)
        {
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the Search request returned errors; currently always false.
        /// </summary>
        /// <param name="searchResponse">caas search HTTP response.</param>
        /// <returns>Always false.</returns>
        public static bool HasErrors(this SearchResponse searchResponse)
        {
            return false;
        }

        /// <summary>
        /// Gets the asset by name.
        /// </summary>
        /// <param name="caasObject">caas object.</param>
        /// <param name="name">asset name e.g. GenericModel.</param>
        /// <returns>asset or default.</returns>
        public static Asset GetAssetByName(this CaaSContent caasObject, string name)
        {
            // SingleOrDefault returns null when no asset has this label, but throws when two or
            // more share it, so labels are expected to be unique within an item.
            return caasObject.CaaSAssets.SingleOrDefault(asset => asset.label == name);
        }

        /// <summary>
        /// Gets the asset by type.
        /// </summary>
        /// <param name="caasObject">caas object.</param>
        /// <param name="type">binary type.</param>
        /// <returns>asset or default.</returns>
        public static Asset GetAssetByType(this CaaSContent caasObject, CaasBinaryType type)
        {
            return GetAssetByName(caasObject, type.ToString());
        }

        /// <summary>
        /// Gets the image by name.
        /// </summary>
        /// <param name="caasObject">caas object.</param>
        /// <param name="name">image name e.g. Thumbnail.</param>
        /// <returns>image.</returns>
        public static Image GetImageByName(this CaaSContent caasObject, string name)
        {
            // Unlike the asset lookup, Single throws both when no image has the label and when
            // several do, so callers must be sure the image exists.
            return caasObject.CaaSImages.Single(image => image.label == name);
        }

        /// <summary>
        /// Gets the image by type.
        /// </summary>
        /// <param name="caasObject">caas object.</param>
        /// <param name="type">image type.</param>
        /// <returns>image.</returns>
        public static Image GetImageByType(this CaaSContent caasObject, CaasBinaryType type)
        {
            return GetImageByName(caasObject, type.ToString());
        }

        /// <summary>
        /// Gets the assets by label prefix.
        /// </summary>
        /// <param name="caasObject">CaaS object.</param>
        /// <param name="assetLabelPrefix">The asset label prefix.</param>
        /// <returns>CaaS assets with provided label prefixes.</returns>
        public static Asset[] GetAssetsByLabelPrefix(this CaaSContent caasObject, string assetLabelPrefix)
        {
            // Labels are compared ordinally ignoring case, so a prefix of "model" also matches
            // "ModelPreview"; an asset with a null label makes StartsWith throw.
            return caasObject.CaaSAssets.Where(asset => asset.label.StartsWith(assetLabelPrefix, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Gets name from CaaS object.
        /// </summary>
        /// <param name="cprObject">CaaS object.</param>
        /// <returns>CaaS object name.</returns>
        public static string GetName(this CaaSContent cprObject)
        {
            return GetTopLevelMetaDataValue(cprObject, CaasMetadataNamespace.Internal, "Name", CaasMetadataAvailabilityType.Internal);
        }

        /// <summary>
        /// Gets the URL for thumbnails from CaaS object.
        /// </summary>
        /// <param name="cprObject">CaaS object.</param>
        /// <returns>URL for thumbnails.</returns>
        public static string GetThumbnail(this CaaSContent cprObject)
        {
            // Throws when the item has no thumbnail image, because GetImageByType uses Single; the
            // returned value is the image name, not a separately built URL.
            return GetImageByType(cprObject, CaasBinaryType.Thumbnail).name;
        }

        /// <summary>
        /// Gets the category path of CaaS object.
        /// </summary>
        /// <param name="cprObject">CaaS object.</param>
        /// <returns>Category path.</returns>
        public static string GetCategoryPath(this CaaSContent cprObject)
        {
            // Returns null for an empty category list; only the first category is used when there
            // are several.
            return cprObject.categories.FirstOrDefault();
        }

        /// <summary>
        /// Gets the collection which the CaaS object belongs to.
        /// </summary>
        /// <param name="cprObject">CaaS object.</param>
        /// <returns>Collection ID.</returns>
        public static string GetCollection(this CaaSContent cprObject)
        {
            return cprObject.collections.FirstOrDefault();
        }

        /// <summary>
        /// Gets the language of CaaS object.
        /// </summary>
        /// <param name="cprObject">CaaS object.</param>
        /// <returns>Language ID.</returns>
        public static string GetLanguage(this CaaSContent cprObject)
        {
            return cprObject.languages.FirstOrDefault();
        }

        /// <summary>
        /// Gets the measure type (unit of measure) of the CaaS object.
        /// </summary>
        /// <param name="cprObject">CaaS object.</param>
        /// <returns>Measure type.</returns>
        public static CaasMeasureType GetMeasureType(this CaaSContent cprObject)
        {
            // Both a missing and an empty unit list map to None before indexing, so uoms[0] is
            // never read out of range.
            if (cprObject.uoms == null || cprObject.uoms.Length == 0)
            {
                return CaasMeasureType.None;
            }

            CaasMeasureType value;
            // Only the first unit is parsed, and the comparison is case sensitive; an unknown unit
            // string gives None rather than an exception.
            return !Enum.TryParse(cprObject.uoms[0], out value) ? CaasMeasureType.None : value;
        }

        /// <summary>
        /// Gets the top level meta-data value by name and value type.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="availability">The meta-data availability type.</param>
        /// <returns>
        /// Meta-data value or null if not found.
        /// </returns>
        public static string GetTopLevelMetaDataValueByName(this CaaSContent caasObject, string valueName, CaasMetadataAvailabilityType availability)
        {
            var values = GetTopLevelMetaDataValuesByName(caasObject, valueName, availability);
            // An empty result becomes null, so callers see null both for a missing entry and for
            // an entry whose value array is empty.
            return values.Length == 0 ? null : values[0];
        }

        private static string[] GetTopLevelMetaDataValuesByName(this CaaSContent caasObject, string valueName, CaasMetadataAvailabilityType availability)
        {
            var topLevelMetadata = caasObject.TopLevelMetadatas.FirstOrDefault(val =>
            {
                // An entry that carries no availability is treated as matching the requested
                // availability, so it is found under any availability asked for.
                var valueAvailability = availability;
                if (val.availability != null && val.availability.Length != 0)
                {
                    // Enum.Parse throws on an unknown availability string, and it runs for every
                    // entry scanned, even ones whose name would not match.
                    valueAvailability = (CaasMetadataAvailabilityType)Enum.Parse(typeof(CaasMetadataAvailabilityType), val.availability[0]);
                }

                return val.name == valueName && valueAvailability == availability;
            });

            // When nothing matches, an empty array is returned instead of null so callers can test
            // Length; a matching entry with a null value array is passed through unchanged.
            return topLevelMetadata == null
                ? new string[] { }
                : topLevelMetadata.value;
        }

        /// <summary>
        /// Gets the top level meta-data value by identifier.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <param name="id">The meta-data identifier.</param>
        /// <returns>Meta-data value or null if not found.</returns>
        public static string GetTopLevelMetaDataValueById(this CaaSContent caasObject, string id)
        {
            var values = GetTopLevelMetaDataValuesById(caasObject, id);
            return values.Length == 0 ? null : values[0];
        }

        private static string[] GetTopLevelMetaDataValuesById(this CaaSContent caasObject, string id)
        {
            // Only the first entry with this id is used; later duplicates are ignored.
            var topLevelMetadata = caasObject.TopLevelMetadatas.FirstOrDefault(val => val.id == id);

            return topLevelMetadata == null
                ? new string[] { }
                : topLevelMetadata.value;
        }

        /// <summary>
        /// Gets the top level meta-data value by namespace, name and availability.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <param name="nameSpace">Namespace of meta-data value.</param>
        /// <param name="name">Name of the meta-data value.</param>
        /// <param name="availability">The availability.</param>
        /// <returns>
        /// Meta-data value or null if not found.
        /// </returns>
        public static string GetTopLevelMetaDataValue(this CaaSContent caasObject, CaasMetadataNamespace nameSpace, string name, CaasMetadataAvailabilityType availability)
        {
            var values = GetTopLevelMetaDataValues(caasObject, nameSpace, name, availability);
            return values.Length == 0 ? null : values[0];
        }

        private static string[] GetTopLevelMetaDataValues(this CaaSContent caasObject, CaasMetadataNamespace nameSpace, string name, CaasMetadataAvailabilityType availability)
        {
            // The lookup by the composed id comes first, and the name and availability match is
            // used only when that finds no values.
            var id = CaasConstants.GetMetadataId(nameSpace, name);
            var values = GetTopLevelMetaDataValuesById(caasObject, id);
            // An id match whose value array is empty also falls through to the lookup by name.
            if (values.Length != 0)
            {
                return values;
            }

            return GetTopLevelMetaDataValuesByName(caasObject, name, availability);
        }

        /// <summary>
        /// Gets the availability type of the provided CaaS object.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <returns>CaasAvailabilityType.</returns>
        public static CaasAvailabilityType GetAvailabilityType(this CaaSContent caasObject)
        {
            CaasAvailabilityType availabilityType;
            // The parse ignores case, but an empty availability list makes availabilities[0] throw
            // before parsing; an unparsable string throws InvalidOperationException instead of
            // falling back to a default.
            if (Enum.TryParse(caasObject.availabilities[0], true, out availabilityType))
            {
                return availabilityType;
            }

            throw new InvalidOperationException("Unsupported availability string: " + caasObject.availabilities[0]);
        }

        /// <summary>
        /// Gets the family flags set on a family.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <returns>Combined <see cref="CaasMetadataFamilyFlags"/>.</returns>
        public static CaasMetadataFamilyFlags GetFamilyFlags(this CaaSContent caasObject)
        {
            var allFlags = CaasMetadataFamilyFlags.None;
            // Every value of the Flags entry is read, not just the first, so several flag names on
            // one item combine into one value.
            var flags = caasObject.GetTopLevelMetaDataValues(CaasMetadataNamespace.Internal, "Flags", CaasMetadataAvailabilityType.Internal);
            foreach (var flag in flags)
            {
                CaasMetadataFamilyFlags oneFlag;
                // Unknown flag names are skipped silently; a comma-separated string such as "A, B"
                // is parsed by Enum.TryParse as both flags.
                if (Enum.TryParse(flag, out oneFlag))
                {
                    allFlags |= oneFlag;
                }
            }

            return allFlags;
        }

        /// <summary>
        /// Gets the number of variants on the family.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <returns>Number of variants; zero if not found.</returns>
        public static int GetNumberOfVariants(this CaaSContent caasObject)
        {
            var numberOfVariants = caasObject.GetTopLevelMetaDataValue(CaasMetadataNamespace.Internal, "NumberOfVariants", CaasMetadataAvailabilityType.Internal);
            int result;
            // NumberStyles.None accepts only digits, so a sign, whitespace, a decimal point or a
            // value above int.MaxValue all give 0, and so does a missing value, since TryParse
            // fails on null.
            if (!int.TryParse(numberOfVariants, NumberStyles.None, CultureInfo.InvariantCulture, out result))
            {
                return 0;
            }

            return result;
        }

        /// <summary>
        /// Gets the class of connector.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <returns>Connector class value; null if there is no value.</returns>
        public static string GetConnectorClass(this CaaSContent caasObject)
        {
            return caasObject.GetTopLevelMetaDataValue(CaasMetadataNamespace.Internal, "ConnectorClass", CaasMetadataAvailabilityType.Internal);
        }

        /// <summary>
        /// Gets the .cic file.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <returns>The .cic file name; null if there is no value.</returns>
        public static string GetComponentFileName(this CaaSContent caasObject)
        {
            return caasObject.GetTopLevelMetaDataValue(CaasMetadataNamespace.Internal, "Component", CaasMetadataAvailabilityType.Internal);
        }

        /// <summary>
        /// Gets all the comments.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <returns>All the comments from caas that have a description.</returns>
        public static IEnumerable<Comment> GetAllComments(this CaaSContent caasObject)
        {
            if (caasObject == null || caasObject.Comment == null)
            {
                return Enumerable.Empty<Comment>();
            }

            // Comments are only those with visible text; entries with a blank description are
            // treated as ratings by GetAllRatings.
            return caasObject.Comment.Where(comment => !string.IsNullOrWhiteSpace(comment.description));
        }

        /// <summary>
        /// Gets all the ratings from caas comments.
        /// </summary>
        /// <param name="caasObject">The caas object.</param>
        /// <returns>All rating comments from caas.</returns>
        public static IEnumerable<Comment> GetAllRatings(this CaaSContent caasObject)
        {
            if (caasObject == null || caasObject.Comment == null)
            {
                return Enumerable.Empty<Comment>();
            }

            // A rating counts only when it is flagged as specified, has no text, and is above a
            // small tolerance, so 0 or negative ratings are dropped; comments that carry both text
            // and a rating are not returned here.
            return caasObject.Comment.Where(comment => comment.ratingSpecified && string.IsNullOrWhiteSpace(comment.description) && comment.rating > 0.000001);
        }

        /// <summary>
        /// Gets the time last modified.
        /// </summary>
        /// <param name="binary">CaaS <see cref="Binary"/>.</param>
        /// <returns>Date last modified; <see cref="DateTime.MaxValue" /> if not set.</returns>
        public static DateTime TimeLastModified(this Binary binary)
        {
            // MaxValue marks an unknown date, so when update dates are compared as "newer than", a
            // binary with no date always looks newest.
            var dateTime = DateTime.MaxValue;

            var asset = binary as Asset;
            if (asset != null)
            {
                dateTime = asset.assetUpdateDateSpecified ? asset.assetUpdateDate : DateTime.MaxValue;
            }

            var image = binary as Image;
            if (image != null)
            {
                // Each type check assigns the date independently, so the image branch wins if an
                // object is both an Asset and an Image.
                dateTime = image.imageUpdateDateSpecified ? image.imageUpdateDate : DateTime.MaxValue;
            }

            return dateTime;
        }

        /// <summary>
        /// Gets the CRC of asset.
        /// </summary>
        /// <param name="asset">The CaaS asset.</param>
        /// <returns>CRC of CaaS asset.</returns>
        public static string CRC(this Binary asset)
        {
            // A missing checksum becomes the empty string so that comparing two checksums never
            // needs a null check.
            return asset.check ?? string.Empty;
        }

        /// <summary>
        /// Gets the related type of asset.
        /// </summary>
        /// <param name="asset">The CaaS asset.</param>
        /// <returns>Related type of CaaS asset.</returns>
        public static string RelType(this Binary asset)
        {
            if (asset.relTypes != null && asset.relTypes.Length != 0)
            {
                // Only the first related type is returned; a null or empty list gives the empty
                // string.
                return asset.relTypes[0];
            }

            return string.Empty;
        }
    }
}
