/*
 * Manages a list of work preferences on the bound assessment by switching between a table view and
 * an editor view. Adding and editing both copy the chosen entry's work type and details into the
 * shared WorkDetailEditing buffer, which is what the editor changes. Save writes the buffer back
 * to the entry, and Cancel discards it. The isNewItem flag and itemToEdit carry state from opening
 * the editor to closing it, so Save or Cancel only act correctly after Add or Edit has set them.
 */
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;

namespace mivalix.RenmeNex.App.Components.Controls;

public partial class WorkPreferencesInputs : ContentView
{
    /// <summary>
    /// Decides which of the two views is shown; ShowingEdit is always its inverse.
    /// </summary>
    public bool ShowingTable { get; set; } = true;
    public bool ShowingEdit => !ShowingTable;

    public static readonly BindableProperty AssessmentProperty =
             BindableProperty.Create(nameof(Assessment), typeof(AssessmentFormDTO), typeof(WorkPreferencesInputs),
                                     defaultValue: null,
                                     defaultBindingMode: BindingMode.TwoWay);

    public AssessmentFormDTO? Assessment
    {
        get => (AssessmentFormDTO?)GetValue(AssessmentProperty);
        set => SetValue(AssessmentProperty, value);
    }

    /// <summary>
    /// Add sets this to true and Edit sets it to false; Cancel reads it to decide whether to remove
    /// the entry that Add appended.
    /// </summary>
    bool isNewItem = false; // Flag to check if the item is new or existing.


    /// <summary>
    /// Holds the list entry that is open in the editor. Because the editor works on the
    /// WorkDetailEditing copy, this entry changes only on Save.
    /// </summary>
    private WorkDetail itemToEdit { get; set; } = new WorkDetail();

    public static readonly BindableProperty WorkTypesProperty =
            BindableProperty.Create(nameof(WorkTypes), typeof(List<WorkTypes>), typeof(WorkPreferencesInputs),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.TwoWay);

    public List<WorkTypes>? WorkTypes
    {
        get => (List<WorkTypes>?)GetValue(WorkTypesProperty);
        set => SetValue(WorkTypesProperty, value);
    }

    public WorkTypes SelectedWorkType { get; set; } = new WorkTypes();

    public WorkPreferencesInputs()
	{
		InitializeComponent();
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;

        // Both commands expect the item's Guid as the parameter; any other value makes the cast
        // throw.
        DeleteWorkDetail_ClickedCommand = new Command(ExecuteDeleteWorkPreference_ClickedCommand);
        EditWorkDetail_ClickedCommand = new Command(ExecuteEditWorkPreference_ClickedCommand);
    }

    async void ExecuteDeleteWorkPreference_ClickedCommand(object obj)
    {
        Guid Id = (Guid)obj;
        // First throws if no preference has this Guid.
        Assessment.WorkExperienceDetails.WorkPreferences.Remove(Assessment.WorkExperienceDetails.WorkPreferences.Where(x => x.Guid.Equals(Id)).First());
        OnPropertyChanged(nameof(AssessmentProperty));
    }

    async void ExecuteEditWorkPreference_ClickedCommand(object obj)
    {
        Guid Id = (Guid)obj;
        isNewItem = false;
        // The values are copied into the editing buffer rather than edited in place, so Cancel
        // leaves the existing entry untouched.
        itemToEdit = Assessment.WorkExperienceDetails.WorkPreferences.Where(x => x.Guid.Equals(Id)).First();
        Assessment.WorkExperienceDetails.WorkDetailEditing.WorkType = itemToEdit.WorkType;
        Assessment.WorkExperienceDetails.WorkDetailEditing.Details = itemToEdit.Details;

        WorkTableView.IsVisible = false;
        WorkEditorView.IsVisible = !WorkTableView.IsVisible;
        OnPropertyChanged(nameof(ExecuteEditWorkPreference_ClickedCommand));
    }

    private void StringEditor_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        OnPropertyChanged(nameof(StringEditor_OnTextChanged));
    }

    public Command DeleteWorkDetail_ClickedCommand { get; }
    public Command EditWorkDetail_ClickedCommand { get; }

    void Button_Clicked(object sender, EventArgs e)
    {
        var newItem = new WorkDetail();
        // The blank entry is added at once so Save can find it by Guid; Cancel removes it again.
        Assessment.WorkExperienceDetails.WorkPreferences.Add(newItem);
        isNewItem = true;

        itemToEdit = Assessment.WorkExperienceDetails.WorkPreferences.Where(x => x.Guid.Equals(newItem.Guid)).First();
        Assessment.WorkExperienceDetails.WorkDetailEditing.WorkType = itemToEdit.WorkType;
        Assessment.WorkExperienceDetails.WorkDetailEditing.Details = itemToEdit.Details;
        // Flips the visibility flag rather than setting it to false.
        ShowingTable = !ShowingTable;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged(nameof(Button_Clicked));
    }

    void Cancel_Button_Clicked(object sender, EventArgs e)
    {
        // If the item is new, remove it from the list
        if (isNewItem && itemToEdit != null)
        {
            // Only an entry added by Add is removed here; an edited existing entry is never
            // written to before Save.
            Assessment.WorkExperienceDetails.WorkPreferences.Remove(itemToEdit);
        }

        ShowingTable = true;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;

        OnPropertyChanged(nameof(Cancel_Button_Clicked));
    }

    void Save_Button_Clicked(object sender, EventArgs e)
    {
        // Removing and re-adding the entry moves it to the end of the list. For example, saving
        // the second of three entries leaves it third.
        var toEdit = Assessment.WorkExperienceDetails.WorkPreferences.Where(x => x.Guid.Equals(itemToEdit.Guid)).First();
        Assessment.WorkExperienceDetails.WorkPreferences.Remove(toEdit);
        toEdit.Details = Assessment.WorkExperienceDetails.WorkDetailEditing.Details;
        toEdit.WorkType = Assessment.WorkExperienceDetails.WorkDetailEditing.WorkType;
        Assessment.WorkExperienceDetails.WorkPreferences.Add(toEdit);

        ShowingTable = true;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;

        OnPropertyChanged(nameof(Save_Button_Clicked));
    }
}
