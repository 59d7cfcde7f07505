using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using mivalix.RenmeNex.App;
using mivalix.RenmeNex.App.Components.Controls;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Platforms.Android;
using mivalix.RenmeNex.App.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenmeNex.App.Tests;

/// <summary>
/// Starts the app as example/ does (Android's part) in a fresh data folder, against the server stand-in,
/// and drives its pages as a user would: tap, type, pick, answer alerts.
/// </summary>
public sealed class AppHost
{
    /// <summary>
    /// Null until the first StartAsync builds it; from then on every host talks to this same
    /// running server.
    /// </summary>
    static WebApplication server;
    /// <summary>
    /// Lets only one caller build the server. A SemaphoreSlim is used because the guarded block
    /// awaits server.StartAsync, and a lock statement cannot contain an await.
    /// </summary>
    static readonly SemaphoreSlim serverLock = new(1, 1);

    /// <summary>Answers to alerts by title; any other alert is accepted.</summary>
    public Dictionary<string, bool> Answers { get; } = new() { ["Lookup Data May Be Outdated"] = false };
    public IServiceProvider Services { get; }
    public string DataDirectory { get; }

    /// <summary>
    /// Runs when the test assembly loads, before any test code, so the variable is already set when
    /// the first app is built.
    /// </summary>
    [ModuleInitializer]
    internal static void UseLocalServer() => Environment.SetEnvironmentVariable("RENMENEX_ENVIRONMENT", "Local");

    AppHost(IServiceProvider services, string dataDirectory)
    {
        Services = services;
        DataDirectory = dataDirectory;
    }

    /// <summary>
    /// Throws a NullReferenceException if read before any StartAsync, because server is still null.
    /// </summary>
    public static RenmeNexStore Server => server.Services.GetRequiredService<RenmeNexStore>();

    public static async Task<AppHost> StartAsync()
    {
        await serverLock.WaitAsync();
        try
        {
            if (server == null)
            {
                server = RenmeNexApi.Build([]);
                // StartAsync starts listening and returns, unlike Run, so the test carries on
                // against the live server.
                await server.StartAsync();
            }
        }
        finally { serverLock.Release(); }

        // A new folder for each start, set in the environment before the app is built, so no data
        // carries over from an earlier test.
        var dir = Directory.CreateTempSubdirectory("renmenex-test-").FullName;
        Environment.SetEnvironmentVariable("RENMENEX_APPDATA_DIR", dir);
        // Alerts is static, so clearing it here keeps Alerted from matching alerts raised in
        // earlier tests.
        lock (Page.Alerts) Page.Alerts.Clear();
        var mauiApp = MauiProgram.CreateMauiApp();
        var host = new AppHost(mauiApp.Services, dir);
        // A title found in Answers gives its value, and any other title gives true. For example,
        // "Lookup Data May Be Outdated" is declined, while an unlisted "Delete Form" is accepted.
        // One-button alerts still return false, because Page.Alert requires an accept text.
        Page.AlertHandler = (title, _, _, _) => !host.Answers.TryGetValue(title, out var answer) || answer;
        _ = new MainActivity();
        // Resolving Application builds the app's singleton through the UseMauiApp registration,
        // and its constructor sets Application.Current, which starts the app.
        mauiApp.Services.GetRequiredService<Application>();
        host.Until(() => Shell.Current?.CurrentPage != null, "the first page");
        return host;
    }

    public Shell Shell => Shell.Current;
    /// <summary>
    /// Reads Shell.CurrentPage on each call, so every helper below follows whatever page navigation
    /// has reached.
    /// </summary>
    public Page Page => Shell.CurrentPage;
    public T Get<T>() => Services.GetRequiredService<T>();
    public LocalDatabaseService Db => Get<LocalDatabaseService>();

