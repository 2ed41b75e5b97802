/*
 * Kinds of token manager a factory can build; AwsConsumer asks for the in-memory one.
 */
namespace ConsumerHelpers.TokenManagers
{
    public enum TokenManagerType
    {
        InMemoryTokenManager,
        RegistryTokenManager,
        DatabaseTokenManger,
    }
}
