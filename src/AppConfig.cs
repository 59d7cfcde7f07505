/*
 * Holds the app's sign-in settings and picks the API and download URLs for one environment chosen
 * at startup. ActiveEnvironment is read once, when the class is first used. ApiBaseUrl and
 * UpdatesPageUrl switch on it. Authority and Scopes are built from the tenant and client ids.
 */
namespace mivalix.RenmeNex.App;

internal static class AppConfig
{
    // Azure AD
    public const string ClientId = "YOUR_CLIENT_ID";
    public const string TenantId = "YOUR_TENANT_ID";

    public const string LocalApiUrl = "https://localhost:7011";

    public static string Authority => $"https://login.microsoftonline.com/{TenantId}/";

    /// <summary>
    /// The parse ignores case. IsDefined rejects numeric text such as "9", which parses but names
    /// no member. A variable that is unset or not recognised falls back to Test.
    /// </summary>
    public static readonly AppEnvironment ActiveEnvironment =
        Enum.TryParse(Environment.GetEnvironmentVariable("RENMENEX_ENVIRONMENT"), true, out AppEnvironment e) && Enum.IsDefined(e) ? e : AppEnvironment.Test;

    public static string[] Scopes => [$"api://{ClientId}/Android"];

    public static string ApiBaseUrl => ActiveEnvironment switch
    {
        AppEnvironment.Local => LocalApiUrl,
        AppEnvironment.Dev  => "https://devapi.example",
        AppEnvironment.Test => "https://testapi.example",
        AppEnvironment.Live => "https://api.example",
        _ => throw new InvalidOperationException($"Unknown environment: {ActiveEnvironment}")
    };

    /// <summary>
    /// Local reuses the local API address, so it has no separate downloads location.
    /// </summary>
    public static string UpdatesPageUrl => ActiveEnvironment switch
    {
        AppEnvironment.Local => LocalApiUrl,
        AppEnvironment.Dev  => "https://downloads.example/RenmeNex/Dev",
        AppEnvironment.Test => "https://downloads.example/RenmeNex/Test",
        AppEnvironment.Live => "https://downloads.example/RenmeNex/Live",
        _ => throw new InvalidOperationException($"Unknown environment: {ActiveEnvironment}")
    };
}
