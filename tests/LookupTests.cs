/*
 * Drives the service-user and referrer lookup pages through the app host, and checks both the rows
 * they write to the local database and the choice that reaches the open referral or ROTL form.
 * Each UI test starts a host seeded with lookup data and opens a new referral with the helpers
 * imported from ReferralTests. It then taps and types by field label, and waits in Until before
 * reading any state, because saving and navigation finish later. The last test calls the MapTo
 * extension directly.
 */
using Microsoft.Maui.Controls;
using mivalix.RenmeNex.App.Components.Controls;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Utilities;
using mivalix.RenmeNex.App.Views;
using Xunit;
using static RenmeNex.App.Tests.ReferralTests;

namespace RenmeNex.App.Tests;

public class LookupTests
{
    [Fact]
    public async Task ReferrerLookup_SavesANewOrganisationAndReferrerLocallyThenSelectsThemIntoTheReferral()
    {
        // StartWithLookupsAsync supplies seeded organisations, referrers and service users, and
        // later assertions rely on their names and ids, for example Mark O'Neill as referrer 2 in
        // organisation 1.
        var app = await AppHost.StartWithLookupsAsync();
        var form = await NewReferralAsync(app);
        OpenReferrers(app, "New Referrer");
        app.Type("Referrer Organisation", "Wirral Housing Hub");
        app.Tap("Save Org ");
        // The referrer fields are filled only once the Save Referrer button exists, which is the
        // sign that the organisation row has been stored.
        app.Until(() => app.Button("Save Referrer") != null, "the saved organisation");
        app.Type("Referrer Title", "Adviser");
        app.Type("Name", "Jo Rees");
        app.Type("Email", "jo.rees@wirral.example");
        app.Tap("Save All and Select Referrer");

        // Both conditions are needed: the form page being back on screen does not mean the
        // selected referrer has been copied into CurrentForm yet.
        app.Until(() => app.Page is ReferralForm && form.CurrentForm.Referrer?.Name == "Jo Rees", "the new referrer");
        // Assert.Single also proves that saving did not insert duplicate rows.
        var org = Assert.Single(await app.Db.GetAllAsync<ReferrerOrg>(), o => o.Name == "Wirral Housing Hub");
        var referrer = Assert.Single(await app.Db.GetAllAsync<Referrer>(), r => r.Name == "Jo Rees");
        // The new referrer must point at the organisation's generated id.
        Assert.Equal((org.Id, "Adviser", "jo.rees@wirral.example"), (referrer.ReferrerOrgId, referrer.Title, referrer.Email));
        Assert.Equal((org.Id, referrer.Id), (form.CurrentForm.ReferrerOrg.Id, form.CurrentForm.Referrer.Id));
    }

    [Fact]
    public async Task ReferrerLookup_ListsOnlyTheChosenOrganisationsReferrers_EditsOne_RefusesABadEmail()
    {
        var app = await AppHost.StartWithLookupsAsync();
        await NewReferralAsync(app);
        var vm = OpenReferrers(app, "Select Referrer");
        // A null referrer name stops after choosing the organisation, so the referrer list holds
        // only that organisation's people.
        ChooseReferrer(app, "liverpool", "Probation Service - Liverpool North PDU", null);
        Assert.Equal(["Helen Carter", "Mark O'Neill"], vm.FilteredReferrers.Select(r => r.Name));
        // The last search bar filters referrers. ChooseReferrer uses the first one for
        // organisations.
        app.Shown<SearchBar>().Last().Text = "mark";
        Assert.Equal(["Mark O'Neill"], vm.FilteredReferrers.Select(r => r.Name));
        // With the search and organisation left null, only the referrer step runs.
        ChooseReferrer(app, null, null, "Mark O'Neill");

        app.Type("Email", "not an address");
        app.Tap("Save Referrer");
        // A malformed address is refused with an alert before anything is saved.
        Assert.True(app.Alerted("Invalid Email"));
        app.Type("Email", "mark@probation.example");
        app.Type("Name", "Mark O'Neil");
        app.Tap("Save Referrer");
        // Waiting for the list to hold two entries again shows that the save finished and the
        // renamed referrer replaced the old one.
        app.Until(() => app.Button("Select This Referrer") != null && vm.FilteredReferrers.Count == 2, "the edited referrer");
        var mark = Assert.Single(await app.Db.GetAllAsync<Referrer>(), r => r.Name.StartsWith("Mark"));
        // Id 2 and organisation 1 are unchanged, so the edit updated the existing row instead of
        // adding one.
        Assert.Equal((2, "Mark O'Neil", "mark@probation.example", 1), (mark.Id, mark.Name, mark.Email, mark.ReferrerOrgId));
    }

