/*
 * ICommand implementations that wrap delegates for WPF bindings. The non-generic class ignores the
 * command parameter, while RelayCommand<T> casts it to T for both its predicate and its action.
 * Without a predicate, a command is always executable and CanExecuteChanged subscriptions are
 * dropped, since the answer cannot change. With a predicate, subscriptions are forwarded to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own input and focus
 * triggers.
 */
using System;
using System.Windows.Input;

namespace JaldeMex.SoftwareUpdate
{
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action _execute;

        private readonly Func<bool> _canExecute;

        #endregion

        #region Constructors

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A null action fails here at construction rather than later on the first Execute.
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        #endregion
    }

    /// <summary>
    /// implement Support for Generic Type based on the Original
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        private readonly Predicate<T> _canExecute;

        private readonly Action<T> _execute;

        #endregion

        #region Constructors

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // (T)parameter throws InvalidCastException for an incompatible parameter, and
            // NullReferenceException when parameter is null and T is a value type.
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            // Same cast as in CanExecute, so a parameter that fails there also fails here.
            _execute((T)parameter);
        }
        #endregion
    }
}
