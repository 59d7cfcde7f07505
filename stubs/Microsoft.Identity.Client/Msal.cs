// Stand-in for MSAL (Microsoft.Identity.Client): signs in a local stand-in user and issues unsigned JWT-shaped tokens (no sign-in service or browser here).
using System.Buffers.Text;
using System.Text.Json;

namespace Microsoft.Identity.Client;

public interface IAccount { }

sealed class StandInAccount(string id, string username) : IAccount
{
    public string Id => id;
    public string Username => username;
}

public class AuthenticationResult(string accessToken)
{
    public string AccessToken => accessToken;
}

public class MsalException(string message) : Exception(message);

public class MsalClientException(string message) : MsalException(message);

public class MsalUiRequiredException(string message) : MsalException(message);

public interface IPublicClientApplication
{
    Task<IEnumerable<IAccount>> GetAccountsAsync();
    AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
    AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    Task RemoveAsync(IAccount account);
}

public class PublicClientApplicationBuilder
{
    PublicClientApplicationBuilder() { }
    /// <summary>
    /// This stub ignores the client id, whereas MSAL's builder keeps it for the app registration.
    /// </summary>
    public static PublicClientApplicationBuilder Create(string clientId) => new();
    /// <summary>
    /// This stub ignores the authority, redirect URI and parent provider, whereas MSAL's builder
    /// stores them for sign-in.
    /// </summary>
    public PublicClientApplicationBuilder WithAuthority(string authority, bool validateAuthority) => this;
    public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;
    public PublicClientApplicationBuilder WithParentActivityOrWindow(Func<object> parentProvider) => this;
    public IPublicClientApplication Build() => new PublicClientApplication();
}

public sealed class PublicClientApplication : IPublicClientApplication
{
    const string StandInUsername = "caseworker@renmenex.local";

    // Set only by tests: the next interactive sign-in is cancelled (MsalClientException), then it resets.
    public static bool CancelNextInteractiveSignIn { get; set; }

    readonly List<StandInAccount> signedIn = new();

    internal PublicClientApplication() { }

    public Task<IEnumerable<IAccount>> GetAccountsAsync()
    {
        lock (signedIn) return Task.FromResult<IEnumerable<IAccount>>(signedIn.ToArray());
    }

    public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) =>
        new(() =>
        {
            lock (signedIn)
                if (account is not StandInAccount a || !signedIn.Contains(a))
                    throw new MsalUiRequiredException("No signed-in account: an interactive sign-in is needed.");
            return Issue(scopes, (StandInAccount)account);
        });

    /// <summary>
    /// This stub opens no browser. It reuses or creates one fixed local account and succeeds at
    /// once, where MSAL shows a sign-in prompt.
    /// </summary>
    public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) =>
        new(() =>
        {
            if (CancelNextInteractiveSignIn)
            {
                CancelNextInteractiveSignIn = false;
                throw new MsalClientException("User canceled authentication.");
            }
            StandInAccount a;
            lock (signedIn)
            {
                a = signedIn.FirstOrDefault();
                if (a == null) signedIn.Add(a = new StandInAccount(Guid.NewGuid().ToString(), StandInUsername));
            }
            Console.WriteLine($"MSAL stand-in: signed in {a.Username}");
            return Issue(scopes, a);
        });

    public Task RemoveAsync(IAccount account)
    {
        lock (signedIn) signedIn.RemoveAll(a => a == account);
        return Task.CompletedTask;
    }

    static AuthenticationResult Issue(IEnumerable<string> scopes, StandInAccount account)
    {
        var now = DateTimeOffset.UtcNow;
        var expires = now.AddHours(1);
        static string Part(object o) => Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(o));
        // The token is unsigned here (alg none and an empty signature), unlike the tokens MSAL
        // obtains from the identity platform.
        var header = Part(new Dictionary<string, object> { ["alg"] = "none", ["typ"] = "JWT" });
        var payload = Part(new Dictionary<string, object>
        {
            ["sub"] = account.Id,
            ["aud"] = scopes?.FirstOrDefault(),
            ["iat"] = now.ToUnixTimeSeconds(),
            ["exp"] = expires.ToUnixTimeSeconds(),
            ["preferred_username"] = account.Username,
        });
        return new AuthenticationResult($"{header}.{payload}.");
    }
}

public sealed class AcquireTokenSilentParameterBuilder
{
    readonly Func<AuthenticationResult> run;
    internal AcquireTokenSilentParameterBuilder(Func<AuthenticationResult> run) => this.run = run;
    public Task<AuthenticationResult> ExecuteAsync() => Run.Execute(run);
}

public sealed class AcquireTokenInteractiveParameterBuilder
{
    readonly Func<AuthenticationResult> run;
    internal AcquireTokenInteractiveParameterBuilder(Func<AuthenticationResult> run) => this.run = run;
    public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;
    public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView) => this;
    public Task<AuthenticationResult> ExecuteAsync() => Run.Execute(run);
}

static class Run
{
    internal static Task<AuthenticationResult> Execute(Func<AuthenticationResult> run)
    {
        try { return Task.FromResult(run()); }
        catch (Exception e) { return Task.FromException<AuthenticationResult>(e); }
    }
}
