// Stand-in for .NET MAUI's event argument types and Command.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class TextChangedEventArgs : EventArgs
{
    /// <summary>
    /// MAUI's version also carries OldTextValue, while this one keeps only the new text.
    /// </summary>
    public TextChangedEventArgs(string newTextValue) => NewTextValue = newTextValue;
    public string NewTextValue { get; }
}

public class CheckedChangedEventArgs : EventArgs
{
    public CheckedChangedEventArgs(bool value) => Value = value;
    public bool Value { get; }
}

public class SelectedItemChangedEventArgs : EventArgs
{
    public SelectedItemChangedEventArgs(object selectedItem) => SelectedItem = selectedItem;
    public object SelectedItem { get; }
}

public class FocusEventArgs : EventArgs { }

public class NavigatedToEventArgs : EventArgs { }

public class TappedEventArgs : EventArgs { }

public class Command : ICommand
{
    readonly Action<object> _execute;
    readonly Func<object, bool> _canExecute;

    public Command(Action<object> execute) : this(execute, null) { }
    public Command(Action<object> execute, Func<object, bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }
    /// <summary>
    /// A null Action is accepted here, while MAUI throws ArgumentNullException for it.
    /// </summary>
    public Command(Action execute) : this(_ => execute(), null) { }

    public event EventHandler CanExecuteChanged;
    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
    public void Execute(object parameter) => _execute(parameter);
    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
