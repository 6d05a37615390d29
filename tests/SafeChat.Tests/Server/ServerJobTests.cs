// The app's own services, managers and repositories (as App registers them on the device stand-in) against the
// server stand-in: cases and a case's document and milestone stored locally, the sync time, and SELNERIOHttpClient's error paths.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SOLROTIA.Core.IoC;
using SafeChat.Core.Exceptions;
using SafeChat.DataAccess.Managers;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.Services;
using SafeChat.Services;
using SafeChat.Services.Network.Core;
using SafeChat.Services.Network.Service;
using Xunit;

namespace SafeChat.Tests.Server
{
    /// <summary>One booted app, signed in as the default client of P_SOLROTIACyneNor.</summary>
    public class SignedInApp : IAsyncLifetime
    {
        /// <summary>
        /// xUnit calls this once before the first test of a class using the fixture; it boots the
        /// app on a new data directory and waits for the login screen, by which point App has
        /// registered its services.
        /// </summary>
        public async Task InitializeAsync()
        {
            TestServer.Ensure();
            var data = Path.Combine(Path.GetTempPath(), "safechat-server-" + Guid.NewGuid().ToString("N"));
            var device = Android.StandIn.Device.Boot(typeof(SafeChat.Droid.App).Assembly, data);
            Assert.True(device.WaitFor("LoginBtn", 30), device.Screen());
            // A token is acquired directly through TokenService, skipping the login UI.
            Assert.True(await DependencyManager.Resolve<TokenService>().AquireTokenAsync());
            // The tenant is set by hand rather than from a typed identifier, with Production as
            // the environment.
            UserSettingsService.Current.Save(new UserSettings { TenantId = "P_SOLROTIACyneNor", Environment = "Production" });
        }

        /// <summary>Signs out as SettingsActivity does, so the next boot in this process starts signed out.</summary>
        public Task DisposeAsync()
        {
            // Runs after the class's last test.
            SignOut();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disconnects the hub before deleting stored device, key, settings and auth data.
        /// </summary>
        public static void SignOut()
        {
            SafeChat.Droid.IOTHubClient.Current.Disconnect();
            DeviceInfoService.Current.Delete();
            CryptoService.Current.Delete();
            UserSettingsService.Current.Delete();
            AuthService.Current.Delete();
        }

        /// <summary>
        /// Idempotent: a stored SCID means the device is registered, so tests may call this in any
        /// order and registration happens at most once.
        /// </summary>
        public static async Task EnsureRegisteredAsync()
        {
            if (DeviceInfoService.Current.DeviceInfo?.SCID != null) return;
            // Keys are generated and saved before registering, and the registration call receives
            // CryptoService.
            CryptoService.Current.GenerateSessionKey();
            CryptoService.Current.SaveKeys();
            Assert.True(await DeviceApiService.Current.RegisterDevice(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current, "Failed to register device."));
        }

        static HttpClient Handler(string handler)
        {
            // Base64url of a JSON claims object carrying only oid: padding removed, '+' and '/'
            // turned into '-' and '_'. For handler "h" the claims are {"oid":"h"}.
            var claims = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"oid\":\"" + handler + "\"}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // The base address ends in '/', so the relative caseId + "/messages" is appended under
            // cases/ instead of replacing the last segment.
            var http = new HttpClient { BaseAddress = new Uri(TestServer.Url + "P_SOLROTIACyneNor/handler/cases/") };
            // Only the middle segment carries data; the first and last are the literal "x".
            http.DefaultRequestHeaders.Add("Authorization", "Bearer x." + claims + ".x");
            return http;
        }

        /// <summary>The case's messages as its handler sees them on the firm's side.</summary>
        public static async Task<JArray> HandlerViewAsync(string handler, string caseId)
        {
            // Returns the Payload of the JSON reply; a reply with no array there fails the cast.
            using (var http = Handler(handler))
                return (JArray)JObject.Parse(await http.GetStringAsync(caseId + "/messages"))["Payload"];
        }

        /// <summary>The handler posts a message to the case (the firm's side); returns the stored message.</summary>
        public static async Task<JObject> HandlerPostAsync(string handler, string caseId, string text)
        {
            using (var http = Handler(handler))
            {
                // The message goes as a multipart form field named "text".
                var reply = await http.PostAsync(caseId + "/messages", new MultipartFormDataContent { { new StringContent(text), "text" } });
                // EnsureSuccessStatusCode throws on a non-2xx reply before anything is parsed.
                return (JObject)JObject.Parse(await reply.EnsureSuccessStatusCode().Content.ReadAsStringAsync())["Payload"];
            }
        }
    }

