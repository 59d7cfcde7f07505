using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace mivalix.RenmeNex.App.Components.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MLStringEditor : ContentView
{
    public MLStringEditor()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Title defaults to an empty string. ManagedField defaults to null.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(MLStringEditor),
            defaultValue: string.Empty);

    public string ManagedField
    {
        get => (string)GetValue(ManagedFieldProperty);
        set => SetValue(ManagedFieldProperty, value);
    }

    /// <summary>
    /// TwoWay by default, so edited text flows back to the bound source property without the page
    /// asking for it.
    /// </summary>
    public static readonly BindableProperty ManagedFieldProperty =
        BindableProperty.Create(
            nameof(ManagedField),
            typeof(string),
            typeof(MLStringEditor),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);
}
