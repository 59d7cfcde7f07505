/*
 * Drives a .NET MAUI page for filling in a ROTL form. It loads lookup lists from the local
 * database, then either a saved form or a blank one. It tracks which sections of the page are
 * shown and writes the form back through the form service. OnNavigatedTo must run first, because
 * it fills CurrentForm and the lists that the Selected* properties and SaveForm rely on. Picker
 * choices live in separate Selected* properties and are copied into CurrentForm only when SaveForm
 * runs. Every button that leaves the page saves first, and the assessment list is rebuilt whenever
 * the chosen service user may have changed.
 */
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using System.Text.Json;
using System.Windows.Input;
using mivalix.RenmeNex.App.Models.Forms;

namespace mivalix.RenmeNex.App.Views
{
    [QueryProperty(nameof(FormId), "FormId")]
    public partial class ROTLFormViewModel : ObservableObject
    {
        /// <summary>
        /// Set from the FormId query parameter when Shell navigates here; zero means no saved form
        /// exists yet.
        /// </summary>
        [ObservableProperty]
        private int formId;

        //Visibility properties (controls what is on the UI at given times)
        [ObservableProperty]
        private bool isServiceUserDetailsAreaVisible;

        [ObservableProperty]
        private bool isServiceUserPickerVisible;

        [ObservableProperty]
        private bool isServiceUserInputsVisible;

        [ObservableProperty]
        private bool isOffenceInputsVisible;

        [ObservableProperty]
        private bool isROTLInputsVisible;

        [ObservableProperty]
        private bool isReferrerInputsVisible;

        [ObservableProperty]
        private bool isReferralInputsVisible;

        [ObservableProperty]
        private bool isChangeServiceUserVisible;

        /// <summary>
        /// Starts true so the select-service-user button shows before OnNavigatedTo decides whether
        /// a service user is already attached.
        /// </summary>
        [ObservableProperty]
        private bool isSelectServiceUserVisible = true;

        [ObservableProperty]
        private bool isFormBodyVisible;

        // Injected service
        private RotlFormService rotlFormService;

        // The model used for all bindings
        [ObservableProperty]
        private ROTLFormDTO currentForm;

        /// <summary>
        /// Full list loaded in OnNavigatedTo; the search handler filters it into
        /// FilteredServiceUsers and never changes it.
        /// </summary>
        [ObservableProperty]
        private List<ServiceUser> serviceUsers;

        [ObservableProperty]

        // Dropdowns
        public List<AccommodationType> accommodationTypes;

        [ObservableProperty]
        private List<OffenceType> offenceTypes;
        public OffenceType _offenceType;

        [ObservableProperty]
        private List<Region> regions;
        public AccommodationType _accommodationType { get; set; }
        /// <summary>
        /// Held for binding only; SaveForm does not copy this choice into CurrentForm.
        /// </summary>
        public OffenceType SelectedOffenceType
        {
            get { return _offenceType; }
            set
            {
                _offenceType = value;
                OnPropertyChanged(nameof(SelectedOffenceType));
            }
        }
        /// <summary>
        /// SaveForm stores only the AccommodationDesc string of this choice, and OnNavigatedTo
        /// finds it again by matching that string, so two types sharing a description would come
        /// back as the first one in the list.
        /// </summary>
        public AccommodationType SelectedAccommodationType
        {
            get { return _accommodationType; }
            set
            {
                _accommodationType = value;
                OnPropertyChanged(nameof(SelectedAccommodationType));
            }
        }
        public Region _region { get; set; }
        /// <summary>
        /// Stored on the form as the whole Region object, but matched back to the list by Id on
        /// load.
        /// </summary>
        public Region SelectedRegion
        {
            get { return _region; }
            set
            {
                _region = value;
                OnPropertyChanged(nameof(SelectedRegion));
            }
        }


        [ObservableProperty]
        public List<EthnicityType> ethnicityTypes;

