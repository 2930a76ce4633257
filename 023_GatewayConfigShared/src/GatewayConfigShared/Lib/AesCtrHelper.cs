/*
 * AES counter mode: each 16-byte counter block is encrypted with the key to give a keystream
 * block, which is XORed byte by byte with the input, and then the counter is incremented. Call
 * set_key and set_nonce before encrypt_message. The counter and the position within the current
 * keystream block carry over between calls, so successive calls continue one stream instead of
 * restarting it.
 */
using System;
using System.Security.Cryptography;

namespace GatewayConfigShared.Lib
{
    public class AesCtrHelper
    {
        public const int BLOCK_SIZE = 16;
        public const int KEY_SIZE = 32;

        private Aes myAES;

        byte[] nonce_counter;

        byte[] stream_block;

        int stream_index;
        ICryptoTransform encryptor;

        public AesCtrHelper() 
        {
            myAES = Aes.Create();

            nonce_counter = new byte[BLOCK_SIZE];
            stream_block = new byte[BLOCK_SIZE];
            stream_index = 0;
        }

        public void set_key(byte[] key)
        {
            // Only 32-byte keys are accepted, so the cipher always runs as AES-256.
            if (key.Length != KEY_SIZE) {
                throw new System.Exception("Unexpected length for key");
            }
            myAES.Key = key;
            myAES.IV = new byte[16];
        }

        public void set_nonce(byte[] nonce)
        {
            Array.Copy(nonce, nonce_counter, BLOCK_SIZE);
        }

        public void encrypt_message(byte[] input, byte[] output, int len)
        {
            int pInput = 0;
            while (len-- > 0)
            {
                // A new keystream block is made only when stream_index has wrapped back to 0,
                // which happens once every 16 bytes.
                if (stream_index == 0)
                {
                    using (encryptor = myAES.CreateEncryptor())
                    {
                        // encrypt the counter block
                        encryptor.TransformBlock(nonce_counter, 0, BLOCK_SIZE, stream_block, 0);
                    }

                    // increment the 128 bit nonce_counter
                    for (var a = BLOCK_SIZE; a > 0; a--)
                    {
                        // Big-endian increment: the last byte goes up first, and the loop moves
                        // left only while a byte wraps to zero, so ...0x01 0xFF becomes ...0x02
                        // 0x00.
                        unchecked { if (++nonce_counter[a - 1] != 0) break; }
                    }

                }
                //encrypt it
                byte byte1 = input[pInput++];
                output[pInput-1] = (byte)(byte1 ^ stream_block[stream_index]);

                //inc
                stream_index = (stream_index + 1) & 15;
            }
        }

        /// <summary>
        /// XORing with the same keystream twice gives back the input, so decryption is the same
        /// operation from the same key, nonce and stream position.
        /// </summary>
        public void decrypt_message(byte[] input, byte[] output, int len)
        {
            encrypt_message(input, output, len);
        }
    }
}
