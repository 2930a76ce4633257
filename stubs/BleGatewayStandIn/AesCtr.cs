// Stand-in for a ValleVik BLE gateway (a device): its AES-256-CTR session cipher. One keystream
// for both directions, taken in the order the bytes go over the link.
using System.Security.Cryptography;

namespace BleGatewayStandIn
{
    class AesCtr
    {
        readonly ICryptoTransform block;
        readonly byte[] counter = new byte[16];
        readonly byte[] keystream = new byte[16];
        int used = 16;

        public AesCtr(byte[] key, byte[] nonce)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            block = aes.CreateEncryptor();
            System.Array.Copy(nonce, counter, 16);
        }

        public byte[] Transform(byte[] input)
        {
            var output = new byte[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                if (used == 16)
                {
                    block.TransformBlock(counter, 0, 16, keystream, 0);
                    for (int b = 15; b >= 0 && ++counter[b] == 0; b--) { }
                    used = 0;
                }
                output[i] = (byte)(input[i] ^ keystream[used++]);
            }
            return output;
        }
    }
}
