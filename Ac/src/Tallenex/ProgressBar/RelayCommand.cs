/*
 * Wraps an execute delegate and an optional predicate as a WPF ICommand. With no predicate,
 * CanExecute returns true for every parameter.
 */
using System;
using System.Windows.Input;

namespace Tallenex.ProgressBar
{
    public class RelayCommand
        : ICommand
    {
        #region Public Events

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested instead of being stored
            // here. WPF re-queries CanExecute whenever it suggests a requery, and the command
            // never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion

        #region Ctors

        public RelayCommand(
            Action<object> execute, 
            Func<object, bool> canExecute = null
        )
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        #endregion

        #region Private Fields

        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        #endregion
    }
}
