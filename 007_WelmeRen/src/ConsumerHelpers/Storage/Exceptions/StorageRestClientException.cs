using System;

namespace ConsumerHelpers.Storage.Exceptions
{
    /// <summary>
    /// A storage REST request that failed.
    /// </summary>
    [Serializable]
    public class StorageRestClientException : Exception
    {
        public StorageRestClientException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
