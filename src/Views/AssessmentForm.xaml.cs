/*
 * Code-behind for an assessment form page. It hands its view model to the page as the binding
 * source. It relays user actions to that view model: section-header taps flip the view model's
 * visibility flags, and checkbox changes pass the new checked value to view-model methods. Each
 * time the page is navigated to, it pads the scroll view and then awaits the view model's own
 * navigation step.
 */
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App.Views;

public partial class AssessmentForm : ContentPage
{
    private readonly LocalDatabaseService _db;

    /// <summary>
    /// Starts as null and is replaced in the constructor; every handler below dereferences it.
    /// </summary>
    public AssessmentFormViewModel ViewModel { get; set; } = null;
    public AssessmentForm(LocalDatabaseService db, AssessmentFormViewModel vm)
    {
        _db = db;
        ViewModel = vm;
        // BindingContext is assigned before InitializeComponent, so the XAML elements find the
        // view model as their binding source when they are created.
        BindingContext = vm;
		
		InitializeComponent();
	}

    private void ServiceUser_Header_Clicked(object sender, EventArgs e)
    {
        // Unlike the other headers, this one passes the event args to the view model instead of
        // toggling a flag here.
        ViewModel.ServiceUserHeaderClicked(e);
    }
    
    private void Referral_Header_Clicked(object sender, EventArgs e)
    {
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // Sets 400 units of bottom padding before the awaited view-model work, so the padding is
        // in place while that work runs.
        FormScrollView.Padding = new Thickness(0, 0, 0, 400);
        base.OnNavigatedTo(args);

        await ViewModel.OnNavigatedTo();
    }

    private void ServiceUserDetails_Header_Clicked(object sender, EventArgs e)
    {
        // Each header handler inverts one flag, so taps alternate between true and false.
        ViewModel.AreServiceUserDetailsVisible = !ViewModel.AreServiceUserDetailsVisible;
    }
    
    private void Next_Of_Kin_Clicked(object sender, EventArgs e)
    {
        ViewModel.AreNextOfKinDetailsVisible = !ViewModel.AreNextOfKinDetailsVisible;
    }
    
    private void PersonalInformation_Clicked(object sender, EventArgs e)
    {
        ViewModel.ArePersonalInfoDetailsVisible = !ViewModel.ArePersonalInfoDetailsVisible;
    }
    
    private void PersonalIssues_Clicked(object sender, EventArgs e)
    {
        ViewModel.ArePersonalIssuesVisible = !ViewModel.ArePersonalIssuesVisible;
    }

    private void ReleaseDetails_Clicked(object sender, EventArgs e)
    {
        ViewModel.AreReleaseDetailsVisible = !ViewModel.AreReleaseDetailsVisible;
    }

    private void OnSupervision_OnChange(object sender, CheckedChangedEventArgs e)
    {
        // e.Value is the checkbox's new state, not the previous one.
        ViewModel.OnSupervision_OnChange(e.Value);
    }
    
    private void SubjectToHDC_OnChange(object sender, CheckedChangedEventArgs e)
    {
        ViewModel.SubjectToHDC_OnChange(e.Value);
    }
    
    private void AnyInjunctions_OnChange(object sender, CheckedChangedEventArgs e)
    {
        ViewModel.AnyInjunctions_OnChange(e.Value);
    }

    private void OffenceDetails_Clicked(object sender, EventArgs e)
    {
        ViewModel.AreOffenceDetailsVisible = !ViewModel.AreOffenceDetailsVisible;
    }

    private void WorkExperience_Clicked(object sender, EventArgs e)
    {
        ViewModel.AreWorkExpDetailsVisible = !ViewModel.AreWorkExpDetailsVisible;
    }
    
    private void Signatures_Clicked(object sender, EventArgs e)
    {
        ViewModel.AreSigsVisible = !ViewModel.AreSigsVisible;
    }

    private void WorkDetails_Clicked(object sender, EventArgs e)
    {
        ViewModel.AreWorkDetailsVisible = !ViewModel.AreWorkDetailsVisible;
    }

    private void WorkPreferences_Clicked(object sender, EventArgs e)
    {
        ViewModel.AreWorkPreferencesVisible = !ViewModel.AreWorkPreferencesVisible;
    }
    
    private void Qualifications_Clicked(object sender, EventArgs e)
    {
        // Follows the same toggle pattern as the other section headers.
        ViewModel.AreQualDetailsVisible = !ViewModel.AreQualDetailsVisible;
    }
}
