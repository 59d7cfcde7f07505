/*
 * Tests the ROTL list and form: ordering, opening, creating, deleting, sending with a linked
 * assessment, and the assessment picker. Seeding, row actions and field editing come from
 * AssessmentTests. Rotl builds seeded forms, Vm waits for a loaded form, and SaveAsync saves and
 * reads back the single stored ROTL. A ROTL links either a local assessment form through
 * LocalAssessmentFormId or a server assessment through AssessmentId, and each test checks which of
 * the two is set after its path.
 */
using System.Text.Json;
using Microsoft.Maui.Controls;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Models.Forms;
using mivalix.RenmeNex.App.Views;
using mivalix.RenmeNex.App.Views.Lookups.ServiceUserLookup;
using Xunit;
using static RenmeNex.App.Tests.AssessmentTests;

namespace RenmeNex.App.Tests;

public class RotlTests
{
    [Fact]
    public async Task List_NewestFirst_Opens_Creates_DeletesAfterConfirming_SendsItsLocalAssessmentFirst()
    {
        var app = await AppHost.StartAsync();
        // The marker is stored in CurrentRole and in the assessment, so ServerForms can pick out
        // only this test's sent forms.
        var marker = Guid.NewGuid().ToString();
        var assessment = await app.SeedAsync("assessment", Assessment(Su(3, "DM9012"), marker), DateTime.Now);
        // The older ROTL links the local assessment by its form id and is dated a day back.
        var older = await app.SeedAsync("rotl", Rotl(3, "DM9012", marker, local: assessment), DateTime.Now.AddDays(-1));
        var newer = await app.SeedAsync("rotl", Rotl(4, "SK3456", ""), DateTime.Now);
        await app.GoToAsync("//rotlslanding");
        Row(app, older);
        Assert.Equal(["SK3456", "DM9012"], Rows(app));
        // Opening the newer row must load its own service user.
        Open(app, newer);
        Assert.Equal("SK3456", Vm(app).CurrentForm.ServiceUser.IdInitial);
        await New(app, "//rotlslanding");
        // A new ROTL starts unsaved, with no service user.
        Assert.Equal((0, null), (Vm(app).FormId, Vm(app).CurrentForm.ServiceUser));

        await app.GoToAsync("//rotlslanding");
        await DeleteAfterConfirming(app, newer, "rotl");
        TapIcon(app, older, Send);
        app.Until(() => app.Alerted("Success"), "the send");
        var sent = ServerForms(marker);
        // The local assessment reaches the server before the ROTL.
        Assert.Equal(["assessment", "rotl"], sent.Select(f => f.FormType));
        var rotl = JsonSerializer.Deserialize<ROTLFormDTO>(sent[1].FormJson);
        // The sent ROTL carries the server's id for that assessment, and its local link is
        // cleared.
        Assert.Equal((sent[0].AssessmentId, null), (rotl.AssessmentId, rotl.LocalAssessmentFormId));
        Assert.Empty(await app.Db.GetAllFormsAsync());   // the ROTL and its local assessment
    }

    [Fact]
    public async Task Send_RefusedWithoutAssessment_DecliningTheAssessmentQuestionSendsNothing_AServerAssessmentGoesStraight()
    {
        var app = await AppHost.StartAsync();
        var marker = Guid.NewGuid().ToString();
        // Four forms are seeded: a ROTL with no assessment, an assessment, a ROTL linked to it
        // locally, and a ROTL linked to server assessment 1001.
        var none = await app.SeedAsync("rotl", Rotl(1, "AB1234", marker + "none"), DateTime.Now);
        var assessment = await app.SeedAsync("assessment", Assessment(Su(1, "AB1234"), marker + "assessment"), DateTime.Now);
        var local = await app.SeedAsync("rotl", Rotl(1, "AB1234", marker + "local", local: assessment), DateTime.Now);
        var server = await app.SeedAsync("rotl", Rotl(1, "AB1234", marker + "server", api: 1001), DateTime.Now);
        await app.GoToAsync("//rotlslanding");

        // A ROTL with no assessment is refused.
        TapIcon(app, none, Send);
        app.Until(() => app.Alerted("Cannot Submit"), "the refusal");
        // Declining the question means the locally linked ROTL and its assessment are not sent.
        app.Answers["Assessment will also be submitted"] = false;
        TapIcon(app, local, Send);
        app.Until(() => app.Alerted("Assessment will also be submitted"), "the question");
        TapIcon(app, server, Send);
        // Two rows remain: the refused ROTL and the declined one.
        app.Until(() => Rows(app).Count == 2, "the server-linked ROTL sent");

        var sent = ServerForms(marker).Single();
        Assert.Equal(("rotl", 1001), (sent.FormType, JsonSerializer.Deserialize<ROTLFormDTO>(sent.FormJson).AssessmentId));
        Assert.Single(app.Alerts, a => a.Title == "Assessment will also be submitted");
        // The ids are sorted before comparison, so storage order does not matter.
        Assert.Equal([none, assessment, local], (await app.Db.GetAllFormsAsync()).Select(f => f.Id.Value).Order());
    }

