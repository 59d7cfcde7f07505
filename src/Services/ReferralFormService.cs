/*
 * Attaches a service user, or a referrer organisation with an optional referrer, to a referral
 * form stored locally. The updated ReferralFormDTO is saved back through SaveFormWrapper under the
 * type "referral".
 */
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using System;
using System.Threading.Tasks;

namespace mivalix.RenmeNex.App.Services
{
    /// <summary>
    /// Service class for managing referral forms
    /// </summary>
    public class ReferralFormService : BaseFormService
    {
        public ReferralFormService(LocalDatabaseService db)
            : base(db)
        {
        }
        /// <summary>
        /// Returns false and saves nothing when no service user matches the id. The form row must
        /// exist.
        /// </summary>
        public async Task<bool> AssignServiceUser(int serviceUserId, int referralFormId)
        {
            var Form = await db.GetForm<ReferralFormDTO>(referralFormId);

            var serviceUser = await db.GetServiceUser(serviceUserId);

            if (serviceUser != null)
            {
                Form.ServiceUser = serviceUser;
                Form.Id = referralFormId;
                await SaveFormWrapper(Form, "referral");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Nothing is saved unless the organisation exists. A null referrerId clears any referrer
        /// already on the form. An id with no matching row also leaves Referrer null, because
        /// GetReferrer then returns null.
        /// </summary>
        public async Task<bool> AssignReferrer(int referrerOrgId, int? referrerId, int referralFormId)
        {
            var Form = await db.GetForm<ReferralFormDTO>(referralFormId);

            var ReferrerOrg = await db.GetReferrerOrg(referrerOrgId);
            if (ReferrerOrg != null)
            {
                if (referrerId.HasValue) 
                {
                    var Referrer = await db.GetReferrer(referrerId.Value);
                    Form.Referrer = Referrer;
                }
                else
                    Form.Referrer = null;
                Form.ReferrerOrg = ReferrerOrg;
    
                // Id is set again so that the save replaces this form's row.
                Form.Id = referralFormId;
                await SaveFormWrapper(Form, "referral");
                return true;
            }

            return false;
        }
    }
}
