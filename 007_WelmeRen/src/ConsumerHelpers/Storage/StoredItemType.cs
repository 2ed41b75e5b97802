/*
 * Tells whether a stored item is a file or a folder.
 */
namespace ConsumerHelpers.Storage
{
    public enum StoredItemType
    {
        File,
        Folder,
    }
}
