/*
 * Implements ICommand by forwarding CanExecute and Execute to delegates given at construction; the
 * one-argument constructor uses a predicate that always returns true. The constructors do not
 * check the delegates for null. CanExecuteChanged is raised only when OnCanExecuteChanged is
 * called, so callers must call it whenever state read by the predicate changes.
 */
using System;
using System.Windows.Input;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.BaseUI;

public class RelayCommand : ICommand
{
    private readonly Predicate<object> _canExecute;
    private readonly Action<object> _execute;

    public event EventHandler CanExecuteChanged;

    public RelayCommand(Action<object> execute) : this(execute, o => true)
    {
    }

    public RelayCommand(Action<object> execute, Predicate<object> canExecute)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public bool CanExecute(object parameter) => _canExecute(parameter);

    public void Execute(object parameter) => _execute(parameter);

    public void OnCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, new EventArgs());
    }
}
