/*
 * Observable collection that applies a whole batch of adds or removes while holding back per-item
 * change events, then raises a single Reset so bound views rebuild once. The notifications still
 * go through the dispatcher-aware base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace WelmeRen.Core.Wpf.Extensions
{
    public class AddRangeObservableCollection<T> : DispatcherNotifiedObservableCollection<T>
    {
        private bool _suppressNotification = false;

        public AddRangeObservableCollection()
            : base()
        { }

        public AddRangeObservableCollection(List<T> list)
            : base(list)
        { }

        public AddRangeObservableCollection(IEnumerable<T> collection)
            : base(collection)
        { }

        /// <summary>
        /// While the flag is set, per-item collection events are dropped, though
        /// ObservableCollection still raises its Count and indexer property changes for each item.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            _suppressNotification = true;

            try
            {
                foreach (T item in list)
                {
                    Add(item);
                }
            }
            finally
            {
                // The finally clears the flag even when enumerating list throws; in that case the
                // items handled so far stay in the collection and no Reset is raised.
                _suppressNotification = false;
            }

            // Raised even for an empty list. Adding three items produces one Reset instead of
            // three Add events.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            _suppressNotification = true;

            try
            {
                foreach (T item in list)
                {
                    // Items not present are skipped by Remove, and each entry removes only the
                    // first equal item.
                    Remove(item);
                }
            }
            finally
            {
                _suppressNotification = false;
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