        public EthnicityType _ethnicityType { get; set; }
        /// <summary>
        /// SaveForm writes both the description and the Guid of this choice onto the form's service
        /// user; the Guid is what OnNavigatedTo and ServiceUserSelected use to preselect it.
        /// </summary>
        public EthnicityType SelectedEthnicityType
        {
            get { return _ethnicityType; }
            set
            {
                _ethnicityType = value;
                OnPropertyChanged(nameof(SelectedEthnicityType));
            }
        }

        //Assessments
        [ObservableProperty]
        private List<AssessmentOption> filteredAssessmentOptions;

        private AssessmentOption _selectedAssessmentOption;

        /// <summary>
        /// Decides in SaveForm which assessment the form links to: the new-assessment option, a
        /// local form by LocalFormId, or an API assessment by ApiId; null falls to the API branch
        /// and clears both links.
        /// </summary>
        public AssessmentOption SelectedAssessmentOption
        {
            get => _selectedAssessmentOption;
            set
            {
                _selectedAssessmentOption = value;
                OnPropertyChanged(nameof(SelectedAssessmentOption));
            }
        }

        public ServiceUser _serviceUser;
        /// <summary>
        /// Set only by picking from the list; while it is null, SaveForm keeps whatever service
        /// user the loaded form already had.
        /// </summary>
        public ServiceUser SelectedServiceUser
        {
            get { return _serviceUser; }
            set
            {
                _serviceUser = value;
                OnPropertyChanged(nameof(SelectedServiceUser));
            }
        }

        [ObservableProperty]
        public List<ServiceUser> filteredServiceUsers;

        public ICommand NewReferrer_ClickedCommand { get; }
        public ICommand ExistingReferrer_ClickedCommand { get; }
        public ICommand NewServiceUser_ClickedCommand { get; }
        public ICommand ChangeServiceUser_ClickedCommand { get; }
        public ICommand SelectServiceUser_ClickedCommand { get; }
        public ICommand SubmitROTL_ClickedCommand { get; }

        
        public LocalDatabaseService LocalDatabase { get; set; }

        // Constructors
        public ROTLFormViewModel(LocalDatabaseService localDatabase, RotlFormService rotlFormService)
        {
            // The picker starts visible; ServiceUserSelected hides it once a choice is made.
            IsServiceUserPickerVisible = true;

            NewServiceUser_ClickedCommand = new Command(ExecuteNewServiceUser_ClickedCommand);
            SelectServiceUser_ClickedCommand = new Command(ExecuteSelectServiceUser_ClickedCommand);
            ChangeServiceUser_ClickedCommand = new Command(ExecuteChangeServiceUser_ClickedCommand);
            SubmitROTL_ClickedCommand = new Command(ExecuteSubmitROTL_ClickedCommand);

            LocalDatabase = localDatabase;
            this.rotlFormService = rotlFormService;
        }



