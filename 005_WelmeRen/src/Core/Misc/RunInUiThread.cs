using System;
using System.Windows;

namespace WelmeRen.Core.Misc
{
    public static class RunInUiThread
    {
        /// <summary>
        /// Runs the action on the UI thread of the WPF application when there is one and this
        /// is another thread, else on this thread.
        /// </summary>
        public static void WrapperInvoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
