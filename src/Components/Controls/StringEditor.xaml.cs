using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;

namespace mivalix.RenmeNex.App.Components.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StringEditor : ContentView
{
    public StringEditor()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(StringEditor),
            defaultValue: string.Empty);

    public string ManagedField
    {
        get => (string)GetValue(ManagedFieldProperty);
        set => SetValue(ManagedFieldProperty, value);
    }

    /// <summary>
    /// TwoWay by default, so typed text reaches the bound model property with no Mode in markup.
    /// </summary>
    public static readonly BindableProperty ManagedFieldProperty =
        BindableProperty.Create(
            nameof(ManagedField),
            typeof(string),
            typeof(StringEditor),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

    public Keyboard Keyboard
    {
        get => (Keyboard)GetValue(KeyboardProperty);
        set => SetValue(KeyboardProperty, value);
    }

    /// <summary>
    /// Keyboard.Default applies unless a page asks for another keyboard.
    /// </summary>
    public static readonly BindableProperty KeyboardProperty =
        BindableProperty.Create(
            nameof(Keyboard),
            typeof(Keyboard),
            typeof(StringEditor),
            defaultValue: Keyboard.Default);

    /// <summary>
    /// Forwards the inner control's TextChanged with the original sender. The null-conditional call
    /// skips it when nobody has subscribed.
    /// </summary>
    private void Entry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        OnTextChanged?.Invoke(sender, e);
    }

    public event EventHandler<TextChangedEventArgs> OnTextChanged;
}
