/*
 * Contract for one environment's settings: API endpoint, sign-in tenant and policies, the
 * authority and redirect addresses built from them, device hub host, RSA public key, notification
 * hub name and connection, and version.
 */
using SafeChat.Services;

namespace Core.Config
{
    public interface IConfigurations
    {
        string SELNERIOEnvironment { get; }
        string SELNERIOApiEndpoint { get; }

        string B2CTenant { get; }
        string B2CClientId { get; }
        string B2CPolicySignUpSignIn { get; }
        string B2CPolicyResetPassword { get; }

        string[] B2CScopes { get; }
        string B2CAuthorityBase { get; }
        string B2CAuthority { get; }
        string B2CAuthorityPasswordReset { get; }
        string B2CRedirectUri { get; }

        string IoTHubHostName { get; }
        string KeyVaultRSAPubKey { get; }
        string AzureNHName { get; }
        string AzureNHConnectionString { get; }
        string Version { get; }
    }
}
