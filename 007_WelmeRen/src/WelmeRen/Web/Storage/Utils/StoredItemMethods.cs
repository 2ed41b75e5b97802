using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.Utils
{
    public static class StoredItemMethods
    {
        /// <summary>
        /// The list entry (list.xml) of a stored item at the given server path.
        /// </summary>
        public static SimpleStoredItem CreateSimpleStoredItem(StoredItem storedItem, string path)
        {
            return new SimpleStoredItem
            {
                ParentId = storedItem.parentId,
                ResourceId = storedItem.id,
                Path = path,
                ModifiedTime = storedItem.modified,
                IsFile = storedItem is File,
                Hash = storedItem.hash
            };
        }
    }
}
