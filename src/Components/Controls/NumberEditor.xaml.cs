/*
 * A MAUI content view that exposes a bindable string title and a nullable integer, and passes
 * text-change events from its handler on to outside subscribers.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;

namespace mivalix.RenmeNex.App.Components.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NumberEditor : ContentView
{
    public NumberEditor()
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
            typeof(NumberEditor),
            defaultValue: string.Empty);


    public int? ManagedField
    {
        get => (int?)GetValue(ManagedFieldProperty);
        set => SetValue(ManagedFieldProperty, value);
    }

    /// <summary>
    /// Binds two-way by default, so values set here reach the bound source without the binding
    /// giving a Mode; it starts as null.
    /// </summary>
    public static readonly BindableProperty ManagedFieldProperty =
        BindableProperty.Create(
            nameof(ManagedField),
            typeof(int?),
            typeof(NumberEditor),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Passes the original sender and args on unchanged; with no subscribers the null-conditional
    /// call does nothing.
    /// </summary>
    private void Entry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        OnTextChanged?.Invoke(sender, e);
    }

    public event EventHandler<TextChangedEventArgs> OnTextChanged;
}
