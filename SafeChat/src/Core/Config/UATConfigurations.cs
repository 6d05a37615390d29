/*
 * Supplies the UAT settings. They match Test apart from the environment name and the API endpoint.
 * ConfigurationManager never returns this class. Each derived value is recomputed on every read,
 * so its parts stay consistent: scopes, both authorities and the redirect URI all come from the
 * tenant, client id and policy constants.
 */
using System;
using SafeChat.Services;

namespace Core.Config
{
    public class UATConfigurations : IConfigurations
    {
        public string SELNERIOEnvironment => "UAT";

        public string SELNERIOApiEndpoint => "https://uat-api.example/";

        /// <summary>
        /// Read from CommonConfigurations, like every environment.
        /// </summary>
        public string Version { get { return CommonConfigurations.Version; } }


        public string B2CTenant { get { return "b2c-tenant.example"; } }
        public string B2CClientId { get { return "<b2c-client-id>"; } }
        public string B2CPolicySignUpSignIn { get { return "B2C_1_signup_and_signin"; } }
        public string B2CPolicyResetPassword { get { return "B2C_1_password_reset_policy"; } }
        /// <summary>
        /// New one-element array per read, with read and write scopes joined by a space.
        /// </summary>
        public string[] B2CScopes { get { return new string[] { "https://" + B2CTenant + "/webapi/read https://" + B2CTenant + "/webapi/write" }; } }
        public string B2CAuthorityBase { get { return "https://b2c-login.example/tfp/" + B2CTenant + "/"; } }
        public string B2CAuthority { get { return B2CAuthorityBase + B2CPolicySignUpSignIn; } }
        public string B2CAuthorityPasswordReset { get { return B2CAuthorityBase + B2CPolicyResetPassword; } }
        /// <summary>
        /// "msal" + client id + "://authuat", the same suffix Office, Sales and Test use.
        /// </summary>
        public string B2CRedirectUri { get { return "msal" + B2CClientId + "://authuat"; } }
        public string IoTHubHostName { get { return "iot-uat.example"; } }
        /// <summary>
        /// XML RSA public key shared with Office, Sales and Test.
        /// </summary>
        public string KeyVaultRSAPubKey { get { return "<RSAKeyValue><Modulus>2n8EK6YI4Gy6aohg6T109yBzzapU+FpElZFOzGCWbAkOvLBteL/cYtr36UTR3BCCkQ5oIWh3dB4meCb13NAbzjaXo3fZ+lC99bwVkERT9rD5SfAdCRLp6TOxk8pTHgNcVyPIQk6u8e03oC4BWU4SdYoD/ik3gm9hsxY/eB7tZ4m7Mx8ZbSieJRYC/WriVEd74v8qzoHBKHbfFIFhuazTPDBW9htvGO5y3jN8+0yihrcVBi3vmgIW1L7pIOZaBjdvqTugx87f6f4KeFvtjW43r5E41bj9nByWRizwKgyP7BqeHo6y/O5ezaYZXVKEEf5EYwWz6zbHPiIYS6B/zn9hCw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"; } }
        /// <summary>
        /// Also used by Test.
        /// </summary>
        public string AzureNHName { get { return "mlsuat-nh-production"; } }
        public string AzureNHConnectionString { get { return "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<shared-access-key>"; } }
    }
}
