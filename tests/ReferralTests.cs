/*
 * Tests the referrals list and the referral form end to end through the app host, and supplies the
 * navigation and lookup helpers that LookupTests imports statically. Forms are seeded or created
 * through the UI, and the list is read from its ListView rows. Results are checked against the
 * host's stored forms, or against the forms received by AppHost.Server after a send. The helpers
 * share one pattern: act, then block in Until on a condition that proves the asynchronous UI has
 * caught up.
 */
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Identity.Client;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Views;
using Xunit;
using SUViewModel = mivalix.RenmeNex.App.Views.Lookups.ServiceUserLookup.ServiceUserViewModel;
using ReferrerLookupViewModel = mivalix.RenmeNex.App.Views.Lookups.ReferrerLookup.ReferrerLookupViewModel;
using mivalix.RenmeNex.App.Components.Controls;
using SULookup = mivalix.RenmeNex.App.Views.Lookups.ServiceUserLookup.ServiceUser;
using ReferrerLookup = mivalix.RenmeNex.App.Views.Lookups.ReferrerLookup.Referrer;

namespace RenmeNex.App.Tests;

public class ReferralTests
{
    [Fact]
    public async Task ReferralsList_ShowsNewestFirstOpensNewDeletesAfterConfirmingAndSends()
    {
        var app = await AppHost.StartAsync();
        // The random eight-character tag makes these IdInitials distinct from any other forms the
        // shared AppHost.Server has received.
        var tag = Guid.NewGuid().ToString("N")[..8];
        // The older form is seeded an hour back, so newest-first ordering puts it second.
        var old = await app.SeedAsync("referral", new ReferralFormDTO { ServiceUser = new() { IdInitial = "OLD" + tag } }, DateTime.Now.AddHours(-1));
        await app.SeedAsync("referral", new ReferralFormDTO { ServiceUser = new() { IdInitial = "NEW" + tag } }, DateTime.Now);
        await app.GoToAsync("//system");
        var list = await ListAsync(app, 2);
        Assert.Equal(["NEW" + tag, "OLD" + tag], list.TemplatedItems.Select(c => ((ReferralListing)c.BindingContext).IdInitial));

        // The wait also compares FormId with the seeded id, which shows the stored form was loaded
        // rather than a new one.
        list.SelectedItem = list.TemplatedItems[1].BindingContext;
        app.Until(() => app.Page is ReferralForm { ViewModel.CurrentForm.ServiceUser.IdInitial: var id } f && id == "OLD" + tag
            && f.ViewModel.FormId == old, "the chosen referral");
        await app.GoToAsync("//referralslanding");
        // A FormId of 0 and a null CurrentForm.Id mark a form that has not been saved yet.
        app.Shown<ImageButton>().Single().SendClicked();
        app.Until(() => app.Page is ReferralForm { ViewModel: { FormId: 0, CurrentForm.Id: null } }, "a new referral");

        // Answers maps an alert title to the reply given. False declines the delete, so both forms
        // must remain.
        app.Answers["Delete Form"] = false;
        // Within a row, button 0 deletes and button 1 sends.
        RowButton(await ListAsync(app, 2), "OLD" + tag, 0).SendClicked();
        Assert.True(app.Alerted("Delete Form"));
        Assert.Equal(2, (await app.FormsAsync("referral")).Count);
        app.Answers["Delete Form"] = true;
        // The earlier ListView reference is reused, and ListAsync then waits for it to drop to one
        // row.
        RowButton(list, "OLD" + tag, 0).SendClicked();
        await ListAsync(app, 1);

        // The flag cancels the next interactive sign-in, so the first send ends in an Error alert
        // and the local form is kept. The second send then succeeds and removes it.
        PublicClientApplication.CancelNextInteractiveSignIn = true;
        RowButton(list, "NEW" + tag, 1).SendClicked();
        app.Until(() => app.Alerted("Error"), "the send error");
        Assert.Single(await app.FormsAsync("referral"));
        RowButton(list, "NEW" + tag, 1).SendClicked();
        app.Until(() => app.Alerted("Success"), "the sent referral");
        await ListAsync(app, 0);
        // The server must have received the tagged referral exactly once.
        Assert.Single(AppHost.Server.Forms, f => f.FormType == "referral" && f.FormJson.Contains("NEW" + tag));
    }

