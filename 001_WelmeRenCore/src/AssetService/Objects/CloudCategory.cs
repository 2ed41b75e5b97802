using WelmeRen.Core.AssetService.Adapters;
using System;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// A CloudCategory extends ServerCategory with the path of the category on the server.
    /// </summary>
    public sealed class CloudCategory : ServerCategory
    {
        public CloudCategory(AssetDataAdapter adapter, string cloudCategoryPath) : base(adapter)
        {
            ServerCategoryPath = cloudCategoryPath;
        }

        public Category GetCategoryByPath(string path)
        {
            // Every category in the tree is cast to CloudCategory, and any other kind throws
            // InvalidCastException. The comparison ignores case, and a null ServerCategoryPath
            // throws.
            return FindMatchingCategory((cat) => { return ((CloudCategory)cat).ServerCategoryPath.Equals(path, StringComparison.OrdinalIgnoreCase); });
        }
    }
}
