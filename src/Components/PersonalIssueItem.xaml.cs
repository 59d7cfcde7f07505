/*
 * Exposes three header/value text pairs, two commands and a command parameter as bindable
 * properties on a partial control whose children come from its companion markup. Each static field
 * registers a property with the binding system. The matching instance property is only a typed
 * wrapper over GetValue and SetValue, so values from bindings, styles or code all land in the same
 * store.
 */
namespace mivalix.RenmeNex.App.Components;

using System.Windows.Input;

/// <summary>Reusable row for issue lists.</summary>
public partial class PersonalIssueItem
{
    /// <summary>
    /// No registration here passes a default value, so every property starts as null until
    /// something sets it. nameof ties each registered name to its wrapper, which bindings rely on
    /// when they match by name.
    /// </summary>
    public static readonly BindableProperty Header1Property =
        BindableProperty.Create(nameof(Header1), typeof(string), typeof(PersonalIssueItem));

    public static readonly BindableProperty Header2Property =
        BindableProperty.Create(nameof(Header2), typeof(string), typeof(PersonalIssueItem));

    public static readonly BindableProperty Header3Property =
        BindableProperty.Create(nameof(Header3), typeof(string), typeof(PersonalIssueItem));

    public static readonly BindableProperty Value1Property =
        BindableProperty.Create(nameof(Value1), typeof(string), typeof(PersonalIssueItem));

    public static readonly BindableProperty Value2Property =
        BindableProperty.Create(nameof(Value2), typeof(string), typeof(PersonalIssueItem));

    public static readonly BindableProperty Value3Property =
        BindableProperty.Create(nameof(Value3), typeof(string), typeof(PersonalIssueItem));

    public static readonly BindableProperty DeleteCommandProperty =
        BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(PersonalIssueItem));

    public static readonly BindableProperty EditCommandProperty =
        BindableProperty.Create(nameof(EditCommand), typeof(ICommand), typeof(PersonalIssueItem));

    /// <summary>
    /// Typed as object, so any value, such as the bound list item, can be stored without
    /// conversion.
    /// </summary>
    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(PersonalIssueItem));

    public PersonalIssueItem()
    {
        // Builds the child elements declared in the markup; without this call the control has no
        // visible content.
        InitializeComponent();
    }

    public string Header1
    {
        get => (string)GetValue(Header1Property);
        set => SetValue(Header1Property, value);
    }

    public string Header2
    {
        get => (string)GetValue(Header2Property);
        set => SetValue(Header2Property, value);
    }

    public string Header3
    {
        get => (string)GetValue(Header3Property);
        set => SetValue(Header3Property, value);
    }

    public string Value1
    {
        get => (string)GetValue(Value1Property);
        set => SetValue(Value1Property, value);
    }

    public string Value2
    {
        get => (string)GetValue(Value2Property);
        set => SetValue(Value2Property, value);
    }

    public string Value3
    {
        get => (string)GetValue(Value3Property);
        set => SetValue(Value3Property, value);
    }

    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public ICommand EditCommand
    {
        get => (ICommand)GetValue(EditCommandProperty);
        set => SetValue(EditCommandProperty, value);
    }

    public object CommandParameter
    {
        // No cast is needed because the property is typed object, which is what GetValue already
        // returns.
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }
}
