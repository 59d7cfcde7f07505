/*
 * Runs the referrer lookup page. On arrival it loads every organisation and referrer once, then
 * filters those in-memory lists as the user types. The chosen organisation and referrer live in
 * CurrentForm, and setting either one recomputes which pickers and buttons show. An organisation
 * without an Id must be saved before its referrers can be listed or added, and Select needs both
 * ids. Select passes the ids to ReferralFormService.AssignReferrer for ReferralId and then
 * navigates back.
 */
using System.Net.Mail;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App.Views.Lookups.ReferrerLookup;

// Chooses, edits or adds the referrer organisation and referrer of the referral that opened the page.
[QueryProperty(nameof(ReferralId), "ReferralId")]
[QueryProperty(nameof(ReferrerOrgId), "ReferrerOrgId")]
[QueryProperty(nameof(ReferrerId), "ReferrerId")]
public partial class ReferrerLookupViewModel : ObservableObject
{
    private readonly LocalDatabaseService db;
    private readonly ReferrerService referrerService;
    private readonly ReferralFormService referralFormService;
    /// <summary>
    /// These lists are loaded in OnNavigatedTo. Searches filter them and saves add to them, so the
    /// database is not read again until the next arrival.
    /// </summary>
    private List<ReferrerOrg> orgs = new();
    private List<LocalEntities.Referrer> referrers = new();
    /// <summary>
    /// Starts true, so an untouched or blank email passes SaveReferrerAsync.
    /// </summary>
    private bool emailValid = true;

    public int ReferralId { get; set; }
    public int ReferrerOrgId { get; set; }
    public int ReferrerId { get; set; }

    // The choice being made, kept as the referral keeps it (the org list writes Referrer.Organisation).
    public ReferralFormDTO CurrentForm { get; } = new();

    [ObservableProperty] private List<ReferrerOrg> filteredReferrerOrgs;
    [ObservableProperty] private List<LocalEntities.Referrer> filteredReferrers;
    [ObservableProperty] private bool isReferrerInputsVisible = true;
    [ObservableProperty] private bool isReferrerOrgPickerVisible;
    [ObservableProperty] private bool isReferrerOrgInputsVisible = true;
    [ObservableProperty] private bool isReferrerPickerVisible;
    [ObservableProperty] private bool isSelectVisible;
    [ObservableProperty] private bool isSaveAndSelectVisible = true;
    [ObservableProperty] private bool isSaveOrgVisible;
    [ObservableProperty] private bool isSaveReferrerVisible;

    public ICommand ReferrerSelect_ButtonClicked { get; }
    public ICommand ReferrerSaveAndSelect_ButtonClicked { get; }
    public ICommand OrgSave_ButtonClicked { get; }
    public ICommand ReferrerSave_ButtonClicked { get; }
    public ICommand Cancel_ButtonClicked { get; }

    public ReferrerLookupViewModel(LocalDatabaseService db, ReferrerService referrerService, ReferralFormService referralFormService)
    {
        this.db = db;
        this.referrerService = referrerService;
        this.referralFormService = referralFormService;
        ReferrerSelect_ButtonClicked = new Command(async () => await SelectAsync());
        ReferrerSaveAndSelect_ButtonClicked = new Command(async () =>
        {
            await SaveOrgAsync();
            // && binds before ||. A blank new referrer therefore skips the referrer save and
            // selects the organisation alone; in every other case Select runs only if the referrer
            // save succeeds, and an invalid email stops it.
            if (string.IsNullOrWhiteSpace(Referrer.Name) && Referrer.Id == null || await SaveReferrerAsync())
                await SelectAsync();
        });
        OrgSave_ButtonClicked = new Command(async () => await SaveOrgAsync());
        ReferrerSave_ButtonClicked = new Command(async () => await SaveReferrerAsync());
        Cancel_ButtonClicked = new Command(async () => await GoBackAsync());
    }

    public ReferrerOrg ReferrerOrg
    {
        get => CurrentForm.ReferrerOrg;
        set
        {
            CurrentForm.ReferrerOrg = value;
            OnPropertyChanged();
            ShowOrgReferrers();
        }
    }

    // Once the organisation is saved, its referrers can be searched and new ones saved.
    private void ShowOrgReferrers()
    {
        FilteredReferrers = ReferrersOfOrg(string.Empty);
        // A new organisation with a null Id hides the referrer picker, and ReferrersOfOrg gives it
        // an empty list.
        IsReferrerPickerVisible = ReferrerOrg.Id != null;
        UpdateButtons();
    }

    // The referrer shown in the editors: chosen from the org's list (the ListView writes it) or new.
    public LocalEntities.Referrer Referrer
    {
        get => CurrentForm.Referrer;
        set
        {
            // Null and the same instance are ignored, so a ListView clearing its selection does
            // not blank the editors.
            if (value == null || value == CurrentForm.Referrer)
                return;
            CurrentForm.Referrer = value;
            // Ties the referrer to the current organisation object. ReferrerOrgId is set only when
            // the referrer is saved.
            value.Organisation = ReferrerOrg;
            OnPropertyChanged();
            UpdateButtons();
        }
    }

