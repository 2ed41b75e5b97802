/*
 * Names each resource property as an enum member, covering type, identity, authorship, placement,
 * publishing state and feedback; values run from 0 in declared order.
 */
namespace WelmeRen.Web.Storage.CaaS
{
    /// <summary>
    /// Defines the required and optional properties for each resource.
    /// </summary>
    public enum CaasPropertyType
    {
        ContentType,
        ContentSubType,
        Id,
        Version,
        Namespace,
        CaasIdentity,
        Title,
        Languages,
        ProductVersions,
        UnitOfMeasures,
        Author,
        AuthorId,
        Owner,
        ParentIds,
        ServiceIds,
        UseAsDefault,
        Categories,
        Collections,
        Availability,
        PublishStatus,
        Visibility,
        Rating,
        Comment,
    }
}
