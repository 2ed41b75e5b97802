using System.Collections.Concurrent;

namespace WelmeRen.Server.Storage
{
    /// <summary>
    /// ConcurrentBag.Clear, which net48 lacks (FactoryServerRequests.DownloadFamily calls it).
    /// </summary>
    internal static class ConcurrentBagExtensions
    {
        public static void Clear<T>(this ConcurrentBag<T> bag)
        {
            T item;
            while (bag.TryTake(out item))
            {
            }
        }
    }
}