        [RelayCommand]
        public async Task OnNavigatedTo()
        {
            // Load dropdowns
            CurrentForm = null;
            // Lookup lists are loaded before the form so the picker matching further down has data
            // to search.
            ServiceUsers = await LocalDatabase.GetAllAsync<ServiceUser>();
            AccommodationTypes = await LocalDatabase.GetAllAsync<AccommodationType>();
            EthnicityTypes = await LocalDatabase.GetAllAsync<EthnicityType>();
            Regions = await LocalDatabase.GetAllAsync<Region>();
            OffenceTypes = await LocalDatabase.GetAllAsync<OffenceType>();
            IsReferrerInputsVisible = true;
            IsReferralInputsVisible = true;

            // A FormId of zero means a blank DTO is used; otherwise the stored JSON for that id is
            // read back into a DTO.
            if (FormId != 0)
            {
                //We are loading a saved form
                CurrentForm = JsonSerializer.Deserialize<ROTLFormDTO>((await LocalDatabase.GetFormWrapper(FormId)).FormJson);
            }
            else
            {
                //We are creating a new form
                CurrentForm = new ROTLFormDTO { };
                OnPropertyChanged("OnNavigatedTo");
            }

            // A form counts as having a service user only when that user has an Id; a service user
            // object without one leaves the page in its select state.
            if (CurrentForm?.ServiceUser?.Id is not null)
            {
                // ServiceUser is already attached
                IsSelectServiceUserVisible = false;
                IsChangeServiceUserVisible = true;
                IsServiceUserDetailsAreaVisible = true;
                IsServiceUserInputsVisible = true;
                IsFormBodyVisible = true;

                // Each picker is restored by the key SaveForm wrote: ethnicity by Guid, region by
                // Id, accommodation by description.
                SelectedEthnicityType = EthnicityTypes?.FirstOrDefault(et => et.Guid == CurrentForm.ServiceUser.EthnicityID);
                SelectedRegion = Regions?.FirstOrDefault(r => r.Id == CurrentForm.Region?.Id);
                SelectedAccommodationType = AccommodationTypes?.FirstOrDefault(a => a.AccommodationDesc == CurrentForm.AccommodationType);
            }
            else
            {
                // No ServiceUser attached
                IsSelectServiceUserVisible = true;
                IsChangeServiceUserVisible = false;
                IsServiceUserDetailsAreaVisible = false;
                IsServiceUserInputsVisible = false;
                IsFormBodyVisible = false;
            }
            // Load filtered assessments after form and dropdowns are loaded
            await LoadFilteredAssessments();
        }

        /// <summary>
        /// Copies the picker choices into CurrentForm, settles the assessment link, saves the form
        /// as type "rotl" and returns 1 when the service reports success, 0 otherwise. CurrentForm
        /// must already be set by OnNavigatedTo.
        /// </summary>
        internal async Task<int> SaveForm()
        {
            // Assign dropdown values
            CurrentForm.AccommodationType = SelectedAccommodationType?.AccommodationDesc;
            CurrentForm.Region = SelectedRegion;

            if (SelectedServiceUser is not null)
            {
                // After this assignment the form and SelectedServiceUser share one object, so the
                // ethnicity lines below change both.
                CurrentForm.ServiceUser = SelectedServiceUser;
            }
            if (CurrentForm.ServiceUser is not null)
            {
                CurrentForm.ServiceUser.Ethnicity = SelectedEthnicityType?.EthnicityDesc;
                CurrentForm.ServiceUser.EthnicityID = SelectedEthnicityType?.Guid;
            }

            // Handle assessment selection
            if (SelectedAssessmentOption?.IsNewAssessment == true && CurrentForm.ServiceUser != null)
            {
                // Create a new assessment form linked to the selected service user
                var newAssessmentDto = new AssessmentFormDTO
                {
                    ServiceUserSection = new ServiceUserSection
                    {
                        ServiceUser = CurrentForm.ServiceUser
                    }
                };

                // Save the new assessment form and get its id
                await rotlFormService.SaveFormWrapper(newAssessmentDto, "assessment");

                // Link the ROTL form to this new assessment
                CurrentForm.LocalAssessmentFormId = newAssessmentDto.Id;
                // Only one of the two links is kept at a time, and the other is cleared.
                // LoadFilteredAssessments checks AssessmentId before LocalAssessmentFormId, so a
                // leftover value in the other field would restore the wrong option.
                CurrentForm.AssessmentId = null;
            }
            //If it is a local form it will have a LocalFormId
            else if (SelectedAssessmentOption?.IsLocal == true)
            {
                // LocalAssessmentFormId takes whatever Id the DTO holds once the save call has
                // returned.
                CurrentForm.LocalAssessmentFormId = SelectedAssessmentOption.LocalFormId;
                CurrentForm.AssessmentId = null;
            }
            //if it isnt a local form it will have an ApiId
            else
            {
                // Reached for API options and also when nothing is selected, in which case both
                // links end up null.
                CurrentForm.AssessmentId = SelectedAssessmentOption?.ApiId;
                CurrentForm.LocalAssessmentFormId = null;
            }

            var saved = await rotlFormService.SaveFormWrapper(CurrentForm, "rotl");

            if(CurrentForm.Id != null)
            {
                // Keeps FormId in step with the saved record, so a later OnNavigatedTo loads this
                // form instead of starting a blank one.
                FormId = CurrentForm.Id.Value;
            }
            return saved ? 1 : 0;
        }

