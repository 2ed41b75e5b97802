/*
 * Search parameters a query can set, from content type and text query to MaxResults and Start.
 */
namespace WelmeRen.Web.Storage.CaaS
{
    public enum SearchParam
    {
        ContentType,
        ContentSubType,
        Availability,
        Query,
        Category,
        Collection,
        Language,
        MaxResults,
        Start,
        ParentId,
        Id,
        Owner,
        Visibility,
        ServiceId,
        PublishStatus,
        ProductVersion,
    }
}
