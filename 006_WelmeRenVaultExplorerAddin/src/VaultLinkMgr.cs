/*
 * Reads Vault links, and the values stored on links and on linked files, for factory asset and
 * layout custom objects. Links are fetched by parent ID or target ID. A file link's meta string
 * ("Layout-File Link" or "Asset-File Link") decides which linked file supplies the thumbnail or
 * the asset data. Every property value goes through one helper, which turns image-typed byte
 * values into Unicode text and other values into their string form. Definition IDs come from
 * VaultLibraryMgr, so its lookups, and any exceptions they raise, run on first use.
 */
using System;
using System.Text;
using System.Linq;

using Autodesk.Connectivity.WebServices;
using WelmeRen.VaultExplorer.Addin.Properties;
using System.IO;

namespace WelmeRen.VaultExplorer.Addin
{
    internal class VaultLinkMgr
    {
        /// <summary>
        /// Returns the single requested entity, or null when the service is missing or nothing is
        /// found.
        /// </summary>
        internal static CustEnt GetCustomObjectById(long objectId)
        {
            if (VaultConnectionMgr.CustomObjectSrv == null)
                return null;

            var entList = VaultConnectionMgr.CustomObjectSrv.GetCustomEntitiesByIds(new long[] { objectId });
            if (entList == null || entList.Count() <= 0)
                return null;
            
            return entList[0];
        }

        /// <summary>
        /// Only the first link whose meta marks it as a layout-file or asset-file link is examined.
        /// If that file has no image-typed thumbnail, the method returns null without trying later
        /// links.
        /// </summary>
        internal static System.Drawing.Image GetThumnbailByObjectId(long customObjectId)
        {
            // The object is fetched only to confirm it exists; its contents are not used.
            CustEnt customEnt = GetCustomObjectById(customObjectId);
            if(customEnt == null)
                return null;

            Lnk[] links = GetAllChildFileLinks(customObjectId);
            if (links == null)
                return null;

            foreach(Lnk oneLink in links)
            {
                string linkMeta = GetMetaOnLink(oneLink.Id);
                if(linkMeta != "Layout-File Link" && linkMeta != "Asset-File Link")
                    continue;

                PropInst[] propArray = VaultConnectionMgr.PropertySrv.GetProperties("FILE", 
                                new long[] { oneLink.ToEntId }, 
                                new long[] { VaultLibraryMgr.ThumbnailDefId });
                if (propArray == null || propArray.Count() <= 0)
                    return null;

                PropInst thumbnailProp = propArray[0];
                if (thumbnailProp == null || thumbnailProp.Val == null || thumbnailProp.ValTyp != DataType.Image)
                    return null;

                // The stream is left open because Image.FromStream needs it for the lifetime of
                // the image.
                return System.Drawing.Image.FromStream(new MemoryStream(thumbnailProp.Val as byte[]));
            }

            return null;
        } // GetThumnbailByObjectId()


        /// <summary>
        /// Returns links of entity class "CUSTENT" under the parent, or null when the link service
        /// is missing.
        /// </summary>
        internal static Lnk[] GetAllChildObjectLinks(long parentObjectId)
        {
            if (VaultConnectionMgr.LinkSrv == null)
                return null;

            return VaultConnectionMgr.LinkSrv.GetLinksByParentIds(
                                new long[] {parentObjectId },
                                new string[] { "CUSTENT" });
        } // GetAllChildObjectLinks()

        /// <summary>
        /// Same as GetAllChildObjectLinks, but for links whose child is a file.
        /// </summary>
        internal static Lnk[] GetAllChildFileLinks(long parentObjectId)
        {
            if (VaultConnectionMgr.LinkSrv == null)
                return null;

            return VaultConnectionMgr.LinkSrv.GetLinksByParentIds(
                                new long[] { parentObjectId },
                                new string[] { "FILE" });
        } // GetAllChildFileLinks()

        /// <summary>
        /// Returns every link that targets this entity, whatever kind its parent is.
        /// </summary>
        internal static Lnk[] GetAllParentLinks(long childObjectId)
        {
            if (VaultConnectionMgr.LinkSrv == null)
                return null;

            return VaultConnectionMgr.LinkSrv.GetLinksByTargetEntityIds(new long[] { childObjectId });
        } // GetAllParentLinks()