    [Fact]
    public async Task ServiceUserLookup_SavesANewServiceUserWithAllItsDetailsThenSelectsItIntoTheReferral()
    {
        var app = await AppHost.StartWithLookupsAsync();
        var form = await NewReferralAsync(app);
        OpenServiceUsers(app, "New Service User");
        app.Type("First Name", "Ravi");
        app.Type("Last Name", "Patel");
        app.Type("Email", "ravi.patel@example.org");
        app.Pick("Ethnicity", "White - Irish");
        // The Disability Details editor is hidden until Has Disability is ticked.
        Assert.DoesNotContain(app.Shown<StringEditor>(), e => e.Title == "Disability Details");
        app.Check("Has Disability", true);
        app.Type("Disability Details", "Hearing loss");
        app.Tap("Save Service User");
        app.Until(() => app.Button("Select Service User") != null, "the saved service user");
        app.Tap("Select Service User");

        app.Until(() => app.Page is ReferralForm && form.CurrentForm.ServiceUser?.FirstName == "Ravi", "the new service user");
        var su = Assert.Single(await app.Db.GetAllAsync<ServiceUser>(), s => s.LastName == "Patel");
        // The expected EthnicityID is compared as a string. The last pair checks that the form
        // holds the stored row.
        Assert.Equal(("ravi.patel@example.org", true, "Hearing loss", "White - Irish", "3f1c2a9e-5b7d-4e21-9a10-1c2d3e4f5a02", true, su.Id),
            (su.Email, su.HasDisability, su.DisabilityDetails, su.Ethnicity, su.EthnicityID.ToString(), su.Edited, form.CurrentForm.ServiceUser.Id));
    }

    [Fact]
    public async Task ServiceUserLookup_CancelChangesNothing_SaveAndSelectUpdatesTheChosenOne()
    {
        var app = await AppHost.StartWithLookupsAsync();
        var form = await NewReferralAsync(app);
        OpenServiceUsers(app, "Select Service User");
        ChooseServiceUser(app, "ab", "AB1234");
        // Cancel must leave the referral without a service user.
        app.Tap("Cancel");
        app.Until(() => app.Page is ReferralForm && app.Button("Select Service User") != null, "the referral");
        Assert.Null(form.CurrentForm.ServiceUser);

        OpenServiceUsers(app, "New Service User");
        // Choosing an existing person after New Service User turns the save into an update: the
        // row keeps id 4, and Single by IdInitial rules out a copy.
        ChooseServiceUser(app, "sk34", "SK3456");
        app.Type("Email", "sana@new.example");
        app.Tap("Save and Select Service User");

        app.Until(() => app.Page is ReferralForm && form.CurrentForm.ServiceUser?.Email == "sana@new.example", "the edited service user");
        var sana = Assert.Single(await app.Db.GetAllAsync<ServiceUser>(), s => s.IdInitial == "SK3456");
        Assert.Equal((4, "sana@new.example", true), (sana.Id, sana.Email, sana.Edited));
    }

    [Fact]
    public async Task ServiceUserLookup_OpenedFromARotlAfterAReferral_AssignsToTheRotlOnly()
    {
        var app = await AppHost.StartWithLookupsAsync();
        await NewReferralAsync(app);
        OpenServiceUsers(app, "Select Service User");
        // The service-user lookup was last opened for the referral, and its view model is shared,
        // so this test checks that the later choice goes only to the ROTL.
        await app.GoToAsync("//rotlslanding");
        // The landing page's single image button creates a new ROTL.
        app.Shown<ImageButton>().Single().SendClicked();
        app.Until(() => app.Page is ROTLForm { ViewModel.CurrentForm: not null } && app.Button("Select Service User") != null, "the new ROTL");
        var rotl = ((ROTLForm)app.Page).ViewModel;
        OpenServiceUsers(app, "Select Service User");
        ChooseServiceUser(app, "ck", "CK5678");
        app.Tap("Select Service User");

        app.Until(() => app.Page is ROTLForm && rotl.CurrentForm?.ServiceUser?.IdInitial == "CK5678", "the ROTL's service user");
        // The referral draft saved on the way to the lookup must still have no service user.
        Assert.Null((await SavedAsync(app)).ServiceUser);
    }

    [Fact]
    public void ObjectMapper_CopiesOnlyPropertiesWithMatchingNameAndType()
    {
        // Properties with the same name and type are copied, DateTime included.
        var dto = new ServiceUser { Id = 7, IdInitial = "XY1", HasDisability = true, DateOfBirth = new DateTime(1990, 1, 2) }.MapTo<ServiceUserDTO>();
        Assert.Equal((7, "XY1", true, new DateTime(1990, 1, 2)), (dto.Id, dto.IdInitial, dto.HasDisability, dto.DateOfBirth));
        // Mixed.Id is a string while ReferrerOrg.Id is not, so Id is skipped and keeps its default
        // of null.
        var mixed = new Mixed { Id = "not an int", Name = "N" }.MapTo<ReferrerOrg>();
        Assert.Equal((null, "N"), (mixed.Id, mixed.Name));
        var existing = new ReferrerOrg { Id = 5 };
        // Mapping into an existing instance overwrites Name but leaves the mismatched Id at 5.
        new Mixed { Id = "x", Name = "M" }.MapTo(existing);
        Assert.Equal((5, "M"), (existing.Id, existing.Name));

        // Both overloads throw ArgumentNullException for a null source.
        Assert.Throws<ArgumentNullException>(() => ((object)null).MapTo<ServiceUserDTO>());
        Assert.Throws<ArgumentNullException>(() => ((object)null).MapTo(new ServiceUserDTO()));
    }

    /// <summary>
    /// Its string Id deliberately mismatches the integer Id of the target types.
    /// </summary>
    class Mixed { public string Id { get; set; } public string Name { get; set; } }
}