    [Fact]
    public async Task Form_ServiceUserThroughTheLookup_TicksShowTheirDetails_SavingWithNewAssessmentCreatesIt()
    {
        var app = await AppHost.StartWithLookupsAsync();
        await New(app, "//rotlslanding");
        var (vm, page) = (Vm(app), app.Page);
        var before = vm.FilteredAssessmentOptions;
        Assert.Null(app.Button("Save ROTL"));   // the body waits for a service user
        app.Tap("Select Service User");          // saves the new ROTL first: later saves must update that row
        app.Until(() => app.Page.BindingContext is ServiceUserViewModel { ServiceUser: not null }, "the service-user lookup");
        app.Tap("Cancel");
        // A new FilteredAssessmentOptions object shows that the form reloaded after returning.
        app.Until(() => app.Page == page && vm.FilteredAssessmentOptions != before, "the form again");
        before = vm.FilteredAssessmentOptions;
        app.Tap("Select Service User");
        // This two-argument ChooseServiceUser is the AssessmentTests overload.
        ChooseServiceUser(app, "SK3456");
        app.Until(() => app.Page == page && vm.CurrentForm?.ServiceUser?.IdInitial == "SK3456" && vm.FilteredAssessmentOptions != before, "the form again, with the service user");

        app.Tap("ROTL Details");
        app.Pick("Assessment", "New assessment");
        Write(app, "Company", "Acme");
        // Each tick must reveal its detail editor, which is checked hidden before ticking.
        foreach (var (box, detail) in new[] { ("Handed in Notice?", "Notice Period"), ("Wants to Move Site?", "Site Details"), ("Has Own Job?", "Job Details") })
        {
            Assert.False(Shows(app, detail));
            app.Check(box, true);
            Write(app, detail, detail + "!");
        }
        var r = await SaveAsync(app);
        Assert.Equal(("SK3456", "Acme", true, "Notice Period!"), (r.ServiceUser.IdInitial, r.Company, r.GivenNotice, r.NoticeDetails));
        Assert.Equal((true, "Site Details!", true, "Job Details!"), (r.WantsToTransfer, r.TransferDetails, r.OwnJob, r.OwnJobDetails));
        var assessment = (await app.FormsAsync("assessment")).Single();
        // Choosing New assessment creates a local assessment for the same service user. The ROTL
        // links it by form id, with no server id.
        Assert.Equal((assessment.Id, null), (r.LocalAssessmentFormId, r.AssessmentId));
        Assert.Equal("SK3456", JsonSerializer.Deserialize<AssessmentFormDTO>(assessment.FormJson).ServiceUserSection.ServiceUser.IdInitial);
    }

    [Fact]
    public async Task AssessmentOptions_NewFirstThenByDate_OnlyTheServiceUsers_AndAServerOrLocalChoiceIsSaved()
    {
        var app = await AppHost.StartWithLookupsAsync();
        // The 2 October assessment belongs to another service user, so the picker must leave it
        // out.
        var local = await app.SeedAsync("assessment", Assessment(Su(1, "AB1234")), new(2025, 10, 1));
        await app.SeedAsync("assessment", Assessment(Su(2, "CK5678")), new(2025, 10, 2));
        // The ROTL is seeded for service user 1, matching the 1 October assessment.
        var id = await app.SeedAsync("rotl", Rotl(1, "AB1234", ""), DateTime.Now);
        await app.GoToAsync("//rotlslanding");
        Open(app, id);
        // The options list is captured for the ordering check below.
        var options = Vm(app).FilteredAssessmentOptions;
        app.Pick("Accommodation Type", "Private rented");
        app.Tap("ROTL Details");

        var items = app.Shown<Picker>(app.Field("Assessment")).Single().Items;
        Assert.Equal("New assessment", items[0]);
        Assert.Contains("Server assessment 15/09/2025", items);
        Assert.Contains("Device assessment 01/10/2025", items);
        Assert.DoesNotContain("Server assessment 03/10/2025", items);   // 1002: another service user's
        Assert.DoesNotContain("Device assessment 02/10/2025", items);
        // After the leading New assessment entry, the options run newest date first.
        Assert.Equal(options.Skip(1).OrderByDescending(o => o.Date), options.Skip(1));

        app.Pick("Assessment", "Server assessment 15/09/2025");
        var r = await SaveAsync(app);
        // A server choice stores only AssessmentId.
        Assert.Equal((1001, null), (r.AssessmentId, r.LocalAssessmentFormId));
        Open(app, id);
        var vm = Vm(app);
        // The reopened form must show the saved server choice as selected.
        app.Until(() => vm.SelectedAssessmentOption?.ApiId == 1001, "the saved choice shown");
        app.Tap("ROTL Details");
        app.Pick("Assessment", "Device assessment 01/10/2025");
        r = await SaveAsync(app);
        // A device choice stores the local form id and clears AssessmentId. The accommodation type
        // picked before the first save is kept.
        Assert.Equal((null, local, "Private rented"), (r.AssessmentId, r.LocalAssessmentFormId, r.AccommodationType));
    }

    /// <summary>
    /// CurrentRole carries the marker text used to find sent forms.
    /// </summary>
    static ROTLFormDTO Rotl(int su, string idInitial, string role, int? local = null, int? api = null) =>
        new() { ServiceUser = Su(su, idInitial), CurrentRole = role, LocalAssessmentFormId = local, AssessmentId = api };

    static ROTLFormViewModel Vm(AppHost app)
    {
        // A non-null FilteredAssessmentOptions is taken as the sign that the form has finished
        // loading.
        app.Until(() => app.Page is ROTLForm { ViewModel.FilteredAssessmentOptions: not null }, "the ROTL form");
        return ((ROTLForm)app.Page).ViewModel;
    }

    /// <summary>
    /// Saving returns to the list. Single then requires exactly one ROTL, so repeated saves must
    /// update the same row.
    /// </summary>
    static async Task<ROTLFormDTO> SaveAsync(AppHost app)
    {
        app.Tap("Save ROTL");
        app.Until(() => app.Page is ROTLsLandingPage, "the ROTLs list");
        return JsonSerializer.Deserialize<ROTLFormDTO>((await app.FormsAsync("rotl")).Single().FormJson);
    }
}
