/*
 * Holds one node of the data tree that the browser builds from the vault: its identity, display
 * data, linked asset family or instance, and the property list shown in the property panel. Nodes
 * link both ways through Parent and Children, and the convertor sorts each Children list with
 * CompareTo, so siblings group by NodeType first and by Name second. LeafNodesNumber walks that
 * tree recursively to give the quantity shown for a node.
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
    /// DataNode是FactoryDataBrowser控件底层数据对象。
    /// 它实现了IComparable接口，使得可以按类型、名字排序。
    /// </summary>
	public class DataNode:IComparable<DataNode>
	{
        /// <summary>
        /// 数据ID，唯一标识本对象
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 数据的名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 节点关系（Uses, WhereUsed）
        /// </summary>
        public RelationType Relation { get; set; }

        /// <summary>
        /// 数据类型(Layout, Asset, Instance)
        /// </summary>
        public DataNodeType NodeType { get; set; }

        /// <summary>
        /// 数据树上的父节点
        /// </summary>
        public DataNode Parent { get; set; }

        /// <summary>
        /// 数据树上的子节点，排序过的
        /// </summary>
        public List<DataNode> Children { get; set; }

        /// <summary>
        /// 显示的缩略图
        /// </summary>
        public Image Thumbnail { get; set; }

        /// <summary>
        /// 关键参数
        /// </summary>
        public string KeyParamters { get; set; }

        /// <summary>
        /// 属性标记
        /// </summary>
        public string AssetTag { get; set; }

        /// <summary>
        /// AssetObject的属性
        /// </summary>
        public string InstanceProperties { get; set; }

        /// <summary>
        /// Asset的Vault内部ID
        /// </summary>
        public string DefinitionID { get; set; }

        /// <summary>
        /// 对应属性面板上的Property内容
        /// </summary>
        public List<NodeProperty> Properties { get; set; }

        /// <summary>
        /// 如果是Asset或AssetInstance节点，该属性保存家族信息，用于调入asset
        /// </summary>
        public Family AssetFamily { get; set; }

        /// <summary>
        /// 对于AssetConfig保存code，用于调入asset instance
        /// </summary>
        public FactoryAssetInstanceModel AssetInstance { get; set; }

        /// <summary>
        /// 以当前节点为结点的子树的叶节点个数
        /// </summary>
        public long LeafNodesNumber
        {
            get
            {
                // A node whose Children list is null or empty counts as one leaf, so an empty
                // layout counts as 1, not 0.
                if (Children == null || Children.Count <= 0)
                {
                    return 1;
                }
                else
                {
                    // Sums the leaf counts of the whole subtree. For a layout holding one
                    // sub-layout with three assets and one empty sub-layout, this gives 3 + 1 = 4.
                    // There is no cycle guard here, so the tree must be acyclic, as the uses
                    // conversion builds it.
                    long leafNodesNumber = 0;
                    foreach (DataNode node in Children)
                    {
                        leafNodesNumber += node.LeafNodesNumber;
                    }
                    return leafNodesNumber;
                }
            }
        }

        /// <summary>
        /// 比较函数，方便排序
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(DataNode other)
        {
            int ret;
            // Compares the NodeType enum values first, so nodes of one type stay together whatever
            // their names.
            ret = NodeType.CompareTo(other.NodeType);
            if (ret != 0)
            {
                return ret;
            }
            // Ties are broken on Name with string.CompareTo, which is culture-sensitive; equal
            // type and equal name give 0.
            ret = Name.CompareTo(other.Name);
            if (ret != 0)
            {
                return ret;
            }
            
            return 0;
        }
	}
}
