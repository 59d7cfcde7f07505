/*
 * A referrer row, from the Referrers endpoint or added on the device, tied to its organisation by
 * ReferrerOrgId.
 */
using mivalix.RenmeNex.App.LocalEntities.Attributes;
using SQLite;

namespace mivalix.RenmeNex.App.LocalEntities;

[LookupEndpoint("Referrers")]
public class Referrer : ILocalEntity
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public string Email { get; set; }
    /// <summary>The organisation the referrer belongs to.</summary>
    public int? ReferrerOrgId { get; set; }

    /// <summary>
    /// [Ignore] keeps this out of the table, so only ReferrerOrgId is stored.
    /// </summary>
    [Ignore]
    public ReferrerOrg Organisation { get; set; }
}
