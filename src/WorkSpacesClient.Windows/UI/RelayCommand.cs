/*
 * Wraps delegates as WPF ICommand objects. The non-generic command passes each CanExecuteChanged
 * subscriber both to CommandManager.RequerySuggested and to its own private event. A handler
 * therefore hears WPF's global re-queries and explicit RaiseCanExecuteChanged calls alike. The
 * generic command only joins RequerySuggested, so it has no way to push a refresh itself. A null
 * predicate leaves a command always executable.
 */
using System.Windows.Input;

namespace WorkSpacesClient.Windows.UI
{
    /// <summary>
    /// A command that runs an action. WPF asks CanExecute again whenever it re-queries commands
    /// (CommandManager.RequerySuggested), or when RaiseCanExecuteChanged is called.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private event EventHandler RaisedCanExecuteChanged;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                RaisedCanExecuteChanged += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
                RaisedCanExecuteChanged -= value;
            }
        }

        /// <summary>
        /// With no predicate the command reads as enabled; the parameter is ignored in both
        /// methods.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => RaisedCanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A parameter that is not a T, null included, reaches both delegates as default(T); for
        /// example, a RelayCommand&lt;int&gt; given null or a string calls them with 0.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter is T value ? value : default) ?? true;

        public void Execute(object parameter) => _execute(parameter is T value ? value : default);
    }
}
