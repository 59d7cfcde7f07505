/*
 * Checks when interactive sign-in happens by capturing console output for the test's lifetime and
 * counting the sign-in lines printed there. A fresh start prints none, the first server use prints
 * one, and later uses print no more. A declined log-out also prints no more, while a confirmed one
 * leads to one more. A cancelled sign-in must stop a referral send.
 */
using System.Text.RegularExpressions;
using Microsoft.Identity.Client;
using Microsoft.Maui.Controls;
using mivalix.RenmeNex.App.Components;
using mivalix.RenmeNex.App.Models;
using mivalix.RenmeNex.App.Services;
using Xunit;

namespace RenmeNex.App.Tests;

/// <summary>Interactive sign-ins are counted from the lines that the MSAL stand-in prints for each.</summary>
public sealed class SignInTests : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put the real console back; the constructor redirects all console output
    /// to log for the life of this instance.
    /// </summary>
    readonly TextWriter stdout = Console.Out;
    readonly StringWriter log = new();

    public SignInTests() => Console.SetOut(log);

    public void Dispose()
    {
        Console.SetOut(stdout);
        // The cancel flag is static, so clearing it here keeps one test's cancelled sign-in from
        // affecting the tests run after it.
        PublicClientApplication.CancelNextInteractiveSignIn = false;
    }

    /// <summary>
    /// Reads the log under a lock on Console.Out, the writer output reaches it through. The count
    /// covers every sign-in line printed since this instance was built.
    /// </summary>
    int SignIns() { lock (Console.Out) return Regex.Matches(log.ToString(), "MSAL stand-in: signed in").Count; }

    [Fact]
    public async Task SignsInInteractivelyOnFirstServerUse_ThenSilently()
    {
        var app = await AppHost.StartAsync();
        Assert.Equal(0, SignIns());

        await app.UpdateLookupsAsync();   // check-in, then every download
        Assert.Equal(1, SignIns());
        await app.UpdateLookupsAsync();
        Assert.Equal(1, SignIns());
    }

    [Fact]
    public async Task LogOut_OnlyAfterConfirming_ThenTheNextServerUseSignsInAgain()
    {
        var app = await AppHost.StartWithLookupsAsync();

        // Answering false declines the confirmation, so the update that follows must reuse the
        // existing sign-in and no Logged Out alert may appear.
        app.Answers["Log Out"] = false;
        app.Tap("Log Out");
        app.Until(() => app.Alerted("Log Out"), "the confirmation");
        await app.UpdateLookupsAsync();
        Assert.False(app.Alerted("Logged Out"));
        Assert.Equal(1, SignIns());

        // Without a stored answer the confirmation goes through, as the Logged Out alert shows, so
        // the next update needs a second interactive sign-in.
        app.Answers.Remove("Log Out");
        app.Tap("Log Out");
        app.Until(() => app.Alerted("Logged Out"), "the logged-out alert");
        await app.UpdateLookupsAsync();
        Assert.Equal(2, SignIns());
    }

    [Fact]
    public async Task CancelledSignIn_StopsASend()
    {
        var app = await AppHost.StartAsync();
        var marker = Guid.NewGuid().ToString();
        var form = new ReferralFormDTO { SeriousCrimeDetails = marker };
        await app.Get<ReferralFormService>().SaveFormWrapper(form, "referral");
        await app.GoToAsync("//system");
        await app.GoToAsync("//referralslanding");
        ListingPageItem item = null;
        app.Until(() => (item = app.Shown<ListingPageItem>().FirstOrDefault(i => i.FormId == form.Id)) != null, "the referral in the list");

        // Set only once the referral is listed, so the cancel hits the sign-in that the send asks
        // for. The form must then stay in the database and the list, and nothing carrying the
        // marker may reach the server.
        PublicClientApplication.CancelNextInteractiveSignIn = true;
        app.Shown<Button>(item).Single(b => b.ImageSource is FileImageSource { File: "paper_plane_icon.png" }).SendClicked();

        app.Until(() => app.Alerted("Error"), "the error alert");
        Assert.NotNull(await app.Db.GetFormWrapper(form.Id.Value));
        Assert.Contains(app.Shown<ListingPageItem>(), i => i.FormId == form.Id);
        lock (AppHost.Server) Assert.DoesNotContain(AppHost.Server.Forms, f => f.FormJson.Contains(marker));
        Assert.Equal(0, SignIns());
    }
}
