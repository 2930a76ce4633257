/*
 * EncryptStringAES and DecryptStringAES share one layout: 16 bytes of salt, then the IV, then the
 * AES cipher text, all Base64-encoded. Both derive the key from the secret and salt with
 * Rfc2898DeriveBytes at the same iteration count and the default Aes key size. Decryption reads
 * the salt and IV back from the prefix to rebuild the same key. Null or empty text or secret
 * throws ArgumentNullException in both methods.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Seagull.Framework.Encryption
{
    /// <summary>
    /// AES encryption of strings under a shared secret. The key is derived from the secret with
    /// PBKDF2 and a random salt; the output is Base64 of salt, IV and cipher text.
    /// </summary>
    public static class Crypto
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // A fresh salt on each call means the same text and secret encrypt to different output
            // every time.
            byte[] salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);

            using (var keyBytes = new Rfc2898DeriveBytes(sharedSecret, salt, Iterations))
            using (var aes = Aes.Create())
            {
                // KeySize is in bits, so for example a 256-bit key takes 32 derived bytes.
                aes.Key = keyBytes.GetBytes(aes.KeySize / 8);
                // The IV is random for each message and is stored in the clear after the salt.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The salt and IV are written before the CryptoStream wraps the output, so
                    // they stay unencrypted.
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream writes the final padded block. ToArray still
                    // works after the MemoryStream has been closed by that dispose.
                    using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        cryptoStream.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            byte[] data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                // The IV is one AES block, 128 bits, which is 16 bytes.
                int ivSize = aes.BlockSize / 8;
                // With 16 bytes of salt and a 16-byte IV, anything under 32 bytes cannot hold the
                // header.
                if (data.Length < SaltSize + ivSize)
                    throw new CryptographicException("The cipher text is too short.");

                byte[] salt = new byte[SaltSize];
                byte[] iv = new byte[ivSize];
                Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
                Buffer.BlockCopy(data, SaltSize, iv, 0, ivSize);

                using (var keyBytes = new Rfc2898DeriveBytes(sharedSecret, salt, Iterations))
                {
                    // Iterations and the key size must match the encrypt side. A different secret
                    // or salt gives a different key.
                    aes.Key = keyBytes.GetBytes(aes.KeySize / 8);
                    aes.IV = iv;
                    // This stream covers only the bytes after the salt and IV.
                    using (var input = new MemoryStream(data, SaltSize + ivSize, data.Length - SaltSize - ivSize))
                    using (var cryptoStream = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var reader = new StreamReader(cryptoStream, Encoding.UTF8))
                        return reader.ReadToEnd();
                }
            }
        }
    }
}
