/*
 * Gives one shared context that runs delegates on a single WPF dispatcher, chosen when Instance is
 * first read. That is the application's dispatcher if a WPF Application exists, else the
 * dispatcher of the calling thread. Blocking calls run inline on that thread and otherwise wait on
 * Dispatcher.Invoke. Non-blocking calls always queue with BeginInvoke.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace WelmeRen.Core.Wpf.Threading
{
    /// <summary>
    /// Runs calls on the UI thread's dispatcher: the application's when there is one, else the
    /// dispatcher of the thread that first asks for the instance.
    /// </summary>
    public sealed class UISynchronizationContext : ISynchronizationContext
    {
        private static readonly Lazy<UISynchronizationContext> s_instance = new Lazy<UISynchronizationContext>(() =>
        {
            var context = new UISynchronizationContext();
            context.Initialize();
            return context;
        });

        private Dispatcher m_dispatcher;

        public static ISynchronizationContext Instance
        {
            get { return s_instance.Value; }
        }

        public bool InvokeRequired
        {
            // Every member reads m_dispatcher, so an instance made with new needs Initialize
            // before use; Instance does this itself.
            get { return !m_dispatcher.CheckAccess(); }
        }

        public void Initialize()
        {
            var application = System.Windows.Application.Current;
            // Dispatcher.CurrentDispatcher creates a dispatcher for a thread that has none, so
            // with no Application a background caller binds the context to its own thread.
            Initialize(application != null ? application.Dispatcher : Dispatcher.CurrentDispatcher);
        }

        public void Initialize(Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        public void InvokeAndBlockUntilCompletion(Action action)
        {
            if (InvokeRequired)
                m_dispatcher.Invoke(action);
            else
                action();
        }

        public void InvokeAndBlockUntilCompletion(SendOrPostCallback callback, object state)
        {
            InvokeAndBlockUntilCompletion(() => callback(state));
        }

        public void InvokeWithoutBlocking(Action action)
        {
            // The action is queued even when called on the UI thread, so it runs after the current
            // work there returns.
            m_dispatcher.BeginInvoke(action);
        }

        public void InvokeWithoutBlocking(SendOrPostCallback callback, object state)
        {
            InvokeWithoutBlocking(() => callback(state));
        }
    }
}
