/*
 * Turns a DataNode relation tree into a ViewNode display tree at three levels of detail: by asset,
 * by asset configuration, and by single instance. Each convertor's Convert dispatches on the
 * root's Relation. Uses starts from a layout and groups its non-layout children, and WhereUsed
 * starts from an asset and groups the nodes that reference it. Grouping goes through string-keyed
 * dictionaries, first on DefinitionID and, from the config level down, also on KeyParamters, so
 * repeated occurrences collapse into one ViewNode whose DataNodes holds them all. Every built node
 * gets a fresh Children list and a Parent set by the node that adds it, and the returned root has
 * a null Parent.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    /// <summary>
    /// Coarsest level. A Uses tree shows layouts plus one Asset node per distinct DefinitionID, and
    /// a WhereUsed tree shows the asset with one Layout node per distinct DefinitionID among the
    /// nodes that reference it.
    /// </summary>
    public class DataNodeToViewNodeAssetLevelConvertor : IDataNodeToViewNodeConvertor
    {
        public ViewNode Convert(DataNode dataNode)
        {
            // 不支持AttacheTo PartOf等数据处理，只考虑常规结构化数据结构
            switch (dataNode.Relation)
            {
                case RelationType.Uses:
                    return ConvertUses(dataNode);
                case RelationType.WhereUsed:
                    return ConvertWhereUsed(dataNode);
            }

            // Reached for every other Relation value, so the caller receives null instead of a
            // tree.
            return null;
        }

        /// <summary>
        /// Builds the Layout node for layoutDataNode, recursing into nested layouts and collapsing
        /// every other child into one Asset node per DefinitionID. A null Children list yields a
        /// Layout node with an empty Children list. Nested layouts are added during the scan and
        /// Asset nodes after it, so nested layouts come before all Asset nodes in Children.
        /// </summary>
        private ViewNode ConvertUses(DataNode layoutDataNode)
        {
            ViewNode viewNode = new ViewNode();
            viewNode.DataNodes = new List<DataNode>() { layoutDataNode };
            viewNode.Parent = null;
            viewNode.Name = layoutDataNode.Name;
            viewNode.NodeType = ViewNodeType.Layout;
            viewNode.Children = new List<ViewNode>();
            if (layoutDataNode.Children == null)
                return viewNode;

            // DataNode为具体文件，当同一个Layout文件内存在多实例时，需要将其合并到一个ViewNode中进行展示
            var dic = new Dictionary<string, List<DataNode>>();

            foreach (var childDataNode in layoutDataNode.Children)
            {
                // 子Layout递归调用形成树形结构
                if (childDataNode.NodeType == DataNodeType.Layout)
                {
                    var childViewNode = ConvertUses(childDataNode);
                    // The recursive call returns a root whose Parent is null, and this assignment
                    // links the subtree into the tree so that walking upward through Parent works.
                    childViewNode.Parent = viewNode;

                    viewNode.Children.Add(childViewNode);

                    continue;
                }

                // Example: children A and B with DefinitionID d1 and C with d2 give the entries d1
                // [A, B] and d2 [C], which later become two Asset nodes. A null DefinitionID would
                // make the dictionary throw.
                if (dic.ContainsKey(childDataNode.DefinitionID))
                {
                    dic[childDataNode.DefinitionID].Add(childDataNode);
                }
                else
                {
                    dic[childDataNode.DefinitionID] = new List<DataNode>() { childDataNode };
                }
            }

            foreach (var key in dic.Keys)
            {
                var viewNodeAsset = new ViewNode();
                viewNodeAsset.DataNodes = dic[key];
                viewNodeAsset.Parent = viewNode;
                // A list is only created together with its first node, so index 0 always exists,
                // and the group is named after its first occurrence.
                viewNodeAsset.Name = dic[key][0].Name;
                viewNodeAsset.NodeType = ViewNodeType.Asset;
                viewNodeAsset.Children = new List<ViewNode>();

                viewNode.Children.Add(viewNodeAsset);
            }

            return viewNode;
        }

        /// <summary>
        /// Builds the inverse view. The asset is the root, and each distinct DefinitionID among its
        /// children, which are the nodes that reference it, becomes one Layout node. There is no
        /// recursion here, so the result has only two levels.
        /// </summary>
        private ViewNode ConvertWhereUsed(DataNode assetDataNode)
        {
            var viewNode = new ViewNode();
            viewNode.Parent = null;
            viewNode.Children = new List<ViewNode>();
            viewNode.DataNodes = new List<DataNode>() { assetDataNode };
            viewNode.Name = assetDataNode.Name;
            viewNode.NodeType = ViewNodeType.Asset;

            // DataNode为具体文件，当同一个Layout文件内存在多实例时，需要将其合并到一个ViewNode中进行展示
            var dic = new Dictionary<string, List<DataNode>>();

            foreach (var childDataNode in assetDataNode.Children)
            {
                if (dic.ContainsKey(childDataNode.DefinitionID))
                {
                    dic[childDataNode.DefinitionID].Add(childDataNode);
                }
                else
                {
                    dic[childDataNode.DefinitionID] = new List<DataNode>() { childDataNode };
                }
            }

            foreach (var key in dic.Keys)
            {
                var viewNodeLayout = new ViewNode();
                viewNodeLayout.DataNodes = dic[key];
                viewNodeLayout.NodeType = ViewNodeType.Layout;
                viewNodeLayout.Parent = viewNode;
                viewNodeLayout.Children = new List<ViewNode>();
                // The Layout node takes the name of the first referencing node in its group.
                viewNodeLayout.Name = dic[key][0].Name;

                viewNode.Children.Add(viewNodeLayout);
            }

            return viewNode;
        }
    }

    /// <summary>
    /// Middle level. It adds a split by KeyParamters, so occurrences of one asset with different
    /// key parameters appear as separate AssetConfig nodes.
    /// </summary>
    class DataNodeToViewNodeConfigLevelConvertor : IDataNodeToViewNodeConvertor
    {
        public ViewNode Convert(DataNode dataNode)
        {
            // 不支持AttacheTo PartOf等数据处理，只考虑常规结构化数据结构
            switch (dataNode.Relation)
            {
                case RelationType.Uses:
                    return ConvertUses(dataNode);
                case RelationType.WhereUsed:
                    return ConvertWhereUsed(dataNode);
            }

            return null;
        }

        /// <summary>
        /// Matches the asset-level ConvertUses, except that each Asset node also receives
        /// AssetConfig children, and nested layouts recurse into this method, so they are split by
        /// config too.
        /// </summary>
        private ViewNode ConvertUses(DataNode layoutDataNode)
        {
            ViewNode viewNode = new ViewNode();
            viewNode.DataNodes = new List<DataNode>() { layoutDataNode };
            viewNode.Parent = null;
            viewNode.Name = layoutDataNode.Name;
            viewNode.NodeType = ViewNodeType.Layout;
            viewNode.Children = new List<ViewNode>();
            if (layoutDataNode.Children == null)
                return viewNode;

            // DataNode为具体文件，当同一个Layout文件内存在多实例时，需要将其合并到一个ViewNode中进行展示
            var dic = new Dictionary<string, List<DataNode>>();

            foreach (var childDataNode in layoutDataNode.Children)
            {
                if (childDataNode.NodeType == DataNodeType.Layout)
                {
                    var childViewNode = ConvertUses(childDataNode);
                    childViewNode.Parent = viewNode;

                    viewNode.Children.Add(childViewNode);

                    continue;
                }

                if (dic.ContainsKey(childDataNode.DefinitionID))
                {
                    dic[childDataNode.DefinitionID].Add(childDataNode);
                }
                else
                {
                    dic[childDataNode.DefinitionID] = new List<DataNode>() { childDataNode };
                }
            }

            foreach (var key in dic.Keys)
            {
                var viewNodeAsset = new ViewNode();
                viewNodeAsset.DataNodes = dic[key];
                viewNodeAsset.Parent = viewNode;
                viewNodeAsset.Name = dic[key][0].Name;
                viewNodeAsset.NodeType = ViewNodeType.Asset;
                viewNodeAsset.Children = new List<ViewNode>();

                viewNode.Children.Add(viewNodeAsset);

                // Regroups this asset's occurrences by KeyParamters. Continuing the example with A
                // (k1) and B (k2) under d1, the Asset node d1 gets two AssetConfig children, [A]
                // and [B]. If both had k1, it would get one child holding [A, B].
                var dicConfig = new Dictionary<string, List<DataNode>>();
                foreach (var dataNode in dic[key])
                {
                    if (dicConfig.ContainsKey(dataNode.KeyParamters))
                    {
                        dicConfig[dataNode.KeyParamters].Add(dataNode);
                    }
                    else
                    {
                        dicConfig[dataNode.KeyParamters] = new List<DataNode>() { dataNode };
                    }
                }

                foreach (var keyConfig in dicConfig.Keys)
                {
                    var viewNodeAssetConfig = new ViewNode();
                    viewNodeAssetConfig.DataNodes = dicConfig[keyConfig];
                    viewNodeAssetConfig.Parent = viewNodeAsset;
                    // Named after the first node of its config group.
                    viewNodeAssetConfig.Name = dicConfig[keyConfig][0].Name;
                    viewNodeAssetConfig.NodeType = ViewNodeType.AssetConfig;
                    viewNodeAssetConfig.Children = new List<ViewNode>();

                    viewNodeAsset.Children.Add(viewNodeAssetConfig);
                }
            }

            return viewNode;
        }

        /// <summary>
        /// Inverse view with the config split placed first. The asset is the root, then comes one
        /// AssetConfig node per KeyParamters value among the referencing children, then one Layout
        /// node per DefinitionID inside each config group.
        /// </summary>
        private ViewNode ConvertWhereUsed(DataNode assetDataNode)
        {
            var viewNode = new ViewNode();
            viewNode.Parent = null;
            viewNode.Children = new List<ViewNode>();
            viewNode.DataNodes = new List<DataNode>() { assetDataNode };
            viewNode.Name = assetDataNode.Name;
            viewNode.NodeType = ViewNodeType.Asset;

            // DataNode为具体文件，当同一个Layout文件内存在多实例时，需要将其合并到一个ViewNode中进行展示
            var dic = new Dictionary<string, List<DataNode>>();

            // Groups by KeyParamters first. A null KeyParamters value would make the dictionary
            // throw, as a null DefinitionID would.
            foreach (var childDataNode in assetDataNode.Children)
            {
                if (dic.ContainsKey(childDataNode.KeyParamters))
                {
                    dic[childDataNode.KeyParamters].Add(childDataNode);
                }
                else
                {
                    dic[childDataNode.KeyParamters] = new List<DataNode>() { childDataNode };
                }
            }

            foreach (var key in dic.Keys)
            {
                var dataNodesConfig = dic[key];

                var viewNodeConfig = new ViewNode();
                viewNodeConfig.DataNodes = dataNodesConfig;
                viewNodeConfig.NodeType = ViewNodeType.AssetConfig;
                viewNodeConfig.Children = new List<ViewNode>();
                // Config nodes here take the root asset's name, not a child's, so sibling configs
                // all show the same name and differ only in their DataNodes.
                viewNodeConfig.Name = assetDataNode.Name;
                viewNodeConfig.Parent = viewNode;

                viewNode.Children.Add(viewNodeConfig);

                // Within one config, referencing nodes that share a DefinitionID collapse into one
                // Layout node, so the same layout can appear under several configs.
                var dicLayout = new Dictionary<string, List<DataNode>>();
                foreach (var dataNodeConfig in dataNodesConfig)
                {
                    if (dicLayout.ContainsKey(dataNodeConfig.DefinitionID))
                    {
                        dicLayout[dataNodeConfig.DefinitionID].Add(dataNodeConfig);
                    }
                    else
                    {
                        dicLayout[dataNodeConfig.DefinitionID] = new List<DataNode>() { dataNodeConfig };
                    }
                }

                foreach (var keyLayout in dicLayout.Keys)
                {
                    var dataNodes = dicLayout[keyLayout];

                    var viewNodeLayout = new ViewNode();
                    viewNodeLayout.DataNodes = dataNodes;
                    viewNodeLayout.NodeType = ViewNodeType.Layout;
                    viewNodeLayout.Children = new List<ViewNode>();
                    // The Layout node takes the name of the first node in its DefinitionID group.
                    viewNodeLayout.Name = dataNodes[0].Name;
                    viewNodeLayout.Parent = viewNodeConfig;

                    viewNodeConfig.Children.Add(viewNodeLayout);
                }
            }

            return viewNode;
        }
    }

    /// <summary>
    /// Finest level. Below each AssetConfig group, every occurrence gets its own AssetInstance node
    /// holding a single DataNode, so nothing is merged at the bottom of the tree.
    /// </summary>
    class DataNodeToViewNodeInstanceLevelConvertor : IDataNodeToViewNodeConvertor
    {
        public ViewNode Convert(DataNode dataNode)
        {
            // 不支持AttacheTo PartOf等数据处理，只考虑常规结构化数据结构
            switch (dataNode.Relation)
            {
                case RelationType.Uses:
                    return ConvertUses(dataNode);
                case RelationType.WhereUsed:
                    return ConvertWhereUsed(dataNode);
            }

            return null;
        }

        private ViewNode ConvertUses(DataNode layoutDataNode)
        {
            ViewNode viewNode = new ViewNode();
            viewNode.DataNodes = new List<DataNode>() { layoutDataNode };
            viewNode.Parent = null;
            viewNode.Name = layoutDataNode.Name;
            viewNode.NodeType = ViewNodeType.Layout;
            viewNode.Children = new List<ViewNode>();
            if (layoutDataNode.Children == null)
                return viewNode;

            // DataNode为具体文件，当同一个Layout文件内存在多实例时，需要将其合并到一个ViewNode中进行展示
            var dic = new Dictionary<string, List<DataNode>>();

            foreach (var childDataNode in layoutDataNode.Children)
            {
                // Nested layouts recurse into this instance-level method, so their assets are also
                // expanded down to instances.
                if (childDataNode.NodeType == DataNodeType.Layout)
                {
                    var childViewNode = ConvertUses(childDataNode);
                    childViewNode.Parent = viewNode;

                    viewNode.Children.Add(childViewNode);

                    continue;
                }

                if (dic.ContainsKey(childDataNode.DefinitionID))
                {
                    dic[childDataNode.DefinitionID].Add(childDataNode);
                }
                else
                {
                    dic[childDataNode.DefinitionID] = new List<DataNode>() { childDataNode };
                }
            }

            foreach (var key in dic.Keys)
            {
                var dataNodes = dic[key];

                var viewNodeAsset = new ViewNode();
                viewNodeAsset.DataNodes = dataNodes;
                viewNodeAsset.Name = dataNodes[0].Name;
                viewNodeAsset.NodeType = ViewNodeType.Asset;
                viewNodeAsset.Children = new List<ViewNode>();
                viewNodeAsset.Parent = viewNode;
                viewNode.Children.Add(viewNodeAsset);

                // Splits this asset's occurrences by KeyParamters, in the same way as the
                // config-level convertor.
                var dicConfig = new Dictionary<string, List<DataNode>>();

                foreach (var dataNode in dataNodes)
                {
                    if (dicConfig.ContainsKey(dataNode.KeyParamters))
                    {
                        dicConfig[dataNode.KeyParamters].Add(dataNode);
                    }
                    else
                    {
                        dicConfig[dataNode.KeyParamters] = new List<DataNode>() { dataNode };
                    }
                }

                foreach (var keyConfig in dicConfig.Keys)
                {
                    var dataNodesConfig = dicConfig[keyConfig];

                    var viewNodeAssetConfig = new ViewNode();
                    viewNodeAssetConfig.DataNodes = dataNodesConfig;
                    viewNodeAssetConfig.Name = dataNodesConfig[0].Name;
                    viewNodeAssetConfig.NodeType = ViewNodeType.AssetConfig;
                    viewNodeAssetConfig.Children = new List<ViewNode>();
                    viewNodeAssetConfig.Parent = viewNodeAsset;

                    viewNodeAsset.Children.Add(viewNodeAssetConfig);

                    // No grouping happens at this step. An AssetConfig group of three nodes yields
                    // three AssetInstance leaves, each wrapping one DataNode and named after it.
                    foreach (var dataNodesInstance in dataNodesConfig)
                    {
                        var viewNodeAssetInstance = new ViewNode();
                        viewNodeAssetInstance.DataNodes = new List<DataNode>() { dataNodesInstance };
                        viewNodeAssetInstance.Name = dataNodesInstance.Name;
                        viewNodeAssetInstance.NodeType = ViewNodeType.AssetInstance;
                        viewNodeAssetInstance.Children = new List<ViewNode>();
                        viewNodeAssetInstance.Parent = viewNodeAssetConfig;

                        viewNodeAssetConfig.Children.Add(viewNodeAssetInstance);
                    }
                }
            }

            return viewNode;
        }

        /// <summary>
        /// Inverse view that ends in one leaf per occurrence. Below the asset root there is an
        /// AssetConfig node per KeyParamters value. Under each, every referencing node gets an
        /// AssetInstance node holding that node, with a single Layout child holding the same node.
        /// </summary>
        private ViewNode ConvertWhereUsed(DataNode assetDataNode)
        {
            var viewNode = new ViewNode();
            viewNode.Parent = null;
            viewNode.Children = new List<ViewNode>();
            viewNode.DataNodes = new List<DataNode>() { assetDataNode };
            viewNode.Name = assetDataNode.Name;
            viewNode.NodeType = ViewNodeType.Asset;

            // DataNode为具体文件，当同一个Layout文件内存在多实例时，需要将其合并到一个ViewNode中进行展示
            var dic = new Dictionary<string, List<DataNode>>();

            foreach (var childDataNode in assetDataNode.Children)
            {
                if (dic.ContainsKey(childDataNode.KeyParamters))
                {
                    dic[childDataNode.KeyParamters].Add(childDataNode);
                }
                else
                {
                    dic[childDataNode.KeyParamters] = new List<DataNode>() { childDataNode };
                }
            }

            foreach (var key in dic.Keys)
            {
                var dataNodesConfig = dic[key];

                var viewNodeConfig = new ViewNode();
                viewNodeConfig.DataNodes = dataNodesConfig;
                viewNodeConfig.NodeType = ViewNodeType.AssetConfig;
                viewNodeConfig.Children = new List<ViewNode>();
                // As at the config level, the config node takes the root asset's name.
                viewNodeConfig.Name = assetDataNode.Name;
                viewNodeConfig.Parent = viewNode;

                viewNode.Children.Add(viewNodeConfig);

                var dicLayout = new Dictionary<string/*DefinitionID*/, List<DataNode>>();
                foreach (var dataNodeConfig in dataNodesConfig)
                {
                    if (dicLayout.ContainsKey(dataNodeConfig.DefinitionID))
                    {
                        dicLayout[dataNodeConfig.DefinitionID].Add(dataNodeConfig);
                    }
                    else
                    {
                        dicLayout[dataNodeConfig.DefinitionID] = new List<DataNode>() { dataNodeConfig };
                    }
                }

                // The DefinitionID grouping only orders this loop, because nodes are visited group
                // by group. Each node still becomes its own instance node, so no merged Layout
                // node is built.
                foreach (var keyLayout in dicLayout.Keys)
                {
                    var dataNodesInstance = dicLayout[keyLayout];

                    foreach (var dataNodeInstance in dataNodesInstance)
                    {
                        var viewNodeAssetInstance = new ViewNode();
                        viewNodeAssetInstance.DataNodes = new List<DataNode>() { dataNodeInstance };
                        viewNodeAssetInstance.NodeType = ViewNodeType.AssetInstance;
                        viewNodeAssetInstance.Children = new List<ViewNode>();
                        // The instance node takes the root asset's name, while the Layout leaf
                        // below it takes the referencing node's name.
                        viewNodeAssetInstance.Name = assetDataNode.Name;
                        viewNodeAssetInstance.Parent = viewNodeConfig;
                        viewNodeConfig.Children.Add(viewNodeAssetInstance);

                        var viewNodeLayout = new ViewNode();
                        // Both the instance node and its Layout leaf hold the same DataNode, so
                        // one DataNode appears in two ViewNodes.
                        viewNodeLayout.DataNodes = new List<DataNode>() { dataNodeInstance };
                        viewNodeLayout.NodeType = ViewNodeType.Layout;
                        viewNodeLayout.Children = new List<ViewNode>();
                        viewNodeLayout.Name = dataNodeInstance.Name;
                        viewNodeLayout.Parent = viewNodeAssetInstance;

                        viewNodeAssetInstance.Children.Add(viewNodeLayout);
                    }
                }
            }

            return viewNode;
        }
    }
}
