/*
 * Declares the lookup tables as SQLite rows, each tagged through LookupEndpointAttribute with the
 * api/Lookups endpoint its rows come from and keyed by ILocalEntity's Id. Every class here marks
 * Id as [PrimaryKey] without AutoIncrement, so the key is the value a row is given rather than one
 * the database assigns, and two rows with the same Id cannot both be stored. The text a picker
 * shows is kept in one string column per type, and its name varies from type to type (Name,
 * EthnicityDesc, IssueDesc, WorkType and so on).
 */
using mivalix.RenmeNex.App.LocalEntities.Attributes;
using SQLite;

namespace mivalix.RenmeNex.App.LocalEntities;

// The lookup lists that the server serves and the forms' pickers show.

[LookupEndpoint("EthnicityTypes")]
public class EthnicityType : ILocalEntity
{
    /// <summary>
    /// The key is kept as given. Compare Referrer and ReferrerOrg, whose Id is AutoIncrement so
    /// that rows created on the device get one.
    /// </summary>
    [PrimaryKey] public int? Id { get; set; }
    /// <summary>
    /// A second identifier beside Id. ServiceUserDTO refers to an ethnicity by both a name and a
    /// Guid (EthnicityID).
    /// </summary>
    public Guid Guid { get; set; }
    public string EthnicityDesc { get; set; }
}

[LookupEndpoint("Genders")]
public class Gender : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public Guid Guid { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("ReferralTypes")]
public class ReferralType : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string ReferralTypeDesc { get; set; }
}

[LookupEndpoint("AccommodationTypes")]
public class AccommodationType : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string AccommodationDesc { get; set; }
}

[LookupEndpoint("Regions")]
public class Region : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("Issues")]
public class Issues : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string IssueDesc { get; set; }
}

[LookupEndpoint("WorkTypes")]
public class WorkTypes : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string WorkType { get; set; }
}

[LookupEndpoint("Qualifications")]
public class Qualifications : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("Nationalities")]
public class Nationality : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("Relationships")]
public class Relationship : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("Prisons")]
public class Prison : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("ProbationAgencies")]
public class ProbationAgency : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("OffenceTypes")]
public class OffenceType : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("CommuteMethods")]
public class CommuteMethod : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

[LookupEndpoint("BenefitTypes")]
public class BenefitTypes : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    public string Name { get; set; }
}

/// <summary>The assessments that the server already holds, by service user.</summary>
[LookupEndpoint("Assessments")]
public class Assessments : ILocalEntity
{
    [PrimaryKey] public int? Id { get; set; }
    /// <summary>
    /// The service user id that groups these rows. AssessmentDate may stay null.
    /// </summary>
    public int SUId { get; set; }
    public DateTime? AssessmentDate { get; set; }
}
