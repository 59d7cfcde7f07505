using SQLite;

namespace mivalix.RenmeNex.App.LocalEntities;

/// <summary>
/// A form kept on the device until it is sent: FormType is "referral", "assessment" or "rotl",
/// FormJson the form's DTO.
/// </summary>
public class Form : ILocalEntity
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string FormJson { get; set; }
    public string FormType { get; set; }
    public DateTime CreationDate { get; set; }
    public DateTime UpdatedDate { get; set; }
    public string CompletionStatus { get; set; }
    public DateTime? CompletionDate { get; set; }
}
