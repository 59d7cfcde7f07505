/*
 * Runs the assessment form page. It loads lookup lists from the local database, then loads a
 * stored form by FormId or starts an empty AssessmentFormDTO, and exposes it through selection and
 * visibility properties for binding. It writes the form back as JSON, first pushing section edits
 * into the attached service user record. OnNavigatedTo must run before any Selected* setter,
 * command or event handler, because those dereference CurrentForm. FormId links the navigation
 * query, the load and the save: 0 means not yet stored, and SaveForm sets it after the first
 * insert so later saves update the same row.
 */
using System.Text.Json;
using System.Timers;
using System.Windows.Input;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;
using mivalix.RenmeNex.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using mivalix.RenmeNex.App.Models;
using Microsoft.Maui;

namespace mivalix.RenmeNex.App.Views;

[QueryProperty(nameof(FormId), "FormId")]
public partial class AssessmentFormViewModel : ObservableObject
{
    public ICommand NewReferrer_ClickedCommand { get; }
    public ICommand ChangeReferrer_ClickedCommand { get; }
    public ICommand SelectReferrer_ClickedCommand { get; }
    public ICommand NewServiceUser_ClickedCommand { get; }
    public ICommand SelectServiceUser_ClickedCommand { get; }
    public ICommand ChangeServiceUser_ClickedCommand { get; }
    public ICommand SubmitAssessment_ClickedCommand { get; }
    public ICommand SubmitReferral_ClickedCommand { get; }

    /// <summary>
    /// Every load and save in this view model goes through this service; the constructor sets it.
    /// </summary>
    public LocalDatabaseService LocalDatabase { get; set; }

    /// <summary>
    /// Filled from the "FormId" navigation query. Zero makes OnNavigatedTo create a blank form and
    /// makes SaveForm insert rather than update.
    /// </summary>
    [ObservableProperty]
    private int formId;

    #region Properties and backing fields

    // --- VISIBILITY FLAGS ---------------------------------------------------

    [ObservableProperty]
    public bool isServiceUserDetailsAreaVisible;
    [ObservableProperty]
    public bool areServiceUserDetailsVisible;
    [ObservableProperty]
    public bool areSigsVisible;
    [ObservableProperty]
    public bool arePersonalInfoDetailsVisible;
    [ObservableProperty]
    public bool arePersonalIssuesVisible;
    [ObservableProperty]
    public bool isServiceUserAreaVisible = true;
    [ObservableProperty]
    public bool isSelectServiceUserVisible = true;
    [ObservableProperty]
    public bool isChangeServiceUserVisible;
    [ObservableProperty]
    public bool isChangeReferrerVisible = true;
    [ObservableProperty]
    public bool isSelectReferrerVisible = true;
    [ObservableProperty]
    public bool seriousCrimesOnRecord;
    [ObservableProperty]
    public bool isReferrerInputsVisible;
    [ObservableProperty]
    public bool isReferralInputsVisible;
    [ObservableProperty]
    public bool sUHasDisability;
    



    #endregion

    #region SelectedX Properties

    /// <summary>
    /// Wires the service-user commands and the submit command to their handlers and stores the
    /// database service used by every later load and save.
    /// </summary>
    public AssessmentFormViewModel(LocalDatabaseService localDatabase) 
    {        

        SelectServiceUser_ClickedCommand = new Command(ExecuteSelectServiceUser_ClickedCommand);
        NewServiceUser_ClickedCommand = new Command(ExecuteNewServiceUser_ClickedCommand);
        ChangeServiceUser_ClickedCommand = new Command(ExecuteChangeServiceUser_ClickedCommand);
        // The canExecute delegate reads _isSubmitting, so the bound button is disabled between the
        // two ChangeCanExecute calls in the submit handler.
        SubmitAssessment_ClickedCommand = new Command(ExecuteSubmitAssessment_ClickedCommand, canExecute: _ => !_isSubmitting);
        LocalDatabase = localDatabase;
    }

