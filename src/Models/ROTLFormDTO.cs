/*
 * The ROTL form holds the service user and the assessment it links to, contact and accommodation
 * details, and the job on release. Only the three flags GivenNotice, WantsToTransfer and OwnJob
 * are observable, so bound views see them change. The other fields raise no change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.LocalEntities;

namespace mivalix.RenmeNex.App.Models;

public partial class ROTLFormDTO : ObservableObject, IHasIdProperty
{
    public int? Id { get; set; }
    public ServiceUser ServiceUser { get; set; }
    public int? AssessmentId { get; set; }
    public int? LocalAssessmentFormId { get; set; }

    public string MobilePhoneNo { get; set; }
    public string HomePhoneNo { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string City { get; set; }
    public string County { get; set; }
    public Region Region { get; set; }
    public string PostCode { get; set; }
    /// <summary>
    /// AccommodationType is free text here, not the AccommodationType lookup row that the
    /// assessment stores.
    /// </summary>
    public string AccommodationType { get; set; }
    public DateTime? DateMovedIn { get; set; }

    public DateTime? RotlDate { get; set; }
    public string CurrentRole { get; set; }
    public string Company { get; set; }
    public string Location { get; set; }
    public bool RemainInJob { get; set; }
    public string CommuteDetails { get; set; }
    [ObservableProperty]
    private bool givenNotice;
    public string NoticeDetails { get; set; }
    [ObservableProperty]
    private bool wantsToTransfer;
    public string TransferDetails { get; set; }
    [ObservableProperty]
    private bool ownJob;
    public string OwnJobDetails { get; set; }
    public bool RequireSupport { get; set; }
}
