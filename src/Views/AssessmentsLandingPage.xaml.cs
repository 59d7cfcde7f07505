/*
 * The assessments list page. It passes arrival and row taps to AssessmentsViewModel and checks for
 * a sync prompt after each arrival.
 */
using mivalix.RenmeNex.App.Models;

namespace mivalix.RenmeNex.App.Views;

public partial class AssessmentsLandingPage : ContentPage
{
    private readonly AssessmentsViewModel viewModel;

    public AssessmentsLandingPage(AssessmentsViewModel vm)
    {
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

    void AssessmentFormTable_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Selections that are not an AssessmentListing are ignored, including null when the
        // selection is cleared.
        if (e.SelectedItem is AssessmentListing item)
            viewModel.TableItemSelected(item.Id);
    }
}