    #endregion

    #region LOAD

    /// <summary>
    /// Holds the whole form state that SaveForm serializes. It stays null until OnNavigatedTo
    /// assigns either a deserialized or a new instance.
    /// </summary>
    [ObservableProperty]
    public AssessmentFormDTO currentForm;

    /// <summary>
    /// Like the other CurrentForm-backed selections, the getter tolerates a null CurrentForm, but
    /// the setter writes straight into ReleaseDetailsSection. So CurrentForm and that section must
    /// exist before a binding assigns it.
    /// </summary>
    public Prison SelectedPrison
    {
        get => CurrentForm?.ReleaseDetailsSection.Prison;
        set
        {
            CurrentForm.ReleaseDetailsSection.Prison = value;
            OnPropertyChanged();
        }
    }
   

    [ObservableProperty]
    private List<Prison> prisons;

    public ProbationAgency SelectedProbationAgency
    {
        get => CurrentForm?.ReleaseDetailsSection.ProbationAgency;
        set
        {
            CurrentForm.ReleaseDetailsSection.ProbationAgency = value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    private List<ProbationAgency> probationAgencies;

    [ObservableProperty]
    private List<Referrer> referrers;

    public Referrer _referrer;
    /// <summary>
    /// Kept in its own field rather than in CurrentForm, and SaveForm does not read it, so this
    /// selection is not part of the stored JSON.
    /// </summary>
    public Referrer SelectedReferrer
    {
        get => _referrer;
        set
        {
            _referrer = value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    private List<ServiceUserDTO> serviceUsers;

    
    public ServiceUser _serviceUser;
    /// <summary>
    /// Kept outside CurrentForm until SaveForm copies it into ServiceUserSection.ServiceUser.
    /// SaveForm copies only a non-null value, so setting null here does not detach an already
    /// attached service user.
    /// </summary>
    public ServiceUser SelectedServiceUser
    {
        get => _serviceUser;
        set
        {
            _serviceUser = value;
            OnPropertyChanged();
        }
    }
    [ObservableProperty]
    public List<EthnicityType> ethnicityTypes;

    /// <summary>
    /// Writes the section's Ethnicity. SaveForm later copies its EthnicityDesc and Guid onto the
    /// service user entity.
    /// </summary>
    public EthnicityType SelectedEthnicityType
    {
        get => CurrentForm?.ServiceUserSection.Ethnicity;
        set
        {
            CurrentForm.ServiceUserSection.Ethnicity = value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    public List<ReferralType> referralTypes;

    public ReferralType _referralType;
    /// <summary>
    /// Held in its own field only, so, like SelectedReferrer, it is not written into CurrentForm.
    /// </summary>
    public ReferralType SelectedReferralType
    {
        get => _referralType;
        set
        {
            _referralType = value;
            OnPropertyChanged();
        }
    }
    [ObservableProperty]
    public List<Gender> genderTypes;

    public Gender _genderType;
    public Gender SelectedGender
    {
        get => CurrentForm?.ServiceUserSection.Gender;
        set
        {
            CurrentForm.ServiceUserSection.Gender = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Filled in OnNavigatedTo from the same Gender query result as GenderTypes, so both pickers
    /// list the same rows.
    /// </summary>
    [ObservableProperty]
    public List<Gender> sex;

    public Gender _sex;
    /// <summary>
    /// Stores into ServiceUserSection.Sex, whose Id SaveForm copies to the entity's SexId.
    /// </summary>
    public Gender SelectedSex
    {
        get => CurrentForm?.ServiceUserSection.Sex;
        set
        {
            CurrentForm.ServiceUserSection.Sex = value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    public List<AccommodationType> accommodationTypes;

    public AccommodationType _accommodationType;
    public AccommodationType SelectedAccommodationType
    {
        get => CurrentForm?.ServiceUserSection.AccommodationType;
        set
        {
            CurrentForm.ServiceUserSection.AccommodationType = value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    public List<Region> regionList;

    public Region SelectedRegion
    {
        get => CurrentForm?.ServiceUserSection.Region;
        set
        {
            CurrentForm.ServiceUserSection.Region = value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    public List<Relationship> relationshipTypes;

    public Relationship SelectedNOKRelationshipType
    {
        get => CurrentForm?.NextOfKinSection.NextOfKinRelationship;
        set
        {
            CurrentForm.NextOfKinSection.NextOfKinRelationship = value;
            OnPropertyChanged();
        }
    }

    public Nationality SelectedNationality
    {
        get => CurrentForm?.ServiceUserSection.Nationality;
        set
        {
            CurrentForm.ServiceUserSection.Nationality = value;
            OnPropertyChanged();
        }
    }


    [ObservableProperty]
    public bool areWorkExpDetailsVisible;
    [ObservableProperty]
    public bool areWorkDetailsVisible;
    [ObservableProperty]
    public bool areWorkPreferencesVisible;
    [ObservableProperty]
    public List<WorkTypes> workTypesList = new();


    [ObservableProperty]
    public List<Issues> issueTypesList = new();
    [ObservableProperty]
    public bool areQualDetailsVisible;


    [ObservableProperty]
    public List<Qualifications> qualificationsList = new();
    [ObservableProperty]
    public bool areReleaseDetailsVisible;

    [ObservableProperty]
    public List<OffenceType> offenceTypeList = new();
    [ObservableProperty]
    public bool areOffenceDetailsVisible;

    [ObservableProperty]
    public List<Nationality> nationalityList = new();


    [ObservableProperty]
    public List<CommuteMethod> commuteMethodList = new();

    public CommuteMethod SelectedCommuteMethod
    {
        get => CurrentForm?.WorkExperienceDetails.CommuteMethod;
        set
        {
            CurrentForm.WorkExperienceDetails.CommuteMethod = value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    public List<BenefitTypes> benefitTypesList = new();

    public BenefitTypes SelectedBenefitType
    {
        get => CurrentForm?.WorkExperienceDetails.BenefitTypes;
        set
        {
            CurrentForm.WorkExperienceDetails.BenefitTypes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Mirrors the form's SubjectToHDC flag. It is set from the stored form on load and by
    /// SubjectToHDC_OnChange afterwards.
    /// </summary>
    [ObservableProperty]
    public bool hDCEndDateVisible;
    [ObservableProperty]
    public bool onSupervisionChecked;
    [ObservableProperty]
    public bool anyInjunctionsChecked;


    [ObservableProperty]
    public bool areNextOfKinDetailsVisible;

    #endregion

    #region Commands

    /// <summary>
    /// Loads all lookup lists and the form itself, and must complete before the page edits
    /// anything. The lookups are loaded first so the stored selections can be matched against them.
    /// </summary>
    [RelayCommand]
    public async Task OnNavigatedTo()
    {
        // Each query is started before any is awaited, so all fifteen lookups run at once instead
        // of one after another.
        var tReferralTypes = LocalDatabase.GetAllAsync<ReferralType>();
        var tEthnicityTypes = LocalDatabase.GetAllAsync<EthnicityType>();
        var tWorkTypes = LocalDatabase.GetAllAsync<WorkTypes>();
        var tGenderTypes = LocalDatabase.GetAllAsync<Gender>();
        var tAccommodationTypes = LocalDatabase.GetAllAsync<AccommodationType>();
        var tRelationshipTypes = LocalDatabase.GetAllAsync<Relationship>();
        var tPrisons = LocalDatabase.GetAllAsync<Prison>();
        var tProbationAgencies = LocalDatabase.GetAllAsync<ProbationAgency>();
        var tQualifications = LocalDatabase.GetAllAsync<Qualifications>();
        var tOffenceTypes = LocalDatabase.GetAllAsync<OffenceType>();
        var tIssueTypes = LocalDatabase.GetAllAsync<Issues>();
        var tCommuteMethods = LocalDatabase.GetAllAsync<CommuteMethod>();
        var tBenefitTypes = LocalDatabase.GetAllAsync<BenefitTypes>();
        var tNationalities = LocalDatabase.GetAllAsync<Nationality>();
        var tRegions = LocalDatabase.GetAllAsync<Region>();

        await Task.WhenAll(
            tReferralTypes, tEthnicityTypes, tWorkTypes,
            tGenderTypes, tAccommodationTypes, tRelationshipTypes,
            tPrisons, tProbationAgencies, tQualifications, tOffenceTypes, tIssueTypes,
            tCommuteMethods, tBenefitTypes, tNationalities, tRegions
            );

        // Reading Result here does not block, because Task.WhenAll has already waited for every
        // task.
        ReferralTypes = tReferralTypes.Result;
        EthnicityTypes = tEthnicityTypes.Result;
        WorkTypesList = tWorkTypes.Result;
        GenderTypes = tGenderTypes.Result;
        Sex = tGenderTypes.Result;
        AccommodationTypes = tAccommodationTypes.Result;
        RelationshipTypes = tRelationshipTypes.Result;
        Prisons = tPrisons.Result;
        ProbationAgencies = tProbationAgencies.Result;
        QualificationsList = tQualifications.Result;
        OffenceTypeList = tOffenceTypes.Result;
        IssueTypesList = tIssueTypes.Result;
        CommuteMethodList = tCommuteMethods.Result;
        BenefitTypesList = tBenefitTypes.Result;
        NationalityList = tNationalities.Result;
        RegionList = tRegions.Result;

        // Both referrer and referral input groups start expanded; the header click handlers toggle
        // them afterwards.
        IsReferrerInputsVisible = true;
        IsReferralInputsVisible = true;
        
        if (FormId != 0)
        {
            // An existing form is read back from the stored JSON wrapper.
            var formWrapper = await LocalDatabase.GetFormWrapper(FormId);
            CurrentForm = JsonSerializer.Deserialize<AssessmentFormDTO>(formWrapper.FormJson);

            // Each stored selection is swapped for the matching object from the freshly loaded
            // list, by Id, so the picker's selected item comes from its own ItemsSource. When
            // nothing matches, FirstOrDefault gives null and the setter writes null into the form.
            // Ethnicity is matched through the attached service user's EthnicityID, not the
            // section's own Ethnicity.
            SelectedEthnicityType = EthnicityTypes.Where(et => et.Guid == CurrentForm.ServiceUserSection?.ServiceUser?.EthnicityID).FirstOrDefault();
            SelectedGender = GenderTypes.Where(g => g.Id == CurrentForm.ServiceUserSection?.Gender?.Id).FirstOrDefault();
            SelectedSex = Sex.Where(et => et.Id == CurrentForm.ServiceUserSection?.Sex?.Id).FirstOrDefault();
            SelectedAccommodationType = AccommodationTypes.Where(at => at.Id == CurrentForm.ServiceUserSection?.AccommodationType?.Id).FirstOrDefault();
            SelectedNOKRelationshipType = RelationshipTypes.Where(so => so.Id == CurrentForm.NextOfKinSection?.NextOfKinRelationship?.Id).FirstOrDefault();
            SelectedPrison = Prisons.Where(so => so.Id == CurrentForm.ReleaseDetailsSection?.Prison?.Id).FirstOrDefault();
            SelectedProbationAgency = ProbationAgencies.Where(so => so.Id == CurrentForm.ReleaseDetailsSection?.ProbationAgency?.Id).FirstOrDefault();
            // A missing section counts as unchecked, so its dependent inputs stay hidden.
            HDCEndDateVisible = CurrentForm.ReleaseDetailsSection?.SubjectToHDC ?? false;
            OnSupervisionChecked = CurrentForm.ReleaseDetailsSection?.OnSupervision ?? false;
            AnyInjunctionsChecked = CurrentForm.PersonalInfoSection?.AnyInjunctions ?? false;
            SelectedNationality = NationalityList.FirstOrDefault(n => n.Id == CurrentForm.ServiceUserSection?.Nationality?.Id);
            SelectedRegion = RegionList.FirstOrDefault(r => r.Id == CurrentForm.ServiceUserSection?.Region?.Id);
            SelectedCommuteMethod = CommuteMethodList.FirstOrDefault(c => c.Id == CurrentForm.WorkExperienceDetails?.CommuteMethod?.Id);
            SelectedBenefitType = BenefitTypesList.FirstOrDefault(b => b.Id == CurrentForm.WorkExperienceDetails?.BenefitTypes?.Id);
        }
        else
        {
            // A new form starts empty. The code below relies on its ServiceUserSection being
            // non-null.
            CurrentForm = new AssessmentFormDTO();
        }

        // With a service user attached, the page offers "change" and shows the details. Without
        // one, it offers "select" and hides the details.
        if (CurrentForm.ServiceUserSection.ServiceUser != null)
        {
            IsChangeServiceUserVisible = true;
            IsSelectServiceUserVisible = false;
            IsServiceUserDetailsAreaVisible = true;
        }
        else
        {
            IsChangeServiceUserVisible = false;
            IsSelectServiceUserVisible = true;
            IsServiceUserDetailsAreaVisible = false;
        }
        OnPropertyChanged(nameof(OnNavigatedTo));
    }

    /// <summary>
    /// True only while the submit handler is saving and navigating; it is read by the submit
    /// command's canExecute.
    /// </summary>
    bool _isSubmitting = false;

    [ObservableProperty]
    public List<LocalEntities.ReferrerOrg> filteredReferrerOrgs;
    [ObservableProperty]
    public List<Referrer> filteredReferrers;



    /// <summary>
    /// command to save form
    /// </summary>
    /// <param name="obj"></param>
    private async void ExecuteSubmitAssessment_ClickedCommand(object obj)

    {
        // prevent double-tap while working
        _isSubmitting = true;
        (SubmitAssessment_ClickedCommand as Command)?.ChangeCanExecute();

        // Saves with complete = true, which sets CompletionStatus "Complete" and a CompletionDate,
        // then returns to the assessments landing page.
        try
        {
            #region // Save the assessment
            await SaveForm(true);
            #endregion

            #region // Redirect to landing
            await Shell.Current.GoToAsync("//assessmentslanding");
            #endregion
        }
        finally
        {
            // Runs even if saving or navigation throws, so the submit button is re-enabled in
            // every case.
            _isSubmitting = false;
            (SubmitAssessment_ClickedCommand as Command)?.ChangeCanExecute();
        }
    }


    private async void ExecuteAddOffence_ClickedCommand(object obj)
    {
        #region // Save the assessment
        await SaveForm();
        #endregion

        #region // Redirect to landing
        await Shell.Current.GoToAsync("//assessmentslanding");
        #endregion
    }

    /// <summary>
    /// Saves first so that a new form gets an Id; the lookup page then receives it as AssessmentId.
    /// ServiceUserId 0 asks for no preselected service user.
    /// </summary>
    private async void ExecuteSelectServiceUser_ClickedCommand(object obj)
    {
        await SaveForm();
        await Shell.Current.GoToAsync("serviceuserlookup",
            new Dictionary<string, object>
            {
                ["AssessmentId"] = CurrentForm.Id ?? 0,
                ["ServiceUserId"] = 0
            });
    }

    /// <summary>
    /// Passes the attached service user's Id so the lookup can start from it.
    /// CurrentForm.ServiceUserSection.ServiceUser must be non-null here; the change button is shown
    /// only in that state.
    /// </summary>
    private async void ExecuteChangeServiceUser_ClickedCommand(object obj)
    {
        await SaveForm();
        await Shell.Current.GoToAsync("serviceuserlookup",
            new Dictionary<string, object>
            {
                ["AssessmentId"] = CurrentForm.Id ?? 0,
                ["ServiceUserId"] = CurrentForm.ServiceUserSection.ServiceUser.Id ?? 0
            });
    }

    /// <summary>
    /// Same save and navigation as selecting an existing service user, also with ServiceUserId 0.
    /// </summary>
    private async void ExecuteNewServiceUser_ClickedCommand(object obj)
    {
        await SaveForm();
        await Shell.Current.GoToAsync("serviceuserlookup",
            new Dictionary<string, object>
            {
                ["AssessmentId"] = CurrentForm.Id ?? 0,
                ["ServiceUserId"] = 0
            });
    }

    #endregion

    #region SAVE

    /// <summary>
    /// Persists the current state in two steps: service user section edits go into the ServiceUser
    /// entity, then the whole DTO goes in as JSON. The result of the first LocalDatabase.SaveForm
    /// call is returned. Any call without complete = true stores "Incomplete", even for a form
    /// submitted earlier.
    /// </summary>
    internal async Task<int> SaveForm(bool complete = false)
    {
        // Attaches the service user picked on the lookup page. A null selection leaves any
        // existing attachment as it is.
        if (SelectedServiceUser != null)
        {
            CurrentForm.ServiceUserSection.ServiceUser = SelectedServiceUser;
        }

        // Apply Service User DOB change into ServiceUser
        if (CurrentForm.ServiceUserSection?.ServiceUser != null)
        {
            var dto = CurrentForm.ServiceUserSection;
            var su = CurrentForm.ServiceUserSection.ServiceUser; // <- DB entity
            // A date on or before 1 January 1900, including an unset default DateTime, is treated
            // as not entered and leaves the entity's DateOfBirth as it was.
            if(dto.DoB > new DateTime(1900, 1, 1))
            {
                su.DateOfBirth = dto.DoB;
            }
            // Each ?? keeps the entity's value when the section field is null. For example, NINO
            // null in the form and "X" on the entity stays "X", so a null field never clears data
            // on the record.
            su.NINO = dto.NINO ?? su.NINO;
            su.MobilePhone = dto.MobilePhone ?? su.MobilePhone;
            su.PhoneNumber = dto.PhoneNumber ?? su.PhoneNumber;
            su.Address1 = dto.Address1 ?? su.Address1;
            su.Address2 = dto.Address2 ?? su.Address2;
            su.CityOrTown = dto.CityOrTown ?? su.CityOrTown;
            su.County = dto.County ?? su.County;
            su.Postcode = dto.Postcode ?? su.Postcode;
            su.AccommodationFromDate = dto.FromDate ?? su.AccommodationFromDate;
            // Lookup selections are stored on the entity as ids. A null selection keeps the
            // entity's previous id.
            su.SexId = dto.Sex?.Id ?? su.SexId;
            su.GenderId = dto.Gender?.Id ?? su.GenderId;
            su.NationalityId = dto.Nationality?.Id ?? su.NationalityId;
            su.AccommodationTypeId = dto.AccommodationType?.Id ?? su.AccommodationTypeId;
            su.Ethnicity = dto.Ethnicity?.EthnicityDesc ?? su.Ethnicity;
            su.EthnicityID = dto.Ethnicity?.Guid ?? su.EthnicityID;
            
            // Marks the record as changed locally before AddOrEdit writes it.
            su.Edited = true;

            // Save the entity to DB
            await LocalDatabase.AddOrEdit(su);
        }


        // now save the form with updated values
        var form = new Form
        {
            FormJson = JsonSerializer.Serialize(CurrentForm),
            FormType = "assessment",
            CreationDate = DateTime.Today,
            UpdatedDate = DateTime.Now,
            CompletionStatus = complete ? "Complete" : "Incomplete",
            CompletionDate = complete ? DateTime.Today : null
        };

        #region Add ID if coming from an EDIT
        // When editing, the form keeps its row Id and takes its original CreationDate from the
        // stored wrapper instead of today.
        if (FormId != 0)
        {
            form.Id = FormId;
            form.CreationDate = (await LocalDatabase.GetFormWrapper(FormId)).CreationDate;
        }
        #endregion

        #region SAVE THE FORM
        // The code after this relies on LocalDatabase.SaveForm setting form.Id on the object
        // passed in, because form.Id.Value is read below.
        var result = await LocalDatabase.SaveForm(form);
        CurrentForm.Id = form.Id;
        // This branch runs on the first save of a new form. For example, with FormId 0, if the
        // insert yields Id 12, then FormId becomes 12 and the DTO is re-serialized with Id 12 and
        // saved again. That way the stored JSON carries its own row Id. Later calls pass FormId
        // 12, keep Id 12 and skip this branch.
        if (form.Id != FormId)
        {
            CurrentForm.Id = form.Id;
            FormId = form.Id.Value;
            //redo form with updated id
            form = new Form
            {
                Id = form.Id,
                FormJson = JsonSerializer.Serialize(CurrentForm),
                FormType = "assessment",
                CreationDate = DateTime.Today,
                UpdatedDate = DateTime.Now,
                CompletionStatus = complete ? "Complete" : "Incomplete",
                CompletionDate = complete ? DateTime.Today : null
            };
            await LocalDatabase.SaveForm(form);
        }
        #endregion

        // This is the result of the first save; the second save's result is not returned.
        return result;
    }
    #endregion

    #region Events
    /// <summary>
    /// Shows or hides the referrer input group on each header tap; the event args are not used.
    /// </summary>
    internal void ReferrerHeaderClicked(EventArgs e)
    {
        if (IsReferrerInputsVisible)
        {
            IsReferrerInputsVisible = false;
        }
        else
        {
            IsReferrerInputsVisible = true;
        }
    }

    /// <summary>
    /// Shows or hides the referral input group the same way.
    /// </summary>
    internal void ReferralHeaderClicked(EventArgs e)
    {
        if (IsReferralInputsVisible)
        {
            IsReferralInputsVisible = false;
        }
        else
        {
            IsReferralInputsVisible = true;
        }
    }

    /// <summary>
    /// Shows the HDC end date input only while the box is checked. Unchecking clears the stored end
    /// date so a hidden value is not saved.
    /// </summary>
    internal void SubjectToHDC_OnChange(bool value)
    {
        HDCEndDateVisible = value;

        if (!value)
            CurrentForm.ReleaseDetailsSection.HDCEndDate = null;
    }

    /// <summary>
    /// Same pattern for supervision: unchecking clears SupervisionEndDate.
    /// </summary>
    internal void OnSupervision_OnChange(bool value)
    {
        OnSupervisionChecked = value;

        if (!value)
            CurrentForm.ReleaseDetailsSection.SupervisionEndDate = null;
    }

    /// <summary>
    /// Same pattern for injunctions: unchecking clears InjunctionDetail.
    /// </summary>
    internal void AnyInjunctions_OnChange(bool value)
    {
        AnyInjunctionsChecked = value;

        if (!value)
            CurrentForm.PersonalInfoSection.InjunctionDetail = null;
    }

    /// <summary>
    /// Without a service user, the selector area stays open and the details area stays hidden,
    /// whatever the previous state. With a service user, each tap flips the details area.
    /// </summary>
    internal void ServiceUserHeaderClicked(EventArgs e)
    {
        // if we do not have a service user then always keep open.
        if (CurrentForm?.ServiceUserSection?.ServiceUser == null)
        {
            // SU not selected: always show selector UI
            IsServiceUserAreaVisible = true;
            IsServiceUserDetailsAreaVisible = false;
            return;
        }

        IsServiceUserDetailsAreaVisible = !IsServiceUserDetailsAreaVisible;

    }
        #endregion

}
