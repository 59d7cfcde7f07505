using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Models.Forms;
using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App.Views;

public partial class AssessmentsViewModel : ObservableObject
{
    private readonly ApiService apiService;
    public LocalDatabaseService LocalDatabase { get; set; }
    public ICommand NewAssessment_ClickedCommand { get; }
    public ICommand DeleteForm_ClickedCommand { get; }
    public ICommand SendForm_ClickedCommand { get; }

    [ObservableProperty]
    private ObservableCollection<AssessmentListing> assessmentsTable = new();

    public AssessmentsViewModel(LocalDatabaseService db, ApiService apiService)
    {
        LocalDatabase = db;
        this.apiService = apiService;
        NewAssessment_ClickedCommand = new Command(ExecuteNewAssessment_ClickedCommand);
        DeleteForm_ClickedCommand = new Command(ExecuteDeleteForm_ClickedCommand);
        SendForm_ClickedCommand = new Command(ExecuteSendForm_ClickedCommand);
    }

    private async void ExecuteSendForm_ClickedCommand(object obj)
    {
        // obj must be a boxed int form id; anything else throws on the cast.
        var formId = (int)obj;
        var form = await LocalDatabase.GetFormWrapper(formId);
        // The local copy is deleted only after the server accepts it, so a failure keeps the form
        // for another attempt.
        if (await apiService.SendFormAsync(form))
        {
            await LocalDatabase.DeleteFormAsync(formId);
            // OnAppearing is async void and not awaited, so the alert can show before the list
            // finishes reloading.
            OnAppearing();
            await Shell.Current.DisplayAlert("Success", "Assessment submitted successfully.", "OK");
        }
        else
        {
            await Shell.Current.DisplayAlert("Error", "Failed to submit assessment. Please try again.", "OK");
        }
    }

    private async void ExecuteDeleteForm_ClickedCommand(object obj)
    {
        // Nothing is deleted unless the user picks Delete.
        if (!await Shell.Current.DisplayAlert("Delete Form", "Are you sure you want to delete this form? This cannot be undone.", "Delete", "Cancel"))
            return;
        await LocalDatabase.DeleteFormAsync((int)obj);
        OnAppearing();
    }

    private async void ExecuteNewAssessment_ClickedCommand(object obj)
    {
        await Shell.Current.GoToAsync("assessmentform", new Dictionary<string, object> { ["FormId"] = 0 });
    }

    public async void TableItemSelected(int? formId)
    {
        await Shell.Current.GoToAsync("assessmentform", new Dictionary<string, object> { ["FormId"] = formId });
    }

    internal async void OnAppearing()
    {
        // Cleared up front. Listings are added only after every form is read, so any error leaves
        // the list empty rather than partial.
        AssessmentsTable.Clear();
        var formListings = new List<AssessmentListing>();
        try
        {
            foreach (var form in await LocalDatabase.GetFormsByType("assessment"))
            {
                var su = JsonSerializer.Deserialize<AssessmentFormDTO>(form.FormJson)?.ServiceUserSection?.ServiceUser;
                // The label uses IdInitial, else "First Last". A form with no service user gets a
                // single space.
                formListings.Add(new AssessmentListing
                {
                    Id = form.Id.Value,
                    IdInitial = string.IsNullOrEmpty(su?.IdInitial) ? su?.FirstName + " " + su?.LastName : su.IdInitial,
                    LastEdited = form.UpdatedDate
                });
            }

            // Most recently edited first.
            foreach (var listing in formListings.OrderByDescending(f => f.LastEdited))
                AssessmentsTable.Add(listing);
        }
        catch (Exception)
        {
        }

        OnPropertyChanged("OnAppearing");
    }
}
