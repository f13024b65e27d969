/*
 * Obtains an MSAL token for EWS access as the signed-in user. It first tries the token cache
 * silently and falls back to an interactive prompt parented to the given window. The shared client
 * application comes from App.ClientApp. The result is null when no token could be obtained without
 * interaction and interactive is false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Identity.Client;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    public class AzureAuthHelper
    {
        private static readonly string[] scopes = { "EWS.AccessAsUser.All" };

        public AzureAuthHelper(Window window)
        {
            Window = window;
        }

        public Window Window { get; }

        public async Task<AuthenticationResult> Authenticate(bool interactive, bool ignoreCache = false)
        {
            AuthenticationResult authResult = null;

            IEnumerable<IAccount> accounts = await App.ClientApp.GetAccountsAsync();
            IAccount firstAccount = accounts.FirstOrDefault();

            var helper = new WindowInteropHelper(Window);
            // Silent acquisition only tries the first cached account. Setting ignoreCache skips
            // the cache and goes straight to the interactive branch.
            if (firstAccount != null && !ignoreCache)
            {
                try
                {
                    authResult = await App.ClientApp.AcquireTokenSilent(scopes, firstAccount).ExecuteAsync();
                }
                catch (MsalUiRequiredException)
                {
                    // MsalUiRequiredException means the cached token cannot be renewed silently.
                    // When interactive is false, authResult stays null; other exceptions propagate
                    // to the caller.
                    if (interactive)
                        authResult = await App.ClientApp.AcquireTokenInteractive(scopes)
                            .WithAccount(accounts.FirstOrDefault())
                            .WithParentActivityOrWindow(helper.Handle)
                            .WithPrompt(Prompt.SelectAccount)
                            .ExecuteAsync();
                }
            }
            else if (interactive)
            {
                // The account picker is always shown, even when a cached account is passed as a
                // hint.
                authResult = await App.ClientApp.AcquireTokenInteractive(scopes)
                    .WithAccount(accounts.FirstOrDefault())
                    .WithParentActivityOrWindow(helper.Handle)
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync();
            }

            return authResult;
        }
    }
}
