/*
 * A view model for a referral form page that restores a saved draft or starts a new one, tracks
 * which sections are shown, and saves the form as JSON in the local database. OnNavigatedTo must
 * run first: it loads the lookup lists and sets CurrentForm, which SaveForm and every command
 * read. Each button command saves the form and then navigates to a lookup page, passing the form's
 * id. SaveForm keeps FormId and CurrentForm.Id in step, so a new form gets its database id on its
 * first save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using mivalix.RenmeNex.App.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using mivalix.RenmeNex.App.Services;
using System.Text.Json;
using mivalix.RenmeNex.App.LocalEntities;
using System.Linq;

namespace mivalix.RenmeNex.App.Views;

[QueryProperty(nameof(FormId), "FormId")]
public partial class ReferralFormViewModel : ObservableObject
{

	/// <summary>
	/// Raises PropertyChanged on every set, even when the value is unchanged, unlike the generated
	/// properties below, which compare values first.
	/// </summary>
	public Referrer? SelectedReferrer
	{
		get => _referrer;
		set
		{
			_referrer = value;
			OnPropertyChanged();
		}
	}

	public ServiceUser? SelectedServiceUser
	{
		get => _serviceUser;
		set
		{
			_serviceUser = value;
			OnPropertyChanged();
		}
	}

	public EthnicityType? SelectedEthnicityType
	{
		get => _ethnicityType;
		set
		{
			_ethnicityType = value;
			OnPropertyChanged();
		}
	}

	public ReferralType? SelectedReferralType
	{
		get => _referralType;
		set
		{
			_referralType = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Filled from the "FormId" navigation query. Zero means the form has not been stored yet;
	/// SaveForm replaces it with the stored id.
	/// </summary>
	[ObservableProperty]
	int formId;

	[ObservableProperty]
	public bool isServiceUserDetailsAreaVisible = true;

	[ObservableProperty]
	public bool isServiceUserAreaVisible = true;

	[ObservableProperty]
	public bool isSelectServiceUserVisible = true;

	[ObservableProperty]
	public bool isChangeReferrerVisible = true;


	[ObservableProperty]
	public bool isChangeServiceUserVisible;

	[ObservableProperty]
	public bool isFormBodyVisible;

	[ObservableProperty]
	public bool isSelectReferrerVisible = true;

	/// <summary>
	/// Loaded from CurrentForm in OnNavigatedTo and changed through IsSeriousCrimeOnChange.
	/// </summary>
	[ObservableProperty]
	public bool seriousCrimesOnRecord;

	
	[ObservableProperty]
	public bool isReferrerInputsVisible;

	[ObservableProperty]
	public bool isReferralInputsVisible;

	[ObservableProperty]
	public bool sUHasDisability;

	[ObservableProperty]
	ReferralFormDTO currentForm;

	[ObservableProperty]
	List<Referrer> referrers;

	/// <summary>
	/// Backing field for SelectedReferrer; assigning it directly skips the change notification.
	/// </summary>
	public Referrer _referrer;

	[ObservableProperty]
	List<ServiceUserDTO> serviceUsers;

	public ServiceUser _serviceUser;

	[ObservableProperty]
	public List<EthnicityType> ethnicityTypes;

	[ObservableProperty]
	public List<ReferralType> referralTypes;

    public EthnicityType _ethnicityType { get; set; }
    public ReferralType _referralType;

	[ObservableProperty]
	public List<ReferrerOrg> filteredReferrerOrgs;

	[ObservableProperty]
	public List<Referrer> filteredReferrers;

    public ICommand NewReferrer_ClickedCommand { get; }
	public ICommand ChangeReferrer_ClickedCommand { get; }
	public ICommand SelectReferrer_ClickedCommand { get; }
	public ICommand NewServiceUser_ClickedCommand { get; }
	public ICommand SelectServiceUser_ClickedCommand { get; }
	public ICommand ChangeServiceUser_ClickedCommand { get; }
	public ICommand SubmitReferral_ClickedCommand { get; }
	public LocalDatabaseService LocalDatabase { get; set; }


    /// <summary>
    /// Each Command has no can-execute check, so the buttons stay enabled; the handlers read
    /// LocalDatabase only when invoked, after this constructor has finished.
    /// </summary>
    public ReferralFormViewModel(LocalDatabaseService localDatabase)
	{
		NewReferrer_ClickedCommand = new Command(
		 execute: ExecuteNewReferrer_ClickedCommand);

		SelectReferrer_ClickedCommand = new Command(
			execute: ExecuteExistingReferrer_ClickedCommand);

		ChangeReferrer_ClickedCommand = new Command(
			execute: ExecuteChangeReferrer_ClickedCommand);

		SelectServiceUser_ClickedCommand = new Command(
			execute: ExecuteSelectServiceUser_ClickedCommand);

		NewServiceUser_ClickedCommand = new Command(
			execute: ExecuteNewServiceUser_ClickedCommand);

		ChangeServiceUser_ClickedCommand = new Command(
			execute: ExecuteChangeServiceUser_ClickedCommand);
		
		SubmitReferral_ClickedCommand = new Command(
			execute: ExecuteSubmitReferral_ClickedCommand);

        LocalDatabase = localDatabase;
    }

	/// <summary>
	/// The lookup lists are loaded before the saved form is restored, because the selected referral
	/// and ethnicity types are found by searching these lists.
	/// </summary>
	[RelayCommand]
	public async Task OnNavigatedTo()
	{
		ReferralTypes = await LocalDatabase.GetAllAsync<ReferralType>();

		EthnicityTypes = await LocalDatabase.GetAllAsync<EthnicityType>();


		// These are defaults; the referrer block below overwrites IsReferrerInputsVisible, and a
		// present service user turns the referral inputs on.
		IsReferrerInputsVisible = true;
		IsReferralInputsVisible = false;

		

		if (FormId !=  0)
		{
            var formWrapper = await LocalDatabase.GetFormWrapper(FormId);

            CurrentForm = JsonSerializer.Deserialize<ReferralFormDTO>(formWrapper.FormJson);

            SelectedReferrer = CurrentForm.Referrer;
            SelectedServiceUser = CurrentForm.ServiceUser;
            // The form stores the referral type as its description text (see SaveForm), so the
            // object is found by matching that text; no match leaves the selection null.
            SelectedReferralType = ReferralTypes.FirstOrDefault(t => t.ReferralTypeDesc == CurrentForm.ReferralType);

			// Family demographics  

			SelectedEthnicityType = EthnicityTypes.Where(et => et.EthnicityDesc == CurrentForm.ServiceUser?.Ethnicity).FirstOrDefault();

			// Sensitive information

			SeriousCrimesOnRecord = CurrentForm.SeriousCrimesOnRecord;
			OnPropertyChanged("SeriousCrimeDetails");
			OnPropertyChanged("SeriousCrimeRisk");
			OnPropertyChanged("SeriousCrimeSafeguarding");

        }
		else
		{
            // Completely new form.

            CurrentForm = new ReferralFormDTO();
        }

		// The select and change buttons are shown in opposite states. The change button appears
		// only when a service user exists, which ExecuteChangeServiceUser_ClickedCommand needs.
		if (CurrentForm.ServiceUser != null)
		{
            // We have service user details, we can show the details area.

            IsChangeServiceUserVisible = true;
            IsSelectServiceUserVisible = false;

            IsServiceUserDetailsAreaVisible = true;
            IsFormBodyVisible = true;
            IsReferralInputsVisible = true;
        }
		else
		{
            IsChangeServiceUserVisible = false;
            IsSelectServiceUserVisible = true;

            IsServiceUserDetailsAreaVisible = false;
            IsFormBodyVisible = false;
        }

        // A null organisation and an empty name both take the else branch.
        if (!string.IsNullOrEmpty(CurrentForm.ReferrerOrg?.Name))
		{
            // Organisation name is in the form, display the referrer inputs.

            IsChangeReferrerVisible = true;
            IsSelectReferrerVisible = false;
			
            IsReferrerInputsVisible = true;

        }
		else
		{
            IsChangeReferrerVisible = false;
            IsSelectReferrerVisible = true;

            IsReferrerInputsVisible = false;
        }
				
		OnPropertyChanged(nameof(OnNavigatedTo));
	}

	async void ExecuteSubmitReferral_ClickedCommand(object obj)
	{
		// Saving with complete set to true stores status "Complete" and today's completion date
		// before returning to the landing route.
		await SaveForm(true);

        await Shell.Current.GoToAsync("//referralslanding");

    }

	async void ExecuteNewReferrer_ClickedCommand(object obj)
	{
		await SaveForm();

		// SaveForm has just run, so CurrentForm.Id already holds the stored id. The new-referrer
		// and existing-referrer commands send identical parameters.
		await Shell.Current.GoToAsync("referrerlookup", new Dictionary<string, object> { { "ReferralId", CurrentForm.Id ?? 0 }, { "ReferrerOrgId", 0 }, { "ReferrerId", 0 } });

    }

	async void ExecuteExistingReferrer_ClickedCommand(object obj)
	{
		await SaveForm();

        await Shell.Current.GoToAsync("referrerlookup", new Dictionary<string, object> { { "ReferralId", CurrentForm.Id ?? 0}, { "ReferrerOrgId", 0 }, { "ReferrerId", 0 } });
    }

	async void ExecuteChangeReferrer_ClickedCommand(object obj)
	{
		await SaveForm();

        // Unlike the two commands above, this one passes the current organisation and referrer
        // ids, or 0 when either is missing.
        await Shell.Current.GoToAsync("referrerlookup", new Dictionary<string, object> { { "ReferralId", CurrentForm.Id ?? 0 }, { "ReferrerOrgId", CurrentForm.ReferrerOrg?.Id ?? 0 }, { "ReferrerId", CurrentForm.Referrer?.Id ?? 0 } });

    }

    async void ExecuteSelectServiceUser_ClickedCommand(object obj)
    {
		await SaveForm();

        await Shell.Current.GoToAsync("serviceuserlookup", new Dictionary<string, object> { { "ReferralId", CurrentForm.Id ?? 0 }, { "ServiceUserId", 0 } });

    }

    async void ExecuteChangeServiceUser_ClickedCommand(object obj)
    {
		await SaveForm();

        // CurrentForm.ServiceUser is read without a null check. This command is reachable only
        // through the change button, which is shown only when a service user is set.
        await Shell.Current.GoToAsync("serviceuserlookup", new Dictionary<string, object> { { "ReferralId", CurrentForm.Id ?? 0 }, { "ServiceUserId", CurrentForm.ServiceUser.Id ?? 0 } });

    }

    async void ExecuteNewServiceUser_ClickedCommand(object obj)
    {
		await SaveForm();

        await Shell.Current.GoToAsync("serviceuserlookup", new Dictionary<string, object> { { "ReferralId", CurrentForm.Id ?? 0 }, { "ServiceUserId", 0 } });

    }

	/// <summary>
	/// Copies the page selections into CurrentForm, wraps its JSON in a Form row and stores it. It
	/// returns the result of the first database save.
	/// </summary>
	internal async Task<int> SaveForm(bool complete = false)
	{
		// Update the currentform with the selections.

		CurrentForm.Referrer = SelectedReferrer;

		CurrentForm.ReferralType = SelectedReferralType?.ReferralTypeDesc;

		// A null selection does not clear a service user already on the form; only a non-null
		// selection replaces it.
		if(SelectedServiceUser != null)
		{ CurrentForm.ServiceUser = SelectedServiceUser; }

        // Ethnicity is stored on the service user as its description, so a null selection clears
        // it.
        if (CurrentForm.ServiceUser != null) { CurrentForm.ServiceUser.Ethnicity = SelectedEthnicityType?.EthnicityDesc; }

        //Save the Form
        var formToSave = new Form
		{
			FormJson = JsonSerializer.Serialize(CurrentForm),
			FormType = "referral",
			CreationDate = DateTime.Today,
			UpdatedDate = DateTime.Now,
			CompletionStatus = complete ? "Complete" : "Incomplete",
			CompletionDate = complete ? DateTime.Today : null
		};

		// When updating an existing row, the original creation date is read back from the
		// database; otherwise the new row gets today's date.
		if (FormId != 0)
		{
			formToSave.Id = FormId;
			formToSave.CreationDate = (await LocalDatabase.GetFormWrapper(FormId)).CreationDate;
		}

		var result = await LocalDatabase.SaveForm(formToSave);

		// If it's a new form we have to now know the new id, re-serialize the 
		// object and save again.

		CurrentForm.Id = formToSave.Id;
		// This relies on LocalDatabase.SaveForm writing the new id into formToSave. For example,
		// on a new form FormId is 0 and the save assigns 12. FormId becomes 12, and the JSON is
		// reserialized so its Id reads 12, then saved again to the same row. Later saves see 12
		// equal to 12 and write once.
		if (formToSave.Id != FormId)
		{
			CurrentForm.Id = formToSave.Id;
			FormId = (int)formToSave.Id;
			formToSave.FormJson = JsonSerializer.Serialize(CurrentForm);
			await LocalDatabase.SaveForm(formToSave);
		}

		return result;
	}

	/// <summary>
	/// Unticking the option empties the three detail texts so the next save does not keep details
	/// for a "no" answer.
	/// </summary>
	internal void IsSeriousCrimeOnChange(bool value)
	{
		SeriousCrimesOnRecord = value;

		if (!value)
		{ 
			CurrentForm.SeriousCrimeSafeguarding = String.Empty;
			CurrentForm.SeriousCrimeDetails = String.Empty;
            CurrentForm.SeriousCrimeRisk = String.Empty;
        }
    }

    /// <summary>
    /// Toggles the referrer section; the event arguments are not used.
    /// </summary>
    internal void ReferrerHeaderClicked(EventArgs e)
    {
		if (IsReferrerInputsVisible == true)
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
        if (IsReferralInputsVisible == true)
        {
            IsReferralInputsVisible = false;
        }
        else
        {
            IsReferralInputsVisible = true;
        }
    }

    /// <summary>
    /// Toggles IsServiceUserAreaVisible, which is separate from the IsServiceUserDetailsAreaVisible
    /// flag that OnNavigatedTo sets.
    /// </summary>
    internal void ServiceUserHeaderClicked(EventArgs e)
    {
        if (IsServiceUserAreaVisible == true)
        {
            IsServiceUserAreaVisible = false;
        }
        else
        {
            IsServiceUserAreaVisible = true;
        }
    }
}
