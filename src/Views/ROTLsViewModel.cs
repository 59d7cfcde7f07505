/*
 * Lists the locally stored forms of type "rotl" as table rows, most recently edited first, and
 * handles the view's create, open, delete and submit actions. Delete and a successful submit call
 * OnAppearing afterwards, which rebuilds the rows from the local database. Submitting first sends
 * any linked assessment that exists only on the device. It then rewrites the ROTL's JSON with the
 * server-assigned assessment id before sending the ROTL itself. Navigation to the "rotlform" route
 * passes a "FormId" parameter, with 0 for a new form.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using mivalix.RenmeNex.App.Services;
using mivalix.RenmeNex.App.LocalEntities;
using Form = mivalix.RenmeNex.App.LocalEntities.Form;
using System.Windows.Input;
using mivalix.RenmeNex.App.Models;

namespace mivalix.RenmeNex.App.Views
{
    public partial class ROTLsViewModel : ObservableObject, INotifyPropertyChanged
    {
        private ApiService apiService;
        public ICommand NewROTL_ClickedCommand { get; }
        public ICommand DeleteForm_ClickedCommand { get; }
        public ICommand SendForm_ClickedCommand { get; }

        public LocalDatabaseService LocalDatabase { get; set; }
        /// <summary>
        /// The generated RotlsTable property wraps this field; OnAppearing clears and refills the
        /// same collection instead of assigning a new one.
        /// </summary>
        [ObservableProperty] public ObservableCollection<ROTLListing> rotlsTable = new ObservableCollection<ROTLListing>();

        public ROTLsViewModel(LocalDatabaseService db, ApiService apiService)
        {
            LocalDatabase = db;
            this.apiService = apiService;
            NewROTL_ClickedCommand = new Command(ExecuteNewROTL_ClickedCommand);
            DeleteForm_ClickedCommand = new Command(ExecuteDeleteForm_ClickedCommand);
            SendForm_ClickedCommand = new Command(ExecuteSendForm_ClickedCommand);
        }

        /// <summary>
        /// obj must be a boxed int form id, or the cast throws.
        /// </summary>
        async private void ExecuteSendForm_ClickedCommand(object obj)
        {
            int formId = (int)obj;
            Form? form = await LocalDatabase.GetFormWrapper(formId);
            ROTLFormDTO? rotlForm = JsonSerializer.Deserialize<ROTLFormDTO>(form.FormJson);
            // Both ids null means the ROTL has no assessment link and is refused. With only
            // AssessmentId set, the branch below is skipped and the ROTL is sent directly.
            if(rotlForm?.AssessmentId  == null && rotlForm?.LocalAssessmentFormId == null)
            {
                await Shell.Current.DisplayAlert("Cannot Submit", "This ROTL does not have an assessment linked to it and cannot be submitted.", "OK");
                return;
            }
            else if (rotlForm?.LocalAssessmentFormId != null)
            {
                bool continueSubmission = await Shell.Current.DisplayAlert("Assessment will also be submitted", "This ROTL has an associated assessment on this device that has not yet been submitted. It will be submitted to the server now. Do you want to continue?", "Yes", "Cancel");
                if (!continueSubmission)
                {
                    return;
                }

                Form? associatedAssessment = await LocalDatabase.GetFormWrapper((int)rotlForm.LocalAssessmentFormId);
                if(associatedAssessment == null)
                {
                    await Shell.Current.DisplayAlert("Error", "Could not find the associated assessment. Please try again.", "OK");
                    return;
                }
                // The assessment is sent before the ROTL so that its server id can be written into
                // the ROTL's JSON.
                int? submittedAssessmentId = await apiService.SendAssessmentFormAndGetIdAsync(associatedAssessment);
                if(submittedAssessmentId == null)
                {
                    await Shell.Current.DisplayAlert("Error", "Failed to submit the associated assessment. Please try again.", "OK");
                    return;
                }
                else
                {
                    // The local assessment is deleted and the updated ROTL saved before the ROTL
                    // is sent. If that send then fails, a retry takes the AssessmentId path and
                    // does not resend the assessment.
                    await LocalDatabase.DeleteFormAsync((int)rotlForm.LocalAssessmentFormId);
                    rotlForm.AssessmentId = submittedAssessmentId;
                    rotlForm.LocalAssessmentFormId = null;
                    form.FormJson = JsonSerializer.Serialize(rotlForm);
                    await LocalDatabase.AddOrEdit(form);
                    
                }
            }

            bool success = await apiService.SendFormAsync(form);
            if (success)
            {
                // The local copy is removed only after a successful send, and OnAppearing then
                // drops its row.
                await LocalDatabase.DeleteFormAsync(formId);
                OnAppearing();
                await Shell.Current.DisplayAlert("Success", "ROTL submitted successfully.", "OK");
            }
            else
            {
                await Shell.Current.DisplayAlert("Error", "Failed to submit ROTL. Please try again.", "OK");
            }

        }

        async private void ExecuteDeleteForm_ClickedCommand(object obj)
        {
            bool confirmed = await Shell.Current.DisplayAlert("Delete Form", "Are you sure you want to delete this form? This cannot be undone.", "Delete", "Cancel");
            if (!confirmed)
            {
                return;
            }
            // The id is read only after confirmation; Cancel returns with nothing deleted.
            int formId = (int)obj;
            await LocalDatabase.DeleteFormAsync(formId);
            OnAppearing();
        }
        async private void ExecuteNewROTL_ClickedCommand(object obj)
        {
            // A FormId of 0 tells the rotlform route to start a new form.
            Dictionary<string, object> navigationParameter = new Dictionary<string, object>
            {
                { "FormId", 0 }
            };
            await Shell.Current.GoToAsync("rotlform", navigationParameter);
        }

        /// <summary>
        /// A null formId is passed through unchanged as the FormId parameter.
        /// </summary>
        async public void TableItemSelected(int? formId)
        {
            Dictionary<string, object> navigationParameter = new Dictionary<string, object>
            {
                { "FormId", formId }
            };
            await Shell.Current.GoToAsync("rotlform", navigationParameter);
        }

        async internal void OnAppearing()
        {
            RotlsTable.Clear();

            // Rows are collected here and added only after every form parses. Any exception, such
            // as bad JSON or a null Id, therefore leaves the table empty.
            List<ROTLListing> formListings = new List<ROTLListing>();
            try
            {
                IEnumerable<Form>? forms = await LocalDatabase.GetFormsByType("rotl");

                foreach (var form in forms)
                {
                    ROTLFormDTO? formObject = JsonSerializer.Deserialize<ROTLFormDTO>(form.FormJson);
                    // When IdInitial is empty, the row shows "FirstName LastName". For example,
                    // names "A" and "B" give "A B", and a missing ServiceUser gives " ".
                    formListings.Add(new ROTLListing
                    {
                        Id = form.Id.Value,
                        IdInitial = String.IsNullOrEmpty(formObject.ServiceUser?.IdInitial) ? formObject.ServiceUser?.FirstName + " " + formObject.ServiceUser?.LastName : formObject.ServiceUser?.IdInitial,
                        ROTLDate = formObject.RotlDate,
                        LastEdited = form.UpdatedDate
                    });
                }

                // Sorting by UpdatedDate descending puts the latest edit at the top.
                foreach (var form in formListings.OrderByDescending(f => f.LastEdited))
                {
                    RotlsTable.Add(form);
                }
            }
            catch (Exception)
            {
            }
            OnPropertyChanged(nameof(OnAppearing));
        }

    }
}
