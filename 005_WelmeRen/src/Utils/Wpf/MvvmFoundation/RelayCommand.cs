/*
 * Two ICommand implementations wrap delegates: Execute calls the action, and CanExecute asks the
 * optional predicate, answering true when there is none. CanExecuteChanged handlers are attached
 * to CommandManager.RequerySuggested, so WPF re-asks CanExecute on its own triggers instead of on
 * a call from these classes.
 */
using System;
using System.Windows.Input;

namespace WelmeRen.Utils.Wpf.MvvmFoundation
{
    /// <summary>
    /// A command that runs a delegate; CanExecute asks the optional predicate.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            // A null action throws at construction instead of at the first Execute.
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always executable.
            return m_canExecute == null || m_canExecute();
        }

        public void Execute(object parameter)
        {
            m_execute();
        }
    }

    /// <summary>
    /// A command that runs a delegate with the command parameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Predicate<T> m_canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T, so a value of another type throws InvalidCastException,
            // and null throws when T is a non-nullable value type; Execute casts the same way.
            return m_canExecute == null || m_canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            m_execute((T)parameter);
        }
    }
}
