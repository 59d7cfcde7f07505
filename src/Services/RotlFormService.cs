/*
 * Attaches a service user to a stored ROTL form and saves the form back through the base class's
 * SaveFormWrapper.
 */
using mivalix.RenmeNex.App.Models;

namespace mivalix.RenmeNex.App.Services
{
    public class RotlFormService : BaseFormService
    {
        public RotlFormService(LocalDatabaseService db)
            : base(db)
        {
        }

        public async Task<bool> AssignServiceUser(int serviceUserId, int formId)
        {
            var Form = await db.GetForm<ROTLFormDTO>(formId);

            var serviceUser = await db.GetServiceUser(serviceUserId);

            // An unknown service user leaves the form unsaved and returns false.
            if (serviceUser != null)
            {
                Form.ServiceUser = serviceUser;
                Form.Id = formId;
                await SaveFormWrapper(Form, "rotl");
                return true;
            }

            return false;
        }
    }
}
