// Stands in for the vault web services (Autodesk.Connectivity.WebServices) and their manager
// (Autodesk.Connectivity.WebServicesTools): the calls an explorer add-in makes, served from the
// in-memory vault instead of the vault server.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Connectivity.WebServices;
using VaultStandIn;

namespace Autodesk.Connectivity.WebServicesTools
{
    public class WebServiceManager
    {
        public WebServiceManager(InMemoryVault vault)
        {
            CustomEntityService = new CustomEntityService(vault);
            DocumentService = new DocumentService(vault);
            DocumentServiceExtensions = new DocumentServiceExtensions(vault);
            PropertyService = new PropertyService(vault);
        }
        public CustomEntityService CustomEntityService { get; private set; }
        public DocumentService DocumentService { get; private set; }
        public DocumentServiceExtensions DocumentServiceExtensions { get; private set; }
        public PropertyService PropertyService { get; private set; }
    }
}

namespace Autodesk.Connectivity.WebServices
{
    public class CustomEntityService
    {
        private readonly InMemoryVault _vault;
        internal CustomEntityService(InMemoryVault vault) { _vault = vault; }

        public CustEnt[] GetCustomEntitiesByIds(long[] custEntIds)
        {
            return custEntIds.Select(id => _vault.CustomEntities.FirstOrDefault(e => e.Id == id)).Where(e => e != null).ToArray();
        }

        public CustEntDef[] GetAllCustomEntityDefinitions()
        {
            return _vault.CustomEntityDefinitions.ToArray();
        }

        /// <summary>
        /// The icon and access list are ignored in this stub, while the Vault service stores the
        /// icon with the new definition.
        /// </summary>
        public CustEntDef AddCustomEntityDefinition(string name, string dispName, string dispNamePlural, ByteArray icon, object[] acl)
        {
            return _vault.AddCustomEntityDefinition(name, dispName, dispNamePlural);
        }
    }

    public class DocumentService
    {
        private const int PageSize = 100;
        private readonly InMemoryVault _vault;
        internal DocumentService(InMemoryVault vault) { _vault = vault; }

        public Folder GetFolderById(long folderId)
        {
            var folder = _vault.Folders.FirstOrDefault(f => f.Id == folderId);
            if (folder == null)
                throw new ArgumentException("No folder " + folderId);
            return folder;
        }

        /// <summary>Folders whose property equals the searched text (operator 3) for every condition, a page at a time; the bookmark is the offset of the next page.</summary>
        public Folder[] FindFoldersBySearchConditions(SrchCond[] conditions, SrchSort[] sortConditions, long[] folderIds, bool recurse,
                                                      ref string bookmark, out SrchStatus searchstatus)
        {
            // Here folderIds keep only the listed folders themselves and recurse and the sort
            // conditions are ignored, whereas the Vault service searches within those folders,
            // into their subfolders with recurse, and sorts the hits.
            var hits = _vault.Folders.Where(f => (folderIds == null || folderIds.Contains(f.Id))
                                                 && conditions.All(c => Matches(c, _vault.GetValue(f.Id, c.PropDefId)))).ToList();
            int offset = string.IsNullOrEmpty(bookmark) ? 0 : int.Parse(bookmark);
            var page = hits.Skip(offset).Take(PageSize).ToArray();
            bookmark = (offset + page.Length).ToString();
            searchstatus = new SrchStatus { TotalHits = hits.Count };
            return page;
        }

