using System;
using System.Threading;
using System.Windows.Threading;

namespace WelmeRen.Core.Wpf.Threading
{
    /// <summary>
    /// Interface to handle calls between the UI thread and a background thread.
    /// </summary>
    public interface ISynchronizationContext
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether [invoke required].
        /// </summary>
        /// <value><c>true</c> if [invoke required]; otherwise, <c>false</c>.</value>
        bool InvokeRequired { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Initializes the specified dispatcher.
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        void Initialize(Dispatcher dispatcher);

        /// <summary>
        /// Invokes an action off the UI thread.
        /// </summary>
        /// <param name="action">The action.</param>
        void InvokeAndBlockUntilCompletion(Action action);

        /// <summary>
        /// Invokes a callback off the UI thread and waits until it has completed executing to return.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="state">The state.</param>
        void InvokeAndBlockUntilCompletion(SendOrPostCallback callback, object state);

        /// <summary>
        /// Invokes an action off the UI thread and returns shortly after the invocation without waiting for the action to complete.
        /// </summary>
        /// <param name="action">The action.</param>
        void InvokeWithoutBlocking(Action action);

        /// <summary>
        /// Invokes a callback off the UI thread and returns shortly after the invocation without waiting for the callback to complete.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="state">The state.</param>
        void InvokeWithoutBlocking(SendOrPostCallback callback, object state);

        #endregion Methods
    }
}
