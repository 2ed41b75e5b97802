/*
 * Turns a vault custom entity into a DataNode tree for the browser. Convert picks the direction
 * from the entity's definition: a layout becomes a uses tree by recursing through its child links,
 * an asset becomes a one-level where-used tree of the layouts that link to it, and anything else
 * yields null. Asset nodes get their family data, link-specific instance data and a property list,
 * which SetProperties builds from key parameters and property groups with fixed category sort
 * orders. Thumbnails are cached per object ID for the lifetime of the convertor, while _usesPath
 * lasts for one uses conversion only.
 */
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities;
using WelmeRen.Core.AssetInstance;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;


namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    internal class DataToDataNodeVautConvertor : IDataToDataNodeConvertor
    {
        /// <summary>
        /// Caches thumbnails by vault object ID across all Convert calls on this instance. A null
        /// thumbnail is cached too, so that object is not fetched again.
        /// </summary>
        private Dictionary<long, Image> _objectId2ImageCache = new Dictionary<long, Image>();
        /// <summary>
        /// IDs of the layouts on the current recursion path of ConvertUses. It stops a layout from
        /// expanding into itself through a cycle of links.
        /// </summary>
        private HashSet<long> _usesPath = new HashSet<long>();

        /// <summary>
        /// Category name given to every key parameter property; the display name comes from the
        /// parameter's group instead.
        /// </summary>
        private const string KEY_PARAMETERS_CATEGORY_NAME = "Model";
        private const string NAMEVALUESEPARATOR = ":";
        private const string ITEMSEPARATOR = "; ";
        /// <summary>
        /// Prefix that marks link instance data GetAssetInstanceForAssetLink can read; it is
        /// stripped before deserializing.
        /// </summary>
        private const string VERSION_1 = "DATA_VERSION_1";
        private const string VERSION_2 = "DATA_VERSION_2";
        private const string VERSION_3 = "DATA_VERSION_3";
        private const string VERSION_4 = "DATA_VERSION_4";

        public DataNode Convert(object data)
        {
            // Any input that is not a CustEnt, including null, gives null.
            CustEnt entity = data as CustEnt;
            if (entity == null)
            {
                return null;
            }
            if (entity.CustEntDefId == VaultLibraryMgr.LayoutObjectDefId)
            {
                // Clears any path left over from an earlier call before a new uses tree starts;
                // the where-used conversion does not use the path.
                _usesPath.Clear();
                return ConvertUses(entity);
            }
            else if (entity.CustEntDefId == VaultLibraryMgr.AssetObjectDefId)
            {
                return ConvertWhereUsed(entity);
            }
            else
            {
                return null;
            }
        }

        private DataNode ConvertUses(CustEnt layoutObject)
        {
            DataNode ret = new DataNode();
            ret.Name = layoutObject.Name;
            ret.DefinitionID = layoutObject.Id.ToString();
            // The root gets a fresh Guid as its ID, so converting the same layout twice gives
            // different IDs.
            ret.ID = Guid.NewGuid().ToString();
            ret.NodeType = DataNodeType.Layout;
            ret.Relation = RelationType.Uses;
            ret.Parent = null;
            ret.Children = new List<DataNode>();
            ret.KeyParamters = string.Empty;
            ret.Properties = new List<NodeProperty>();
            ret.Thumbnail = GetThumbnailWithCache(layoutObject.Id);
            // Marks this layout as on the path before its children are visited. Both returns below
            // remove it again, so sibling branches can still expand the same layout.
            _usesPath.Add(layoutObject.Id);

            // DefinitionID was just set from layoutObject.Id, so this parses back the same number.
            Lnk[] links = VaultLinkMgr.GetAllChildObjectLinks(long.Parse(ret.DefinitionID));
            if (links == null)
            {
                _usesPath.Remove(layoutObject.Id);
                return ret;
            }
            foreach (var link in links)
            {
                // Only links to custom entities are followed; all other link targets are skipped.
                if (link.ToEntClsId != "CUSTENT")
                {
                    continue;
                }
                CustEnt childEntity = VaultLinkMgr.GetCustomObjectById(link.ToEntId);
                if (childEntity == null)
                {
                    continue;
                }
                if (childEntity.CustEntDefId == VaultLibraryMgr.LayoutObjectDefId)
                {
                    // Sub-layouts that link back to a layout on the current path are skipped.
                    if (_usesPath.Contains(childEntity.Id))
                    {
                        continue;
                    }
                    // With the path check, a layout shared by two separate branches is expanded in
                    // both. A chain such as A → B → A stops when B reaches A, so A is left out of
                    // B's children.
                    DataNode childDataNode = ConvertUses(childEntity);
                    childDataNode.Parent = ret;
                    ret.Children.Add(childDataNode);
                }
                else if (childEntity.CustEntDefId == VaultLibraryMgr.AssetObjectDefId)
                {
                    // An asset linked from a layout becomes an AssetInstance leaf. Its ID, key
                    // parameters, tag and instance data come from the link, not from the asset, so
                    // two links to the same asset give two separate nodes.
                    DataNode childDataNode = new DataNode();
                    childDataNode.Name = childEntity.Name;
                    childDataNode.DefinitionID = childEntity.Id.ToString();
                    childDataNode.NodeType = DataNodeType.AssetInstance;
                    childDataNode.Relation = RelationType.Uses;
                    childDataNode.Parent = ret;
                    childDataNode.Children = new List<DataNode>();
                    childDataNode.ID = VaultLinkMgr.GetLinkedAssetInstanceId(link.Id);
                    childDataNode.KeyParamters = VaultLinkMgr.GetLinkedAssetKeyParameters(link.Id);
                    childDataNode.AssetTag = VaultLinkMgr.GetLinkedAssetTag(link.Id);
                    childDataNode.Thumbnail = GetThumbnailWithCache(childEntity.Id);
                    childDataNode.AssetFamily = GetAssetFamilyForAssetObject(childEntity);
                    childDataNode.AssetInstance = GetAssetInstanceForAssetLink(link);
                    // AssetFamily and AssetInstance must be set before this call, because
                    // SetProperties reads them to build the property list.
                    SetProperties(childDataNode);
                    ret.Children.Add(childDataNode);
                }
                else
                {
                    continue;
                }
            }
            // Sorted only after all children are added, by node type and then by name, following
            // DataNode.CompareTo.
            ret.Children.Sort();
            _usesPath.Remove(layoutObject.Id);
            return ret;
        }

        private DataNode ConvertWhereUsed(CustEnt assetObject)
        {
            DataNode ret = new DataNode();
            ret.Name = assetObject.Name;
            ret.DefinitionID = assetObject.Id.ToString();
            ret.ID = Guid.NewGuid().ToString();
            // The asset at the root of a where-used tree is typed as AssetInstance. With no
            // AssetInstance set, its properties come from the family alone.
            ret.NodeType = DataNodeType.AssetInstance;
            ret.KeyParamters = string.Empty;
            ret.Properties = new List<NodeProperty>();
            ret.Relation = RelationType.WhereUsed;
            ret.Parent = null;
            ret.Children = new List<DataNode>();
            ret.Thumbnail = GetThumbnailWithCache(assetObject.Id);
            ret.AssetFamily = GetAssetFamilyForAssetObject(assetObject);
            SetProperties(ret);
            // Where-used is one level deep: each parent layout becomes a child node and is not
            // expanded further.
            Lnk[] links = VaultLinkMgr.GetAllParentLinks(long.Parse(ret.DefinitionID));
            if (links == null || links.Count() <= 0)
            {
                return ret;
            }
            foreach (var link in links)
            {
                if (link.ParEntClsId != "CUSTENT")
                {
                    continue;
                }
                CustEnt parentEntity = VaultLinkMgr.GetCustomObjectById(link.ParentId);
                if (parentEntity == null)
                {
                    continue;
                }
                // Only parents that are layouts are kept.
                if (parentEntity.CustEntDefId == VaultLibraryMgr.LayoutObjectDefId)
                {
                    DataNode parentDataNode = new DataNode();
                    parentDataNode.Name = parentEntity.Name;
                    parentDataNode.DefinitionID = parentEntity.Id.ToString();
                    parentDataNode.NodeType = DataNodeType.Layout;
                    parentDataNode.Relation = RelationType.WhereUsed;
                    parentDataNode.Parent = ret;
                    parentDataNode.Children = new List<DataNode>();
                    // As in the uses tree, the per-link data gives each layout node the instance
                    // that this link places. A layout that links the asset twice therefore yields
                    // two nodes.
                    parentDataNode.ID = VaultLinkMgr.GetLinkedAssetInstanceId(link.Id);
                    parentDataNode.KeyParamters = VaultLinkMgr.GetLinkedAssetKeyParameters(link.Id);
                    parentDataNode.AssetTag = VaultLinkMgr.GetLinkedAssetTag(link.Id);
                    parentDataNode.Thumbnail = GetThumbnailWithCache(parentEntity.Id);
                    // Reuses the root's family object instead of loading it again for every link.
                    parentDataNode.AssetFamily = ret.AssetFamily;
                    parentDataNode.AssetInstance = GetAssetInstanceForAssetLink(link);
                    SetProperties(parentDataNode);
                    ret.Children.Add(parentDataNode);
                }
                else
                {
                    continue;
                }
            }
            ret.Children.Sort();
            return ret;
        }

        /// <summary>
        /// Fetches from the vault only on the first request for an ID. Later calls return the
        /// stored Image, so every node sharing that ID holds the same object.
        /// </summary>
        private Image GetThumbnailWithCache(long objectID)
        {
            if (_objectId2ImageCache.ContainsKey(objectID))
            {
                return _objectId2ImageCache[objectID];
            }
            else
            {
                _objectId2ImageCache[objectID] = VaultLinkMgr.GetThumnbailByObjectId(objectID);
                return _objectId2ImageCache[objectID];
            }
        }

        /// <summary>
        /// Rebuilds Properties from scratch. With an AssetInstance, the list holds its key
        /// parameters (sort order 1) and its property groups. Otherwise the family's property
        /// groups are used, and with neither the list stays empty.
        /// </summary>
        private void SetProperties(DataNode owner)
        {
            if (owner == null)
            {
                return;
            }
            owner.Properties = new List<NodeProperty>();
            if (owner.AssetInstance != null)
            {
                AddPropertyFromKeyParameters(owner.Properties, owner, DisplayLevel.Config, owner.AssetInstance.KeyParameterList, 1);
                AddPropertyFromInstanceProperties(owner, owner.AssetInstance.InstanceProperties);
            }
            else if (owner.AssetFamily != null)
            {
                AddPropertyFromInstanceProperties(owner, owner.AssetFamily.InstanceProperties);
            }
        }

        private static void AddPropertyFromInstanceProperties(DataNode owner, FactoryAssetInstancePropertyModel instanceProperties)
        {
            // Adds the five groups in sort orders 2 to 6 with fixed display levels: summary and
            // project as Asset, custom and asset tag as Instance, descriptor as Config.
            // ViewNode.Properties filters on these levels by view node type.
            AddPropertyFromPropertyGroup(owner.Properties, owner, DisplayLevel.Asset, instanceProperties.SummaryPropertiesGroup(false), 2);
            AddPropertyFromPropertyGroup(owner.Properties, owner, DisplayLevel.Asset, instanceProperties.ProjectPropertiesGroup(false), 3);
            AddPropertyFromPropertyGroup(owner.Properties, owner, DisplayLevel.Instance, instanceProperties.CustomPropertiesGroup(false), 4);
            AddPropertyFromPropertyGroup(owner.Properties, owner, DisplayLevel.Instance, instanceProperties.AssetTagPropertiesGroup(false), 5);
            AddPropertyFromPropertyGroup(owner.Properties, owner, DisplayLevel.Config, instanceProperties.DescriptorPropertiesGroup(false), 6);
            // The custom group is read a second time to build the one-line InstanceProperties
            // text.
            AddInstanceProperties(owner, instanceProperties.CustomPropertiesGroup(false));
        }

        private static void AddPropertyFromKeyParameters(
            List<NodeProperty> nodeProperties,
            DataNode owner,
            DisplayLevel level,
            List<AssetKeyParameter> keyParameters,
            int sortOrder)
        {
            // A null or empty parameter list adds nothing.
            if (keyParameters == null || keyParameters.Count <= 0)
            {
                return;
            }
            foreach (AssetKeyParameter p in keyParameters)
            {
                // Each parameter gets its own PropertyCategory with the fixed name and the given
                // sort order. An empty GroupName falls back to a localized resource for the
                // display name, an empty FactoryName falls back to the parameter name, and an
                // empty tip becomes null.
                NodeProperty newProp = new NodeProperty
                {
                    Category = new PropertyCategory
                    {
                        CategoryName = KEY_PARAMETERS_CATEGORY_NAME,
                        CategoryDisplayName = string.IsNullOrEmpty(p.GroupName) ?
                        WelmeRen.VaultExplorer.Addin.Properties.Resource.PropertyGrid_KeyParameter_Name :
                        p.GroupName,
                        SortOrder = sortOrder
                    },
                    PropertyName = p.Name,
                    PropertyDisplayName = string.IsNullOrEmpty(p.FactoryName) ? p.Name : p.FactoryName,
                    FactoryTooltips = string.IsNullOrEmpty(p.ParameterTips) ? null : p.ParameterTips,
                    PropertyValue = p.Expression,
                    Level = level,
                    Owner = owner
                };
                nodeProperties.Add(newProp);
            }
        }

        private static void AddPropertyFromPropertyGroup(
            List<NodeProperty> nodeProperties,
            DataNode owner,
            DisplayLevel level,
            PropertyGroup propertyGroup,
            int sortOrder)
        {
            if (propertyGroup == null || propertyGroup.Properties == null || propertyGroup.Properties.Count <= 0)
            {
                return;
            }
            // The fallback category is the first non-empty Category in the group, or the group's
            // invariant name if none has one. For properties with categories none, X and Y, the
            // first property takes X.
            string defaultCategory = propertyGroup.InvariantName;
            foreach (var property in propertyGroup.Properties)
            {
                if (!string.IsNullOrEmpty(property.Category))
                {
                    defaultCategory = property.Category;
                    break;
                }
            }
            foreach (var property in propertyGroup.Properties)
            {
                string category = string.IsNullOrEmpty(property.Category) ? defaultCategory : property.Category;
                // CategoryName is always the group's invariant name, while the display name comes
                // from the property's own category. PropertyCategory.Equals ignores the display
                // name, so it treats all categories with the same group and sort order as equal.
                NodeProperty nodeProperty = new NodeProperty
                {
                    Category = new PropertyCategory
                    {
                        CategoryDisplayName = WelmeRen.Core.AssetInstance.InstancePropertiesUtils.GetLocalizedGroupName(category),
                        CategoryName = propertyGroup.InvariantName,
                        SortOrder = sortOrder
                    },
                    PropertyName = property.InvariantName,
                    PropertyDisplayName = WelmeRen.Core.AssetInstance.InstancePropertiesUtils.GetLocalizedPropertyName(property.InvariantName),
                    PropertyValue = property.Value,
                    Level = level,
                    Owner = owner
                };
                nodeProperties.Add(nodeProperty);
            }
        }

        private static void AddInstanceProperties(DataNode owner, PropertyGroup propertyGroup)
        {
            if (propertyGroup == null ||
                propertyGroup.Properties == null || propertyGroup.Properties.Count <= 0)
            {
                return;
            }
            // Builds name:value pairs in the current culture, each followed by the item separator.
            // Values A=1 and B=2 give "A:1; B:2; ", trailing separator included. An empty or
            // missing group leaves InstanceProperties untouched.
            StringBuilder sb = new StringBuilder();
            foreach (var property in propertyGroup.Properties)
            {
                sb.Append(property.InvariantName);
                sb.Append(NAMEVALUESEPARATOR);
                sb.Append(property.ValueInCurrentCulture);
                sb.Append(ITEMSEPARATOR);
            }
            owner.InstanceProperties = sb.ToString();
        }

        private static WelmeRen.Core.AssetService.Objects.Family GetAssetFamilyForAssetObject(CustEnt assetObject)
        {
            // Returns null when the entity has no stored asset data or when the data cannot be
            // loaded.
            string content = VaultLinkMgr.GetAssetDataForAssetObject(assetObject);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            try
            {
                // The string is encoded as UTF-16 (Encoding.Unicode) before loading, so the
                // serializer reads bytes in that encoding.
                WelmeRen.Core.AssetService.Objects.Family family =
                    SerializableUtil.Load<WelmeRen.Core.AssetService.Objects.Family>
                    (new MemoryStream(Encoding.Unicode.GetBytes(content)));
                if (family == null)
                {
                    return null;
                }
                // The evaluator is initialized only on a family that loaded successfully, before
                // any node receives it.
                family.InitPropertiesEvaluator();
                return family;
            }
            catch
            {
                return null;
            }
        }

        private static FactoryAssetInstanceModel GetAssetInstanceForAssetLink(Lnk link)
        {
            string content = VaultLinkMgr.GetLinkedAssetInstanceData(link.Id);
            FactoryAssetInstanceModel assetInstance = null;
            try
            {
                // Only content that starts with the VERSION_1 prefix is deserialized; any other
                // content leaves assetInstance null. Null content makes StartsWith throw, and the
                // catch turns that into null as well.
                if (content.StartsWith(VERSION_1))
                {
                    string pureContent = content.Substring(VERSION_1.Length);
                    assetInstance = SerializableUtil.DeserializeFromString<FactoryAssetInstanceModel>(pureContent);
                }
            }
            catch
            {
                return null;
            }
            if (assetInstance == null)
            {
                return assetInstance;
            }
            // InitPropertiesEvaluator is called with null on each instance that was read
            // successfully.
            assetInstance.InitPropertiesEvaluator(null);
            return assetInstance;
        }
    }
}