        /// <summary>
        /// These four getters read a string property stored on the link itself, each with its own
        /// definition ID. An empty string means no value.
        /// </summary>
        internal static string GetLinkedAssetInstanceId(long linkId)
        {
            return GetLinkProperty(linkId, VaultLibraryMgr.FactoryInstanceIdDefId);
        }
        internal static string GetLinkedAssetKeyParameters(long linkId)
        {
            return GetLinkProperty(
                linkId,
                VaultLibraryMgr.FactoryKeyParametersDefId);
        }
        internal static string GetLinkedAssetInstanceData(long linkId)
        {
            return GetLinkProperty(
                linkId,
                VaultLibraryMgr.FactoryInstanceDataDefId);
        }

        internal static string GetLinkedAssetTag(long linkId)
        {
            return GetLinkProperty(
                linkId,
                VaultLibraryMgr.FactoryAssetTagDefId);
        }

        /// <summary>
        /// Returns empty unless the object belongs to the asset definition. Otherwise it reads the
        /// asset data property from the file behind the first asset-file link.
        /// </summary>
        internal static string GetAssetDataForAssetObject(CustEnt assetObject)
        {
            if (assetObject.CustEntDefId != VaultLibraryMgr.AssetObjectDefId)
                return string.Empty;

            Lnk[] links = GetAllChildFileLinks(assetObject.Id);
            if (links == null || links.Count() <= 0)
                return string.Empty;

            foreach(var aLink in links)
            {
                string linkMeta = GetMetaOnLink(aLink.Id);
                if(linkMeta != "Asset-File Link")
                    continue;

                return GetFileProperty(aLink.ToEntId, VaultLibraryMgr.FactoryAssetDataDefId);
            }

            return string.Empty;
        }

        private static string GetLinkProperty(long linkId, long propertyDefId)
        {
            return GetProperty(linkId, "LINK", propertyDefId);
        }
        private static string GetFileProperty(long fileId, long propertyDefId)
        {
            return GetProperty(fileId, "FILE", propertyDefId);
        }

        /// <summary>
        /// Requests one property of one entity and returns the first non-null value whose
        /// definition matches. Image-typed values are decoded as UTF-16 text, so bytes 41 00 42 00
        /// become "AB". An empty string covers every no-value case.
        /// </summary>
        private static string GetProperty(long objectId, string objectType, long propertyDefId)
        {
            PropInst[] propArray = VaultConnectionMgr.PropertySrv.GetProperties(
                objectType,
                new long[] { objectId },
                new long[] { propertyDefId });

            if (propArray == null || propArray.Count() <= 0)
                return string.Empty;

            foreach (var oneProp in propArray)
            {
                if (oneProp == null || oneProp.Val == null)
                    continue;
                // Only the requested definition counts, so an entry for any other definition is
                // ignored.
                if (oneProp.PropDefId != propertyDefId)
                    continue;

                string strValue = string.Empty;
                if (oneProp.ValTyp == DataType.Image)
                {
                    byte[] byteVal = oneProp.Val as byte[];
                    if (byteVal == null)
                        continue;

                    strValue = Encoding.Unicode.GetString(byteVal);
                }
                else
                {
                    strValue = oneProp.Val.ToString();
                }

                return strValue;
            }

            return string.Empty;
        }


        /// <summary>
        /// Returns empty for non-positive IDs or a missing service, but null when the service
        /// returns no meta. Callers compare the result against fixed meta strings, so both cases
        /// count as no match.
        /// </summary>
        private static string GetMetaOnLink(long linkId)
        {
            if (linkId <= 0)
                return string.Empty;

            // There is no API to query the links by Meta show, we can only do the Get
            if (VaultConnectionMgr.LinkSrv == null)
                return string.Empty;

            var metaList = VaultConnectionMgr.LinkSrv.GetMetaOnLinks(new long[] { linkId });
            if (metaList == null || metaList.Length == 0)
                return null;

            return metaList[0];
        }


    }
}
