/*
 * The assessment form's sections. Picker choices are stored as whole lookup rows (Gender, Region,
 * Prison and so on), not as ids. Repeating lists are ObservableCollections, so bound lists update
 * as entries are added or removed, and each list has an Editing instance held apart from the list
 * itself. Fields whose values switch other inputs (injunctions, HDC, supervision) are observable
 * fields, so bindings see them change; the plain properties raise no notification.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.LocalEntities;

namespace mivalix.RenmeNex.App.Models.Forms;

public class ServiceUserSection
{
    public ServiceUser ServiceUser { get; set; }
    /// <summary>
    /// DoB is non-nullable here, unlike ServiceUserDTO.DateOfBirth, so an unset value is
    /// DateTime.MinValue.
    /// </summary>
    public DateTime DoB { get; set; }
    public string NINO { get; set; }
    public string MobilePhone { get; set; }
    public string PhoneNumber { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string CityOrTown { get; set; }
    public string County { get; set; }
    public string Postcode { get; set; }
    public DateTime? FromDate { get; set; }
    /// <summary>
    /// Sex and Gender are separate choices taken from the same Gender lookup.
    /// </summary>
    public Gender Sex { get; set; }
    public Gender Gender { get; set; }
    public Nationality Nationality { get; set; }
    public AccommodationType AccommodationType { get; set; }
    public EthnicityType Ethnicity { get; set; }
    public Region Region { get; set; }
}

public class NextOfKinSection
{
    public Relationship NextOfKinRelationship { get; set; }
}

public partial class PersonalInfoSection : ObservableObject
{
    [ObservableProperty]
    private bool anyInjunctions;
    [ObservableProperty]
    private string injunctionDetail;
    public ObservableCollection<PersonalIssuesDetail> PersonalIssues { get; set; } = new();
    public PersonalIssuesDetail PersonalIssuesEditing { get; set; } = new();
}

public partial class ReleaseDetailsSection : ObservableObject
{
    public Prison Prison { get; set; }
    public ProbationAgency ProbationAgency { get; set; }
    [ObservableProperty]
    private bool subjectToHDC;
    /// <summary>
    /// The generated property is HDCEndDate, because the toolkit uppercases the first letter of
    /// hDCEndDate.
    /// </summary>
    [ObservableProperty]
    private DateTime? hDCEndDate;
    [ObservableProperty]
    private bool onSupervision;
    [ObservableProperty]
    private DateTime? supervisionEndDate;
}

public class WorkExperienceDetails
{
    public CommuteMethod CommuteMethod { get; set; }
    public BenefitTypes BenefitTypes { get; set; }
    public ObservableCollection<WorkDetail> WorkDetails { get; set; } = new();
    /// <summary>
    /// Preferences reuse WorkDetail and share WorkDetailEditing with WorkDetails.
    /// </summary>
    public ObservableCollection<WorkDetail> WorkPreferences { get; set; } = new();
    public WorkDetail WorkDetailEditing { get; set; } = new();
    public ObservableCollection<QualificationDetail> Qualifications { get; set; } = new();
    public QualificationDetail QualificationEditing { get; set; } = new();
}

public class CompletionDetails
{
    public bool WorkReady { get; set; }
    public bool ConsentForPersonalDetails { get; set; }
    public string ActionPlan { get; set; }
    public string SUSignature { get; set; }
    public DateTime? SUSigDate { get; set; }
    public string CWSignature { get; set; }
    public DateTime? CWSigDate { get; set; }
}