        private static bool Matches(SrchCond condition, object value)
        {
            // Only the exact-match operator is handled and any other throws in this stub, while
            // the Vault search also serves operators such as contains.
            if (condition.SrchOper != 3)
                throw new NotSupportedException("Search operator " + condition.SrchOper);
            // Booleans are searched as "1" and "0".
            string text = value is bool ? ((bool)value ? "1" : "0") : value?.ToString() ?? string.Empty;
            return string.Equals(text, condition.SrchTxt ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public Lnk[] GetLinksByParentIds(long[] parentIds, string[] entClassIds)
        {
            return _vault.Links.Where(l => parentIds.Contains(l.ParentId) && (entClassIds == null || entClassIds.Contains(l.ToEntClsId))).ToArray();
        }

        public Lnk[] GetLinksByTargetEntityIds(long[] toEntIds)
        {
            return _vault.Links.Where(l => toEntIds.Contains(l.ToEntId)).ToArray();
        }

        public string[] GetMetaOnLinks(long[] linkIds)
        {
            return linkIds.Select(id => _vault.LinkMeta.TryGetValue(id, out string meta) ? meta : null).ToArray();
        }
    }

    public class DocumentServiceExtensions
    {
        private readonly InMemoryVault _vault;
        internal DocumentServiceExtensions(InMemoryVault vault) { _vault = vault; }

        /// <summary>Attaching a property to a folder gives it the property's initial value; removing it clears the value.</summary>
        public void UpdateFolderPropertyDefinitions(long[] folderIds, long[] addedPropDefIds, long[] removedPropDefIds)
        {
            foreach (long folderId in folderIds)
            {
                foreach (long defId in addedPropDefIds ?? new long[0])
                    _vault.SetValue(folderId, defId, _vault.GetValue(folderId, defId) ?? _vault.GetPropertyDefinition(defId).InitialValue);
                foreach (long defId in removedPropDefIds ?? new long[0])
                    _vault.SetValue(folderId, defId, null);
            }
        }

        public void UpdateFolderProperties(long[] folderIds, PropInstParamArray[] propInstParamArrays)
        {
            for (int i = 0; i < folderIds.Length; i++)
                foreach (var param in propInstParamArrays[i].Items)
                    _vault.SetValue(folderIds[i], param.PropDefId, param.Val);
        }
    }

    public class PropertyService
    {
        private readonly InMemoryVault _vault;
        internal PropertyService(InMemoryVault vault) { _vault = vault; }

        /// <summary>The values the entities hold for the given definitions; unset values are left out.</summary>
        public PropInst[] GetProperties(string entityClassId, long[] entityIds, long[] propertyDefIds)
        {
            var result = new List<PropInst>();
            foreach (long entityId in entityIds)
                foreach (long defId in propertyDefIds)
                {
                    object value = _vault.GetValue(entityId, defId);
                    if (value != null)
                        result.Add(new PropInst { PropDefId = defId, Val = value, ValTyp = _vault.GetPropertyDefinition(defId).Typ });
                }
            return result.ToArray();
        }

        public long AddPropertyDefinition(string systemName, string displayName, DataType dataType, bool searchable, bool isActive, object initialValue,
                                          string[] entityClassIds, EntClassCtntSrcPropCfg[] contentSourceMappings, object[] constraints, object[] listValues)
        {
            var def = _vault.AddPropertyDefinition(systemName, displayName, dataType, searchable, isActive, initialValue, entityClassIds);
            def.Mappings = contentSourceMappings ?? new EntClassCtntSrcPropCfg[0];
            return def.Id;
        }

        public PropDefInfo[] GetPropertyDefinitionInfosByEntityClassId(string entityClassId, long[] propertyDefIds)
        {
            return _vault.PropertyDefinitions
                .Where(d => d.EntClassIds.Contains(entityClassId) && (propertyDefIds == null || propertyDefIds.Contains(d.Id)))
                .Select(d => new PropDefInfo { EntClassCtntSrcPropCfgArray = d.Mappings.Where(m => m.EntClassId == entityClassId).ToArray() })
                .ToArray();
        }

        /// <summary>Renames a system property and replaces its whole content source mapping.</summary>
        public void UpdateSystemPropertyDefinition(long propertyDefId, string displayName, bool searchable, EntClassCtntSrcPropCfg[] contentSourceMappings, object[] constraints)
        {
            var def = _vault.GetPropertyDefinition(propertyDefId);
            def.DisplayName = displayName;
            def.Searchable = searchable;
            def.Mappings = contentSourceMappings ?? new EntClassCtntSrcPropCfg[0];
        }
    }
}
