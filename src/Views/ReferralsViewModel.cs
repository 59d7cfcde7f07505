/*
 * Shows the referral forms saved in the local database and lets the user open, delete or send
 * them. OnAppearing reads every "referral" form, deserializes its JSON, builds one listing per
 * form and fills ReferralsTable newest first. The send and delete commands change the database and
 * then call OnAppearing to rebuild the list. The new-referral command and TableItemSelected both
 * navigate to the "referralform" route and pass only a FormId.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Windows.Input;
using mivalix.RenmeNex.App.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Services;
using mivalix.RenmeNex.App.LocalEntities;
using System.Collections.ObjectModel;

namespace mivalix.RenmeNex.App.Views;

public partial class ReferralsViewModel : ObservableObject, INotifyPropertyChanged
{
    private ApiService apiService;
    public LocalDatabaseService LocalDatabase { get; set; }
    public ICommand NewReferral_ClickedCommand { get; }
    public ICommand DeleteForm_ClickedCommand { get; }
    public ICommand SendForm_ClickedCommand { get; }

    /// <summary>
    /// The toolkit generates the ReferralsTable property from this field, and the rest of the class
    /// uses that property.
    /// </summary>
    [ObservableProperty]
    public ObservableCollection<ReferralListing> referralsTable = new ObservableCollection<ReferralListing>();

    public ReferralsViewModel(LocalDatabaseService db, ApiService apiService)
    {
        LocalDatabase = db;
        this.apiService = apiService;
        NewReferral_ClickedCommand = new Command(ExecuteNewReferral_ClickedCommand);
        DeleteForm_ClickedCommand = new Command(ExecuteDeleteForm_ClickedCommand);
        SendForm_ClickedCommand = new Command(ExecuteSendForm_ClickedCommand);
    }

    private async void ExecuteSendForm_ClickedCommand(object obj)
    {
        // The command parameter must be a boxed int. Any other type throws here, before anything
        // is sent.
        var formId = (int)obj;
        var form = await LocalDatabase.GetFormWrapper(formId);
        bool result = await apiService.SendFormAsync(form, null);
        if (result)
        {
            // The local copy is removed only after the API reports success, so a failed send keeps
            // the form for a retry.
            await LocalDatabase.DeleteFormAsync(formId);
            // OnAppearing is async void and is not awaited, so the alert can appear before the
            // list has reloaded.
            OnAppearing();
            await Shell.Current.DisplayAlert("Success", "Referral submitted successfully.", "OK");
        }
        else
        {
            await Shell.Current.DisplayAlert("Error", "Failed to submit referral. Please try again.", "OK");
        }
    }

    private async void ExecuteDeleteForm_ClickedCommand(object obj)
    {
        var answer = await Shell.Current.DisplayAlert("Delete Form", "Are you sure you want to delete this form? This cannot be undone.", "Delete", "Cancel");
        if (!answer) { return; }

        var formId = (int)obj;
        await LocalDatabase.DeleteFormAsync(formId);
        OnAppearing();
    }

    private async void ExecuteNewReferral_ClickedCommand(object obj)
    {
        // This passes FormId 0, while TableItemSelected passes the id of the selected row.
        await Shell.Current.GoToAsync("referralform", new Dictionary<string, object>
        {
            ["FormId"] = 0
        });
    }

    public async void TableItemSelected(int? formId)
    {
        await Shell.Current.GoToAsync("referralform", new Dictionary<string, object>
        {
            ["FormId"] = formId
        });
    }

    internal async void OnAppearing()
    {
        // The table is cleared first, so repeated calls do not duplicate rows.
        ReferralsTable.Clear();
        var formListings = new List<ReferralListing>();

        try
        {
            // Load local database forms
            var localforms = await LocalDatabase.GetFormsByType("referral");
            foreach (var form in localforms)
            {
                // If one form's JSON fails to parse, control jumps to the catch. The table then
                // stays empty, because rows are only added after the loop.
                var referralForm = JsonSerializer.Deserialize<ReferralFormDTO>(form.FormJson);
                // IdInitial falls back to the full name. For example, FirstName "Ann" and LastName
                // "Lee" give "Ann Lee". A missing ServiceUser gives " ".
                formListings.Add(new ReferralListing
                {
                    Id = form.Id.Value,
                    IdInitial = string.IsNullOrEmpty(referralForm.ServiceUser?.IdInitial)
                        ? referralForm.ServiceUser?.FirstName + " " + referralForm.ServiceUser?.LastName
                        : referralForm.ServiceUser?.IdInitial,
                    ReferrerName = referralForm.Referrer?.Name,
                    ReferrerOrg = referralForm.ReferrerOrg?.Name,
                    LastEdited = form.UpdatedDate
                });
            }

            // Order by LastEdited (most recent first) and add to observable collection
            foreach (var formListing in formListings.OrderByDescending(f => f.LastEdited))
            {
                ReferralsTable.Add(formListing);
            }
        }
        catch (Exception)
        {
            await Shell.Current.DisplayAlert("Error", "The referral list could not be loaded.", "OK");
        }

        OnPropertyChanged("OnAppearing");
    }
}
