using System.Text.Json;
using CommunityToolkit.Maui.Views;
using Microsoft.Identity.Client;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using mivalix.RenmeNex.App.Components.Controls;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Models.Forms;
using mivalix.RenmeNex.App.Views;
using mivalix.RenmeNex.App.Views.Lookups.ServiceUserLookup;
using ServiceUser = mivalix.RenmeNex.App.LocalEntities.ServiceUser;
using Xunit;

namespace RenmeNex.App.Tests;

public class AssessmentTests
{
    [Fact]
    public async Task List_NewestFirst_Opens_Creates_DeletesAfterConfirming_Sends()
    {
        var app = await AppHost.StartAsync();
        var marker = Guid.NewGuid().ToString();
        // The marker goes in as the NINO, so ServerForms can pick this form out among everything
        // the shared server has received from other tests.
        var older = await app.SeedAsync("assessment", Assessment(Su(1, "AB1234"), marker), DateTime.Now.AddDays(-1));
        var newer = await app.SeedAsync("assessment", Assessment(Su(2, "CK5678")), DateTime.Now);
        await app.GoToAsync("//assessmentslanding");
        // Waits until the list has loaded the older form before the order is checked; newer edits
        // come first.
        Row(app, older);
        Assert.Equal(["CK5678", "AB1234"], Rows(app));
        Open(app, newer);
        Assert.Equal("CK5678", Vm(app).CurrentForm.ServiceUserSection.ServiceUser.IdInitial);
        await New(app, "//assessmentslanding");
        // A new form starts with a FormId of 0 and no service user.
        Assert.Equal((0, null), (Vm(app).FormId, Vm(app).CurrentForm.ServiceUserSection.ServiceUser));

        await app.GoToAsync("//assessmentslanding");
        await DeleteAfterConfirming(app, newer, "assessment");
        // The first send therefore ends in the Error alert and the form stays stored locally.
        PublicClientApplication.CancelNextInteractiveSignIn = true;   // this send fails
        TapIcon(app, older, Send);
        app.Until(() => app.Alerted("Error"), "the error alert");
        // One form remains: newer was deleted, and older survived the failed send.
        Assert.Single(await app.FormsAsync("assessment"));
        TapIcon(app, older, Send);
        app.Until(() => app.Alerted("Success"), "the send");
        Assert.Equal("assessment", ServerForms(marker).Single().FormType);
        // After a successful send the form is on the server and gone from the local store.
        Assert.Empty(await app.FormsAsync("assessment"));
    }

