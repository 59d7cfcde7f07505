using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using mivalix.RenmeNex.App.Models.Forms;
using mivalix.RenmeNex.App.Components.Controls;
using mivalix.RenmeNex.App.Components;



namespace mivalix.RenmeNex.App.Components.Controls;

public partial class PersonalIssuesInputs : ContentView
{
	public static readonly BindableProperty AssessmentProperty =
	BindableProperty.Create("Assessment", typeof(AssessmentFormDTO), typeof(PersonalIssuesInputs), null, BindingMode.TwoWay);

	public bool ShowingTable { get; set; } = true;
	public bool ShowingEdit { get { return !ShowingTable; } }

	private bool isNewItem;

	public AssessmentFormDTO Assessment
	{
		get { return (AssessmentFormDTO)GetValue(AssessmentProperty); }
		set { SetValue(AssessmentProperty, value); }
	}

	public static readonly BindableProperty IssueTypesProperty =
		BindableProperty.Create("IssueTypes", typeof(List<mivalix.RenmeNex.App.LocalEntities.Issues>), typeof(PersonalIssuesInputs), null, BindingMode.TwoWay);

	public List<mivalix.RenmeNex.App.LocalEntities.Issues> IssueTypes
	{
		get { return (List<mivalix.RenmeNex.App.LocalEntities.Issues>)GetValue(IssueTypesProperty); }
		set { SetValue(IssueTypesProperty, value); }
	}



	private PersonalIssuesDetail itemToEdit { get; set; } = new PersonalIssuesDetail();
	public mivalix.RenmeNex.App.LocalEntities.WorkTypes SelectedWorkType { get; set; } = new mivalix.RenmeNex.App.LocalEntities.WorkTypes();

	public PersonalIssuesInputs()
	{
		InitializeComponent();
		WorkTableView.IsVisible = ShowingTable;
		WorkEditorView.IsVisible = ShowingEdit;
		DeleteWorkDetail_ClickedCommand = new Command(ExecuteDeleteWorkPreference_ClickedCommand);
		EditWorkDetail_ClickedCommand = new Command(ExecuteEditWorkPreference_ClickedCommand);
	}

	async void ExecuteDeleteWorkPreference_ClickedCommand(object obj)
	{
		var Id = (Guid)obj;

		Assessment.PersonalInfoSection.PersonalIssues.Remove(Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(Id)).First());
		OnPropertyChanged("AssessmentProperty");
	}

	async void ExecuteEditWorkPreference_ClickedCommand(object obj)
	{
		var Id = (Guid)obj;
		isNewItem = false;
		itemToEdit = Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(Id)).First();
		Assessment.PersonalInfoSection.PersonalIssuesEditing.IssueType = itemToEdit.IssueType;
		Assessment.PersonalInfoSection.PersonalIssuesEditing.Details = itemToEdit.Details;



		WorkTableView.IsVisible = false;
		WorkEditorView.IsVisible = !WorkTableView.IsVisible;
		OnPropertyChanged("ExecuteEditWorkPreference_ClickedCommand");
	}
	private void StringEditor_OnTextChanged(object sender, TextChangedEventArgs e)
	{
		OnPropertyChanged("StringEditor_OnTextChanged");
	}
	public Command DeleteWorkDetail_ClickedCommand { get; }
	public Command EditWorkDetail_ClickedCommand { get; }
	private void Button_Clicked(object sender, EventArgs e)
	{
		var newItem = new PersonalIssuesDetail();
		Assessment.PersonalInfoSection.PersonalIssues.Add(newItem);
		isNewItem = true;
		itemToEdit = Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(newItem.Guid)).First();
		Assessment.PersonalInfoSection.PersonalIssuesEditing.IssueType = itemToEdit.IssueType;
		Assessment.PersonalInfoSection.PersonalIssuesEditing.Details = itemToEdit.Details;



		ShowingTable = false;
		WorkTableView.IsVisible = ShowingTable;
		WorkEditorView.IsVisible = ShowingEdit;
		OnPropertyChanged("Button_Clicked");
	}

	private void Cancel_Button_Clicked(object sender, EventArgs e)
	{
		if (isNewItem && itemToEdit != null)
		{
			Assessment.PersonalInfoSection.PersonalIssues.Remove(itemToEdit);
		}
		ShowingTable = true;
		WorkTableView.IsVisible = ShowingTable;
		WorkEditorView.IsVisible = ShowingEdit;
		OnPropertyChanged("Cancel_Button_Clicked");
	}

	private void Save_Button_Clicked(object sender, EventArgs e)
	{
		var itemToRemove = Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(itemToEdit.Guid)).First();
		Assessment.PersonalInfoSection.PersonalIssues.Remove(itemToRemove);
		itemToRemove.Details = Assessment.PersonalInfoSection.PersonalIssuesEditing.Details;
		itemToRemove.IssueType = Assessment.PersonalInfoSection.PersonalIssuesEditing.IssueType;
		Assessment.PersonalInfoSection.PersonalIssues.Add(itemToRemove);
		ShowingTable = true;
		WorkTableView.IsVisible = ShowingTable;
		WorkEditorView.IsVisible = ShowingEdit;
		OnPropertyChanged("Save_Button_Clicked");
	}
}
