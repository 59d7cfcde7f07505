/*
 * A .NET MAUI view that lets the user list, add, edit and delete the qualifications held in the
 * bound Assessment's WorkExperienceDetails. It switches between a table view and an editor view by
 * setting IsVisible on both. Add and Edit copy the chosen item's fields into the shared
 * QualificationEditing object. Save copies those fields back onto the item, and Cancel drops them.
 * The fields isNewItem and itemToEdit carry state from Add or Edit to the later Save or Cancel, so
 * one of those must run first.
 */
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;

namespace mivalix.RenmeNex.App.Components.Controls;
public partial class QualificationInputs : ContentView
{
    /// <summary>
    /// Set when itemToEdit was appended by Button_Clicked, so that Cancel removes that blank entry
    /// instead of keeping it.
    /// </summary>
    bool isNewItem;
    public bool ShowingEdit
    {
        // Always the opposite of ShowingTable, so only ShowingTable ever needs setting.
        get { return !ShowingTable; }
    }

    /// <summary>
    /// The list entry under edit, matched again by its Guid when saving.
    /// </summary>
    QualificationDetail itemToEdit { get; set; }

    public static readonly BindableProperty AssessmentProperty =
        BindableProperty.Create(
            propertyName: "Assessment",
            returnType: typeof(AssessmentFormDTO),
            declaringType: typeof(QualificationInputs),
            defaultValue: null,
            propertyChanged: null);

    public AssessmentFormDTO Assessment
    {
        get => (AssessmentFormDTO)GetValue(AssessmentProperty);
        set => SetValue(AssessmentProperty, value);
    }

    public static readonly BindableProperty QualTypesProperty =
            BindableProperty.Create(
            propertyName: "QualTypes",
            returnType: typeof(List<Qualifications>),
            declaringType: typeof(QualificationInputs),
            defaultValue: null);

    public List<Qualifications> QualTypes
    {
        get => (List<Qualifications>)GetValue(QualTypesProperty);
        set => SetValue(QualTypesProperty, value);
    }

    public bool ShowingTable { get; set; } = true;
    /// <summary>
    /// With ShowingTable true, the view starts with the table shown and the editor hidden.
    /// </summary>
    public QualificationInputs()
    {
        InitializeComponent();
        QualificationTableView.IsVisible = ShowingTable;
        QualificationEditorView.IsVisible = ShowingEdit;
        DeleteQualification_ClickedCommand = new Command(ExecuteDeleteQualification_ClickedCommand);
        EditQualification_ClickedCommand = new Command(ExecuteEditQualification_ClickedCommand);
    }

    async void ExecuteDeleteQualification_ClickedCommand(object obj)
    {
        // The command parameter must be a Guid, and First() requires a qualification with that
        // Guid to exist.
        Guid Id = (Guid)obj;
        Assessment.WorkExperienceDetails.Qualifications.Remove(Assessment
            .WorkExperienceDetails.Qualifications.Where(x => x.Guid.Equals(Id)).First());
        OnPropertyChanged("AssessmentProperty");
    }
    async void ExecuteEditQualification_ClickedCommand(object obj)
    {
        Guid Id = (Guid)obj;
        // Visibility is set directly here and ShowingTable stays true, unlike in Button_Clicked.
        isNewItem = false;

        itemToEdit = Assessment
            .WorkExperienceDetails.Qualifications.Where(x => x.Guid.Equals(Id)).First();
        // Edits go into the QualificationEditing object, not into the item, so the item changes
        // only when Save runs.
        Assessment.WorkExperienceDetails.QualificationEditing.QualificationType = itemToEdit.QualificationType;
        Assessment.WorkExperienceDetails.QualificationEditing.Details = itemToEdit.Details;
        Assessment.WorkExperienceDetails.QualificationEditing.AwardDate = itemToEdit.AwardDate;
        Assessment.WorkExperienceDetails.QualificationEditing.ExpiryDate = itemToEdit.ExpiryDate;
        QualificationTableView.IsVisible = false;
        QualificationEditorView.IsVisible=!QualificationTableView.IsVisible;
        OnPropertyChanged("ExecuteEditQualification_ClickedCommand");
    }

    private void StringEditor_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        OnPropertyChanged("StringEditor_OnTextChanged");
    }

    public Command DeleteQualification_ClickedCommand { get; }
    public Command EditQualification_ClickedCommand { get; }

    private void Button_Clicked(object sender, EventArgs e)
    {
        QualificationDetail newItem = new QualificationDetail();
        
        Assessment.WorkExperienceDetails.Qualifications.Add(newItem);

        isNewItem = true;

        // This looks up the item just added by its Guid, which yields the same newItem reference.
        itemToEdit = Assessment.WorkExperienceDetails.Qualifications.
            Where(x => x.Guid.Equals(newItem.Guid)).First();
        
        Assessment.WorkExperienceDetails.QualificationEditing.QualificationType = itemToEdit.QualificationType;
        Assessment.WorkExperienceDetails.QualificationEditing.Details = itemToEdit.Details;
        Assessment.WorkExperienceDetails.QualificationEditing.AwardDate = itemToEdit.AwardDate;
        Assessment.WorkExperienceDetails.QualificationEditing.ExpiryDate = itemToEdit.ExpiryDate;
        // From true, as the constructor, Save and Cancel leave it, this becomes false, so the
        // table hides and the editor shows.
        ShowingTable=!ShowingTable;
        QualificationTableView.IsVisible = ShowingTable;
        QualificationEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Button_Clicked");
    }

    private void Cancel_Button_Clicked(object sender, EventArgs e)
    {
        // Only a freshly added blank item is removed. An existing item edited and then cancelled
        // keeps its old values, since changes went only to QualificationEditing.
        if (isNewItem && itemToEdit != null)
        {
            Assessment.WorkExperienceDetails.Qualifications.Remove(itemToEdit);
        }
        ShowingTable = true;
        QualificationTableView.IsVisible = ShowingTable;
        QualificationEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Cancel_Button_Clicked");
    }

    private void Save_Button_Clicked(object sender, EventArgs e)
    {
        // This needs itemToEdit to have been set by an earlier Add or Edit.
        var itemToBeReplaced = Assessment.WorkExperienceDetails.Qualifications.
            Where(x => x.Guid.Equals(itemToEdit.Guid)).First();
        // The item is removed, updated and then re-added, so after a save it ends up last in the
        // list.
        Assessment.WorkExperienceDetails.Qualifications.Remove(itemToBeReplaced);
        itemToBeReplaced.Details = Assessment.WorkExperienceDetails.QualificationEditing.Details;
        itemToBeReplaced.QualificationType = Assessment.WorkExperienceDetails.QualificationEditing.QualificationType;
        itemToBeReplaced.AwardDate = Assessment.WorkExperienceDetails.QualificationEditing.AwardDate;
        itemToBeReplaced.ExpiryDate = Assessment.WorkExperienceDetails.QualificationEditing.ExpiryDate;

        Assessment.WorkExperienceDetails.Qualifications.Add(itemToBeReplaced);
        ShowingTable = true;
        QualificationTableView.IsVisible = ShowingTable;
        QualificationEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Save_Button_Clicked");
    }
}
