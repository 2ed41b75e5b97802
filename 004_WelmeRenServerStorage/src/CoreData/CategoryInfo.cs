using System.Collections.Generic;

namespace WelmeRen.Server.CoreData
{
    /// <summary>
    /// A node of the server's system category tree.
    /// </summary>
    public class CategoryInfo
    {
        public CategoryInfo()
        {
            Children = new List<CategoryInfo>();
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// The server path of the category, such as "/Pumps/Centrifugal".
        /// </summary>
        public string Path { get; set; }

        public List<CategoryInfo> Children { get; set; }
    }
}
