/*
 * Wraps delegates as WPF commands. Execute and CanExecute cast the command parameter to T and pass
 * it on, and a missing predicate means the command can always run. CanExecuteChanged hands its
 * subscribers to CommandManager.RequerySuggested, so WPF, not the command, decides when to query
 * CanExecute again. The non-generic form adapts parameterless delegates and ignores the parameter.
 */
using System;
using System.Windows.Input;

namespace FENLEVEL.DORVIVIO.Mvvm.Wpf
{
    /// <summary>
    /// A command that calls the given delegates; WPF's CommandManager re-queries CanExecute.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(p => execute(), canExecute == null ? (Predicate<object>)null : p => canExecute())
        {
        }
    }

    /// <summary>
    /// A command whose delegates take the command parameter.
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
            // A parameter that is not a T makes the cast throw InvalidCastException.
            return m_canExecute == null || m_canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            m_execute((T)parameter);
        }
    }
}
