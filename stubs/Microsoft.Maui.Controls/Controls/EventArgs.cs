// Stand-in for .NET MAUI's event argument types and Command.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
    public string OldTextValue { get; }
    public string NewTextValue { get; }
}

public class CheckedChangedEventArgs : EventArgs
{
    public CheckedChangedEventArgs(bool value) => Value = value;
    public bool Value { get; }
}

public class SelectedItemChangedEventArgs : EventArgs
{
    public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
    public object SelectedItem { get; }
    public int SelectedItemIndex { get; }
}

public class FocusEventArgs : EventArgs
{
    public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
    public VisualElement VisualElement { get; }
    public bool IsFocused { get; }
}

public class NavigatedToEventArgs : EventArgs
{
    public NavigatedToEventArgs(Page previousPage) => PreviousPage = previousPage;
    public Page PreviousPage { get; }
}

public class TappedEventArgs : EventArgs
{
    public TappedEventArgs(object parameter) => Parameter = parameter;
    public object Parameter { get; }
}

public class DateChangedEventArgs : EventArgs
{
    public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
    public DateTime OldDate { get; }
    public DateTime NewDate { get; }
}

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
    public Command(Action execute) : this(_ => execute(), null) { }
    public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), canExecute == null ? null : _ => canExecute()) { }

    public event EventHandler CanExecuteChanged;
    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
    public void Execute(object parameter) => _execute(parameter);
    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

public sealed class Command<T> : Command
{
    public Command(Action<T> execute) : base(o => execute((T)o)) { }
    public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o)) { }
}
