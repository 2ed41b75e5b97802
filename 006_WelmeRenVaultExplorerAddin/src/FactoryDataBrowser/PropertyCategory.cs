using System;


namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    /// <summary>
    /// 属性面板上的分组
    /// </summary>
	public class PropertyCategory : IComparable<PropertyCategory>
	{
        /// <summary>
        /// 分组的名字
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 分组的显示名
        /// </summary>
        public string CategoryDisplayName { get; set; }

        /// <summary>
        /// 在界面的排序
        /// </summary>
        public int SortOrder { get; set; }


        /// <summary>
        /// 比较函数，方便排序
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(PropertyCategory other)
        {
            // Ordering by SortOrder alone; the convertor assigns 1 to key parameters and 2 to 6 to
            // the property groups.
            return SortOrder.CompareTo(other.SortOrder);
        }

        /// <summary>
        /// 重载判等函数，方便使用Distinct
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality uses CategoryName and SortOrder only, so two categories differing just in
            // display name compare equal.
            if(!(obj is PropertyCategory))
            {
                return false;
            }
            PropertyCategory other = obj as PropertyCategory;
            if(this.CategoryName != other.CategoryName)
            {
                return false;
            }
            if(this.SortOrder != other.SortOrder)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The hash uses CategoryName and SortOrder, matching Equals, so hash-based
        /// Distinct or dictionaries merge equal categories.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((CategoryName == null ? 0 : CategoryName.GetHashCode()) * 397) ^ SortOrder;
            }
        }

        /// <summary>
        /// 返回显示名
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.CategoryDisplayName;
        }
    }
}
