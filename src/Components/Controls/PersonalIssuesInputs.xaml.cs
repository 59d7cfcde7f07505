/*
 * Lets the user list, add, edit and delete the personal issue entries of a bound assessment,
 * switching between a table view and an editor view. Add and edit copy an entry's IssueType and
 * Details into the shared PersonalIssuesEditing buffer and keep that entry in itemToEdit. Save
 * copies the buffer back onto the entry, and cancel drops an entry that was added but never saved.
 * Because isNewItem and itemToEdit carry state from add or edit into save or cancel, one of those
 * must run first.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;
using mivalix.RenmeNex.App.Components.Controls;
using mivalix.RenmeNex.App.Components;



namespace mivalix.RenmeNex.App.Components.Controls;

public partial class PersonalIssuesInputs : ContentView
{
	/// <summary>
	/// Two-way bound; its PersonalInfoSection holds both the issue list and the editing buffer that
	/// every handler reads or writes.
	/// </summary>
	public static readonly BindableProperty AssessmentProperty =
	BindableProperty.Create("Assessment", typeof(AssessmentFormDTO), typeof(PersonalIssuesInputs), null, BindingMode.TwoWay);

	public bool ShowingTable { get; set; } = true;
	public bool ShowingEdit { get { return !ShowingTable; } }

	/// <summary>
	/// Set only by add and edit; tells cancel whether itemToEdit is a just-added placeholder to
	/// discard.
	/// </summary>
	private bool isNewItem;

	public AssessmentFormDTO Assessment
	{
		get { return (AssessmentFormDTO)GetValue(AssessmentProperty); }
		set { SetValue(AssessmentProperty, value); }
	}

	public static readonly BindableProperty IssueTypesProperty =
		BindableProperty.Create("IssueTypes", typeof(List<Issues>), typeof(PersonalIssuesInputs), null, BindingMode.TwoWay);

	public List<Issues> IssueTypes
	{
		get { return (List<Issues>)GetValue(IssueTypesProperty); }
		set { SetValue(IssueTypesProperty, value); }
	}



	/// <summary>
	/// Until add or edit runs, this is a fresh object that is not in the list, so a save at that
	/// point would find no Guid match.
	/// </summary>
	private PersonalIssuesDetail itemToEdit { get; set; } = new PersonalIssuesDetail();
	public WorkTypes SelectedWorkType { get; set; } = new WorkTypes();

	public PersonalIssuesInputs()
	{
		InitializeComponent();
		IssueTableView.IsVisible = ShowingTable;
		IssueEditorView.IsVisible = ShowingEdit;
		DeletePersonalIssue_ClickedCommand = new Command(ExecuteDeletePersonalIssue_ClickedCommand);
		EditPersonalIssue_ClickedCommand = new Command(ExecuteEditPersonalIssue_ClickedCommand);
	}

	async void ExecuteDeletePersonalIssue_ClickedCommand(object obj)
	{
		// The command parameter must be a boxed Guid; the First call below throws
		// InvalidOperationException if no entry carries that Guid.
		var Id = (Guid)obj;

		Assessment.PersonalInfoSection.PersonalIssues.Remove(Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(Id)).First());
		OnPropertyChanged("AssessmentProperty");
	}

	async void ExecuteEditPersonalIssue_ClickedCommand(object obj)
	{
		var Id = (Guid)obj;
		isNewItem = false;
		itemToEdit = Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(Id)).First();
		Assessment.PersonalInfoSection.PersonalIssuesEditing.IssueType = itemToEdit.IssueType;
		Assessment.PersonalInfoSection.PersonalIssuesEditing.Details = itemToEdit.Details;



		IssueTableView.IsVisible = false;
		IssueEditorView.IsVisible = !IssueTableView.IsVisible;
		OnPropertyChanged("ExecuteEditPersonalIssue_ClickedCommand");
	}
	private void StringEditor_OnTextChanged(object sender, TextChangedEventArgs e)
	{
		OnPropertyChanged("StringEditor_OnTextChanged");
	}
	public Command DeletePersonalIssue_ClickedCommand { get; }
	public Command EditPersonalIssue_ClickedCommand { get; }
	private void Button_Clicked(object sender, EventArgs e)
	{
		var newItem = new PersonalIssuesDetail();
		// The blank entry joins the list at once, so it is visible before any save.
		Assessment.PersonalInfoSection.PersonalIssues.Add(newItem);
		isNewItem = true;
		itemToEdit = Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(newItem.Guid)).First();
		Assessment.PersonalInfoSection.PersonalIssuesEditing.IssueType = itemToEdit.IssueType;
		Assessment.PersonalInfoSection.PersonalIssuesEditing.Details = itemToEdit.Details;



		ShowingTable = false;
		IssueTableView.IsVisible = ShowingTable;
		IssueEditorView.IsVisible = ShowingEdit;
		OnPropertyChanged("Button_Clicked");
	}

	private void Cancel_Button_Clicked(object sender, EventArgs e)
	{
		if (isNewItem && itemToEdit != null)
		{
			// Removes the placeholder added by Button_Clicked; an edited existing entry is left as
			// it was, since only the buffer changed.
			Assessment.PersonalInfoSection.PersonalIssues.Remove(itemToEdit);
		}
		ShowingTable = true;
		IssueTableView.IsVisible = ShowingTable;
		IssueEditorView.IsVisible = ShowingEdit;
		OnPropertyChanged("Cancel_Button_Clicked");
	}

	private void Save_Button_Clicked(object sender, EventArgs e)
	{
		// Removing and re-adding the entry moves it to the end of the list, for example from
		// position 1 of 3 to position 3.
		var itemToRemove = Assessment.PersonalInfoSection.PersonalIssues.Where(x => x.Guid.Equals(itemToEdit.Guid)).First();
		Assessment.PersonalInfoSection.PersonalIssues.Remove(itemToRemove);
		itemToRemove.Details = Assessment.PersonalInfoSection.PersonalIssuesEditing.Details;
		itemToRemove.IssueType = Assessment.PersonalInfoSection.PersonalIssuesEditing.IssueType;
		Assessment.PersonalInfoSection.PersonalIssues.Add(itemToRemove);
		ShowingTable = true;
		IssueTableView.IsVisible = ShowingTable;
		IssueEditorView.IsVisible = ShowingEdit;
		OnPropertyChanged("Save_Button_Clicked");
	}
}