    [Fact]
    public async Task Form_EachSectionSavesWhatWasEnteredIntoTheFormJson()
    {
        var app = await AppHost.StartWithLookupsAsync();
        // Service user 1 comes from the downloaded lookups; the assertions below expect it to be
        // AB1234.
        var id = await app.SeedAsync("assessment", Assessment((await app.Db.GetAllAsync<ServiceUser>()).Single(s => s.Id == 1)), DateTime.Now);
        await app.GoToAsync("//assessmentslanding");
        Open(app, id);
        Vm(app);
        app.Tap("Service User Details"); Write(app, "NI Number", "QQ000001C");
        app.Tap("Next of Kin"); app.Pick("Relationship", "Parent");
        app.Tap("Personal Information"); app.Check("Any Injunctions?", true); Write(app, "Injunction Details", "No L1");
        app.Tap("Personal Issues");   // add/save, add/cancel, edit/cancel, edit/save, delete
        AddRow(app, "Add Issue", "Issue Type", "Debt", "Save Issue");
        AddRow(app, "Add Issue", "Issue Type", "Mental health", "Cancel");
        // This leaves two issues, Debt and Alcohol misuse, because the Mental health row was
        // cancelled.
        AddRow(app, "Add Issue", "Issue Type", "Alcohol misuse", "Save Issue");
        var issues = app.Shown<PersonalIssuesInputs>().Single();
        // Clicks the row-th shown button inside the issues input whose image is this icon.
        void Icon(string icon, int row) => app.Shown<Button>(issues).Where(b => b.ImageSource?.ToString() == icon).ElementAt(row).SendClicked();
        Icon(Pen, 0); Write(app, "Details", "ignored"); app.Tap("Cancel");
        // Row 0 is Debt, and the cancelled edit above left it unchanged. After this save Debt
        // moves behind Alcohol misuse, so the trash below removes Alcohol misuse and leaves Debt
        // with "Rent arrears".
        Icon(Pen, 0); Write(app, "Details", "Rent arrears"); app.Tap("Save Issue");
        Icon(Trash, 0);   // Alcohol misuse: a saved issue moves to the end
        app.Tap("Release Details"); app.Pick("Prison", "HMP Leeds");
        app.Check("Subject to HDC?", true); SetDate(app, "HDC End Date", new(2027, 1, 31));
        app.Tap("Offence Details"); Write(app, "Offence", "Theft");
        app.Tap("Work Experience"); app.Pick("Commute Method", "Bus");
        app.Tap("Work Details"); AddRow(app, "Add Work Detail", "WorkType", "Retail", "Save Work Detail"); app.Tap("Work Details");
        app.Tap("Work Preferences"); AddRow(app, "Add Work Detail", "WorkType", "Construction", "Save Work Detail");
        app.Tap("Qualifications"); AddRow(app, "Add Qualification", "Qualification", "CSCS card", "Save Qualification Detail");
        app.Tap("Release Details"); app.Tap("Signatures and Completion");
        app.Check("Work Ready?", true);
        Sign(app, "Service User");
        var f = await SaveAsync(app);

        // The NI number entered on the form is also written back to the local service-user row.
        Assert.Equal("QQ000001C", (await app.Db.GetAllAsync<ServiceUser>()).Single(s => s.Id == 1).NINO);
        var (su, pi, rd, we) = (f.ServiceUserSection, f.PersonalInfoSection, f.ReleaseDetailsSection, f.WorkExperienceDetails);
        Assert.Equal(("AB1234", "QQ000001C", "Parent", true, "No L1"), (su.ServiceUser.IdInitial, su.NINO, f.NextOfKinSection.NextOfKinRelationship.Name, pi.AnyInjunctions, pi.InjunctionDetail));
        Assert.Equal(("Debt", "Rent arrears", "HMP Leeds", new DateTime(2027, 1, 31), "Theft"), (pi.PersonalIssues.Single().IssueType.IssueDesc, pi.PersonalIssues.Single().Details, rd.Prison.Name, rd.HDCEndDate, f.Offences.OffenceDetail));
        Assert.Equal(("Bus", "Retail", "Construction", "CSCS card", true), (we.CommuteMethod.Name, we.WorkDetails.Single().WorkType.WorkType,
            we.WorkPreferences.Single().WorkType.WorkType, we.Qualifications.Single().QualificationType.Name, f.CompletionDetails.WorkReady));
        Assert.StartsWith("iVBORw0KGgo", f.CompletionDetails.SUSignature);   // base64 of a PNG
    }

    [Fact]
    public async Task UntickingASwitchHidesAndClearsItsDetail_AndClearWipesASignature()
    {
        var app = await AppHost.StartWithLookupsAsync();
        await New(app, "//assessmentslanding");
        Vm(app);
        app.Tap("Personal Information"); app.Tap("Release Details"); app.Tap("Signatures and Completion");
        // Each pair is a check box and the field that its tick shows.
        var switches = new[] { ("Any Injunctions?", "Injunction Details"), ("Subject to HDC?", "HDC End Date"), ("On Supervision?", "Supervision End Date") };
        foreach (var (box, detail) in switches)
        {
            Assert.False(Shows(app, detail));
            app.Check(box, true);
            Assert.True(Shows(app, detail));
        }
        // The details are filled in so that the unticking below can be seen to clear them, not
        // just hide them.
        Write(app, "Injunction Details", "No L1");
        SetDate(app, "HDC End Date", new(2027, 1, 31)); SetDate(app, "Supervision End Date", new(2028, 6, 30));
        foreach (var (box, detail) in switches)
        {
            app.Check(box, false);
            Assert.False(Shows(app, detail));
        }
        var sig = Sign(app, "Case Worker");
        app.Shown<Button>(sig).Single(b => b.Text == "Clear").SendClicked();
        // Clear empties both the stored signature text and the drawn lines, and the saved
        // CWSignature stays empty.
        Assert.Equal("", sig.ManagedField);
        Assert.Empty(app.Shown<DrawingView>(sig).Single().Lines);
        var f = await SaveAsync(app);
        var rd = f.ReleaseDetailsSection;
        Assert.Equal((null, null, null, ""), (f.PersonalInfoSection.InjunctionDetail, rd.HDCEndDate, rd.SupervisionEndDate, f.CompletionDetails.CWSignature));
    }

