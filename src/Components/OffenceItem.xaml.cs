/*
 * Holds the display and action state for a reusable view entirely in bindable properties: a
 * form-type string, three header strings, three value strings, edit and delete commands, and one
 * parameter object for those commands. Each property is registered once as a static
 * BindableProperty and exposed through a wrapper that reads and writes the view's bindable store
 * with GetValue and SetValue. A parent can therefore set the properties directly or through data
 * binding. No change callbacks are registered, so setting a property runs no code in this class.
 */
using System.Windows.Input;

namespace mivalix.RenmeNex.App.Components;

public partial class OffenceItem : ContentView
{
    public OffenceItem()
    {
        // Builds the children declared in this partial class's generated markup part; it must run
        // before those children are used.
        InitializeComponent();
    }

    /// <summary>
    /// No default value is given, so FormType reads null until something sets it.
    /// </summary>
    public static readonly BindableProperty FormTypeProperty = BindableProperty.Create(
        "FormType",
        typeof(string),
        typeof(OffenceItem),
        propertyChanged: null);

    public string FormType
    {
        get => (string)GetValue(FormTypeProperty);
        set => SetValue(FormTypeProperty, value);
    }

    /// <summary>
    /// The registered name "Header1" matches the wrapper property's name, which lets bindings by
    /// name resolve it; keep the two in step if either is renamed.
    /// </summary>
    public static readonly BindableProperty Header1Property = BindableProperty.Create(
        "Header1",
        typeof(string),
        typeof(OffenceItem),
        propertyChanged: null);

    public string Header1
    {
        get => (string)GetValue(Header1Property);
        set => SetValue(Header1Property, value);
    }

    public static readonly BindableProperty Header2Property = BindableProperty.Create(
        "Header2",
        typeof(string),
        typeof(OffenceItem),
        propertyChanged: null);

    public string Header2
    {
        get => (string)GetValue(Header2Property);
        set => SetValue(Header2Property, value);
    }

    public static readonly BindableProperty Header3Property = BindableProperty.Create(
        "Header3",
        typeof(string),
        typeof(OffenceItem),
        propertyChanged: null);

    public string Header3
    {
        get => (string)GetValue(Header3Property);
        set => SetValue(Header3Property, value);
    }

    public static readonly BindableProperty Value1Property = BindableProperty.Create(
        "Value1",
        typeof(string),
        typeof(OffenceItem),
        propertyChanged: null);

    public string Value1
    {
        get => (string)GetValue(Value1Property);
        set => SetValue(Value1Property, value);
    }

    public static readonly BindableProperty Value2Property = BindableProperty.Create(
        "Value2",
        typeof(string),
        typeof(OffenceItem),
        propertyChanged: null);

    public string Value2
    {
        get => (string)GetValue(Value2Property);
        set => SetValue(Value2Property, value);
    }

    public static readonly BindableProperty Value3Property = BindableProperty.Create(
        "Value3",
        typeof(string),
        typeof(OffenceItem),
        propertyChanged: null);

    public string Value3
    {
        get => (string)GetValue(Value3Property);
        set => SetValue(Value3Property, value);
    }

    /// <summary>
    /// Typed as ICommand with no default, so DeleteCommand is null unless a parent supplies one.
    /// </summary>
    public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create(
        "DeleteCommand",
        typeof(ICommand),
        typeof(OffenceItem),
        propertyChanged: null);

    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public static readonly BindableProperty EditCommandProperty = BindableProperty.Create(
        "EditCommand",
        typeof(ICommand),
        typeof(OffenceItem),
        propertyChanged: null);

    public ICommand EditCommand
    {
        get => (ICommand)GetValue(EditCommandProperty);
        set => SetValue(EditCommandProperty, value);
    }

    /// <summary>
    /// Typed as object so any item can be handed to the commands; the wrapper's getter returns it
    /// without a cast.
    /// </summary>
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
        "CommandParameter",
        typeof(object),
        typeof(OffenceItem),
        propertyChanged: null);

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

}
