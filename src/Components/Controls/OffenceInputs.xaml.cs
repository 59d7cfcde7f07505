/*
 * A MAUI content view exposing a one-way bindable Offence property, holding an OffencesDTO that
 * the view's XAML layout can bind its inputs to.
 */
using mivalix.RenmeNex.App.Models;

namespace mivalix.RenmeNex.App.Components.Controls;

public partial class OffenceInputs : ContentView
{

    public OffenceInputs()
    {
        InitializeComponent();
    }

    public static readonly BindableProperty OffenceProperty =
        BindableProperty.Create(
            nameof(Offence),
            typeof(OffencesDTO),
            typeof(OffenceInputs),
            null,
            BindingMode.OneWay
        );

    public OffencesDTO Offence
    {
        // Returns null until an offence is bound or assigned, because the property's default value
        // is null.
        get => (OffencesDTO)GetValue(OffenceProperty);
        set => SetValue(OffenceProperty, value);
    }

}
