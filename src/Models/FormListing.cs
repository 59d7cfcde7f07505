/*
 * List rows for saved forms: a shared base with id and last-edit time, plus referral and ROTL
 * extras.
 */
using System.Globalization;

namespace mivalix.RenmeNex.App.Models;

public abstract class FormListing
{
    public int Id { get; set; }
    public string IdInitial { get; set; }
    public DateTime LastEdited { get; set; }
    /// <summary>
    /// Invariant culture keeps the slashes and colon fixed whatever the device locale.
    /// </summary>
    public string LastEditedString => LastEdited.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
}

public class ReferralListing : FormListing
{
    public string ReferrerName { get; set; }
    public string ReferrerOrg { get; set; }
}

public class ROTLListing : FormListing
{
    public DateTime? ROTLDate { get; set; }
}

public class AssessmentListing : FormListing
{
}
