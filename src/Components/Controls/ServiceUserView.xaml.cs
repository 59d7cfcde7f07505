/*
 * Exposes a service user and a short-mode flag as one-way bindable properties so markup can bind
 * them; both accessors go through the bindable-property store rather than backing fields.
 */
namespace mivalix.RenmeNex.App.Components.Controls;

public partial class ServiceUserView : ContentView
{
    /// <summary>
    /// Defaults to null, so UserToDraw reads null until it is bound or set.
    /// </summary>
    public static readonly BindableProperty UserToDrawProperty =
        BindableProperty.Create(
            nameof(UserToDraw),
            typeof(LocalEntities.ServiceUser),
            typeof(ServiceUserView),
            null,
            BindingMode.OneWay);
    public static readonly BindableProperty ShortModeProperty =
        BindableProperty.Create(
            nameof(ShortMode),
            typeof(bool),
            typeof(ServiceUserView),
            null,
            BindingMode.OneWay);

    public ServiceUserView()
    {
        // Loads the child elements declared in the XAML.
        InitializeComponent();
    }

    public LocalEntities.ServiceUser UserToDraw
    {
        get => (LocalEntities.ServiceUser)GetValue(UserToDrawProperty);
        set => SetValue(UserToDrawProperty, value);
    }

    public bool ShortMode
    {
        get => (bool)GetValue(ShortModeProperty);
        set => SetValue(ShortModeProperty, value);
    }
}
