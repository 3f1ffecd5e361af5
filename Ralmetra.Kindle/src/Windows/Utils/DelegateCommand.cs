/*
 * Adapts a parameterless action and a predicate to WPF's ICommand. Both delegates are required at
 * construction, and CanExecute and Execute ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace Ralmetra.Kindle.Windows.Utils
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _action;
        private readonly Func<bool> _canExecute;
        
        public DelegateCommand(Action action, Func<bool> canExecute)
        {
            // A null delegate throws here, not later when a control first queries or invokes the
            // command.
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        /// <summary>
        /// Tied to CommandManager.RequerySuggested, so a bound control re-checks CanExecute whenever WPF re-queries.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute();
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
