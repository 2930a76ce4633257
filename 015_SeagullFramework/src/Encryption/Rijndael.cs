/*
 * Provides static helpers that encrypt a string to Base64 text and decrypt it back, each building
 * a new RijndaelCryptoPP from the given key, IV and mode on every call.
 */
using Seagull.Framework.Interop;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Seagull.Framework.Encryption
{
    public class Rijndael
    {
        public enum CipherMode
        {
            CBC = 0
        }

        /// <summary>
        /// encrypt short text string
        /// </summary>
        public static string Base64EncryptString(string stringIn, Encoding encoding, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            if(encoding == null || key == null || iv == null)
                throw new ArgumentNullException();
            
            // Null or empty input is returned unchanged rather than encrypted, so "" maps to ""
            // and null to null.
            if (string.IsNullOrEmpty(stringIn)) return stringIn;

            var r = new RijndaelCryptoPP(key, iv, mode);
            var bytesIn = encoding.GetBytes(stringIn);
            return Convert.ToBase64String(r.EncryptBytes(bytesIn));
        }

        /// <summary>
        /// decrypt short text string
        /// </summary>
        public static string Base64DecryptString(string stringIn, Encoding encoding, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            if (encoding == null || key == null || iv == null)
                throw new ArgumentNullException();

            if (string.IsNullOrEmpty(stringIn)) return stringIn;

            var r = new RijndaelCryptoPP(key, iv, mode);
            // Convert.FromBase64String throws FormatException on malformed input; the decrypted
            // bytes must be decoded with the same encoding used when encrypting.
            var bytesIn = Convert.FromBase64String(stringIn);
            return encoding.GetString(r.DecryptBytes(bytesIn));
        }

    }
}
