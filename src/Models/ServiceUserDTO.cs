/*
 * A service user as a flat record. Lookups are referred to by id (SexId, GenderId, NationalityId,
 * AccommodationTypeId) rather than by the whole rows that ServiceUserSection holds, and ethnicity
 * is given by a name plus a Guid.
 */
namespace mivalix.RenmeNex.App.Models;

public class ServiceUserDTO
{
    public int? Id { get; set; }
    public string IdInitial { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public bool HasDisability { get; set; }
    public string DisabilityDetails { get; set; }
    /// <summary>
    /// Nullable here, while ServiceUserSection.DoB is not.
    /// </summary>
    public DateTime? DateOfBirth { get; set; }
    public string NINO { get; set; }
    public string MobilePhone { get; set; }
    public string PhoneNumber { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string CityOrTown { get; set; }
    public string County { get; set; }
    public string Postcode { get; set; }
    public DateTime? AccommodationFromDate { get; set; }
    public int? SexId { get; set; }
    public int? GenderId { get; set; }
    public int? NationalityId { get; set; }
    public int? AccommodationTypeId { get; set; }
    public string Ethnicity { get; set; }
    public Guid? EthnicityID { get; set; }
    public bool Edited { get; set; }
}