        // private methods
        private async void ExecuteSubmitROTL_ClickedCommand(object obj)
        {
            // Stays on the page with an alert when the save reports failure; leaves for the
            // landing route only on success.
            if (await SaveForm() == 0)
            {
                await Shell.Current.DisplayAlert("Error", "Failed to save ROTL. Please try again.", "OK");
                return;
            }
            await Shell.Current.GoToAsync("//rotlslanding");
        }


        private async void ExecuteSelectServiceUser_ClickedCommand(object obj)
        {
            // Saves before leaving so the lookup page can be given the form's Id, or 0 if the save
            // left it without one. Unlike submit, the save result is not checked here.
            await SaveForm();
            await Shell.Current.GoToAsync("serviceuserlookup",
              new Dictionary<string, object>
              {
            { "RotlId", CurrentForm.Id ?? 0 }, { "ServiceUserId", 0 }
              });
        }

        private async void ExecuteChangeServiceUser_ClickedCommand(object obj)
        {
            // Passes the current service user's Id, or 0 when there is none, alongside the form's
            // Id.
            await SaveForm();
            await Shell.Current.GoToAsync("serviceuserlookup",
              new Dictionary<string, object>
              {
            { "RotlId", CurrentForm.Id ?? 0 }, { "ServiceUserId", CurrentForm.ServiceUser?.Id ?? 0 }
              });
        }

        private async void ExecuteNewServiceUser_ClickedCommand(object obj)
        {
            // Sends the same parameters as the select button: the form's Id and a ServiceUserId of
            // 0.
            await SaveForm();
            await Shell.Current.GoToAsync("serviceuserlookup",
              new Dictionary<string, object>
              {
            { "RotlId", CurrentForm.Id ?? 0 }, { "ServiceUserId", 0 }
              });
        }

        internal void ServiceUserSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Case-insensitive substring match on IdInitial: typing "ab" keeps a user whose
            // IdInitial is "XAB1". Empty text keeps every user, since any string contains the
            // empty string.
            FilteredServiceUsers = ServiceUsers
              .Where(r => r.IdInitial.Contains(e.NewTextValue, StringComparison.OrdinalIgnoreCase)).ToList();
            OnPropertyChanged(nameof(ServiceUserSearchTextChanged));
        }


