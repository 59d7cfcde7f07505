/*
 * Obtains access tokens through MSAL for a public client. After an interactive login has succeeded
 * in this instance, it tries a silent request first; otherwise it opens an embedded web-view
 * sign-in. Failures reach callers as the string "CANCELLED" rather than as an exception. The only
 * state it keeps itself is the sessionAuthenticated flag. LogoutAsync clears that flag along with
 * the cached accounts, which sends the next call back to the interactive path.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;

namespace mivalix.RenmeNex.App.Services
{
    public class AuthService
    {
        private readonly IPublicClientApplication _pca;
        private readonly string[] _scopes;

        /// <summary>
        /// This flag is set only after an interactive login succeeds. While it is false, silent
        /// acquisition is skipped entirely.
        /// </summary>
        private bool sessionAuthenticated;
        public AuthService(string clientId, string authority, string[] scopes)
        {
            _scopes = scopes;
 
            // Authority validation is turned on, and the redirect URI is built from the client id
            // in the form msal{clientId}://auth.
            _pca = PublicClientApplicationBuilder
                .Create(clientId)
                .WithAuthority(authority, true)
                .WithRedirectUri("msal" + clientId + "://auth")
                .WithParentActivityOrWindow(() => App.ParentWindow)
                .Build();
        }

        /// <summary>
        /// Acquire a token, may prompt user
        /// return "CANCELLED" if user cancels login
        /// </summary>
        /// <returns></returns>
        public async Task<string> AcquireTokenAsync()
        {
            if(sessionAuthenticated)
            {
                try
                {
                    var accounts = await _pca.GetAccountsAsync();
                    var result = await _pca.AcquireTokenSilent(_scopes, accounts.FirstOrDefault())
                        .ExecuteAsync();
                    return result.AccessToken;
                }
                catch (MsalUiRequiredException)
                {
                    //fall through
                }
                catch
                {
                    // Any error other than MsalUiRequiredException ends here without trying the
                    // interactive prompt. Only the UI-required case falls through to it.
                    return "CANCELLED";
                }
            }

            try
            {
                // For this request, the parent comes from the Android main activity instead of the
                // builder's App.ParentWindow callback.
                var result = await _pca.AcquireTokenInteractive(_scopes)
                    .WithParentActivityOrWindow(GetCurrentActivity())
                    .WithUseEmbeddedWebView(true)
                    .ExecuteAsync();

                sessionAuthenticated = true;
                return result.AccessToken;
            }
            catch
            {
                return "CANCELLED";
            }
        }



        /// <summary>
        /// Remove session authentication. Next call to AcquireTokenAsync will prompt user.
        /// </summary>
        /// <returns></returns>
        public async Task LogoutAsync()
        {
            // Every cached account is removed, so no silent request can succeed until the next
            // interactive login.
            var accounts = await _pca.GetAccountsAsync();
            foreach (var account in accounts)
                await _pca.RemoveAsync(account);
            sessionAuthenticated = false;
        }

        private object GetCurrentActivity()
        {
            return mivalix.RenmeNex.App.Platforms.Android.MainActivity.Instance;
        }
    }
}
