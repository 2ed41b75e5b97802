/*
 * Groups a deserialized storage Response with a flag and an item describing its parent folder.
 */
namespace ConsumerHelpers.Storage.Response
{
    public class StorageResponse
    {
        public bool HasParent { get; set; }

        public StorageItem ParentFolder { get; set; }
        
        public XML.Response Response { get; set; }
    }
}
