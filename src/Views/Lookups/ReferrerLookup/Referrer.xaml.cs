/*
 * Hands the page's events to the injected lookup view model, which is also its binding context.
 * Search text changes, list selections and editor edits go to the model's matching handlers, and
 * each navigation to the page resets the scroll padding and calls the model's OnNavigatedTo.
 */
using mivalix.RenmeNex.App.Models;

namespace mivalix.RenmeNex.App.Views.Lookups.ReferrerLookup;

public partial class Referrer : ContentPage
{
    protected ReferrerLookupViewModel model { get; set; }


    public Referrer(ReferrerLookupViewModel model)
    {
        this.model = model;
        // Set before InitializeComponent, so the XAML bindings see the model as they are created.
        BindingContext = this.model;
        
        InitializeComponent();
    }
    private void ReferrerOrgSearch_TextChanged(object sender, TextChangedEventArgs e)
    { 
        model.ReferrerOrgSearch_TextChanged(e);
    }

    private void ReferrerOrgListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        model.ReferrerOrgSelected(e);
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // The 400-unit bottom padding is set again on every navigation to this page.
        FormScrollView.Padding = new Thickness(0,0,0,400);
        base.OnNavigatedTo(args);
        model.OnNavigatedTo();
    }

    private void ReferrerSearch_TextChanged(object sender, TextChangedEventArgs e)
    { 
        model.ReferrerSearch_TextChanged(e);
    }

    private async void ReferrerListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        await model.ReferrerSelected(e);
    }

    private void StringEditor_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Text changes from this editor go to the model as email changes.
        model.EmailChanged(e);
    }
}