    /// <summary>
    /// Checks the condition every 25 ms until the time runs out; the default of 10 s gives about
    /// 400 checks. With seconds at 0 the loop never runs and the test fails at once. On failure it
    /// lists every alert recorded so far, which often explains the wait.
    /// </summary>
    public void Until(Func<bool> condition, string what, int seconds = 10)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(25))
            if (condition()) return;
        Assert.Fail($"Timed out waiting for {what}. Alerts: " + string.Join(" | ", Alerts.Select(a => a.Title + ": " + a.Message)));
    }

    public async Task GoToAsync(string route, IDictionary<string, object> parameters = null)
    {
        await Shell.GoToAsync(route, parameters);
    }

    /// <summary>
    /// Copied under the same lock that Page.Alert uses, so callers iterate a snapshot while alerts
    /// may still be added.
    /// </summary>
    public List<DisplayedAlert> Alerts { get { lock (Page.Alerts) return Page.Alerts.ToList(); } }
    public bool Alerted(string title) => Alerts.Any(a => a.Title == title);

    /// <summary>The elements of the current page that are shown: themselves and all their ancestors visible.</summary>
    public IEnumerable<T> Shown<T>(Element root = null) =>
        (root ?? Page).GetVisualTreeDescendants().Where(e => IsShown(e, root ?? Page)).OfType<T>();

    /// <summary>
    /// Walks up from e until it reaches root, failing on any invisible VisualElement along the way.
    /// The root's own visibility is not checked.
    /// </summary>
    static bool IsShown(IVisualTreeElement e, Element root)
    {
        for (; e != null && e != root; e = e.GetVisualParent())
            if (e is VisualElement { IsVisible: false }) return false;
        return true;
    }

    /// <summary>
    /// The first shown button whose text matches exactly, or null if there is none.
    /// </summary>
    public Button Button(string text) => Shown<Button>().FirstOrDefault(b => b.Text == text);
    public void Tap(string text)
    {
        var button = Button(text);
        Assert.True(button != null, $"no button '{text}' shown on {Page.GetType().Name}");
        button.SendClicked();
    }

    /// <summary>
    /// First throws if no shown field has this title. Type, Check and Pick then use Single inside
    /// the field, so they fail on zero inputs or on more than one.
    /// </summary>
    public ControlContainer Field(string title) => Shown<ControlContainer>().First(c => c.Title == title);
    public void Type(string title, string text) => Shown<Entry>(Field(title)).Single().Text = text;
    public void Check(string title, bool value) => Shown<CheckBox>(Field(title)).Single().IsChecked = value;
    public void Pick(string title, string item)
    {
        var picker = Shown<Picker>(Field(title)).Single();
        // Picker items can arrive after the page appears, so it waits for the item before
        // selecting it by index.
        Until(() => picker.Items.Contains(item), $"'{item}' in the picker '{title}'");
        picker.SelectedIndex = picker.Items.IndexOf(item);
    }

    /// <summary>Starts the app and downloads the lookups.</summary>
    public static async Task<AppHost> StartWithLookupsAsync()
    {
        var app = await StartAsync();
        await app.UpdateLookupsAsync();
        return app;
    }

    /// <summary>Downloads the lookups through the System page's Update button.</summary>
    public async Task UpdateLookupsAsync()
    {
        await GoToAsync("//system");
        Tap("Update");
        // The label shows the update's result. The next wait requires the Update command to be
        // executable again before the test goes on.
        Until(() => Shown<Label>().Any(l => l.Text == "All lookups updated."), "the lookup update");
        Until(() => Button("Update")?.Command.CanExecute(null) == true, "the update to finish");
    }

    public async Task<List<Form>> FormsAsync(string type) => await Db.GetFormsByType(type);

    /// <summary>Stores a form as the app leaves it after its saves: the form JSON holds the form's id.</summary>
    public async Task<int> SeedAsync(string type, IHasIdProperty dto, DateTime edited)
    {
        // The first save gives the form its id; the DTO then carries that id into FormJson, and
        // the second save stores it. CreationDate keeps only the day. For example, an edit
        // yesterday at 14:30 gives a CreationDate of yesterday at 00:00 and an UpdatedDate of
        // 14:30.
        var form = new Form { FormType = type, FormJson = "{}", CreationDate = edited.Date, UpdatedDate = edited, CompletionStatus = "Complete" };
        await Db.SaveForm(form);
        dto.Id = form.Id;
        form.FormJson = JsonSerializer.Serialize(dto, dto.GetType());
        await Db.SaveForm(form);
        // Value throws if SaveForm left the id unset.
        return form.Id.Value;
    }

    /// <summary>The server stand-in's settings, e.g. RenmeNex:CurrentAppVersion for the version check.</summary>
    public static Microsoft.Extensions.Configuration.IConfiguration ServerConfig => server.Configuration;
}
