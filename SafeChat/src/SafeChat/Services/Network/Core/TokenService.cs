/*
 * Signs a user in through MSAL against a B2C authority and saves the access token, expiry and user
 * object id through the authentication service. The constructor reads every B2C setting from the
 * current configuration and builds one shared client application that all later calls use. Silent
 * sign-in picks the cached account matching the sign-up/sign-in policy and falls back to
 * interactive sign-in on any failure. A forgot-password error during interactive sign-in routes
 * the user through the reset policy instead. ParentActivityOrWindow must be set before interactive
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using SafeChat.Core.Configurations;
using SafeChat.Core.Contracts.Common;
using SOLROTIA.Core.IoC;

namespace SafeChat.Services.Network.Core
{
    public class TokenService
    {
        /// <summary>
        /// Read only inside the constructor, so changing it affects only instances created
        /// afterwards.
        /// </summary>
        public static string IOSKeyChainGroup = "uk.co.galsalix.SafeChat";

        public IPublicClientApplication PCA;

        private string tenant { get; set; }
        private string clientId { get; set; }
        private string PolicySignUpSignIn { get; set; }
        private string PolicyResetPassword { get; set; }
        private string[] Scopes { get; set; }
        public string AuthorityBase { get; set; }
        public string Authority { get; set; }
        public string AuthorityPasswordReset { get; set; }
        private string B2CRedirectUri { get; set; }
        public object ParentActivityOrWindow { get; set; }
        IAuthenticationService authService { get; set; }
        IUserSettingsService userSettingsService { get; set; }

        public TokenService(IConfigurationManager configurationManager, IUserSettingsService userSettingsService, IAuthenticationService authService)
        {
            var settings = configurationManager.GetCurrent();

            this.userSettingsService = userSettingsService;
            this.authService = authService;
            tenant = settings.B2CTenant;
            clientId = settings.B2CClientId;
            PolicySignUpSignIn = settings.B2CPolicySignUpSignIn;
            PolicyResetPassword = settings.B2CPolicyResetPassword;
            Scopes = settings.B2CScopes;
            AuthorityBase = settings.B2CAuthorityBase;
            Authority = settings.B2CAuthority;
            AuthorityPasswordReset = settings.B2CAuthorityPasswordReset;
            B2CRedirectUri = settings.B2CRedirectUri;

            // Built once with the sign-up/sign-in authority; the reset flow overrides the
            // authority for its single request only.
            PCA = PublicClientApplicationBuilder.Create(clientId)
                                                .WithB2CAuthority(Authority)
                                                .WithIosKeychainSecurityGroup(IOSKeyChainGroup)
                                                .WithRedirectUri(B2CRedirectUri)
                                                .Build();
        }
        /// <summary>
        /// Clears every cached account before prompting, so each interactive sign-in starts with no
        /// cached account; returns true only once UpdateUserInfo has saved the result.
        /// </summary>
        public async Task<bool> AquireTokenAsync()
        {
            foreach (var account in await PCA.GetAccountsAsync())
            {
                await PCA.RemoveAsync(account);
            }

            try
            {
                var result = await PCA.AcquireTokenInteractive(Scopes)
                                        .WithUseEmbeddedWebView(true)
                                        .WithParentActivityOrWindow(ParentActivityOrWindow) // this is required for Android
                                        .ExecuteAsync();

                // Store User object with claims
                UpdateUserInfo(result);
                return true;
            }

            catch (Exception ex)
            {
                // Checking the exception message 
                // should ONLY be done for B2C
                // reset and not any other error.
                if (ex.Message.Contains("AADB2C90118"))
                {
                    // If the user selected the "Forgot Password" link an
                    // exception with "AADB2C90118" in the message field
                    // is expected.  This exception is returned from your
                    // tenant
                    return await OnPasswordReset();
                }

                // Alert if any exception excluding user cancelling sign-in dialog
                if ((ex as MsalException)?.ErrorCode != MsalError.AuthenticationCanceled)
                {
                    // A user cancellation returns false with no alert, while an exception that is
                    // not an MsalException has a null error code and is always alerted.
                    DependencyManager.Resolve<IErrorHandler>().showError(ex, "Failed to sign in.");
                }
                return false;
            }
        }
        public async Task<bool> AquireTokenSilentAsync()
        {
            try
            {
                var accounts = await PCA.GetAccountsAsync();

                // A null account from GetAccountByPolicy is passed on unchanged; any exception
                // here sends control to the interactive fallback below.
                AuthenticationResult authResult = await PCA.AcquireTokenSilent(Scopes, GetAccountByPolicy(accounts, PolicySignUpSignIn)).ExecuteAsync();
                UpdateUserInfo(authResult);
                return true;
            }
            catch (Exception)
            {
                // A failed silent call falls back to interactive sign-in, whose result is returned.
                return await AquireTokenAsync();
            }
        }

        /// <summary>
        /// Runs the reset policy as an interactive flow with no extra prompt and returns false
        /// whether it succeeds or throws. The token it obtains is not saved, so AquireTokenAsync
        /// reports no sign-in after a reset.
        /// </summary>
        public async Task<bool> OnPasswordReset()
        {
            try
            {
                await PCA.AcquireTokenInteractive(Scopes)
                         .WithPrompt(Prompt.NoPrompt)
                         .WithB2CAuthority(AuthorityPasswordReset)
                         .WithParentActivityOrWindow(ParentActivityOrWindow)
                         .ExecuteAsync();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void UpdateUserInfo(AuthenticationResult ar)
        {
            // A missing "oid" claim gives a null UserObjId rather than an exception.
            var objId = ParseIdToken(ar.IdToken)["oid"]?.ToString();
            // Stored as local-time ticks, so the value lines up with DateTime.Now ticks rather
            // than UTC ticks.
            var expiresOn = ar.ExpiresOn.UtcDateTime.ToLocalTime().Ticks;

            authService.Save(new AuthInfo()
            {
                UserObjId = objId,
                ExpiresOn = expiresOn,
                AccessToken = ar.AccessToken
            });
        }

        /// <summary>
        /// A JWT has three dot-separated base64url parts; only the middle payload is decoded and
        /// parsed as JSON.
        /// </summary>
        JObject ParseIdToken(string idToken)
        {
            // Get the piece with actual user info
            idToken = idToken.Split('.')[1];
            idToken = Base64UrlDecode(idToken);
            return JObject.Parse(idToken);
        }

        IAccount GetAccountByPolicy(IEnumerable<IAccount> accounts, string policy)
        {
            foreach (var account in accounts)
            {
                // Takes the text before the first dot and tests whether it ends with the
                // lowercased policy name. For example, with the policy "B2C_1_SignIn", the value
                // "abc-b2c_1_signin" matches. The first match wins.
                string userIdentifier = account.HomeAccountId.ObjectId.Split('.')[0];
                if (userIdentifier.EndsWith(policy.ToLower())) return account;
            }

            return null;
        }
        string Base64UrlDecode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            // Restores the '=' padding that base64url strips, so the length is a multiple of 4.
            // Example: a 22-char segment gets 2 '=' (22 % 4 = 2, so (4-2)%4 = 2); a 24-char segment
            // gets none.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            // The decoded bytes are read as UTF-8 JSON text, and malformed input makes
            // FromBase64String throw a FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }




    }
}