    /// <summary>
    /// One SignedInApp instance is shared by every test in this class, and the "Device" collection
    /// keeps them apart from the other device tests.
    /// </summary>
    [Collection("Device")]
    public class ServerJobTests : IClassFixture<SignedInApp>
    {
        static IUserSettingsService Settings => UserSettingsService.Current;

        [Fact]
        public async Task CasesAndADocumentAndMilestoneAreStoredLocally()
        {
            await SignedInApp.EnsureRegisteredAsync();
            var matters = await MatterManager.Current.SyncRecentMattersAsync(100, "x");
            // Ids are sorted before comparing, so the sync's order does not matter.
            Assert.Equal(new[] { "M-1001", "M-1002", "M-1003" }, matters.Select(m => m.Id).OrderBy(id => id));
            // M-1003 has no handler, and that null survives the sync.
            Assert.Null(matters.Single(m => m.Id == "M-1003").CaseHandlerId);

            await ChatMessageManager.Current.LoadMessagesFromMatterIdAPIAsync("M-1002", "", 1, 50, 0, "x");
            var repository = DependencyManager.Resolve<IChatMessageRepository>();
            // Messages are looked up by source id: "M-1002-2" is the case's document and
            // "M-1002-4" its milestone.
            var letter = await repository.GetMessageFromSourceIdAsync("M-1002-2");
            Assert.Equal("engagement-letter.pdf", letter.DocumentFileName);
            // The stored document key decodes from Base64 to 32 bytes, a 256-bit AES key.
            Assert.Equal(32, Convert.FromBase64String(letter.DocumentAESKey).Length);
            Assert.True((await repository.GetMessageFromSourceIdAsync("M-1002-4")).IsMilestone);
        }

        [Fact]
        public async Task HttpClientReportsNon2xxStatus()
        {
            // An unknown route gives an ApiException with status 404 whose Summary is the message
            // passed to GetAsync.
            var error = await Assert.ThrowsAsync<ApiException>(() => DependencyManager.Resolve<SELNERIOHttpClient>().GetAsync<bool>("No/Such/Route", "Failed."));
            Assert.Equal(404, error.StatusCode);
            Assert.Equal("Failed.", error.Summary);
        }

        [Fact]
        public async Task HttpClientReportsNonSuccessReplyWithLogId()
        {
            // The tenant is switched to an unknown firm and restored in finally, since every test
            // in the class shares these settings.
            var saved = Settings.UserSettings;
            Settings.Save(new UserSettings { TenantId = "P_NoSuchFirm", Environment = "Production" });
            try
            {
                var error = await Assert.ThrowsAsync<ApiException>(() => CompanyApiService.Current.GetCompanyDetailsAsync(AuthService.Current, Settings, "Failed to load company."));
                Assert.Equal("Unknown company identifier 'P_NoSuchFirm'.", error.Details);
                // The server's error also carries a non-empty LogId.
                Assert.False(string.IsNullOrEmpty(error.LogId));
            }
            finally { Settings.Save(saved); }
        }

        [Fact]
        public async Task HttpClientRefusesWhenOffline()
        {
            // With the network off the call fails with StatusCode -8000; wifi is restored in
            // finally so later tests are online.
            Android.StandIn.Device.Current.Network("none");
            try
            {
                var error = await Assert.ThrowsAsync<ApiException>(() => CompanyApiService.Current.GetCompanyDetailsAsync(AuthService.Current, Settings, "x"));
                Assert.Equal(-8000, error.StatusCode);
            }
            finally { Android.StandIn.Device.Current.Network("wifi"); }
        }

