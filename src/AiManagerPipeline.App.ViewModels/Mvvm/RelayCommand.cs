using System.Windows.Input;

namespace AiManagerPipeline.App.Mvvm;

/// <summary>An <see cref="ICommand"/> over a delegate, with an optional can-execute check.</summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter)
    {
        // A disabled command does nothing, also when invoked from code rather than a button.
        if (CanExecute(parameter))
        {
            _execute();
        }
    }

    /// <summary>Tells bound controls to query <see cref="CanExecute"/> again.</summary>
    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
