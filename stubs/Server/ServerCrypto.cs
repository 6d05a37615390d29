// Stands in for the SELNERIO API's key vault and message security: the private half of LocalConfigurations'
// RSA key, session keys, HMACs and encrypted replies, through the app's own crypto helpers (linked from 002).
using System.Security.Cryptography;
using System.Text;
using SafeChat.Droid.Security;

namespace SafeChat.Server;

public class ServerCrypto
{
    readonly string privateKeyXml;

    public ServerCrypto(string privateKeyXml) { this.privateKeyXml = privateKeyXml; }

    /// <summary>RSA-OAEP decryption of a session key part sent Base64.</summary>
    public byte[] RsaDecrypt(string base64) => RSACryptoHelper.DecryptData(privateKeyXml, Convert.FromBase64String(base64));

    public static string Hmac(byte[] encrypted, byte[] key) => Convert.ToBase64String(HMACHelper.ComputeHMACSHA256(encrypted, key));

    public static bool HmacMatches(string hmac, byte[] encrypted, byte[] key) =>
        hmac != null && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Hmac(encrypted, key)), Encoding.ASCII.GetBytes(hmac));

    public static byte[] Encrypt(string text, byte[] key, byte[] iv) => AESCryptoHelper.Encrypt(Encoding.UTF8.GetBytes(text), key, iv);

    public static string Decrypt(byte[] data, byte[] key, byte[] iv) => Encoding.UTF8.GetString(AESCryptoHelper.Decrypt(data, key, iv));

    /// <summary>The server's signature of an HMAC: RSA PKCS#1 over SHA-256 of its text.</summary>
    public string Sign(string hmac) => Convert.ToBase64String(RSACryptoHelper.SignData(privateKeyXml, SHA256.HashData(Encoding.UTF8.GetBytes(hmac))));

    public static byte[] Random(int length) => AESCryptoHelper.GenerateRandomNumber(length);
}