    public async Task OnNavigatedTo()
    {
        orgs = await db.GetAllAsync<ReferrerOrg>() ?? new();
        referrers = await db.GetAllAsync<LocalEntities.Referrer>() ?? new();
        FilteredReferrerOrgs = orgs;
        IsReferrerOrgPickerVisible = false;
        // An id of 0 matches nothing, so a missing query value gives a new, empty organisation and
        // ShowOrgReferrers never sees null. ReferrerOrg is set before Referrer so that the
        // referrer takes this organisation.
        ReferrerOrg = orgs.FirstOrDefault(o => ReferrerOrgId != 0 && o.Id == ReferrerOrgId) ?? new ReferrerOrg();
        Referrer = referrers.FirstOrDefault(r => ReferrerId != 0 && r.Id == ReferrerId) ?? new LocalEntities.Referrer();
    }

    public void ReferrerOrgSearch_TextChanged(TextChangedEventArgs e)
    {
        var text = e.NewTextValue ?? string.Empty;
        // Matching ignores case, so "ab" finds "Cabin". Organisations without a name never match,
        // and the picker opens only while search text is present.
        FilteredReferrerOrgs = orgs.Where(o => o.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) == true).ToList();
        IsReferrerOrgPickerVisible = text.Length > 0;
    }

    public void ReferrerOrgSelected(SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is not ReferrerOrg org)
            return;
        IsReferrerOrgPickerVisible = false;
        ReferrerOrg = org;
        // A saved referrer that belongs to another organisation is replaced by a new one. A new
        // referrer typed so far is kept and takes the chosen organisation.
        if (Referrer.Id != null && Referrer.ReferrerOrgId != org.Id)
            Referrer = new LocalEntities.Referrer();
    }

    public void ReferrerSearch_TextChanged(TextChangedEventArgs e)
    {
        FilteredReferrers = ReferrersOfOrg(e.NewTextValue ?? string.Empty);
    }

    public async Task ReferrerSelected(SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is LocalEntities.Referrer referrer)
            Referrer = referrer;
    }

    public void EmailChanged(TextChangedEventArgs e)
    {
        // A blank email is allowed. Otherwise the trimmed text must parse as a MailAddress, so
        // "a@b" passes and "a b" fails.
        emailValid = string.IsNullOrWhiteSpace(e.NewTextValue) || MailAddress.TryCreate(e.NewTextValue.Trim(), out _);
    }

    /// <summary>
    /// Empty text matches every referrer of the organisation, since Contains("") is true; a null
    /// name counts as empty.
    /// </summary>
    private List<LocalEntities.Referrer> ReferrersOfOrg(string text) => referrers
        .Where(r => ReferrerOrg?.Id != null && r.ReferrerOrgId == ReferrerOrg.Id && (r.Name ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase))
        .ToList();

    private void UpdateButtons()
    {
        IsSaveOrgVisible = ReferrerOrg?.Id == null;
        IsSaveReferrerVisible = ReferrerOrg?.Id != null;
        IsSelectVisible = ReferrerOrg?.Id != null && Referrer?.Id != null;
    }

    private async Task SaveOrgAsync()
    {
        await referrerService.SaveOrganisationAsync(ReferrerOrg);
        // Contains compares references, so a newly saved organisation object is added once and an
        // edited one stays where it is.
        if (!orgs.Contains(ReferrerOrg))
            orgs.Add(ReferrerOrg);
        ShowOrgReferrers();
    }

    private async Task<bool> SaveReferrerAsync()
    {
        // An invalid email stops the save with an alert and returns false, which also stops Save
        // and Select.
        if (!emailValid)
        {
            await Shell.Current.DisplayAlert("Invalid Email", "Enter a valid email address.", "OK");
            return false;
        }
        await referrerService.SaveReferrerAsync(Referrer, ReferrerOrg);
        if (!referrers.Contains(Referrer))
            referrers.Add(Referrer);
        FilteredReferrers = ReferrersOfOrg(string.Empty);
        UpdateButtons();
        return true;
    }

    // Puts the organisation (and the saved referrer, if any) into the referral, then goes back to it.
    private async Task SelectAsync()
    {
        if (ReferrerOrg.Id is not int orgId)
            return;
        // Referrer.Id may be null, in which case the referral gets only the organisation.
        if (!await referralFormService.AssignReferrer(orgId, Referrer.Id, ReferralId))
        {
            await Shell.Current.DisplayAlert("Error", "The referrer could not be added to the referral.", "OK");
            return;
        }
        await GoBackAsync();
    }

    private async Task GoBackAsync()
    {
        (ReferralId, ReferrerOrgId, ReferrerId) = (0, 0, 0);
        await Shell.Current.GoToAsync("..");
    }
}