        [Fact]
        public async Task HttpClientRenewsAnExpiredTokenSilently()
        {
            var old = AuthService.Current.AuthInfo;
            // A token whose claims carry exp 1, long past; its outer segments are "x" as in
            // Handler.
            var expiredJwt = "x." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"oid\":\"client-1\",\"exp\":1}")).TrimEnd('=') + ".x";
            // ExpiresOn is one minute ago in ticks, so both the stored expiry and the token say
            // expired.
            AuthService.Current.Save(new AuthInfo { UserObjId = old.UserObjId, AccessToken = expiredJwt, ExpiresOn = DateTime.Now.AddMinutes(-1).Ticks });

            var details = await CompanyApiService.Current.GetCompanyDetailsAsync(AuthService.Current, Settings, "x");

            Assert.Equal("SOLROTIA Cyne Nor Solicitors", details.Name);
            // The call still succeeds and leaves a new token stored with a future expiry.
            Assert.True(AuthService.Current.AuthInfo.ExpiresOn > DateTime.Now.Ticks);
            Assert.NotEqual(expiredJwt, AuthService.Current.AuthInfo.AccessToken);

            // With no account left for silent renewal, the interactive sign-in renews the token.
            var tokens = DependencyManager.Resolve<TokenService>();
            // Every account known to PCA is removed, leaving silent renewal nothing to use.
            foreach (var account in await tokens.PCA.GetAccountsAsync()) await tokens.PCA.RemoveAsync(account);
            AuthService.Current.Save(new AuthInfo { UserObjId = old.UserObjId, AccessToken = expiredJwt, ExpiresOn = DateTime.Now.AddMinutes(-1).Ticks });
            details = await CompanyApiService.Current.GetCompanyDetailsAsync(AuthService.Current, Settings, "x");
            Assert.Equal("SOLROTIA Cyne Nor Solicitors", details.Name);
            Assert.NotEqual(expiredJwt, AuthService.Current.AuthInfo.AccessToken);
        }

        /// <summary>Passes DeviceInfoService through, noting when a fetch first reads the device's identity.</summary>
        class DeviceInfoWatch : IDeviceInfoService
        {
            /// <summary>
            /// Set on the first read only, since ??= leaves it once it has a value.
            /// </summary>
            public DateTime? FirstRead;
            /// <summary>
            /// Completed by the first UpdateLastSyncTime; TrySetResult ignores later calls.
            /// </summary>
            public readonly TaskCompletionSource<DateTime> Stored = new TaskCompletionSource<DateTime>();
            public DeviceInfo DeviceInfo { get { FirstRead ??= DateTime.Now; return DeviceInfoService.Current.DeviceInfo; } }
            public bool Save(DeviceInfo deviceInfo) => DeviceInfoService.Current.Save(deviceInfo);
            public DateTime? LastSyncTime => DeviceInfoService.Current.LastSyncTime;
            public void UpdateLastSyncTime(DateTime dateTime) { DeviceInfoService.Current.UpdateLastSyncTime(dateTime); Stored.TrySetResult(dateTime); }
        }

        [Fact]
        public async Task SyncTimeIsTakenBeforeThePagesAreFetched()
        {
            await SignedInApp.EnsureRegisteredAsync();
            // A last sync time one minute back gives the sync a start point.
            DeviceInfoService.Current.UpdateLastSyncTime(DateTime.Now.AddMinutes(-1));
            var watch = new DeviceInfoWatch();
            // Swaps the watcher in as DataSyncManager's device info service; the finally puts the
            // real one back because the manager is shared.
            DataSyncManager.Current.Initialize(AuthService.Current, CryptoService.Current, Settings, watch);
            try
            {
                // Not awaited; the test waits on Stored instead, which times out after 30 seconds.
                DataSyncManager.Current.SyncRecentMessages();
                var stored = await watch.Stored.Task.WaitAsync(TimeSpan.FromSeconds(30));
                // The stored sync time must come before the first identity read, showing it was
                // taken before the pages were fetched.
                Assert.True(stored < watch.FirstRead, "stored " + stored.ToString("o") + ", first fetch " + watch.FirstRead?.ToString("o"));
            }
            finally { DataSyncManager.Current.Initialize(AuthService.Current, CryptoService.Current, Settings, DeviceInfoService.Current); }
        }
    }
}
