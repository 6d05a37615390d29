/*
 * Computes a 32-byte HMAC-SHA256 tag of the given bytes, keyed with the supplied bytes.
 */
using System.Security.Cryptography;

namespace SafeChat.Droid.Security
{
    public class HMACHelper
    {
        public static byte[] ComputeHMACSHA256(byte[] toBeHashed, byte[] aesKey)
        {
            using (var hmac = new HMACSHA256(aesKey))
            {
                return hmac.ComputeHash(toBeHashed);
            }
        }

    }
}
