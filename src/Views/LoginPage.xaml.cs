/*
 * Defines the login page, whose constructor only builds its XAML-declared interface.
 */
namespace mivalix.RenmeNex.App.Views;

public partial class LoginPage : ContentPage
{
	public LoginPage()
	{
		InitializeComponent();
	}
}
