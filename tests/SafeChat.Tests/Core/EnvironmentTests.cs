using System;
using System.IO;
using System.Threading.Tasks;
using Core.Config;
using SafeChat.Core.Configurations;
using SafeChat.Services.Network.Core;
using Xunit;

namespace SafeChat.Tests.Core
{
    /// <summary>
    /// Process variables are shared by every test in the process. With DisableParallelization, this
    /// collection never runs alongside another collection.
    /// </summary>
    [CollectionDefinition("Process environment", DisableParallelization = true)]
    public class ProcessEnvironmentCollection { }

    /// <summary>Sets process variables for one test and puts the old values back.</summary>
    sealed class EnvScope : IDisposable
    {
        readonly (string name, string value)[] saved;
        public EnvScope(params (string name, string value)[] vars)
        {
            // Old values are read before any is set. An absent variable is saved as null, and
            // restoring null removes it again.
            saved = Array.ConvertAll(vars, v => (v.name, Environment.GetEnvironmentVariable(v.name)));
            foreach (var (name, value) in vars) Environment.SetEnvironmentVariable(name, value);
        }
        public void Dispose()
        {
            foreach (var (name, value) in saved) Environment.SetEnvironmentVariable(name, value);
        }
    }

    [Collection("Process environment")]
    public class ConfigurationManagerTests
    {
        static IConfigurations Current(string environment) =>
            new ConfigurationManager(new SettingsDouble { UserSettings = { Environment = environment } }).GetCurrent();

        [Theory]
        [InlineData("Sales", typeof(SalesConfigurations))]
        [InlineData("Office", typeof(OfficeConfigurations))]
        [InlineData("UAT", typeof(ProductionConfigurations))]
        public void StoredEnvironmentPicksSettings(string environment, Type expected)
        {
            // The variable is cleared so a value left in the process plays no part. Note that UAT
            // is expected to give the production settings.
            using (new EnvScope(("SAFECHAT_ENVIRONMENT", null)))
                Assert.IsType(expected, Current(environment));
        }
    }

    [Collection("Process environment")]
    public class TokenServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder. Dispose deletes
        /// that folder.
        /// </summary>
        readonly string home = Directory.CreateTempSubdirectory("safechat-home").FullName;
        readonly EnvScope env;
        readonly AuthDouble auth = new AuthDouble();

        public TokenServiceTests()
        {
            // Each test starts with HOME at an empty folder and the forgot-password switch
            // cleared.
            env = new EnvScope(("HOME", home), ("SAFECHAT_ENVIRONMENT", null), ("SAFECHAT_B2C_USER", "client-2"), ("SAFECHAT_B2C_FORGOT_PASSWORD", null));
        }

        public void Dispose()
        {
            env.Dispose();
            Directory.Delete(home, true);
        }

        TokenService NewTokenService() =>
            new TokenService(new ConfigurationManager(new SettingsDouble()), new SettingsDouble(), auth);

        [Fact]
        public async Task SignInSavesOidAndLocalExpiry()
        {
            Assert.True(await NewTokenService().AquireTokenAsync());

            Assert.Equal("client-2", auth.AuthInfo.UserObjId);
            var expires = new DateTime(auth.AuthInfo.ExpiresOn);
            // ExpiresOn holds local-time ticks, so it is compared with DateTime.Now. The 55 to 65
            // minute window accepts a lifetime of about one hour.
            Assert.InRange(expires, DateTime.Now.AddMinutes(55), DateTime.Now.AddMinutes(65));
        }

        [Fact]
        public async Task RestartedAppRenewsSilentlyByPolicy()
        {
            Assert.True(await NewTokenService().AquireTokenAsync());
            var first = auth.AuthInfo;

            // A second TokenService stands for the app after a restart. It must save a fresh
            // AuthInfo, not keep the first.
            Assert.True(await NewTokenService().AquireTokenSilentAsync());
            Assert.NotSame(first, auth.AuthInfo);
            Assert.Equal("client-2", auth.AuthInfo.UserObjId);
        }

        [Fact]
        public async Task SilentRenewalWithoutAccountFails()
        {
            // No sign-in came first in this test, so there is no account to renew silently.
            using (new EnvScope(("SAFECHAT_B2C_FORGOT_PASSWORD", "1")))
                Assert.False(await NewTokenService().AquireTokenSilentAsync());
            Assert.Null(auth.AuthInfo);
        }

        [Fact]
        public async Task ForgotPasswordRunsResetAndStaysSignedOut()
        {
            var tokens = NewTokenService();
            using (new EnvScope(("SAFECHAT_B2C_FORGOT_PASSWORD", "1")))
                Assert.False(await tokens.AquireTokenAsync());
            Assert.Null(auth.AuthInfo);
            // the refused sign-in keeps no account; the reset flow's sign-in does
            Assert.Single(await tokens.PCA.GetAccountsAsync());
        }
    }
}