        internal async void ServiceUserSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IsServiceUserInputsVisible = true;
            IsServiceUserDetailsAreaVisible = true;
            IsServiceUserPickerVisible = false;
            IsFormBodyVisible = true;
            IsSelectServiceUserVisible = false;
            IsChangeServiceUserVisible = true;
            // The cast gives null if the item is not a ServiceUser, which leaves the ethnicity
            // preselection null too.
            SelectedServiceUser = e.SelectedItem as ServiceUser;
            SelectedEthnicityType = EthnicityTypes?.FirstOrDefault(et => et.Guid == SelectedServiceUser?.EthnicityID);
            // The assessment list depends on the chosen user, so it is rebuilt here.
            await LoadFilteredAssessments();
        }

        /// <summary>
        /// Each header tap flips its section between shown and hidden; the other header handlers
        /// below work the same way.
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
        /// Shows or hides the inputs and the details area together, keyed on the inputs flag alone.
        /// </summary>
        internal void ServiceUserHeaderClicked(EventArgs e)
        {
            if (IsServiceUserInputsVisible)
            {
                IsServiceUserInputsVisible = false;
                IsServiceUserDetailsAreaVisible = false;
            }
            else
            {
                IsServiceUserInputsVisible = true;
                IsServiceUserDetailsAreaVisible = true;
            }
        }

        internal void OffenceHeaderClicked(EventArgs e)
        {
            if (IsOffenceInputsVisible)
            {
                IsOffenceInputsVisible = false;
            }
            else
            {
                IsOffenceInputsVisible = true;
            }
        }

        internal void ROTLHeaderClicked(EventArgs e)
        {
            if (IsROTLInputsVisible)
            {
                IsROTLInputsVisible = false;
            }
            else
            {
                IsROTLInputsVisible = true;
            }
        }
        /// <summary>
        /// Builds the assessment picker list for the current service user. It combines API
        /// assessments matched by SUId with locally stored assessment forms whose embedded service
        /// user has the same Id, and puts a new-assessment option on top.
        /// </summary>
        private async Task LoadFilteredAssessments()
        {
            var allAssessments = await LocalDatabase.GetAllAsync<Assessments>();
            // A user picked on this page wins over the one saved in the form. When neither has an
            // Id, suId is null and both filters below match nothing, leaving only the
            // new-assessment option.
            var suId = (SelectedServiceUser ?? CurrentForm?.ServiceUser)?.Id;

            var apiAssessments = allAssessments
              .Where(s => suId.HasValue && s.SUId == suId.Value)
              .Select(s => new AssessmentOption
              {
                  ApiId = s.Id,
                  Date = s.AssessmentDate,
                  IsLocal = false
              });

            // Add local assessments from local forms
            var localForms = await LocalDatabase.GetFormsByType("assessment");
            var localAssessments = localForms
              .Select(f =>
              {
                  // A form whose JSON fails to parse becomes a null entry that the filter below
                  // drops, so one bad record does not stop the list from loading.
                  try
                  {
                      var dto = JsonSerializer.Deserialize<AssessmentFormDTO>(f.FormJson);
                      return (dto, DateTime: (DateTime?)f.CreationDate, LocalId: f.Id);
                  }
                  catch
                  {
                      return (dto: (AssessmentFormDTO)null, DateTime: (DateTime?)null, LocalId: (int?)null);
                  }
              })
              .Where(pair => pair.dto?.ServiceUserSection?.ServiceUser?.Id != null
                          && pair.dto.ServiceUserSection.ServiceUser.Id == suId)
              .Select(pair => new AssessmentOption
              {
                  ApiId = null,
                  LocalFormId = pair.LocalId, // Local form PK
                  Date = pair.DateTime,
                  IsLocal = true
              });

            var newAssessment = new AssessmentOption
            {
                IsNewAssessment = true
            };

            // The new option sorts first because true orders above false when descending. The rest
            // run from later dates to earlier ones, and entries with no date go last, since a null
            // date compares lower than any value.
            FilteredAssessmentOptions = new List<AssessmentOption> { newAssessment }
                                            .Concat(apiAssessments)
                                            .Concat(localAssessments)
                                            .OrderByDescending(o => o.IsNewAssessment)
                                            .ThenByDescending(o => o.Date)
                                            .ToList();

            // Set default selection
            if (CurrentForm?.AssessmentId is not null)
            {
                // An API link takes precedence over a local one. If the form has neither link, the
                // previous selection is left as it was; if a link matches no option, the selection
                // becomes null.
                SelectedAssessmentOption = FilteredAssessmentOptions
                  .FirstOrDefault(o => o.ApiId == CurrentForm.AssessmentId);
            }
            else if (CurrentForm?.LocalAssessmentFormId is not null)
            {
                SelectedAssessmentOption = FilteredAssessmentOptions
                  .FirstOrDefault(o => o.LocalFormId == CurrentForm.LocalAssessmentFormId);
            }
        }
    }
}
