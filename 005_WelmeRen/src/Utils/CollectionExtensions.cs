using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WelmeRen.Utils
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Items are added one at a time, so other threads can see the bag partly filled.
        /// </summary>
        public static void AddFromEnumerable<T>(this ConcurrentBag<T> bag, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                bag.Add(item);
            }
        }

        /// <summary>
        /// Adds the pairs; a key already present throws, as Dictionary.Add does.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            // When a duplicate key throws, the pairs before it stay added.
            foreach (var pair in pairs)
            {
                dictionary.Add(pair.Key, pair.Value);
            }
        }
    }
}
