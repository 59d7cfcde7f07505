/*
 * A content view exposing a two-way bindable ROTLFormDTO, so a parent can pass the form in and
 * receive any replacement the view assigns.
 */
using mivalix.RenmeNex.App.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Primitives;

namespace mivalix.RenmeNex.App.Components.Controls;

public partial class ROTLServiceUserInputs : ContentView
{
	/// <summary>
	/// The default is null, so ROTLForm stays null until a parent binds or sets it.
	/// </summary>
	public static readonly BindableProperty ROTLFormProperty =
        BindableProperty.Create(
            nameof(ROTLForm),
            typeof(ROTLFormDTO),
            typeof(ROTLServiceUserInputs),
            null,
            BindingMode.TwoWay);

    public ROTLFormDTO ROTLForm
    {
        get => (ROTLFormDTO)GetValue(ROTLFormProperty);
        set => SetValue(ROTLFormProperty, value);
    }

    public ROTLServiceUserInputs()
    {
        InitializeComponent();
    }
}
