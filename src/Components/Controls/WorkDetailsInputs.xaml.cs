/*
 * Lets the user add, edit and delete the WorkDetail entries of the bound Assessment, switching
 * between a table view and an editor view. Edits go through the shared WorkDetailEditing buffer
 * rather than the entry itself. The edit command or Button_Clicked opens the editor and sets
 * itemToEdit and isNewItem, and Save or Cancel then reads them, so one of the openers must run
 * before either closer.
 */
using System.Runtime.CompilerServices;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;
using CommunityToolkit.Mvvm.ComponentModel;

namespace mivalix.RenmeNex.App.Components.Controls;

public partial class WorkDetailsInputs : ContentView
{
    /// <summary>
    /// True only when Button_Clicked opened the editor, telling Cancel to remove the blank entry
    /// that was already added to the list.
    /// </summary>
    bool isNewItem = false;
    public bool ShowingTable { get; set; } = true;
    public bool ShowingEdit => !ShowingTable;
    /// <summary>
    /// The entry the editor is open for; Save finds it again by its Guid.
    /// </summary>
    WorkDetail? itemToEdit { get; set; }

    public static readonly BindableProperty AssessmentProperty = BindableProperty.Create(
        propertyName: "Assessment",
        returnType: typeof(AssessmentFormDTO),
        declaringType: typeof(WorkDetailsInputs),
        defaultValue: null,
        bindingMode: BindingMode.OneWay);

    public AssessmentFormDTO Assessment { 
        get { return (AssessmentFormDTO)GetValue(AssessmentProperty); }
        set { SetValue(AssessmentProperty, value);  }
    }

    public static readonly BindableProperty WorkTypesProperty = BindableProperty.Create(
        propertyName: "WorkTypes",
        returnType: typeof(List<WorkTypes>),
        declaringType: typeof(WorkDetailsInputs),
        defaultValue: null,
        bindingMode: BindingMode.OneWay
    );

    public List<WorkTypes> WorkTypes
    {
        get => (List<WorkTypes>)GetValue(WorkTypesProperty);
        set => SetValue(WorkTypesProperty, value);
    }

    public WorkTypes SelectedWorkType { get; set; } = new WorkTypes();

    public WorkDetailsInputs()
    {
        InitializeComponent();

        // ShowingTable starts true, so the table is shown and the editor hidden.
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;

        DeleteWorkDetail_ClickedCommand = new Command(ExecuteDeleteWorkDetail_ClickedCommand);
        EditWorkDetail_ClickedCommand = new Command(ExecuteEditWorkDetail_ClickedCommand);
    }

    async void ExecuteDeleteWorkDetail_ClickedCommand(object obj) {
        Guid Id = (Guid)obj;
        // First throws if no entry has this Guid; otherwise exactly that one entry is removed.
        Assessment.WorkExperienceDetails.WorkDetails.Remove(Assessment.WorkExperienceDetails.WorkDetails.Where(x => x.Guid.Equals(Id)).First());
        OnPropertyChanged("AssessmentProperty");
    }

    async void ExecuteEditWorkDetail_ClickedCommand(object obj) {
        Guid Id = (Guid)obj;
        isNewItem = false;
        itemToEdit = Assessment.WorkExperienceDetails.WorkDetails.Where(x => x.Guid.Equals(Id)).First();
        // Values are copied into the editing buffer, so the entry stays unchanged until Save
        // copies them back.
        Assessment.WorkExperienceDetails.WorkDetailEditing.WorkType = itemToEdit.WorkType;
        Assessment.WorkExperienceDetails.WorkDetailEditing.Details = itemToEdit.Details;
        WorkTableView.IsVisible = false;
        // Only visibility changes here; ShowingTable keeps its value until Save or Cancel sets it
        // to true.
        WorkEditorView.IsVisible = !WorkTableView.IsVisible;
        OnPropertyChanged("ExecuteEditWorkDetail_ClickedCommand");
    }

    void StringEditor_OnTextChanged(object sender, TextChangedEventArgs e) {
        OnPropertyChanged("StringEditor_OnTextChanged");
    }

    #region WorkDetail Events

    public Command DeleteWorkDetail_ClickedCommand { get; }
    public Command EditWorkDetail_ClickedCommand { get; }

    /// <summary>
    /// Button_Clicked
    /// </summary> 
    void Button_Clicked(object sender, EventArgs e)
    {
        WorkDetail newItem = new WorkDetail();
        // The new entry joins the list before any editing, which is why Cancel must remove it
        // again when isNewItem is set.
        Assessment.WorkExperienceDetails.WorkDetails.Add(newItem);
        isNewItem = true;
        itemToEdit = Assessment.WorkExperienceDetails.WorkDetails.Where(x => x.Guid.Equals(newItem.Guid)).First();
        Assessment.WorkExperienceDetails.WorkDetailEditing.WorkType = itemToEdit.WorkType;
        Assessment.WorkExperienceDetails.WorkDetailEditing.Details = itemToEdit.Details;
        // Toggling the default true gives false, so the table hides and the editor shows.
        ShowingTable = !ShowingTable;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Button_Clicked");
    }

    /// <summary>
    /// Cancel_Button_Clicked
    /// </summary> 
    void Cancel_Button_Clicked(object sender, EventArgs e) {
        // Existing entries opened through the edit command stay in the list on cancel; only a
        // freshly added blank one is removed.
        if (isNewItem && itemToEdit != null)
            Assessment.WorkExperienceDetails.WorkDetails.Remove(itemToEdit);
        ShowingTable = true;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Cancel_Button_Clicked");
    }

    /// <summary>
    /// Save_Button_Clicked
    /// </summary> 
    void Save_Button_Clicked(object sender, EventArgs e)
    {
        // Needs itemToEdit set by an opener. Removing the entry and adding it back moves it to the
        // end of the list, so an edited entry in the middle of three becomes the third.
        WorkDetail toEdit = Assessment.WorkExperienceDetails.WorkDetails.Where(x => x.Guid.Equals(itemToEdit.Guid)).First();
        Assessment.WorkExperienceDetails.WorkDetails.Remove(toEdit);
        toEdit.Details = Assessment.WorkExperienceDetails.WorkDetailEditing.Details;
        toEdit.WorkType = Assessment.WorkExperienceDetails.WorkDetailEditing.WorkType;
        Assessment.WorkExperienceDetails.WorkDetails.Add(toEdit);
        ShowingTable = true;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Save_Button_Clicked");
    }
    #endregion
}
