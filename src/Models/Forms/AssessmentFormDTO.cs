/*
 * Holds an assessment form as sections, each created empty along with the form so a new form's
 * sections can be filled in without null checks; Id comes from IHasIdProperty.
 */
namespace mivalix.RenmeNex.App.Models.Forms;

public class AssessmentFormDTO : IHasIdProperty
{
    public int? Id { get; set; }
    public ServiceUserSection ServiceUserSection { get; set; } = new();
    public NextOfKinSection NextOfKinSection { get; set; } = new();
    public PersonalInfoSection PersonalInfoSection { get; set; } = new();
    public ReleaseDetailsSection ReleaseDetailsSection { get; set; } = new();
    public OffencesDTO Offences { get; set; } = new();
    public WorkExperienceDetails WorkExperienceDetails { get; set; } = new();
    public CompletionDetails CompletionDetails { get; set; } = new();
}
