using mivalix.RenmeNex.App.LocalEntities;

namespace mivalix.RenmeNex.App.Services;

// The referrer lookup's local saves: organisations and their referrers added or edited on the device.
public class ReferrerService
{
    private readonly LocalDatabaseService db;

    public ReferrerService(LocalDatabaseService db)
    {
        this.db = db;
    }

    public Task<int> SaveOrganisationAsync(ReferrerOrg org) => db.AddOrEdit(org);

    public Task<int> SaveReferrerAsync(Referrer referrer, ReferrerOrg org)
    {
        referrer.ReferrerOrgId = org.Id;
        referrer.Organisation = org;
        return db.AddOrEdit(referrer);
    }
}