    [Fact]
    public async Task ReferralForm_TakesTypeDateRotlSeriousCrimesAndChosenOrChangedLookupsAndSavesOneForm()
    {
        var app = await AppHost.StartWithLookupsAsync();
        var vm = await NewReferralAsync(app);
        OpenServiceUsers(app, "Select Service User");
        ChooseServiceUser(app, "dm9", "DM9012");
        app.Tap("Select Service User");
        // IsFormBodyVisible turns true once a service user is set.
        app.Until(() => app.Page is ReferralForm && vm.IsFormBodyVisible && vm.CurrentForm.ServiceUser?.IdInitial == "DM9012", "the service user");
        var draft = Assert.Single(await app.FormsAsync("referral"));   // saved on the way to the lookup, then given the service user there
        // The draft stays Incomplete, with no completion date, until Save Referral is tapped.
        Assert.Equal(("Incomplete", (DateTime?)null), (draft.CompletionStatus, draft.CompletionDate));
        app.Pick("Type", "Self-referral");
        app.Shown<DatePicker>().Single().Date = new DateTime(2025, 10, 6);
        app.Check("ROTL?", true);
        app.Check("Serious Crimes Committed?", true);
        app.Type("Offence Details", "Robbery");
        app.Type("Risks", "Violence");
        app.Type("Safeguarding", "None known");
        OpenReferrers(app, "Select Referrer");
        ChooseReferrer(app, "leeds", "HMP Leeds Resettlement Team", "Priya Shah");
        app.Tap("Select This Referrer");
        app.Until(() => app.Page is ReferralForm && vm.CurrentForm.Referrer?.Name == "Priya Shah", "the referrer");
        OpenServiceUsers(app, "Change Service User");
        // Change Service User opens the lookup prefilled with the current choice.
        Assert.Equal("DM9012", Shown<Entry>(app, "ID").Text);
        ChooseServiceUser(app, "ab", "AB1234");
        app.Tap("Select Service User");
        app.Until(() => app.Page is ReferralForm && vm.CurrentForm.ServiceUser?.IdInitial == "AB1234", "the changed service user");
        OpenReferrers(app, "Change Referrer");
        // Change Referrer prefills both the organisation and the referrer. Cancel must leave them
        // as they were.
        Assert.Equal(("HMP Leeds Resettlement Team", "Priya Shah"), (Shown<Entry>(app, "Referrer Organisation").Text, Shown<Entry>(app, "Name").Text));
        app.Tap("Cancel");
        app.Until(() => app.Page is ReferralForm, "the referral");
        OpenReferrers(app, "Change Referrer");
        ChooseReferrer(app, "birm", "Birmingham Housing Advice Centre", null);
        app.Tap("Save All and Select Referrer");   // no referrer: Priya Shah is HMP Leeds's
        // Organisation 3 is Birmingham, so the form now holds the new organisation.
        app.Until(() => app.Page is ReferralForm && vm.CurrentForm.ReferrerOrg?.Id == 3, "the changed organisation");
        app.Tap("Save Referral");

        var listed = (ReferralListing)(await ListAsync(app, 1)).TemplatedItems[0].BindingContext;
        var s = await SavedAsync(app);
        var saved = (await app.FormsAsync("referral"))[0];
        // The referrer id is null because the organisation changed and no referrer was picked. The
        // list row shows the new organisation and the changed service user.
        Assert.Equal((saved.Id, "AB1234", "Birmingham Housing Advice Centre", (int?)null), (s.Id, listed.IdInitial, listed.ReferrerOrg, s.Referrer?.Id));
        // Saving marks the form Complete with today's date.
        Assert.Equal(("Complete", DateTime.Today), (saved.CompletionStatus, saved.CompletionDate));
        Assert.Equal(("Self-referral", new DateTime(2025, 10, 6), true, true), (s.ReferralType, s.ReferralDate, s.ROTL, s.SeriousCrimesOnRecord));
        Assert.Equal(("Robbery", "Violence", "None known"), (s.SeriousCrimeDetails, s.SeriousCrimeRisk, s.SeriousCrimeSafeguarding));
    }

    [Fact]
    public async Task SeriousCrimes_TickedOnOpeningKeepsTheDetails_UntickingClearsThemAndReopenedFormSavesOverItself()
    {
        var app = await AppHost.StartWithLookupsAsync();
        await app.SeedAsync("referral", new ReferralFormDTO { ServiceUser = new() { Id = 1 }, ReferralType = "Self-referral", SeriousCrimesOnRecord = true,
            SeriousCrimeDetails = "Arson", SeriousCrimeRisk = "Fire", SeriousCrimeSafeguarding = "Alarms" }, DateTime.Now);
        var list = await ListAsync(app, 1);
        list.SelectedItem = list.TemplatedItems[0].BindingContext;
        // The wait shows that the seeded tick is read when the form opens, so the details appear
        // without ticking the box again.
        app.Until(() => app.Page is ReferralForm { ViewModel.SeriousCrimesOnRecord: true }, "the referral");
        // The three editors hold the seeded details, risk and safeguarding text in that order.
        Assert.Equal(["Arson", "Fire", "Alarms"], app.Shown<StringEditor>().Select(e => e.ManagedField));
        Assert.Equal("Self-referral", Shown<Picker>(app, "Type").SelectedItem is ReferralType t ? t.ReferralTypeDesc : null);

        app.Check("Serious Crimes Committed?", false);
        Assert.Empty(app.Shown<StringEditor>());
        app.Tap("Save Referral");

        await ListAsync(app, 1);
        var s = await SavedAsync(app);
        // SavedAsync expects a single referral, so the reopened form overwrote itself instead of
        // adding a second row.
        Assert.Equal((false, "", "", "", "Self-referral"), (s.SeriousCrimesOnRecord, s.SeriousCrimeDetails, s.SeriousCrimeRisk, s.SeriousCrimeSafeguarding, s.ReferralType));
    }