    [Fact]
    public async Task NewForm_GetsItsIdOnTheFirstSave_AndLaterSavesUpdateThatForm()
    {
        var app = await AppHost.StartWithLookupsAsync();
        await New(app, "//assessmentslanding");
        var (vm, page) = (Vm(app), app.Page);
        app.Tap("Select Service User");   // saves the new form first, then opens the lookup with its id
        ChooseServiceUser(app, "CK5678");
        // Waits to return to the same page instance and view model, now with the chosen service
        // user.
        app.Until(() => app.Page == page && vm.CurrentForm?.ServiceUserSection.ServiceUser?.IdInitial == "CK5678", "the form again, with the service user");
        var draft = (await app.FormsAsync("assessment")).Single();   // saved on the way to the lookup: not complete
        Assert.Equal(("Incomplete", (DateTime?)null), (draft.CompletionStatus, draft.CompletionDate));
        app.Tap("Service User Details"); Write(app, "NI Number", "QQ000002C");
        var f = await SaveAsync(app);
        Assert.Equal(("CK5678", "QQ000002C", 2), (f.ServiceUserSection.ServiceUser.IdInitial, f.ServiceUserSection.NINO, f.ServiceUserSection.Sex?.Id));
        // Single proves that the later save updated the draft instead of adding a second form, and
        // the matching Id confirms it is the view model's form.
        var saved = (await app.FormsAsync("assessment")).Single();
        Assert.Equal((vm.FormId, true, "Complete"), (saved.Id, saved.UpdatedDate > DateTime.Now.AddMinutes(-1), saved.CompletionStatus));   // the time of the save, not the day
    }

    // ---- helpers (RotlTests uses them too) ----
    internal const string Send = "paper_plane_icon.png", Trash = "trash_icon.png", Pen = "pen_to_square.png";

    /// <summary>
    /// Only the id and initials are set; the list and the form read the initials.
    /// </summary>
    internal static ServiceUser Su(int id, string idInitial) => new() { Id = id, IdInitial = idInitial };
    internal static AssessmentFormDTO Assessment(ServiceUser su, string nino = null) =>
        new() { ServiceUserSection = { ServiceUser = su, NINO = nino } };

    /// <summary>
    /// Takes the same lock as RenmeNexStore.Add, so the forms list is not read while a submission
    /// is being added.
    /// </summary>
    internal static List<StoredForm> ServerForms(string marker) { lock (AppHost.Server) return AppHost.Server.Forms.Where(f => f.FormJson.Contains(marker)).ToList(); }

    internal static async Task New(AppHost app, string landing)
    {
        await app.GoToAsync(landing);
        // Single fails unless the landing page shows exactly one ImageButton, the one that starts
        // a new form.
        app.Shown<ImageButton>().Single().SendClicked();
    }

    /// <summary>
    /// Pairs each list cell with the FormListing it is bound to.
    /// </summary>
    static IEnumerable<(Cell Cell, FormListing Item)> Cells(AppHost app) => app.Shown<ListView>().Single().TemplatedItems.Select(c => (c, (FormListing)c.BindingContext));
    internal static List<string> Rows(AppHost app) => Cells(app).Select(c => c.Item.IdInitial).ToList();

    internal static Cell Row(AppHost app, int id)
    {
        app.Until(() => Cells(app).Any(c => c.Item.Id == id), $"form {id} in the list");
        return Cells(app).Single(c => c.Item.Id == id).Cell;
    }

