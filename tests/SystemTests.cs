/*
 * Exercises the lookup update from the System and Update Data pages, the server version check,
 * failure reporting, the updates-page link and the stale-data prompt on landing pages. Tests drive
 * the app through AppHost and steer the server by changing AppHost.ServerConfig and AppHost.Server
 * lookups. Each change is undone in a finally block, because those objects are reached statically
 * and outlive one test. Landing visits are counted by the LandingPageLoadCount preference.
 */
using System.Globalization;
using Microsoft.Identity.Client;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Services;
using mivalix.RenmeNex.App.ViewModels;
using mivalix.RenmeNex.App.Views;
using Xunit;

namespace RenmeNex.App.Tests;

public class SystemTests
{
    /// <summary>
    /// Title of the prompt about old lookup data; also the key in app.Answers that chooses the
    /// reply to it.
    /// </summary>
    const string Stale = "Lookup Data May Be Outdated";

    [Fact]
    public async Task Update_ChecksInThenDownloadsEveryLookupWithProgress()
    {
        var app = await AppHost.StartAsync();
        var progress = new List<double>();
        // Records every UpdateProgress value raised; the list is locked for each add and read
        // since the event may be raised off the test's thread.
        app.Get<SystemPageViewModel>().PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(SystemPageViewModel.UpdateProgress))
                lock (progress) progress.Add(((SystemPageViewModel)s).UpdateProgress);
        };

        await app.UpdateLookupsAsync();

        Assert.Equal(4, (await app.Db.GetAllAsync<ServiceUser>()).Count);
        Assert.Equal(3, (await app.Db.GetAllAsync<ReferrerOrg>()).Count);
        Assert.NotEmpty(await app.Db.GetAllAsync<Qualifications>());
        Assert.NotNull(Preferences.Default.Get<string>("LastUpdateTime", null));
        // Only the last value is checked, so the run may report any number of steps before
        // reaching 1.
        lock (progress) Assert.Equal(1, progress.Last());
        Assert.False(app.Alerted("Update Available"));
    }

    [Fact]
    public async Task UpdateNow_OnTheUpdateDataPage_DownloadsEveryLookupWithoutCheckingIn()
    {
        var app = await AppHost.StartAsync();
        // With a differing server version set, a version check here would raise an alert, which
        // tells this path apart from the System page update.
        await WithServerVersion("9.9.9", async () =>
        {
            await app.GoToAsync("//syncdata");
            app.Tap("Update Now");
            app.Until(() => Label(app, "All lookups updated.") != null, "the download");
        });

        Assert.Equal(4, (await app.Db.GetAllAsync<ServiceUser>()).Count);
        Assert.NotEmpty(await app.Db.GetAllAsync<Qualifications>());
        Assert.False(app.Alerted("Update Available"));   // no check-in, so no version check
        Assert.NotNull(Preferences.Default.Get<string>("LastUpdateTime", null));
    }

    [Fact]
    public async Task Update_WhenTheServerHoldsAnotherVersion_AlertsUpdateAvailableThenStillDownloads()
    {
        var app = await AppHost.StartAsync();
        // The method group runs inside the version swap, so the alert must carry the new version
        // and the download must still complete.
        await WithServerVersion("9.9.9", app.UpdateLookupsAsync);

        Assert.Contains("9.9.9", app.Alerts.Single(a => a.Title == "Update Available").Message);
        Assert.Equal(4, (await app.Db.GetAllAsync<ServiceUser>()).Count);
    }

    [Fact]
    public async Task FailedUpdate_ReportsItsReasonInTheStatus()
    {
        var app = await AppHost.StartAsync();
        try
        {
            PublicClientApplication.CancelNextInteractiveSignIn = true;   // token "CANCELLED": the server answers 401
            await app.GoToAsync("//syncdata");
            app.Tap("Update Now");
            app.Until(() => Label(app, "Update failed: ") != null, "the Update Data page's failure");
            Assert.Contains("401", Label(app, "Update failed: ").Text);
        }
        finally { PublicClientApplication.CancelNextInteractiveSignIn = false; }

        // Removing the Qualifications rows makes that single lookup fail with 404; the rows are
        // held so the finally block can restore them.
        var store = AppHost.Server;
        System.Text.Json.Nodes.JsonArray rows;
        lock (store) { rows = store.Lookups["Qualifications"]; store.Lookups.Remove("Qualifications"); }
        try
        {
            await app.GoToAsync("//system");
            app.Tap("Update");
            app.Until(() => Label(app, "Update failed: ") != null, "the System page's failure");
            Assert.Contains("404", Label(app, "Update failed: ").Text);
            // Waits for the command to be runnable again before checking the aftermath. Progress
            // must be back to 0, and no LastUpdateTime may be recorded by a failed run.
            app.Until(() => app.Button("Update").Command.CanExecute(null), "the update to end");
            Assert.Equal(0, app.Get<SystemPageViewModel>().UpdateProgress);
            Assert.Null(Preferences.Default.Get<string>("LastUpdateTime", null));
        }
        finally { lock (store) store.Lookups["Qualifications"] = rows; }
    }

    [Fact]
    public async Task SystemPage_ShowsTheLastUpdateWhenItAppears()
    {
        var app = await AppHost.StartAsync();
        await app.GoToAsync("//system");
        Assert.NotNull(Label(app, "Never updated"));

        await app.UpdateLookupsAsync();
        // Leaving and returning makes the page appear again, which is when the label is expected
        // to refresh.
        await app.GoToAsync("//referralslanding");
        await app.GoToAsync("//system");

        // RoundtripKind keeps the stored kind, so ToLocalTime gives the expected text for whatever
        // time zone the test machine uses.
        var saved = DateTime.Parse(Preferences.Default.Get<string>("LastUpdateTime", null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        Assert.Equal($"Last updated: {saved.ToLocalTime():dd/MM/yyyy HH:mm}", Label(app, "Last updated: ")?.Text);
    }

    [Fact]
    public async Task OpenUpdatesPage_RefusedWhileFormsRemain_ElseOpensTheUpdatesPage()
    {
        var app = await AppHost.StartAsync();
        await app.GoToAsync("//system");
        // Browser.Opened outlives this test, so counts are taken relative to its current size
        // rather than zero.
        int opened = Opened().Count;

        app.Tap("Open Updates Page");
        app.Until(() => Opened().Count == opened + 1, "the updates page");
        Assert.Equal("https://localhost:7011", Opened().Last());

        // One unsent form is enough for a refusal, and the opened count must stay at opened + 1.
        await app.Get<ReferralFormService>().SaveFormWrapper(new ReferralFormDTO(), "referral");
        app.Tap("Open Updates Page");
        app.Until(() => app.Alerted("Outstanding Forms"), "the refusal");
        Assert.Contains("1 form that has not been sent", app.Alerts.Single(a => a.Title == "Outstanding Forms").Message);
        Assert.Equal(opened + 1, Opened().Count);
    }

    [Fact]
    public async Task StalePrompt_EveryThirdLandingVisitOnly_AcceptingGoesToSystem()
    {
        // With no update ever made, only visits 3 and 6 prompt. Visit 3 gets no stored answer and
        // so stays on the ROTLs page, while visit 6 is accepted and moves to SystemPage.
        var app = await AppHost.StartAsync();                   // visit 1; never updated
        await Visit(app, "//assessmentslanding", 2);
        Assert.False(app.Alerted(Stale));
        await Visit(app, "//rotlslanding", 3);                   // declined
        Assert.Equal(1, Prompts(app));
        Assert.IsType<ROTLsLandingPage>(app.Page);
        await Visit(app, "//referralslanding", 4);
        await Visit(app, "//assessmentslanding", 5);
        Assert.Equal(1, Prompts(app));

        app.Answers[Stale] = true;
        await Visit(app, "//rotlslanding", 6);
        app.Until(() => app.Page is SystemPage, "the System tab");
        Assert.Equal(2, Prompts(app));
    }

    [Fact]
    public async Task StalePrompt_OnlyWhenTheLookupsAreOver24HoursOld()
    {
        var app = await AppHost.StartAsync();
        // One minute short of 24 hours counts as fresh, so visit 3 gives no prompt; one minute
        // past makes visit 6 prompt once.
        Preferences.Default.Set("LastUpdateTime", DateTime.UtcNow.AddHours(-24).AddMinutes(1).ToString("O"));
        await Visit(app, "//assessmentslanding", 2);
        await Visit(app, "//rotlslanding", 3);
        Assert.Equal(0, Prompts(app));

        Preferences.Default.Set("LastUpdateTime", DateTime.UtcNow.AddHours(-24).AddMinutes(-1).ToString("O"));
        await Visit(app, "//referralslanding", 4);
        await Visit(app, "//assessmentslanding", 5);
        await Visit(app, "//rotlslanding", 6);
        Assert.Equal(1, Prompts(app));
    }

    /// <summary>
    /// First shown label whose text starts with the prefix, or null; the == true comparison skips
    /// labels whose Text is null.
    /// </summary>
    static Label Label(AppHost app, string start) => app.Shown<Label>().FirstOrDefault(l => l.Text?.StartsWith(start) == true);

    /// <summary>
    /// Copies under a lock so the test reads a fixed snapshot while the app may still add to the
    /// shared list.
    /// </summary>
    static List<string> Opened() { lock (Browser.Opened) return Browser.Opened.ToList(); }

    static int Prompts(AppHost app) => app.Alerts.Count(a => a.Title == Stale);

    /// <summary>
    /// Waits until the preference reaches the expected visit number, so that visit's landing logic
    /// has run before the next step.
    /// </summary>
    static async Task Visit(AppHost app, string tab, int visit)
    {
        await app.GoToAsync(tab);
        app.Until(() => Preferences.Default.Get("LandingPageLoadCount", 0) == visit, $"landing visit {visit}");
    }

    /// <summary>
    /// Swaps the server's CurrentAppVersion for the duration of act and restores the earlier value
    /// even if act throws.
    /// </summary>
    static async Task WithServerVersion(string version, Func<Task> act)
    {
        var config = AppHost.ServerConfig;
        var current = config["RenmeNex:CurrentAppVersion"];
        config["RenmeNex:CurrentAppVersion"] = version;
        try { await act(); }
        finally { config["RenmeNex:CurrentAppVersion"] = current; }
    }
}
