/*
 * Wires a page to its view model, passing the three section header taps to it and leaving
 * navigation work to it. Bottom padding on the scroll view leaves room for the keyboard: it is set
 * when the page is opened and again when an entry gains focus, which then scrolls the entry into
 * view, and it is removed when the entry loses focus.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace mivalix.RenmeNex.App.Views;

public partial class ROTLForm : ContentPage
{
    public ROTLFormViewModel ViewModel { get; set; }

    public ROTLForm(ROTLFormViewModel vm)
    {
        ViewModel = vm;
        // Set before InitializeComponent so the context is in place when the XAML loads.
        BindingContext = vm;
        InitializeComponent();
    }

    private void ServiceUser_Header_Clicked(object sender, EventArgs e)
    {
        ViewModel.ServiceUserHeaderClicked(e);
    }

    private void Offence_Header_Clicked(object sender, EventArgs e)
    {
        ViewModel.OffenceHeaderClicked(e);
    }

    private void ROTL_Header_Clicked(object sender, EventArgs e)
    {
        ViewModel.ROTLHeaderClicked(e);
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        ROTLScrollView.Padding = new Thickness(0, 0, 0, 400);
        base.OnNavigatedTo(args);
        await ViewModel.OnNavigatedTo();
    }

    private async void Entry_Focused(object sender, FocusEventArgs e)
    {
        if (sender is not View entry)
            return;

        // Wait briefly for the keyboard animation to begin
        await Task.Delay(300);

        int keyboardHeight = 400;

        // Convert from physical to device-independent pixels
        double density = DeviceDisplay.MainDisplayInfo.Density;
        // Dividing by a double keeps the fraction, so density 2.0 gives 400 / 2.0 = 200 units.
        ROTLScrollView.Padding = new Thickness(0, 0, 0, keyboardHeight / density);

        await ROTLScrollView.ScrollToAsync(entry, ScrollToPosition.End, true);
    }

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        // Clears all four sides, including the 400 bottom set on navigation.
        ROTLScrollView.Padding = new Thickness(0);
    }
}
