/*
 * A reusable MAUI view that holds a referrer organization and a referrer as bindable properties,
 * so a page can bind both into the view's XAML layout.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace mivalix.RenmeNex.App.Components.Controls;

public partial class ReferrerAndOrg : ContentView
{
	public ReferrerAndOrg()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Defaults to null and binds one way, so values flow from the source into this view and never
	/// back.
	/// </summary>
	public static readonly BindableProperty OrgProperty =
		BindableProperty.Create(nameof(Org), typeof(LocalEntities.ReferrerOrg), typeof(ReferrerAndOrg), default(LocalEntities.ReferrerOrg), BindingMode.OneWay);
	public LocalEntities.ReferrerOrg Org
	{
		get => (LocalEntities.ReferrerOrg)GetValue(OrgProperty);
		set => SetValue(OrgProperty, value);
	}

	public static readonly BindableProperty ReferrerProperty =
		BindableProperty.Create(nameof(Referrer), typeof(LocalEntities.Referrer), typeof(ReferrerAndOrg), default(LocalEntities.Referrer), BindingMode.OneWay);
	public LocalEntities.Referrer Referrer
	{
		get => (LocalEntities.Referrer)GetValue(ReferrerProperty);
		set => SetValue(ReferrerProperty, value);
	}

    /// <summary>
    /// Only forwards to the base class, which raises PropertyChanged for the markup's bindings.
    /// </summary>
    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
		base.OnPropertyChanged(propertyName);
    }
}
