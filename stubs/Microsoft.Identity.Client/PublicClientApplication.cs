// Stands in for Microsoft.Identity.Client (MSAL) as TokenService uses it for Azure AD B2C: a plain
// sign-in without a web view. Interactive sign-in signs in the user named by SAFECHAT_B2C_USER
// (default "client-1", e-mail "client1@example.com") and returns an unsigned JWT with "oid" and
// "emails"; SAFECHAT_B2C_FORGOT_PASSWORD=1 makes the sign-in policy answer like B2C's "Forgot
// password" link (AADB2C90118). Accounts are kept in memory and in HOME/.safechat-msal-accounts.json,
// with home account ids "<oid>-<policy lower case>.<tenant>", so silent renewal works after a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Identity.Client
{
    public enum Prompt { SelectAccount, ForceLogin, Consent, NoPrompt }

    public static class MsalError
    {
        public const string AuthenticationCanceled = "authentication_canceled";
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
    }

    public class AccountId
    {
        public AccountId(string identifier, string objectId, string tenantId)
        {
            Identifier = identifier; ObjectId = objectId; TenantId = tenantId;
        }
        public string Identifier { get; }
        public string ObjectId { get; }
        public string TenantId { get; }
    }

    public interface IAccount
    {
        string Environment { get; }
        AccountId HomeAccountId { get; }
    }

    public class AuthenticationResult
    {
        public string AccessToken { get; internal set; }
        public string IdToken { get; internal set; }
        public DateTimeOffset ExpiresOn { get; internal set; }
        public IAccount Account { get; internal set; }
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();
        Task RemoveAsync(IAccount account);
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
    }

    public class PublicClientApplicationBuilder
    {
        string clientId, authority, redirectUri;

        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder { clientId = clientId };
        public PublicClientApplicationBuilder WithB2CAuthority(string authorityUri) { authority = authorityUri; return this; }
        /// <summary>Keychains exist on iOS only; the group is not used here.</summary>
        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup) => this;
        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) { this.redirectUri = redirectUri; return this; }
        public IPublicClientApplication Build() => new PublicClientApplication(clientId, authority, redirectUri);
    }

    /// <summary>
    /// Android hands the sign-in activity's result back through this call. The stand-in's sign-in
    /// opens no activity and finishes inside ExecuteAsync, so no request waits for a result.
    /// </summary>
    public static class AuthenticationContinuationHelper
    {
        public static bool SetAuthenticationContinuationEventArgs(int requestCode, object resultCode, object data) => false;
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        readonly PublicClientApplication app;
        string authority;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication app, string authority)
        {
            this.app = app; this.authority = authority;
        }
        /// <summary>There is no browser, embedded or not, in the stand-in.</summary>
        public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView) => this;
        /// <summary>No window is shown, so the parent is not needed.</summary>
        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;
        /// <summary>No page is shown, so there is nothing to prompt.</summary>
        public AcquireTokenInteractiveParameterBuilder WithPrompt(Prompt prompt) => this;
        public AcquireTokenInteractiveParameterBuilder WithB2CAuthority(string authorityUri) { authority = authorityUri; return this; }
        public Task<AuthenticationResult> ExecuteAsync() => Task.Run(() => app.SignIn(authority));
    }

    public class AcquireTokenSilentParameterBuilder
    {
        readonly PublicClientApplication app;
        readonly IAccount account;

        internal AcquireTokenSilentParameterBuilder(PublicClientApplication app, IAccount account)
        {
            this.app = app; this.account = account;
        }
        public Task<AuthenticationResult> ExecuteAsync() => Task.Run(() => app.Renew(account));
    }

    class Account : IAccount
    {
        public string Username { get; set; }
        public string Environment { get; set; }
        public string Oid { get; set; }
        public string Identifier { get; set; }
        public string ObjectId { get; set; }
        public string TenantId { get; set; }
        [JsonIgnore]
        public AccountId HomeAccountId => new AccountId(Identifier, ObjectId, TenantId);
    }

    class PublicClientApplication : IPublicClientApplication
    {
        static readonly object gate = new object();
        static List<Account> accounts;

        readonly string clientId, authority;

        internal PublicClientApplication(string clientId, string authority, string redirectUri)
        {
            this.clientId = clientId; this.authority = authority;
        }

        static string CacheFile => Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), ".safechat-msal-accounts.json");

        /// <summary>Reads the file once per HOME, so a restarted app finds the accounts again.</summary>
        static List<Account> Accounts
        {
            get
            {
                if (accounts == null || loadedFrom != CacheFile)
                {
                    loadedFrom = CacheFile;
                    accounts = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(loadedFrom)) ?? new List<Account>() : new List<Account>();
                }
                return accounts;
            }
        }
        static string loadedFrom;

        static void Store() => File.WriteAllText(CacheFile, JsonConvert.SerializeObject(accounts));

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            lock (gate) return Task.FromResult<IEnumerable<IAccount>>(Accounts.Cast<IAccount>().ToList());
        }

        public Task RemoveAsync(IAccount account)
        {
            lock (gate)
            {
                Accounts.RemoveAll(a => a.Identifier == account?.HomeAccountId.Identifier);
                Store();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The scopes are ignored here, unlike MSAL, which asks for a token for exactly those
        /// scopes; every token this stub issues carries the same claims whatever is requested.
        /// </summary>
        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new AcquireTokenInteractiveParameterBuilder(this, authority);

        /// <summary>
        /// Here too the scopes play no part; only the account decides which token comes back.
        /// </summary>
        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) => new AcquireTokenSilentParameterBuilder(this, account);

        /// <summary>
        /// Authorities look like "https://host/tfp/{tenant}/{policy}": the last two path segments
        /// give tenant and policy.
        /// </summary>
        static (string tenant, string policy) Parse(string authorityUri)
        {
            var parts = new Uri(authorityUri).AbsolutePath.Trim('/').Split('/');
            return (parts[parts.Length - 2], parts[parts.Length - 1]);
        }

        internal AuthenticationResult SignIn(string authorityUri)
        {
            var (tenant, policy) = Parse(authorityUri);
            if (System.Environment.GetEnvironmentVariable("SAFECHAT_B2C_FORGOT_PASSWORD") == "1" && policy == Parse(authority).policy)
                throw new MsalException("access_denied", "AADB2C90118: The user has forgotten their password.");

            var oid = System.Environment.GetEnvironmentVariable("SAFECHAT_B2C_USER");
            if (string.IsNullOrEmpty(oid)) oid = "client-1";
            var account = new Account
            {
                Oid = oid,
                // "client-2" signs in as "client2@example.com", as the server's seed has it.
                Username = oid.Replace("-", "") + "@example.com",
                Environment = new Uri(authorityUri).Host,
                ObjectId = oid + "-" + policy.ToLowerInvariant(),
                TenantId = tenant,
            };
            account.Identifier = account.ObjectId + "." + tenant;
            lock (gate)
            {
                Accounts.RemoveAll(a => a.Identifier == account.Identifier);
                Accounts.Add(account);
                Store();
            }
            return Issue(account, policy);
        }

        internal AuthenticationResult Renew(IAccount account)
        {
            Account known;
            lock (gate) known = Accounts.FirstOrDefault(a => a.Identifier == account?.HomeAccountId.Identifier);
            // An account missing from the cache gives a plain MsalException in this stub, whereas
            // MSAL throws its MsalUiRequiredException subclass with the same no_tokens_found code.
            if (known == null)
                throw new MsalException("no_tokens_found", "The account is not in the cache.");
            // Every silent call mints a new token good for an hour from now, unlike MSAL, which
            // returns the cached access token while it is still valid and renews only after that.
            return Issue(known, known.ObjectId.Substring(known.Oid.Length + 1));
        }

        AuthenticationResult Issue(Account account, string policy)
        {
            var expiresOn = DateTimeOffset.UtcNow.AddHours(1);
            var claims = new JObject
            {
                ["oid"] = account.Oid,
                ["emails"] = new JArray(account.Username),
                ["tfp"] = policy,
                ["aud"] = clientId,
                ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["exp"] = expiresOn.ToUnixTimeSeconds(),
            };
            var jwt = Encode("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Encode(claims.ToString(Formatting.None)) + ".";
            return new AuthenticationResult { AccessToken = jwt, IdToken = jwt, ExpiresOn = expiresOn, Account = account };
        }

        static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
