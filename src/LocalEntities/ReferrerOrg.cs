/*
 * A referrer organisation row. AutoIncrement lets the database number organisations added on the
 * device.
 */
using mivalix.RenmeNex.App.LocalEntities.Attributes;
using SQLite;

namespace mivalix.RenmeNex.App.LocalEntities;

[LookupEndpoint("ReferrerOrgs")]
public class ReferrerOrg : ILocalEntity
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string Name { get; set; }
}
