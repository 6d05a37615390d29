/*
 * Wraps RSA key generation, OAEP encryption and decryption, and PKCS#1 SHA-256 signing and
 * verification, with keys passed as XML strings. Each call builds a fresh 2048-bit provider, loads
 * the given key and turns off key-container persistence before using it. PublicKey is a plain
 * holder for kid, n and e strings.
 */
using System.Security.Cryptography;

namespace SafeChat.Droid.Security
{
    internal class RSACryptoHelper
    {
        public const int KeyLength = 2048;

        /// <summary>
        /// ToXmlString(false) exports only the modulus and exponent; true adds the private
        /// parameters, so PrivateKey alone can rebuild the full pair.
        /// </summary>
        public static RSAKeyPair GenerateKeyPair()
        {            
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(KeyLength))
            {
                RSA.PersistKeyInCsp = false;
                return new RSAKeyPair()
                {
                    PublicKey = RSA.ToXmlString(false),
                    PrivateKey = RSA.ToXmlString(true)
                };
            }
        }

        public static byte[] EncryptData(string publicKeyXML, byte[] dataToEncrypt)
        {
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(KeyLength))
            {
                RSA.FromXmlString(publicKeyXML);
                RSA.PersistKeyInCsp = false;
                // True selects OAEP padding with SHA-1, which limits the input to 214 bytes for a
                // 2048-bit key.
                return RSA.Encrypt(dataToEncrypt, true);
            }
        }

        public static byte[] DecryptData(string privateKeyXML, byte[] dataToDecrypt)
        {
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(KeyLength))
            {
                RSA.FromXmlString(privateKeyXML);
                RSA.PersistKeyInCsp = false;
                return RSA.Decrypt(dataToDecrypt, true);
            }
        }

        /// <summary>
        /// Takes an already computed 32-byte SHA-256 hash, not the raw data.
        /// </summary>
        public static byte[] SignData(string privateKeyXML, byte[] hashOfDataToSign)
        {
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(KeyLength))
            {
                RSA.FromXmlString(privateKeyXML);
                RSA.PersistKeyInCsp = false;
                var RSAFormatter = new RSAPKCS1SignatureFormatter(RSA);
                RSAFormatter.SetHashAlgorithm("SHA256");
                return RSAFormatter.CreateSignature(hashOfDataToSign);
            }
        }

        /// <summary>
        /// A mismatched signature returns false rather than throwing.
        /// </summary>
        public static bool VerifySignature(string publicKeyXML, byte[] hashOfDataToSign, byte[] signature)
        {
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(KeyLength))
            {
                RSA.FromXmlString(publicKeyXML);
                RSA.PersistKeyInCsp = false;
                var RSADeformatter = new RSAPKCS1SignatureDeformatter(RSA);
                RSADeformatter.SetHashAlgorithm("SHA256");
                return RSADeformatter.VerifySignature(hashOfDataToSign, signature);
            }
        }
    }

    public class PublicKey
    {
        public string kid { get; set; }
        public string n { get; set; }
        public string e { get; set; }
    }
}
