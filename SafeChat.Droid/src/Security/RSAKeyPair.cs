/*
 * Holds an RSA key pair as XML strings, public and private.
 */
namespace SafeChat.Droid.Security
{
    public class RSAKeyPair
    {
        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }        
    }
}
