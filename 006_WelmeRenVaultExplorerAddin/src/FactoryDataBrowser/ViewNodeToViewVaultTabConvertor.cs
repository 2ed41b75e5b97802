/*
 * Renders a ViewNode tree into a DevExpress TreeList: Convert clears the list, then appends the
 * root and its descendants depth-first. The TreeList is kept in a field so the recursive method
 * can append to it without passing it along. A control that is not a TreeList leaves everything
 * unchanged.
 */
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;


namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    class ViewNodeToViewVaultTabConvertor : IViewNodeToViewConvertor
    {
        private TreeList _treeList;
        public void Convert(ViewNode node, object viewControl)
        {
            _treeList = viewControl as TreeList;
            if (_treeList == null)
            {
                return;
            }
            _treeList.ClearNodes();
            ConvertViewNodeToTreeNode(node, null);
        }

        /// <summary>
        /// 从父结点开始递归的插入节点，可以保证树状的方向和ViewNode的一样
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parentTreeNode"></param>
        private void ConvertViewNodeToTreeNode(ViewNode node, TreeListNode parentTreeNode)
        {
            // Parents are appended before their children, so each child can name an existing
            // TreeListNode as its parent. The columns hold name, quantity, key parameters (config
            // and instance nodes only), tag and instance properties (instance nodes only). The
            // ViewNode itself is stored as the row's tag.
            TreeListNode newTreeNode = _treeList.AppendNode(
                new object[] { node.Name,
                    node.Quantity,
                    node.NodeType == ViewNodeType.AssetConfig || node.NodeType == ViewNodeType.AssetInstance ? node.KeyParameters : string.Empty,
                    node.NodeType == ViewNodeType.AssetInstance ? node.AssetTag : string.Empty,
                    node.NodeType == ViewNodeType.AssetInstance ? node.InstanceProperties : string.Empty },
                parentTreeNode,
                node);
            // Image indexes 0 to 3 follow the view type; any unlisted type gets the instance
            // image, 3.
            switch (node.NodeType)
            {
                case ViewNodeType.Layout:
                    newTreeNode.ImageIndex = 0;
                    newTreeNode.SelectImageIndex = 0;
                    break;
                case ViewNodeType.Asset:
                    newTreeNode.ImageIndex = 1;
                    newTreeNode.SelectImageIndex = 1;
                    break;
                case ViewNodeType.AssetConfig:
                    newTreeNode.ImageIndex = 2;
                    newTreeNode.SelectImageIndex = 2;
                    break;
                case ViewNodeType.AssetInstance:
                default:
                    newTreeNode.ImageIndex = 3;
                    newTreeNode.SelectImageIndex = 3;
                    break;
            }
            foreach (ViewNode childNode in node.Children)
            {
                ConvertViewNodeToTreeNode(childNode, newTreeNode);
            }
        }
    }
}
