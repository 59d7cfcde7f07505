/*
 * Starts the app and checks the first screen: the five shell tabs in order, the referrals landing
 * page shown, one landing load counted in preferences, and the local service-user and form tables
 * present but empty.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Views;
using Xunit;

namespace RenmeNex.App.Tests;

public class StartTests
{
    [Fact]
    public async Task Start_ShowsTheTabsCreatesTheTablesAndLoadsTheReferralsPage()
    {
        var app = await AppHost.StartAsync();

        Assert.Equal(["Referrals", "Assessments", "ROTLs", "Update Data", "System"], app.Shell.Tabs.Select(t => t.Title));
        Assert.IsType<ReferralsLandingPage>(app.Page);
        app.Until(() => Preferences.Default.Get("LandingPageLoadCount", 0) == 1, "the first page's OnNavigatedTo");
        Assert.Empty(await app.Db.GetAllAsync<ServiceUser>());   // null when the table is missing
        Assert.Empty(await app.Db.GetAllFormsAsync());
    }
}
