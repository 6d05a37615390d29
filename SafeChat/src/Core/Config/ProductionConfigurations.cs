/*
 * Supplies the Production settings, which ConfigurationManager returns by default. Unlike Office,
 * Sales, Test and UAT, it has its own tenant, its own login host, its own RSA key and a redirect
 * that ends in "://auth". As in the other environments, scopes, authorities and the redirect URI
 * are rebuilt on each read from tenant, client id and policy names.
 */
using System;
using SafeChat.Services;

namespace Core.Config
{
    public class ProductionConfigurations : IConfigurations
    {
        public string SELNERIOEnvironment => "Production";

        public string SELNERIOApiEndpoint => "https://api.example/";

        /// <summary>
        /// Shared with all environments through CommonConfigurations.
        /// </summary>
        public string Version { get { return CommonConfigurations.Version; } }


        public string B2CTenant { get { return "b2c-tenant-prod.example"; } }
        public string B2CClientId { get { return "<b2c-client-id>"; } }
        public string B2CPolicySignUpSignIn { get { return "B2C_1_signup_and_signin"; } }
        public string B2CPolicyResetPassword { get { return "B2C_1_password_reset_policy"; } }
        /// <summary>
        /// One array element holding the read and write scopes, separated by a space, both on the
        /// production tenant.
        /// </summary>
        public string[] B2CScopes { get { return new string[] { "https://" + B2CTenant + "/webapi/read https://" + B2CTenant + "/webapi/write" }; } }
        public string B2CAuthorityBase { get { return "https://b2c-login-prod.example/tfp/" + B2CTenant + "/"; } }
        public string B2CAuthority { get { return B2CAuthorityBase + B2CPolicySignUpSignIn; } }
        public string B2CAuthorityPasswordReset { get { return B2CAuthorityBase + B2CPolicyResetPassword; } }
        /// <summary>
        /// Ends in "://auth", where every other environment uses "://authuat".
        /// </summary>
        public string B2CRedirectUri { get { return "msal" + B2CClientId + "://auth"; } }
        public string IoTHubHostName { get { return "iot-prod.example"; } }
        /// <summary>
        /// XML RSA public key, different from the key the other environments share.
        /// </summary>
        public string KeyVaultRSAPubKey { get { return "<RSAKeyValue><Modulus>w7b9epeCX0MYG5omT5E3ymGkaRBwGiywOQRngoKbCnRDgodvM+Uo4/0lP6r/xsUGi6pczwU3vyeh8rp/Qu1d9OUdTKqzInJz1G9jULv7yEFXRyfGVLuiZeAVbCNv6o4jQP1vMKmtntIh5RbSkhMqcrIX8ZC3FyDPrFtSJGdk+k6YyCLxW4c2gEWEo6a551sDUkS1iAjh2KV9g44wrvZeEPmo60hTHC8FfJzTlGKNW7oSmA3UGqdffPlvghnX0iVWaI10zRhTSunImm3MTjB8r0hze5lwQpzQ22fWf/v8s/kkcySjqVwH80F67+l0dm8AOjFAqwHwAnox24HMnDdr+Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"; } }
        public string AzureNHName { get { return "mlsf3-nh-production"; } }
        /// <summary>
        /// Connection string for the production notification namespace, used together with
        /// AzureNHName.
        /// </summary>
        public string AzureNHConnectionString { get { return "Endpoint=sb://notifications-prod.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<shared-access-key>"; } }
    }
}