    /// <summary>
    /// Throws unless exactly one referral form is stored, then deserialises its JSON.
    /// </summary>
    internal static async Task<ReferralFormDTO> SavedAsync(AppHost app) =>
        JsonSerializer.Deserialize<ReferralFormDTO>(Assert.Single(await app.FormsAsync("referral")).FormJson);

    /// <summary>
    /// Finds the one control of type T inside the field labelled by this text.
    /// </summary>
    static T Shown<T>(AppHost app, string field) => app.Shown<T>(app.Field(field)).Single();

    // The referrals list (reloaded unless it is showing) once it has this many rows.
    internal static async Task<ListView> ListAsync(AppHost app, int rows)
    {
        // Navigation happens only when the page is not already showing, so a caller that needs a
        // fresh reload must leave the page first.
        if (app.Page is not ReferralsLandingPage) await app.GoToAsync("//referralslanding");
        var list = app.Shown<ListView>().Single();
        // Zero is a valid target, for example once the last form has been sent.
        app.Until(() => list.TemplatedItems.Count == rows, $"{rows} referrals listed");
        return list;
    }

    /// <summary>
    /// The row is matched by IdInitial with Single, so duplicate IdInitials throw. The index counts
    /// buttons in visual-tree order.
    /// </summary>
    static Button RowButton(ListView list, string idInitial, int index) =>
        ((ViewCell)list.TemplatedItems.Single(c => ((ReferralListing)c.BindingContext).IdInitial == idInitial)).View
            .GetVisualTreeDescendants().OfType<Button>().ElementAt(index);

    internal static async Task<ReferralFormViewModel> NewReferralAsync(AppHost app)
    {
        await app.GoToAsync("//referralslanding");
        app.Shown<ImageButton>().Single().SendClicked();
        // Waiting for a non-null CurrentForm ensures the returned view model has finished loading.
        app.Until(() => app.Page is ReferralForm { ViewModel.CurrentForm: not null }, "the new referral form");
        return ((ReferralForm)app.Page).ViewModel;
    }

    static void Select<T>(AppHost app, ListView list, Func<T, bool> which)
    {
        // The list may still be loading, so the helper waits for a matching item. Setting
        // SelectedItem is what makes the choice. The cast throws if an item is not a T.
        app.Until(() => list.TemplatedItems.Any(c => which((T)c.BindingContext)), "the item to choose");
        list.SelectedItem = list.TemplatedItems.First(c => which((T)c.BindingContext)).BindingContext;
    }

    // In the service-user lookup: search, then choose the one with this ID.
    internal static void ChooseServiceUser(AppHost app, string search, string idInitial)
    {
        // The service-user lookup shows a single search bar.
        app.Shown<SearchBar>().Single().Text = search;
        Select<ServiceUser>(app, app.Shown<ListView>().Single(), s => s.IdInitial == idInitial);
    }

    // In the referrer lookup: search organisations and choose one (if named), then choose a referrer (if named).
    internal static void ChooseReferrer(AppHost app, string search, string org, string referrer)
    {
        // The organisation search bar and list are the first of each shown.
        if (org != null)
        {
            app.Shown<SearchBar>().First().Text = search;
            Select<ReferrerOrg>(app, app.Shown<ListView>().First(), o => o.Name == org);
        }
        // Single assumes that, at this point, the referrer list is the only ListView shown.
        if (referrer != null) Select<Referrer>(app, app.Shown<ListView>().Single(), r => r.Name == referrer);
    }

    // Opening a lookup: tap, then wait until it has loaded (its singleton view model shows a new choice).
    internal static void OpenServiceUsers(AppHost app, string button) => Open<SULookup>(app, button, () => app.Get<SUViewModel>().ServiceUser);

    /// <summary>
    /// Returns the shared view model so callers can inspect FilteredReferrers.
    /// </summary>
    internal static ReferrerLookupViewModel OpenReferrers(AppHost app, string button)
    {
        Open<ReferrerLookup>(app, button, () => app.Get<ReferrerLookupViewModel>().Referrer);
        return app.Get<ReferrerLookupViewModel>();
    }

    static void Open<TPage>(AppHost app, string button, Func<object> choice)
    {
        // Captures the current choice before tapping. The view model is shared, so an earlier
        // choice is still there, and the wait passes only once the lookup has replaced it with a
        // different object.
        var before = choice();
        app.Tap(button);
        app.Until(() => app.Page is TPage && choice() != before, "the lookup");
    }
}
