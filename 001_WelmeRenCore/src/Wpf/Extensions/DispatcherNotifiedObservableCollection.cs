using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace WelmeRen.Core.Wpf.Extensions
{
    /// <summary>
    /// Raises collection change events on the thread of the first subscriber that is a
    /// DispatcherObject, such as a WPF control. This lets changes made on a worker thread reach
    /// bound views on their UI thread.
    /// </summary>
    public class DispatcherNotifiedObservableCollection<T> : ObservableCollection<T>
    {
        public DispatcherNotifiedObservableCollection()
            : base()
        { }

        public DispatcherNotifiedObservableCollection(List<T> list)
            : base(list)
        { }

        public DispatcherNotifiedObservableCollection(IEnumerable<T> collection)
            : base(collection)
        { }
        
        /// <summary>
        /// Overrides the base event so subscribers are stored here and are invoked only by the
        /// OnCollectionChanged below.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler collectionChangedEventHandler = CollectionChanged;

            if (collectionChangedEventHandler != null)
            {
                // Takes the dispatcher of the first handler whose target is a DispatcherObject;
                // handlers on plain objects are skipped, and the result is null when none qualify.
                Dispatcher dispatcher =
                    collectionChangedEventHandler.GetInvocationList().Cast<NotifyCollectionChangedEventHandler>().Select(nh => new { NH = nh, DPO = nh.Target as DispatcherObject }).Where(b => b.DPO != null).Select(b => b.DPO.Dispatcher).FirstOrDefault();

                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    // Invoke blocks the calling thread until the UI thread has rerun this method,
                    // where CheckAccess then succeeds.
                    dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => OnCollectionChanged(e)));
                }
                else
                {
                    // Without a dispatcher, or when already on its thread, every handler runs in
                    // subscription order on the current thread.
                    foreach (NotifyCollectionChangedEventHandler nh in collectionChangedEventHandler.GetInvocationList())
                    {
                        nh.Invoke(this, e);
                    }
                }
            }
        }
    }
}
