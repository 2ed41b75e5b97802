using System;

namespace WelmeRen.Utils.Wpf.MvvmFoundation
{
    /// <summary>
    /// Class to be used with 'using', to disable OnPropertyChanged.
    /// Often this is needed with EF, were mondifying a property don't fire a null OnPropertyChanged(),
    /// something which is assumed with this version of MVVM
    /// </summary>
    /// <example>
    /// Typical use:
    /// using (UseNotifyPropertyChangedSwitcher ncps = new UseNotifyPropertyChangedSwitcher(this, false))
    /// {
    ///    ... (execute some code when PropertyNotifyChange is set to false
    /// } 
    /// </example>
    public sealed class UseNotifyPropertyChangedSwitcher : IDisposable
    {
        ObservableObject m_observableObject;
        bool m_orginalValue;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="observable"></param>
        public UseNotifyPropertyChangedSwitcher(ObservableObject observable, bool newValue)
        {
            m_observableObject = observable;
            // The current value is captured first so Dispose can restore it. Nested switchers
            // unwind correctly when the inner one is disposed first.
            m_orginalValue = observable.UseNotifyPropertyChanged;
            observable.UseNotifyPropertyChanged = newValue;
        }

        /// <summary>
        /// Dispose() restores the original UseNotifyPropertyChanged value
        /// </summary>
        public void Dispose()
        {
            // Inside a using block this runs even if the block throws. Calling Dispose again
            // rewrites the same value.
            m_observableObject.UseNotifyPropertyChanged = m_orginalValue;
        }
    }
}
