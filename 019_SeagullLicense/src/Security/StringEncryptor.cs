using Seagull.Framework.Encryption;

namespace Seagull.Security
{
    /// <summary>
    /// Encrypts and decrypts the activation request and response bodies (AES under a shared secret, as
    /// Base64 text, through the framework's <see cref="Crypto"/>).
    /// </summary>
    public static class StringEncryptor
    {
        // The activation service's own secret is not in the tree; this one pairs only with this class.
        private const string SharedSecret = "Seagull.Security.StringEncryptor";

        public static string Encrypt(string plainText)
        {
            return Crypto.EncryptStringAES(plainText, SharedSecret);
        }

        public static string Decrypt(string cipherText)
        {
            return Crypto.DecryptStringAES(cipherText, SharedSecret);
        }
    }
}
