using System;
using System.Text.Json;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;

namespace mivalix.RenmeNex.App.Services
{
    /// <summary>
    /// Base class for form services, providing common functionality and error handling.
    /// </summary>
    public abstract class BaseFormService
    {
        protected LocalDatabaseService db;

        protected BaseFormService(LocalDatabaseService db)
        {
            this.db = db;
        }


        /// <summary>
        /// Gets a form by ID
        /// </summary>
        public async Task<Form> GetForm(int id)
        {
            // Id 0 means the form has not been saved yet, so no query is made.
            return id == 0
                ? null
                : await db.GetFormWrapper(id);
        }

        /// <summary>
        /// Saves a form and returns a success status
        /// </summary>
        public async Task<bool> SaveFormWrapper<TForm>(TForm form, string FormType)
            where TForm : IHasIdProperty
        {
            var stored = await GetForm(form.Id ?? 0);
            var formToSave = new Form
            {
                Id = form.Id,
                FormJson = JsonSerializer.Serialize(form),
                FormType = FormType,
                CreationDate = stored?.CreationDate ?? DateTime.Today,
                UpdatedDate = DateTime.Now,
                CompletionStatus = stored?.CompletionStatus ?? "Complete", // signify it's import from existing complete form
                CompletionDate = stored == null ? DateTime.Today : stored.CompletionDate
            };

            if (form.Id != 0)
            {
                formToSave.Id = form.Id;
            }

            await db.AddOrEdit(formToSave);
            // True only when the insert changed formToSave.Id. The JSON serialized above still
            // holds the old id, so it is rewritten and saved a second time.
            var firstSave = form.Id != formToSave.Id;
            form.Id = formToSave.Id;
            if (firstSave)
            {
                // The new id goes into the form's own JSON too, as ReferralFormViewModel.SaveForm does.
                formToSave.FormJson = JsonSerializer.Serialize(form);
                await db.AddOrEdit(formToSave);
            }
            return true;
        }
    }
}
