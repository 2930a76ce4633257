// Stand-in for the Elliptic Curve25519 library (not served): the three calls MessageHelper makes,
// handed on to BouncyCastle's X25519 (RFC 7748).
using System;
using Org.BouncyCastle.Math.EC.Rfc7748;

namespace Elliptic
{
    public static class Curve25519
    {
        /// <summary>Copy of a 32-byte random value made into an X25519 private key (RFC 7748 clamping).</summary>
        public static byte[] ClampPrivateKey(byte[] rawKey)
        {
            if (rawKey == null || rawKey.Length != X25519.ScalarSize) throw new ArgumentException("Expected a 32-byte key", nameof(rawKey));
            var key = (byte[])rawKey.Clone();
            key[0] &= 248;
            key[31] &= 127;
            key[31] |= 64;
            return key;
        }

        public static byte[] GetPublicKey(byte[] privateKey)
        {
            var publicKey = new byte[X25519.PointSize];
            X25519.ScalarMultBase(privateKey, 0, publicKey, 0);
            return publicKey;
        }

        public static byte[] GetSharedSecret(byte[] privateKey, byte[] peerPublicKey)
        {
            var secret = new byte[X25519.PointSize];
            if (!X25519.CalculateAgreement(privateKey, 0, peerPublicKey, 0, secret, 0))
                throw new ArgumentException("Peer public key gives an all-zero shared secret", nameof(peerPublicKey));
            return secret;
        }
    }
}
