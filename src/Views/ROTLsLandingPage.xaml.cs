/*
 * Page that binds to an injected ROTLsViewModel, calls its OnAppearing and checks for a sync
 * prompt on each navigation here, and passes the Id of a selected listing to the view model.
 */
using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App.Views;

public partial class ROTLsLandingPage : ContentPage
{
	#region Variables
	private LocalDatabaseService _database;
	private ROTLsViewModel viewModel;
	private List<Models.ROTLListing> rotlListings = new();
    #endregion 
    #region Public
    public ROTLsLandingPage(LocalDatabaseService localdb, ROTLsViewModel vm)
	{
		_database = localdb;
        InitializeComponent();
		viewModel = vm;
		BindingContext = vm;
    }
	protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
		viewModel.OnAppearing();
        await LandingPageHelper.CheckSyncPromptAsync();
    }
    #endregion
    #region Handler
    void ROTLFormTable_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
		var item = e.SelectedItem as Models.ROTLListing;
        // A cleared selection or a non-ROTLListing item yields null, which is still passed on.
        viewModel.TableItemSelected(item?.Id);
    }
	#endregion
}
