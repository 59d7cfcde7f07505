using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace mivalix.RenmeNex.App.Components.Controls;

// The control that a page writes inside <controls:ControlContainer> goes into Body, shown under the title.
[XamlCompilation(XamlCompilationOptions.Compile)]
[ContentProperty(nameof(Body))]
public partial class ControlContainer : ContentView
{
    public ControlContainer()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Defaults to an empty string, not null.
    /// </summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(ControlContainer),
            defaultValue: string.Empty);

    public View Body
    {
        get => (View)GetValue(BodyProperty);
        set => SetValue(BodyProperty, value);
    }

    /// <summary>
    /// Body is not placed by a binding. The change callback copies each new view into BodyHost, so
    /// setting Body to null also empties it.
    /// </summary>
    public static readonly BindableProperty BodyProperty =
        BindableProperty.Create(
            nameof(Body),
            typeof(View),
            typeof(ControlContainer),
            propertyChanged: (bindable, oldValue, newValue) => ((ControlContainer)bindable).BodyHost.Content = (View)newValue);
}
