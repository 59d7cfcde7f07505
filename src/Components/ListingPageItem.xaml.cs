/*
 * Defines a reusable MAUI content view that shows three header and value text pairs and carries an
 * integer id, a type string, and delete and send commands with a shared parameter. Each CLR
 * property is a thin wrapper over its static BindableProperty, so bindings, styles and direct
 * assignment all read and write the same stored value on the view.
 */
using System.Windows.Input;

namespace mivalix.RenmeNex.App.Components;

public partial class ListingPageItem : ContentView
{
    public ListingPageItem()
    {
        // Builds the child elements declared in the paired XAML markup for this partial class.
        InitializeComponent();
    }

    #region Binding Properties

    /// <summary>
    /// Registered with default 0, so an unset FormId reads as 0 instead of leaving null for the int
    /// unboxing in the getter.
    /// </summary>
    public static readonly BindableProperty FormIdProperty =
        BindableProperty.Create(nameof(FormId), typeof(int), typeof(ListingPageItem), default(int));

    /// <summary>
    /// Defaults to the empty string, unlike the three headers and values below, which have no
    /// default and read as null until set.
    /// </summary>
    public static readonly BindableProperty FormTypeProperty =
        BindableProperty.Create(nameof(FormType), typeof(string), typeof(ListingPageItem), string.Empty);

    public static readonly BindableProperty Header1Property =
        BindableProperty.Create(nameof(Header1), typeof(string), typeof(ListingPageItem));

    public static readonly BindableProperty Header2Property =
        BindableProperty.Create(nameof(Header2), typeof(string), typeof(ListingPageItem));

    public static readonly BindableProperty Header3Property =
        BindableProperty.Create(nameof(Header3), typeof(string), typeof(ListingPageItem));

    public static readonly BindableProperty Value1Property =
        BindableProperty.Create(nameof(Value1), typeof(string), typeof(ListingPageItem));

    public static readonly BindableProperty Value2Property =
        BindableProperty.Create(nameof(Value2), typeof(string), typeof(ListingPageItem));

    public static readonly BindableProperty Value3Property =
        BindableProperty.Create(nameof(Value3), typeof(string), typeof(ListingPageItem));

    /// <summary>
    /// Delete and send commands have no default, so both stay null until a binding or caller
    /// assigns them.
    /// </summary>
    public static readonly BindableProperty DeleteCommandProperty =
        BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(ListingPageItem));

    public static readonly BindableProperty SendCommandProperty =
        BindableProperty.Create(nameof(SendCommand), typeof(ICommand), typeof(ListingPageItem));

    /// <summary>
    /// Typed as object so either command can be given any value as its parameter, and its getter
    /// returns that value without a cast.
    /// </summary>
    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ListingPageItem));

    #endregion Binding Properties

    #region Accessors

    public int FormId
    {
        set => SetValue(FormIdProperty, value);
        // The unboxing cast relies on the registered int type and the default of 0.
        get => (int)GetValue(FormIdProperty);
    }

    public string FormType
    {
        set => SetValue(FormTypeProperty, value);
        get => (string)GetValue(FormTypeProperty);
    }

    public string Header1
    {
        set => SetValue(Header1Property, value);
        get => (string)GetValue(Header1Property);
    }

    public string Header2
    {
        set => SetValue(Header2Property, value);
        get => (string)GetValue(Header2Property);
    }

    public string Header3
    {
        set => SetValue(Header3Property, value);
        get => (string)GetValue(Header3Property);
    }

    public string Value1
    {
        set => SetValue(Value1Property, value);
        get => (string)GetValue(Value1Property);
    }

    public string Value2
    {
        set => SetValue(Value2Property, value);
        get => (string)GetValue(Value2Property);
    }

    public string Value3
    {
        set => SetValue(Value3Property, value);
        get => (string)GetValue(Value3Property);
    }

    public ICommand DeleteCommand
    {
        set => SetValue(DeleteCommandProperty, value);
        get => (ICommand)GetValue(DeleteCommandProperty);
    }

    public ICommand SendCommand
    {
        set => SetValue(SendCommandProperty, value);
        get => (ICommand)GetValue(SendCommandProperty);
    }

    public object CommandParameter
    {
        set => SetValue(CommandParameterProperty, value);
        get => GetValue(CommandParameterProperty);
    }

    #endregion Accessors
}
