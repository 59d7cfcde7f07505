using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;

namespace mivalix.RenmeNex.App.Components.Controls;
public partial class QualificationInputs : ContentView
{
    bool isNewItem;
    public bool ShowingEdit
    {
        get { return !ShowingTable; }
    }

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
    public QualificationInputs()
    {
        InitializeComponent();
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        DeleteWorkDetail_ClickedCommand = new Command(ExecuteDeleteWorkDetail_ClickedCommand);
        EditWorkDetail_ClickedCommand = new Command(ExecuteEditWorkDetail_ClickedCommand);
    }

    async void ExecuteDeleteWorkDetail_ClickedCommand(object obj)
    {
        Guid Id = (Guid)obj;
        Assessment.WorkExperienceDetails.Qualifications.Remove(Assessment
            .WorkExperienceDetails.Qualifications.Where(x => x.Guid.Equals(Id)).First());
        OnPropertyChanged("AssessmentProperty");
    }
    async void ExecuteEditWorkDetail_ClickedCommand(object obj)
    {
        Guid Id = (Guid)obj;
        isNewItem = false;

        itemToEdit = Assessment
            .WorkExperienceDetails.Qualifications.Where(x => x.Guid.Equals(Id)).First();
        Assessment.WorkExperienceDetails.QualificationEditing.QualificationType = itemToEdit.QualificationType;
        Assessment.WorkExperienceDetails.QualificationEditing.Details = itemToEdit.Details;
        Assessment.WorkExperienceDetails.QualificationEditing.AwardDate = itemToEdit.AwardDate;
        Assessment.WorkExperienceDetails.QualificationEditing.ExpiryDate = itemToEdit.ExpiryDate;
        WorkTableView.IsVisible = false;
        WorkEditorView.IsVisible=!WorkTableView.IsVisible;
        OnPropertyChanged("ExecuteEditWorkDetail_ClickedCommand");
    }

    private void StringEditor_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        OnPropertyChanged("StringEditor_OnTextChanged");
    }

    public Command DeleteWorkDetail_ClickedCommand { get; }
    public Command EditWorkDetail_ClickedCommand { get; }

    private void Button_Clicked(object sender, EventArgs e)
    {
        QualificationDetail newItem = new QualificationDetail();
        
        Assessment.WorkExperienceDetails.Qualifications.Add(newItem);

        isNewItem = true;

        itemToEdit = Assessment.WorkExperienceDetails.Qualifications.
            Where(x => x.Guid.Equals(newItem.Guid)).First();
        
        Assessment.WorkExperienceDetails.QualificationEditing.QualificationType = itemToEdit.QualificationType;
        Assessment.WorkExperienceDetails.QualificationEditing.Details = itemToEdit.Details;
        Assessment.WorkExperienceDetails.QualificationEditing.AwardDate = itemToEdit.AwardDate;
        Assessment.WorkExperienceDetails.QualificationEditing.ExpiryDate = itemToEdit.ExpiryDate;
        ShowingTable=!ShowingTable;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Button_Clicked");
    }

    private void Cancel_Button_Clicked(object sender, EventArgs e)
    {
        if (isNewItem && itemToEdit != null)
        {
            Assessment.WorkExperienceDetails.Qualifications.Remove(itemToEdit);
        }
        ShowingTable = true;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Cancel_Button_Clicked");
    }

    private void Save_Button_Clicked(object sender, EventArgs e)
    {
        var itemToBeReplaced = Assessment.WorkExperienceDetails.Qualifications.
            Where(x => x.Guid.Equals(itemToEdit.Guid)).First();
        Assessment.WorkExperienceDetails.Qualifications.Remove(itemToBeReplaced);
        itemToBeReplaced.Details = Assessment.WorkExperienceDetails.QualificationEditing.Details;
        itemToBeReplaced.QualificationType = Assessment.WorkExperienceDetails.QualificationEditing.QualificationType;
        itemToBeReplaced.AwardDate = Assessment.WorkExperienceDetails.QualificationEditing.AwardDate;
        itemToBeReplaced.ExpiryDate = Assessment.WorkExperienceDetails.QualificationEditing.ExpiryDate;

        Assessment.WorkExperienceDetails.Qualifications.Add(itemToBeReplaced);
        ShowingTable = true;
        WorkTableView.IsVisible = ShowingTable;
        WorkEditorView.IsVisible = ShowingEdit;
        OnPropertyChanged("Save_Button_Clicked");
    }
}
