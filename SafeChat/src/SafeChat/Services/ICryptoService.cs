/*
 * Declares session key handling and payload protection: AES key and IV, payload encryption and
 * decryption, HMAC generation and checking, and server signature validation.
 */
namespace SafeChat.Services
{
    public interface ICryptoService
    {
        byte[] AESKey { get; }
        byte[] AESIV { get; }
        void GenerateSessionKey();
        void SaveKeys();

        byte[] EncryptPayload(string payload);
        string GenerateHMAC(byte[] encryptedPayload);
        SessionKeyInfo GeSessionKey();

        bool ValidateHMAC(string hmac, string payload);

        bool ValidateServerSignature(string signature, string hmac);


        string decryptPayload(string payload);
    }
}
