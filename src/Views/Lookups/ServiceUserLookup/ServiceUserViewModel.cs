using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App.Views.Lookups.ServiceUserLookup;

// Chooses, edits or adds a service user for the referral, assessment or ROTL that opened the page.
[QueryProperty(nameof(ServiceUserId), "ServiceUserId")]
[QueryProperty(nameof(ReferralId), "ReferralId")]
[QueryProperty(nameof(AssessmentId), "AssessmentId")]
[QueryProperty(nameof(RotlId), "RotlId")]
public partial class ServiceUserViewModel : ObservableObject
{
    /// <summary>
    /// One database service serves the list, the ethnicity lookup and saving.
    /// </summary>
    private readonly LocalDatabaseService db;
    private readonly ReferralFormService referralFormService;
    private readonly AssessmentFormService assessmentFormService;
    private readonly RotlFormService rotlFormService;
    private List<LocalEntities.ServiceUser> serviceUsers = new();
    private LocalEntities.ServiceUser serviceUser;
    private int referralId, assessmentId, rotlId;

    public int ServiceUserId { get; set; }
    // Each opening names one form: setting one id clears the other two.
    public int ReferralId { get => referralId; set => (referralId, assessmentId, rotlId) = (value, 0, 0); }
    public int AssessmentId { get => assessmentId; set => (referralId, assessmentId, rotlId) = (0, value, 0); }
    public int RotlId { get => rotlId; set => (referralId, assessmentId, rotlId) = (0, 0, value); }

    [ObservableProperty] private List<LocalEntities.ServiceUser> filteredServiceUsers;
    [ObservableProperty] private List<EthnicityType> ethnicityTypes;
    [ObservableProperty] private EthnicityType selectedEthnicityType;
    [ObservableProperty] private bool sUHasDisability;
    [ObservableProperty] private bool isServiceUserPickerVisible;
    [ObservableProperty] private bool isServiceUserInputsVisible = true;
    [ObservableProperty] private bool isSelectVisible;
    [ObservableProperty] private bool isSelectAndSaveVisible = true;
    [ObservableProperty] private bool isSaveVisible = true;

    public ICommand ServiceUserSelect_ButtonClicked { get; }
    public ICommand ServiceUserSaveAndSelect_ButtonClicked { get; }
    public ICommand ServiceUserSave_ButtonClicked { get; }
    public ICommand Cancel_ButtonClicked { get; }

    public ServiceUserViewModel(LocalDatabaseService db, ReferralFormService referralFormService,
        AssessmentFormService assessmentFormService, RotlFormService rotlFormService)
    {
        this.db = db;
        this.referralFormService = referralFormService;
        this.assessmentFormService = assessmentFormService;
        this.rotlFormService = rotlFormService;
        ServiceUserSelect_ButtonClicked = new Command(async () => await SelectAsync());
        // Save runs before Select so a new service user has an Id by the time Select reads it.
        ServiceUserSaveAndSelect_ButtonClicked = new Command(async () => { await SaveAsync(); await SelectAsync(); });
        ServiceUserSave_ButtonClicked = new Command(async () => await SaveAsync());
        Cancel_ButtonClicked = new Command(async () => await GoBackAsync());
    }

    // The service user shown in the editors: chosen from the list (the ListView writes it) or new.
    public LocalEntities.ServiceUser ServiceUser
    {
        get => serviceUser;
        set
        {
            // Null is ignored so a cleared list selection keeps the editors filled; the same
            // instance is skipped so nothing is re-derived.
            if (value == null || value == serviceUser)
                return;
            serviceUser = value;
            OnPropertyChanged();
            // EthnicityID is matched first; records without one match on the description text. If
            // the ethnicity list is not loaded yet, the selection becomes null.
            SelectedEthnicityType = EthnicityTypes?.FirstOrDefault(et => value.EthnicityID != null ? et.Guid == value.EthnicityID : et.EthnicityDesc == value.Ethnicity);
            SUHasDisability = value.HasDisability;
            // A new record has no Id, so Select stays hidden until it is saved.
            IsSelectVisible = value.Id != null;
        }
    }

    public async Task OnNavigatedTo()
    {
        // A null result becomes an empty list so searching and Contains below never see null.
        serviceUsers = await db.GetAllAsync<LocalEntities.ServiceUser>() ?? new();
        EthnicityTypes = await db.GetAllAsync<EthnicityType>() ?? new();
        FilteredServiceUsers = serviceUsers;
        IsServiceUserPickerVisible = false;
        // A ServiceUserId of 0, or an id not in the list, opens a blank new service user.
        ServiceUser = serviceUsers.FirstOrDefault(s => ServiceUserId != 0 && s.Id == ServiceUserId) ?? new LocalEntities.ServiceUser();
    }

    public void ServiceUserSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        var text = e.NewTextValue ?? string.Empty;
        // Records with a null IdInitial never match. Empty text matches every other record, but
        // the picker is hidden then.
        FilteredServiceUsers = serviceUsers
            .Where(s => s.IdInitial?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
            .ToList();
        IsServiceUserPickerVisible = text.Length > 0;
    }

    public void HasDisability_OnChange(bool value)
    {
        SUHasDisability = value;
    }

    private async Task SaveAsync()
    {
        var su = ServiceUser;
        su.Ethnicity = SelectedEthnicityType?.EthnicityDesc;
        su.EthnicityID = SelectedEthnicityType?.Guid;
        su.Edited = true;
        await db.AddOrEdit(su);
        // Adds a newly created record so the next search finds it.
        if (!serviceUsers.Contains(su))
            serviceUsers.Add(su);
        IsSelectVisible = true;
    }

    // Puts the saved service user into the form that opened the lookup, then goes back to it.
    private async Task SelectAsync()
    {
        // Without an Id the form cannot reference the service user, so nothing happens and no
        // alert is shown.
        if (ServiceUser.Id is not int id)
            return;

        // Only one id is non-zero because of the setters. If all three are 0, assigned is false
        // and the error alert is shown.
        bool assigned = ReferralId != 0 ? await referralFormService.AssignServiceUser(id, ReferralId)
            : AssessmentId != 0 ? await assessmentFormService.AssignServiceUser(id, AssessmentId)
            : RotlId != 0 && await rotlFormService.AssignServiceUser(id, RotlId);

        if (!assigned)
        {
            await Shell.Current.DisplayAlert("Error", "The service user could not be added to the form.", "OK");
            return;
        }
        await GoBackAsync();
    }

    private async Task GoBackAsync()
    {
        (ServiceUserId, ReferralId) = (0, 0);
        await Shell.Current.GoToAsync("..");
    }
}
