/*
 * Observable entries for the assessment's repeating lists of personal issues, work and
 * qualifications. Each gets a Guid when it is constructed, and CommunityToolkit.Mvvm generates
 * bindable properties from its private fields.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using mivalix.RenmeNex.App.LocalEntities;

namespace mivalix.RenmeNex.App.Models.Forms;

public partial class PersonalIssuesDetail : ObservableObject
{
    public Guid Guid { get; set; } = Guid.NewGuid();
    [ObservableProperty]
    private Issues issueType;
    [ObservableProperty]
    private string details;
}

public partial class WorkDetail : ObservableObject
{
    public Guid Guid { get; set; } = Guid.NewGuid();
    [ObservableProperty]
    private WorkTypes workType;
    [ObservableProperty]
    private string details;
}

public partial class QualificationDetail : ObservableObject
{
    public Guid Guid { get; set; } = Guid.NewGuid();
    [ObservableProperty]
    private Qualifications qualificationType;
    [ObservableProperty]
    private string details;
    /// <summary>
    /// Setting AwardDate also raises a change for AwardDateAsString, so bound text refreshes;
    /// ExpiryDate does the same below.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AwardDateAsString))]
    private DateTime? awardDate;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ExpiryDateAsString))]
    private DateTime? expiryDate;

    /// <summary>
    /// A null date gives null text, not an empty string.
    /// </summary>
    public string AwardDateAsString => AwardDate?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    public string ExpiryDateAsString => ExpiryDate?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
}
