/*
 * Generates cryptographic random bytes and runs AES in CBC mode with PKCS7 padding over whole byte
 * arrays. Encrypt and Decrypt mirror each other, so data comes back only with the same key and IV.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SafeChat.Droid.Security
{
    internal class AESCryptoHelper
    {
        /// <summary>
        /// Fills a new array of the requested length from the cryptographic generator; a length of
        /// zero yields an empty array.
        /// </summary>
        public static byte[] GenerateRandomNumber(int length)
        {
            using (RNGCryptoServiceProvider randomNumberGenerator = new RNGCryptoServiceProvider())
            {
                byte[] randomNumber = new byte[length];
                randomNumberGenerator.GetBytes(randomNumber);
                return randomNumber;
            }
        }

        /// <summary>
        /// The key must be 16, 24 or 32 bytes and the IV 16 bytes, or the setters throw. Output is
        /// padded to whole 16-byte blocks, adding a full block when the input is already aligned:
        /// 20 bytes give 32, and 32 give 48.
        /// </summary>
        public static byte[] Encrypt(byte[] dataToEncrypt, byte[] key, byte[] iv)
        {
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = iv;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    var cryptoTransform = aes.CreateEncryptor();
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                        // FlushFinalBlock writes the padded last block; without it the array would
                        // lack the final block.
                        cryptoStream.FlushFinalBlock();
                        return memoryStream.ToArray();
                    }

                }
            }
        }

        public static byte[] Decrypt(byte[] dataToDecrypt, byte[] key, byte[] iv)
        {
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = iv;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    var cryptoTransform = aes.CreateDecryptor();
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(dataToDecrypt, 0, dataToDecrypt.Length);
                        // A wrong key, a wrong IV or altered data usually fails the padding check
                        // here with a CryptographicException.
                        cryptoStream.FlushFinalBlock();
                        return memoryStream.ToArray();
                    }
                }
            }
        }

    }
}
