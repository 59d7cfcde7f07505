/*
 * Builds the MAUI app by registering the App root, the community toolkit, fonts, and the
 * dependency-injection container of services, pages and view models. Singletons give one shared
 * instance for the app's lifetime. Transient form view models are created anew on each resolution.
 * ApiService is built by a factory that joins an HttpClient aimed at the environment's API with
 * AuthService and LocalDatabaseService taken from the same container, so it shares those
 * singletons with the view models.
 */
using System.IO;
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using mivalix.RenmeNex.App.Services;
using mivalix.RenmeNex.App.ViewModels;
using mivalix.RenmeNex.App.Views;
using mivalix.RenmeNex.App.Views.Lookups.ReferrerLookup;

namespace mivalix.RenmeNex.App;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The database path is computed before registration so the LocalDatabaseService factory
        // below can capture it. The file lives in the app's private data directory.
        var dbPath = Path.Combine(FileSystem.AppDataDirectory, "localdata.db3");

        var builder = MauiApp.CreateBuilder();

        builder.UseMauiApp<App>().UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
        {
        fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
        fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
      });

        // Services and pages (singleton = one instance for the whole app)
        builder.Services.AddSingleton<RotlFormService>();
        builder.Services.AddSingleton<ReferralFormService>();
        builder.Services.AddSingleton<AssessmentFormService>();
        builder.Services.AddSingleton<ReferrerService>();
        builder.Services.AddSingleton<Views.SyncDataPage>();
        builder.Services.AddSingleton<Views.SystemPage>();
        builder.Services.AddSingleton<Views.Lookups.ServiceUserLookup.ServiceUser>();
        // ViewModels
        builder.Services.AddSingleton<SyncDataPageViewModel>();
        builder.Services.AddSingleton<SystemPageViewModel>();
        // Transient means each resolution gives a new instance, so data entered in one form does
        // not carry into the next.
        builder.Services.AddTransient<ReferralFormViewModel>();
        builder.Services.AddTransient<AssessmentFormViewModel>();
        builder.Services.AddTransient<AssessmentsViewModel>();
        builder.Services.AddTransient<ROTLFormViewModel>();
        builder.Services.AddSingleton<ReferralsViewModel>();
        builder.Services.AddSingleton<ROTLsViewModel>();
        builder.Services.AddSingleton<Views.Lookups.ServiceUserLookup.ServiceUserViewModel>();
        builder.Services.AddSingleton<ReferrerLookupViewModel>();
        // The factory delays opening the database until LocalDatabaseService is first requested.
        builder.Services.AddSingleton(s => new LocalDatabaseService(dbPath));
        // Unlike the factory registrations, this AuthService is constructed immediately while the
        // container is being configured.
        builder.Services.AddSingleton(new AuthService(AppConfig.ClientId, AppConfig.Authority, AppConfig.Scopes));
        builder.Services.AddSingleton<ApiService>(sp =>
        {
            // BaseAddress is fixed once, because ActiveEnvironment never changes after startup.
            // Relative request paths resolve against it.
            var http = new HttpClient { BaseAddress = new Uri(AppConfig.ApiBaseUrl) };
            var auth = sp.GetRequiredService<AuthService>();
            var db = sp.GetRequiredService<LocalDatabaseService>();
            return new ApiService(http, auth, db);
        });

        return builder.Build();
    }
}
