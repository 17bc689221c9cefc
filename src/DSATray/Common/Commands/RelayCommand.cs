using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DSATray
{
    /// <summary>
    /// Implementation of <see cref="ICommand"/> that simply allows passing control through predefined <see cref="Action{Object}"/> and <see cref="Predicate{Object}"/>
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        #endregion

        /// <summary>
        /// Constructor without the <see cref="Predicate{Object}"/>, may be used to create an instance for a static function
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action<object> execute)
          : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Fails at construction rather than on the first Execute when no action is given.
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        #region ICommand Members

        /// <summary>
        /// Keeps the debugger from stepping into this check, which WPF calls often.
        /// </summary>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled; the parameter is passed
            // through unchanged.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Subscribers are attached to CommandManager.RequerySuggested, so CanExecute is
        /// re-evaluated whenever WPF requeries commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion
    }
}
