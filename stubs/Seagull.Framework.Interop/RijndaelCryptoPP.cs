// Stand-in for RijndaelCryptoPP of the product's native interop assembly (not in the tree): AES
// (Rijndael, 128-bit block) with the given key and IV, PKCS#7 padding, handed on to the .NET
// RijndaelManaged implementation. Only what 015 Encryption/Rijndael.cs calls.
using System;
using System.Security.Cryptography;

namespace Seagull.Framework.Interop
{
    public class RijndaelCryptoPP
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;
        private readonly CipherMode _mode;

        /// <summary>
        /// mode is the caller's cipher-mode enum; its value 0 is CBC.
        /// </summary>
        public RijndaelCryptoPP(byte[] key, byte[] iv, Enum mode)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (iv == null) throw new ArgumentNullException("iv");
            int value = Convert.ToInt32(mode);
            if (value != 0)
                throw new NotSupportedException("Cipher mode " + mode + " is not supported.");
            _key = key;
            _iv = iv;
            _mode = CipherMode.CBC;
        }

        public byte[] EncryptBytes(byte[] bytesIn)
        {
            using (var algorithm = Create())
            using (var encryptor = algorithm.CreateEncryptor())
                return encryptor.TransformFinalBlock(bytesIn, 0, bytesIn.Length);
        }

        public byte[] DecryptBytes(byte[] bytesIn)
        {
            using (var algorithm = Create())
            using (var decryptor = algorithm.CreateDecryptor())
                return decryptor.TransformFinalBlock(bytesIn, 0, bytesIn.Length);
        }

        private RijndaelManaged Create()
        {
            return new RijndaelManaged { BlockSize = 128, Key = _key, IV = _iv, Mode = _mode, Padding = PaddingMode.PKCS7 };
        }
    }
}
