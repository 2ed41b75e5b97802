using System;

namespace ConsumerHelpers.TokenManagers
{
    public static class TokenManagerFactory
    {
        /// <summary>
        /// A new token manager of the given kind; only the in-memory kind exists here.
        /// </summary>
        public static ITokenManager GetTokenManager(TokenManagerType type)
        {
            if (type != TokenManagerType.InMemoryTokenManager)
            {
                throw new NotSupportedException(type.ToString());
            }

            return new InMemoryTokenManager();
        }
    }
}
