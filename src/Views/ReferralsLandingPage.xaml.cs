/*
 * Code-behind for the referrals list page: it binds the injected view model, refreshes it and
 * awaits the sync prompt check on each navigation here, and hands the chosen listing's Id to the
 * view model.
 */
using mivalix.RenmeNex.App.Components;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Services;
using System;

namespace mivalix.RenmeNex.App.Views;

public partial class ReferralsLandingPage : ContentPage
{
    LocalDatabaseService _database;
    ReferralsViewModel viewModel;
    public ReferralsLandingPage(LocalDatabaseService localdb, ReferralsViewModel vm)
    {
        _database = localdb;
        InitializeComponent();
        viewModel = vm;

        BindingContext = vm;
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // The view model is refreshed before the sync prompt check is awaited.
        viewModel.OnAppearing();
        await LandingPageHelper.CheckSyncPromptAsync();
    }

    void ReferralFormTable_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        var item = e.SelectedItem as ReferralListing;
        // Only the listing's Id reaches the view model.
        viewModel.TableItemSelected(item.Id);
    }
}
