/*
 * Labels one entry of an assessment choice list.
 */
using System.Globalization;

namespace mivalix.RenmeNex.App.Models;

public class AssessmentOption
{
    public int? ApiId { get; set; }
    public int? LocalFormId { get; set; }
    public DateTime? Date { get; set; }
    public bool IsLocal { get; set; }
    public bool IsNewAssessment { get; set; }

    /// <summary>
    /// Without a Date, TrimEnd drops the space left before the missing date, giving "Server
    /// assessment" or "Device assessment".
    /// </summary>
    public string DisplayLabel => IsNewAssessment
        ? "New assessment"
        : $"{(IsLocal ? "Device" : "Server")} assessment {Date?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)}".TrimEnd();
}
