/*
 * The referral form. The referrer lookup page fills in ReferrerOrg and Referrer, and only the
 * three serious-crime text fields raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.LocalEntities;

namespace mivalix.RenmeNex.App.Models;

public partial class ReferralFormDTO : ObservableObject, IHasIdProperty
{
    public int? Id { get; set; }
    public ReferrerOrg ReferrerOrg { get; set; }
    public Referrer Referrer { get; set; }
    public ServiceUser ServiceUser { get; set; }
    /// <summary>
    /// ReferralType is stored as text, not as the ReferralType lookup row.
    /// </summary>
    public string ReferralType { get; set; }
    public DateTime? ReferralDate { get; set; }
    public bool ROTL { get; set; }
    public bool SeriousCrimesOnRecord { get; set; }

    [ObservableProperty]
    private string seriousCrimeDetails;
    [ObservableProperty]
    private string seriousCrimeRisk;
    [ObservableProperty]
    private string seriousCrimeSafeguarding;
}
