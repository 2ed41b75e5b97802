/*
 * Wraps one or more DataNodes as a node of the tree view, with its own Parent, Children and view
 * type. Nearly every value it exposes is read from the first data node, including key parameters,
 * IDs, thumbnail, family, instance and properties. Quantity is the exception and sums leaf counts
 * across all of them. Null or empty data nodes fall back to defaults, which differ per property:
 * an empty string, the None_Value resource, null, zero or an empty list.
 */
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    /// <summary>
    /// 视图结点，该类型是View（树控件）的底层数据，在view相关操作的时候传两种结点的数据
    /// </summary>
    public class ViewNode
    {
        /// <summary>
        /// 保存视图节点的名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 节点类型
        /// </summary>
        public ViewNodeType NodeType { get; set; }

        /// <summary>
        /// 保存在视图上的父节点
        /// </summary>
        public ViewNode Parent { get; set; }

        /// <summary>
        /// 保存在视图上的子节点，排序过的
        /// </summary>
        public List<ViewNode> Children { get; set; }

        /// <summary>
        /// 对应的数据结点，同时支持uses和where used两种方向
        /// </summary>
        public List<DataNode> DataNodes { get; set; }

        /// <summary>
        /// 和父节点的关系
        /// </summary>
        public RelationType Relation
        {
            get
            {
                // With no data nodes the relation defaults to Uses; otherwise the first node
                // decides, and the relations of the other nodes are ignored.
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return RelationType.Uses;
                }
                else
                {
                    return DataNodes[0].Relation;
                }
            }
        }

        /// <summary>
        /// 叶节点的个数，只在layout节点上才有意义
        /// </summary>
        public long Quantity
        {
            get
            {
                // Adds the LeafNodesNumber of every data node. A view node grouping two standalone
                // asset instances shows 2, and one grouping a layout with 3 leaves and another
                // with 1 leaf shows 4. An empty list gives 0.
                if (DataNodes == null)
                {
                    return 0;
                }
                else
                {
                    long quantity = 0;
                    foreach (DataNode node in DataNodes)
                    {
                        quantity += node.LeafNodesNumber;
                    }
                    return quantity;
                }
            }
        }

        /// <summary>
        /// 返回关键参数
        /// </summary>
        public string KeyParameters
        {
            get
            {
                // No data nodes gives an empty string, but a data node with empty key parameters
                // gives the None_Value resource.
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return string.Empty;
                }
                else
                {
                    if (string.IsNullOrEmpty(DataNodes[0].KeyParamters))
                    {
                        return WelmeRen.VaultExplorer.Addin.Properties.Resource.None_Value;
                    }
                    return DataNodes[0].KeyParamters;
                }
            }
        }

        /// <summary>
        /// 返回Asset的实例属性
        /// </summary>
        public string InstanceProperties
        {
            get
            {
                // Unlike KeyParameters, both the empty-list case and the empty-value case return
                // None_Value.
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return WelmeRen.VaultExplorer.Addin.Properties.Resource.None_Value;
                }
                else
                {
                    if (string.IsNullOrEmpty(this.DataNodes[0].InstanceProperties))
                    {
                        return WelmeRen.VaultExplorer.Addin.Properties.Resource.None_Value;
                    }
                    return this.DataNodes[0].InstanceProperties;
                }
            }
        }

        /// <summary>
        /// 返回标记
        /// </summary>
        public string AssetTag
        {
            get
            {
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return WelmeRen.VaultExplorer.Addin.Properties.Resource.None_Value;
                }
                else
                {
                    if (string.IsNullOrEmpty(DataNodes[0].AssetTag))
                    {
                        return WelmeRen.VaultExplorer.Addin.Properties.Resource.None_Value;
                    }
                    return DataNodes[0].AssetTag;
                }
            }
        }

        /// <summary>
        /// 返回Vault内部使用的ID
        /// </summary>
        public string DefinitionID
        {
            get
            {
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return string.Empty;
                }
                else
                {
                    // A where-used view node that is not a layout takes its ID from the data
                    // node's parent. In a where-used tree built by the convertor, layout data
                    // nodes have the asset root as parent, so this yields the asset's vault ID.
                    if (Relation == RelationType.WhereUsed && NodeType != ViewNodeType.Layout && DataNodes[0].Parent != null)
                    {
                        return DataNodes[0].Parent.DefinitionID;
                    }
                    return DataNodes[0].DefinitionID;
                }
            }
        }

        /// <summary>
        /// 返回缩略图
        /// </summary>
        public Image Thumbnail
        {
            get
            {
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return null;
                }
                else
                {
                    // Uses the same parent redirection as DefinitionID, so the thumbnail matches
                    // the ID shown.
                    if (Relation == RelationType.WhereUsed && NodeType != ViewNodeType.Layout && DataNodes[0].Parent != null)
                    {
                        return DataNodes[0].Parent.Thumbnail;
                    }
                    return DataNodes[0].Thumbnail;
                }
            }
        }

        /// <summary>
        /// 数据节点的ID(Guid)
        /// </summary>
        public string ID
        {
            get
            {
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return string.Empty;
                }
                else
                {
                    // For a DataNode made by the convertor, this is a new Guid for uses layouts
                    // and for the where-used root. For asset nodes under a layout and layout nodes
                    // under an asset, it is the link's instance ID.
                    return DataNodes[0].ID;
                }
            }
        }
        /// <summary>
        /// 返回属性面板上显示的内容
        /// </summary>
        public List<NodeProperty> Properties
        {
            get
            {
                List<NodeProperty> retList = new List<NodeProperty>();
                if (DataNodes == null || DataNodes.Count <= 0 || DataNodes[0].Properties == null || DataNodes[0].Properties.Count <= 0)
                {
                    return retList;
                }
                else
                {
                    // Only properties with a non-empty value are shown; the view type then picks
                    // which display levels survive.
                    List<NodeProperty> propsWithValue = DataNodes[0].Properties.FindAll(property => !string.IsNullOrEmpty(property.PropertyValue));
                    if (NodeType == ViewNodeType.Layout)
                    {
                        return new List<NodeProperty>();
                    }
                    else if (NodeType == ViewNodeType.Asset)
                    {
                        // Asset nodes show family-wide data only: the summary and project groups.
                        return propsWithValue.FindAll(nodeProperty => nodeProperty.Level == DisplayLevel.Asset);
                    }
                    else if (NodeType == ViewNodeType.AssetConfig)
                    {
                        // Config nodes also show Config-level data, which is the key parameters
                        // and the descriptor group, but hide the per-instance custom and tag
                        // groups.
                        return propsWithValue.FindAll(nodeProperty => nodeProperty.Level != DisplayLevel.Instance);
                    }
                    else if (NodeType == ViewNodeType.AssetInstance)
                    {
                        // Instance nodes show every non-empty property.
                        return propsWithValue;
                    }
                    else
                    {
                        return new List<NodeProperty>();
                    }
                }
            }
        }

        /// <summary>
        /// 使用界面操作过程获取属性
        /// </summary>
        public Family AssetFamily
        {
            get
            {
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return null;
                }
                else
                {
                    // Only the first data node's family is exposed, as for the other fields.
                    return this.DataNodes[0].AssetFamily;
                }
            }
        }

        /// <summary>
        /// asset instance使用
        /// </summary>
        public FactoryAssetInstanceModel AssetInstance
        {
            get
            {
                if (DataNodes == null || DataNodes.Count <= 0)
                {
                    return null;
                }
                else
                {
                    return this.DataNodes[0].AssetInstance;
                }
            }
        }
    }
}
