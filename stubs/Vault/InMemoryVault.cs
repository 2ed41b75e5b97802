// Stands in for the vault server: an in-memory vault of folders, files, custom objects and their
// definitions, links with their meta text, and property definitions and values. The web services
// of this stand-in read and write it; a host or a test seeds it through the public members.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Connectivity.WebServices;

namespace VaultStandIn
{
    /// <summary>
    /// One shared counter starting at 1 gives an Id to every folder, file, custom object, custom
    /// object definition, link and property definition the vault adds, so ids are unique across all
    /// kinds: a new vault has folder "$" as id 1 and Thumbnail as id 2. Values are stored per pair
    /// of entity id and property-definition id. SetValue throws for an unknown definition, and a
    /// null value removes the pair, so GetValue gives null both for unset and for cleared values.
    /// Definition names must be unique, while AddFolder, AddFile and AddLink store names and ids as
    /// given.
    /// </summary>
    public class PropertyDef
    {
        public long Id { get; set; }
        public string SystemName { get; set; }
        public string DisplayName { get; set; }
        public DataType Typ { get; set; }
        public object InitialValue { get; set; }
        public string[] EntClassIds { get; set; }
        public bool Searchable { get; set; }
        public bool IsActive { get; set; }
        public EntClassCtntSrcPropCfg[] Mappings { get; set; } = new EntClassCtntSrcPropCfg[0];
    }

    public class InMemoryVault
    {
        private long _nextId = 1;
        public readonly List<Folder> Folders = new List<Folder>();
        public readonly Dictionary<long, string> Files = new Dictionary<long, string>();
        public readonly List<CustEntDef> CustomEntityDefinitions = new List<CustEntDef>();
        public readonly List<CustEnt> CustomEntities = new List<CustEnt>();
        public readonly List<Lnk> Links = new List<Lnk>();
        public readonly Dictionary<long, string> LinkMeta = new Dictionary<long, string>();
        public readonly List<PropertyDef> PropertyDefinitions = new List<PropertyDef>();
        private readonly Dictionary<Tuple<long, long>, object> _values = new Dictionary<Tuple<long, long>, object>();

        /// <summary>A new vault holds the root folder "$" and the system Thumbnail property of files.</summary>
        public InMemoryVault()
        {
            AddFolder("$");
            AddPropertyDefinition("Thumbnail", "Thumbnail", DataType.Image, false, true, null, new[] { "FILE" });
        }

        public Folder AddFolder(string fullName)
        {
            var folder = new Folder { Id = _nextId++, FullName = fullName, Name = fullName.Substring(fullName.LastIndexOf('/') + 1) };
            Folders.Add(folder);
            return folder;
        }

        public long AddFile(string name)
        {
            long id = _nextId++;
            Files[id] = name;
            return id;
        }

        public CustEntDef AddCustomEntityDefinition(string name, string dispName, string dispNamePlural)
        {
            if (CustomEntityDefinitions.Any(d => d.Name == name))
                throw new InvalidOperationException("Custom object definition '" + name + "' already exists.");
            var def = new CustEntDef { Id = _nextId++, Name = name, DispName = dispName, DispNamePlural = dispNamePlural };
            CustomEntityDefinitions.Add(def);
            return def;
        }

        public CustEnt AddCustomEntity(long defId, string name)
        {
            if (!CustomEntityDefinitions.Any(d => d.Id == defId))
                throw new ArgumentException("No custom object definition " + defId);
            var ent = new CustEnt { Id = _nextId++, Name = name, CustEntDefId = defId };
            CustomEntities.Add(ent);
            return ent;
        }

        public Lnk AddLink(string parEntClsId, long parentId, string toEntClsId, long toEntId, string meta)
        {
            var link = new Lnk { Id = _nextId++, ParEntClsId = parEntClsId, ParentId = parentId, ToEntClsId = toEntClsId, ToEntId = toEntId };
            Links.Add(link);
            LinkMeta[link.Id] = meta;
            return link;
        }

        public PropertyDef AddPropertyDefinition(string systemName, string displayName, DataType typ, bool searchable, bool isActive, object initialValue, string[] entClassIds)
        {
            if (FindPropertyDefinition(systemName) != null)
                throw new InvalidOperationException("Property definition '" + systemName + "' already exists.");
            var def = new PropertyDef { Id = _nextId++, SystemName = systemName, DisplayName = displayName, Typ = typ, Searchable = searchable,
                                        IsActive = isActive, InitialValue = initialValue, EntClassIds = entClassIds };
            PropertyDefinitions.Add(def);
            return def;
        }

        public PropertyDef FindPropertyDefinition(string systemName)
        {
            return PropertyDefinitions.FirstOrDefault(d => d.SystemName == systemName);
        }

        internal PropertyDef GetPropertyDefinition(long id)
        {
            var def = PropertyDefinitions.FirstOrDefault(d => d.Id == id);
            if (def == null)
                throw new ArgumentException("No property definition " + id);
            return def;
        }

        public void SetValue(long entityId, long propDefId, object value)
        {
            GetPropertyDefinition(propDefId);
            if (value == null)
                _values.Remove(Tuple.Create(entityId, propDefId));
            else
                _values[Tuple.Create(entityId, propDefId)] = value;
        }

        public object GetValue(long entityId, long propDefId)
        {
            object value;
            return _values.TryGetValue(Tuple.Create(entityId, propDefId), out value) ? value : null;
        }
    }
}
