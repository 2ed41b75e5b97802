/*
 * Lets consumers await items from a concurrent collection. Each Add stores an item and releases
 * the semaphore once, and each Take waits on the semaphore asynchronously and then removes one
 * item, so the semaphore count tracks the items available to take. The default constructor backs
 * it with a ConcurrentQueue, which gives first-in first-out order.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;


namespace System.Threading.Async
{
    [DebuggerDisplay("Count={Count}")]
    public sealed class AsyncProducerConsumerCollection<T> : IDisposable
    {
        private AsyncSemaphore _semaphore = new AsyncSemaphore();
        private IProducerConsumerCollection<T> _collection;

        public AsyncProducerConsumerCollection()
            : this(new ConcurrentQueue<T>())
        { }

        public AsyncProducerConsumerCollection(IProducerConsumerCollection<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            _collection = collection;
        }

        // Adds an item to the collection
        public void Add(T item)
        {
            if (_collection.TryAdd(item))
                _semaphore.Release();
            else
                throw new InvalidOperationException("Invalid collection");
        }

        // Asynchronously takes an item from the collection
        public Task<T> Take()
        {
            // If the wait faults or is cancelled, these options skip the continuation, so the
            // returned task ends cancelled instead of attempting a take.
            return _semaphore.WaitAsync().ContinueWith(_ =>
            {
                T item;
                if (!_collection.TryTake(out item))
                    throw new InvalidOperationException("Invalid collection");
                return item;
            },TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        public int Count
        {
            get
            {
                return _collection.Count;
            }
        }

        public void Dispose()
        {
            if (_semaphore != null)
            {
                _semaphore.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                _semaphore = null;
            }
        }
    }
}
