/*
 * Offence and sentence details of the assessment form. Its dates are nullable, so any of them may
 * stay unset.
 */
namespace mivalix.RenmeNex.App.Models;

public class OffencesDTO
{
    public string OffenceDetail { get; set; }
    public string Sentence { get; set; }
    public DateTime? OffenceDate { get; set; }
    public string OffenceLocation { get; set; }
    public DateTime? ReleaseDate { get; set; }
    public string PrisonNumber { get; set; }
}
