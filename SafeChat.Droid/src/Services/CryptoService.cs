using System;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using SOLROTIA.Core.IoC;
using SafeChat.Core.Configurations;
using SafeChat.Droid.Security;
using SafeChat.Services;

namespace SafeChat.Droid.Services
{
    /// <summary>
    /// Holds the session's AES key and IV (kept in shared preferences once saved) and does the
    /// payload encryption, HMACs and key exchange with the server's RSA public key.
    /// </summary>
    public class CryptoService : ICryptoService
    {
        static CryptoService _current;
        public static CryptoService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new CryptoService();
                }

                return _current;
            }
        }

        const string PreferencesName = "SafeChat_Crypto";
        const string AESKeyKey = "AESKey";
        const string AESIVKey = "AESIV";

        private byte[] aesKey;
        private byte[] aesIV;

        public byte[] AESKey
        {
            get
            {
                if (aesKey == null)
                {
                    aesKey = Load(AESKeyKey);
                }
                return aesKey;
            }
        }

        public byte[] AESIV
        {
            get
            {
                if (aesIV == null)
                {
                    aesIV = Load(AESIVKey);
                }
                return aesIV;
            }
        }

        /// <summary>
        /// A 32-byte AES key and a 16-byte IV, held in memory until SaveKeys.
        /// </summary>
        public void GenerateSessionKey()
        {
            aesKey = AESCryptoHelper.GenerateRandomNumber(32);
            aesIV = AESCryptoHelper.GenerateRandomNumber(16);
        }

        public void SaveKeys()
        {
            var editor = Preferences.Edit();
            editor.PutString(AESKeyKey, Convert.ToBase64String(AESKey));
            editor.PutString(AESIVKey, Convert.ToBase64String(AESIV));
            editor.Commit();
        }

        public byte[] EncryptPayload(string payload)
        {
            return AESCryptoHelper.Encrypt(Encoding.UTF8.GetBytes(payload), AESKey, AESIV);
        }

        public string GenerateHMAC(byte[] encryptedPayload)
        {
            return Convert.ToBase64String(HMACHelper.ComputeHMACSHA256(encryptedPayload, AESKey));
        }

        /// <summary>
        /// The AES key encrypted (RSA-OAEP) with the configuration's KeyVaultRSAPubKey, and the IV,
        /// both Base64.
        /// </summary>
        public SessionKeyInfo GeSessionKey()
        {
            var publicKey = DependencyManager.Resolve<IConfigurationManager>().GetCurrent().KeyVaultRSAPubKey;
            return new SessionKeyInfo()
            {
                EncryptedAESKey = Convert.ToBase64String(RSACryptoHelper.EncryptData(publicKey, AESKey)),
                AESIV = Convert.ToBase64String(AESIV)
            };
        }

        /// <summary>
        /// payload is the Base64 of the encrypted bytes the HMAC was computed over.
        /// </summary>
        public bool ValidateHMAC(string hmac, string payload)
        {
            if (string.IsNullOrEmpty(hmac) || string.IsNullOrEmpty(payload))
            {
                return false;
            }
            var expected = HMACHelper.ComputeHMACSHA256(Convert.FromBase64String(payload), AESKey);
            return CryptographicOperations.FixedTimeEquals(expected, Convert.FromBase64String(hmac));
        }

        /// <summary>
        /// The signature is the Base64 RSA (PKCS#1 v1.5, SHA-256) signature of the HMAC string, made
        /// with the private half of KeyVaultRSAPubKey.
        /// </summary>
        public bool ValidateServerSignature(string signature, string hmac)
        {
            var publicKey = DependencyManager.Resolve<IConfigurationManager>().GetCurrent().KeyVaultRSAPubKey;
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(hmac));
                return RSACryptoHelper.VerifySignature(publicKey, hash, Convert.FromBase64String(signature));
            }
        }

        public string decryptPayload(string payload)
        {
            return Encoding.UTF8.GetString(AESCryptoHelper.Decrypt(Convert.FromBase64String(payload), AESKey, AESIV));
        }

        public void Delete()
        {
            aesKey = null;
            aesIV = null;
            var editor = Preferences.Edit();
            editor.Clear();
            editor.Commit();
        }

        byte[] Load(string key)
        {
            var value = Preferences.GetString(key, null);
            return value == null ? null : Convert.FromBase64String(value);
        }

        ISharedPreferences Preferences
        {
            get { return Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private); }
        }
    }
}