    /// <summary>
    /// Selecting the row's item is how a form is opened from the list.
    /// </summary>
    internal static void Open(AppHost app, int id) => app.Shown<ListView>().Single().SelectedItem = Row(app, id).BindingContext;

    /// <summary>
    /// Icons are matched by their image file name, such as Send, Trash or Pen.
    /// </summary>
    internal static void TapIcon(AppHost app, int id, string icon) =>
        Row(app, id).GetVisualTreeDescendants().OfType<Button>().Single(b => b.ImageSource?.ToString() == icon).SendClicked();

    internal static async Task DeleteAfterConfirming(AppHost app, int id, string type)
    {
        var count = (await app.FormsAsync(type)).Count;
        // First declines the question and checks that the count is unchanged, then accepts it.
        // "Delete Form" stays true in Answers for the rest of this host's test.
        app.Answers["Delete Form"] = false;
        TapIcon(app, id, Trash);
        app.Until(() => app.Alerted("Delete Form"), "the delete question");
        Assert.Equal(count, (await app.FormsAsync(type)).Count);
        app.Answers["Delete Form"] = true;
        TapIcon(app, id, Trash);
        // Until takes a synchronous condition, so the async database read is waited on through
        // Task.Run.
        app.Until(() => Task.Run(() => app.FormsAsync(type)).Result.Count == count - 1, "the deletion");
        app.Until(() => Cells(app).All(c => c.Item.Id != id), "the list without it");
    }

    internal static void ChooseServiceUser(AppHost app, string idInitial)
    {
        app.Until(() => app.Page.BindingContext is ServiceUserViewModel { ServiceUser: not null }, "the service-user lookup");
        // The first two characters serve as the search, for example "CK" for "CK5678".
        ReferralTests.ChooseServiceUser(app, idInitial[..2], idInitial);
        app.Tap("Select Service User");
    }

    /// <summary>
    /// InputView covers both Entry and Editor, so this writes to either kind of text field.
    /// </summary>
    internal static void Write(AppHost app, string title, string text) => app.Shown<InputView>(app.Field(title)).Single().Text = text;
    internal static bool Shows(AppHost app, string title) => app.Shown<ControlContainer>().Any(c => c.Title == title);
    static void SetDate(AppHost app, string title, DateTime date) => app.Shown<DatePicker>(app.Field(title)).Single().Date = date;

    static AssessmentFormViewModel Vm(AppHost app)
    {
        // Waits until the form's view model has its CurrentForm, which is loaded after the page
        // appears.
        app.Until(() => app.Page is AssessmentForm { ViewModel.CurrentForm: not null }, "the assessment form");
        return ((AssessmentForm)app.Page).ViewModel;
    }

    static async Task<AssessmentFormDTO> SaveAsync(AppHost app)
    {
        app.Tap("Save Assessment");
        app.Until(() => app.Page is AssessmentsLandingPage, "the assessments list");
        // Single assumes this host holds exactly one assessment form when the save returns to the
        // list.
        return JsonSerializer.Deserialize<AssessmentFormDTO>((await app.FormsAsync("assessment")).Single().FormJson);
    }

    static void AddRow(AppHost app, string add, string typeTitle, string type, string done)
    {
        // Details gets the type followed by a question mark, for example "Debt?", unless an edit
        // replaces it later.
        app.Tap(add); app.Pick(typeTitle, type); Write(app, "Details", type + "?"); app.Tap(done);
    }

    static SignatureEditor Sign(AppHost app, string who)
    {
        var sig = app.Shown<SignatureEditor>().Single(s => s.Title == who);
        // One stroke from (10, 10) to (300, 200) gives the pad something to capture. Sign then
        // fills ManagedField, and the test waits for that.
        app.Shown<DrawingView>(sig).Single().Lines.Add(new DrawingLine { Points = { new(10, 10), new(300, 200) } });
        app.Shown<Button>(sig).Single(b => b.Text == "Sign").SendClicked();
        app.Until(() => !string.IsNullOrEmpty(sig.ManagedField), "the signature");
        return sig;
    }
}
