using System.Collections.Generic;
using System.Threading.Tasks;

namespace System.Threading.Async
{
    /// <summary>
    /// A semaphore whose waits are tasks: WaitAsync completes at once while the count is above
    /// zero, else when a Release hands it a unit; waiters are served in order.
    /// </summary>
    public sealed class AsyncSemaphore : IDisposable
    {
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private int _currentCount;
        private bool _disposed;

        public AsyncSemaphore()
            : this(0)
        {
        }

        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0)
                throw new ArgumentOutOfRangeException("initialCount");
            _currentCount = initialCount;
        }

        public int CurrentCount
        {
            get { lock (_waiters) { return _currentCount; } }
        }

        public Task WaitAsync()
        {
            lock (_waiters)
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().Name);
                if (_currentCount > 0)
                {
                    _currentCount--;
                    return Task.FromResult(true);
                }
                var waiter = new TaskCompletionSource<bool>();
                _waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        public void Release()
        {
            TaskCompletionSource<bool> waiter = null;
            lock (_waiters)
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().Name);
                if (_waiters.Count > 0)
                    waiter = _waiters.Dequeue();
                else
                    _currentCount++;
            }
            // Completed outside the lock, since the waiter's continuations may run inline.
            waiter?.SetResult(true);
        }

        /// <summary>
        /// Cancels the waits still pending.
        /// </summary>
        public void Dispose()
        {
            TaskCompletionSource<bool>[] waiters;
            lock (_waiters)
            {
                if (_disposed)
                    return;
                _disposed = true;
                waiters = _waiters.ToArray();
                _waiters.Clear();
            }
            foreach (var waiter in waiters)
                waiter.TrySetCanceled();
        }
    }
}
