/*
 * Code-behind for a service-user page whose view model, injected through the constructor and used
 * as binding context, receives the page's navigation, checkbox and search events. Selecting a list
 * item, leaving the search bar or tapping the page hides the service-user picker through the
 * model's IsServiceUserPickerVisible flag.
 */
using mivalix.RenmeNex.App.LocalEntities;

namespace mivalix.RenmeNex.App.Views.Lookups.ServiceUserLookup;

public partial class ServiceUser : ContentPage
{
    protected ServiceUserViewModel model { get; set; }

    public ServiceUser(ServiceUserViewModel model)
    {
        this.model = model;
        BindingContext = model;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // The ethnicity picker is unfocused only after the model's navigation work has been
        // awaited.
        await model.OnNavigatedTo();
        //disable focus on picker when navigating to the page
        EthnicityPicker.Unfocus();
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
    }

    private void HasDisability_OnChange(object sender, CheckedChangedEventArgs e)
    {
        model.HasDisability_OnChange(e.Value);
    }

    private void ServiceUserSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        model.ServiceUserSearchTextChanged(sender, e);
    }



    private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // A null selection is ignored, so only a real pick closes the picker.
        if (e.SelectedItem == null)
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            model.IsServiceUserPickerVisible = false;

            ServiceUserSearchBar.Unfocus();
        });
    }

    private void ServiceUserSearch_Unfocused(object sender, FocusEventArgs e)
    {
        model.IsServiceUserPickerVisible = false;
    }

    /// <summary>
    /// Tapping the page both unfocuses the search bar and hides the picker.
    /// </summary>
    private void PageTapped(object sender, EventArgs e)
    {
        ServiceUserSearchBar.Unfocus();
        model.IsServiceUserPickerVisible = false;
    }
}
