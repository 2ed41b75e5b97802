/*
 * Wraps a List<T> so that each IList<T> member runs under one private lock, which makes every
 * single call atomic. A sequence of calls is not atomic. A caller that reads Count and then
 * indexes may find the list changed between the two calls.
 */
using System.Collections;
using System.Collections.Generic;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// A list whose members take one lock; enumeration runs over a copy, so the list may change
    /// while it is enumerated.
    /// </summary>
    public class ThreadSafeList<T> : IList<T>
    {
        private readonly List<T> m_items = new List<T>();
        private readonly object m_lock = new object();

        public T this[int index]
        {
            get { lock (m_lock) { return m_items[index]; } }
            set { lock (m_lock) { m_items[index] = value; } }
        }

        public int Count
        {
            get { lock (m_lock) { return m_items.Count; } }
        }

        public bool IsReadOnly => false;

        public void Add(T item)
        {
            lock (m_lock) { m_items.Add(item); }
        }

        public void Clear()
        {
            lock (m_lock) { m_items.Clear(); }
        }

        public bool Contains(T item)
        {
            lock (m_lock) { return m_items.Contains(item); }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (m_lock) { m_items.CopyTo(array, arrayIndex); }
        }

        public int IndexOf(T item)
        {
            lock (m_lock) { return m_items.IndexOf(item); }
        }

        public void Insert(int index, T item)
        {
            lock (m_lock) { m_items.Insert(index, item); }
        }

        public bool Remove(T item)
        {
            lock (m_lock) { return m_items.Remove(item); }
        }

        public void RemoveAt(int index)
        {
            lock (m_lock) { m_items.RemoveAt(index); }
        }

        /// <summary>
        /// Returns a copy taken under the lock; later changes to the list do not affect it.
        /// </summary>
        public T[] ToArray()
        {
            lock (m_lock) { return m_items.ToArray(); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot taken at this call, so an Add or Remove during a foreach
            // neither throws nor appears in the loop.
            return ((IEnumerable<T>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
