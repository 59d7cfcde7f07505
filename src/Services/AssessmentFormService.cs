/*
 * Links a locally stored service user to an assessment form. The form's JSON is read as
 * AssessmentFormDTO, and its service-user section is filled from the ServiceUser row. The form is
 * then saved back through the base class's SaveFormWrapper under the type "assessment".
 */
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;
using System.Net.Http;

namespace mivalix.RenmeNex.App.Services
{
    /// <summary>
    /// Service class for managing assessment forms
    /// </summary>
    public class AssessmentFormService : BaseFormService
    {
        public AssessmentFormService(LocalDatabaseService db)
            : base(db)
        {
        }
        /// <summary>
        /// Returns false and saves nothing when no service user has the given id. The form row must
        /// exist, because GetForm&lt;T&gt; reads its FormJson directly.
        /// </summary>
        public async Task<bool> AssignServiceUser(int serviceUserId, int formId)
        {
            var Form = await db.GetForm<AssessmentFormDTO>(formId);

            var serviceUser = await db.GetServiceUser(serviceUserId);

            if (serviceUser != null)
            {
                Form.ServiceUserSection.ServiceUser = serviceUser;
                PopulateServiceUserSection(Form.ServiceUserSection, serviceUser);

                // Id is set again so that the save targets this form's row, whatever id the stored
                // JSON held.
                Form.Id = formId;
                await SaveFormWrapper(Form, "assessment");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies user details over the section, keeping the section's existing value wherever the
        /// user's field is null. Lookup references are set as new objects carrying only the key.
        /// </summary>
        private void PopulateServiceUserSection(
    ServiceUserSection section,
    ServiceUser su)
        {
            // Only dates after 1 January 1900 are copied. A date of exactly 1900-01-01 leaves DoB
            // unchanged.
            if (su.DateOfBirth != null && su.DateOfBirth > new DateTime(1900, 1, 1))
                section.DoB = su.DateOfBirth.Value; // no fallback
            section.NINO = su.NINO ?? section.NINO;
            section.MobilePhone = su.MobilePhone ?? section.MobilePhone;
            section.PhoneNumber = su.PhoneNumber ?? section.PhoneNumber;
            section.Address1 = su.Address1 ?? section.Address1;
            section.Address2 = su.Address2 ?? section.Address2;
            section.CityOrTown = su.CityOrTown ?? section.CityOrTown;
            section.County = su.County ?? section.County;
            section.Postcode = su.Postcode ?? section.Postcode;
            section.FromDate = su.AccommodationFromDate ?? section.FromDate;

            // Sex reuses the Gender type. Only Id is set on these objects, and their other fields
            // stay at their defaults.
            if (su.SexId.HasValue)
                section.Sex = new Gender { Id = su.SexId };

            if (su.GenderId.HasValue)
                section.Gender = new Gender { Id = su.GenderId };

            if (su.NationalityId.HasValue)
                section.Nationality = new Nationality { Id = su.NationalityId };

            if (su.AccommodationTypeId.HasValue)
                section.AccommodationType = new AccommodationType { Id = su.AccommodationTypeId };

            // Ethnicity is keyed by Guid rather than Id and also carries the description text from
            // the user row.
            if (su.EthnicityID.HasValue)
                section.Ethnicity = new EthnicityType { Guid = su.EthnicityID.Value, EthnicityDesc = su.Ethnicity };
        }
    }
}
