/*
 * Supplies the endpoint, sign-in, IoT hub, RSA key and notification hub values for the Local
 * environment. Several values are built from others here, so changing the tenant, the client id or
 * a policy name also changes the values derived from it.
 */
using System;
using SafeChat.Services;

namespace Core.Config
{
    /// <summary>
    /// Settings for this machine (SAFECHAT_ENVIRONMENT=Local): the server stand-in on localhost,
    /// which holds the private half of this RSA key; sign-in names as in the other sets.
    /// </summary>
    public class LocalConfigurations : IConfigurations
    {
        public string SELNERIOEnvironment => "Local";

        public string SELNERIOApiEndpoint => "http://localhost:5080/";

        public string Version { get { return CommonConfigurations.Version; } }


        public string B2CTenant { get { return "b2c-tenant.example"; } }
        public string B2CClientId { get { return "<b2c-client-id>"; } }
        public string B2CPolicySignUpSignIn { get { return "B2C_1_signup_and_signin"; } }
        public string B2CPolicyResetPassword { get { return "B2C_1_password_reset_policy"; } }
        /// <summary>
        /// A single array element that holds both scopes joined by a space, each prefixed with the
        /// tenant host.
        /// </summary>
        public string[] B2CScopes { get { return new string[] { "https://" + B2CTenant + "/webapi/read https://" + B2CTenant + "/webapi/write" }; } }
        public string B2CAuthorityBase { get { return "https://b2c-login.example/tfp/" + B2CTenant + "/"; } }
        /// <summary>
        /// The authority base plus the policy name, so the two authorities differ only in their
        /// last path segment.
        /// </summary>
        public string B2CAuthority { get { return B2CAuthorityBase + B2CPolicySignUpSignIn; } }
        public string B2CAuthorityPasswordReset { get { return B2CAuthorityBase + B2CPolicyResetPassword; } }
        /// <summary>
        /// The redirect scheme is "msal" followed by the client id.
        /// </summary>
        public string B2CRedirectUri { get { return "msal" + B2CClientId + "://authuat"; } }
        public string IoTHubHostName { get { return "localhost:5080"; } }
        /// <summary>
        /// An XML RSAKeyValue holding a modulus and an exponent. CryptoService uses it to encrypt
        /// the session AES key and to check server signatures.
        /// </summary>
        public string KeyVaultRSAPubKey { get { return "<RSAKeyValue><Modulus>uDEXexGxMLTGo/GAt4vlMRE3/RRj0LVrnsIvpvu7fSD/7V4zMHED5/STWi6funqiZarQTm8pSb4vX+j8aGQGPy8YjrEakdjUF9LncnqCWjBtzdqN6V47gMCcH9Er9GJvOFk8tMpWsYYWWW6+ml4aJu9TGC+p1iFGmbRunps4TPpQU978HGzhVxKZgCAa5GsnlKlvYTGKHXql0pcs3/dBDVZDDVyFlgjB3SzcAOjYYz3Ik0W6Ic1MDLBMzfd27NZIgAdtSS4nweSg4DZJXz5fLvigVQSWJlxfqGCSera77yXmvKJTOiIWe6H0QQioJrsOSjTJeRzbQMWWYsyg/BItxw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"; } }
        public string AzureNHName { get { return "safechat-local-nh"; } }
        public string AzureNHConnectionString { get { return "Endpoint=sb://localhost/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=local"; } }
    }
}
