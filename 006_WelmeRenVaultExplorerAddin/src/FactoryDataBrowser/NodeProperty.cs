/*
 * Describes one row of the property panel: a name, display name, value and tooltip, the category
 * it groups under, the display level used to filter it, and the DataNode it belongs to. CompareTo
 * sorts by the category's ToString, which is its display name, and then by the property display
 * name; both comparisons are culture-sensitive.
 */
using System;


namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    /// <summary>
    /// 数据结点的Property，用于显示该节点的属性
    /// </summary>
	public class NodeProperty:IComparable<NodeProperty>
    {
        /// <summary>
        /// 关联的数据节点
        /// </summary>
        public DataNode Owner { get; internal set; }

        /// <summary>
        /// Property的名字
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Property的显示名
        /// </summary>
        public string PropertyDisplayName { get; set; }

        /// <summary>
        /// Property的值
        /// </summary>
        public string PropertyValue { get; set; }

        /// <summary>
        /// Property的分组
        /// </summary>
        public PropertyCategory Category { get; set; }

        /// <summary>
        /// 鼠标移动到Property名字上的提示
        /// </summary>
        public string FactoryTooltips { get; set; }

        /// <summary>
        /// Decides which view node types show this property. ViewNode.Properties shows only Asset
        /// level on asset nodes, every level but Instance on config nodes, and all levels on
        /// instance nodes.
        /// </summary>
        public DisplayLevel Level { get; set; }

        /// <summary>
        /// 比较函数，方便排序
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(NodeProperty other)
        {
            int ret;
            ret = Category.ToString().CompareTo(other.Category.ToString());
            if (ret != 0)
            {
                return ret;
            }
            ret = this.PropertyDisplayName.CompareTo(other.PropertyDisplayName);
            if (ret != 0)
            {
                return ret;
            }

            return 0;
        }
    }
}
