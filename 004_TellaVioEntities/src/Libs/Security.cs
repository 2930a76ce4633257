/*
 * Small string-constant and data-holder classes sit beside an RSA signature check. VerifySignature
 * re-parses the embedded PEM key on every call. ReadPublicKey strips the PEM markers,
 * Base64-decodes the DER bytes and walks them with ReadHeader and ReadInteger, which share one
 * position passed by ref and must be called in the order of the key's structure. The resulting
 * modulus and exponent go into a fresh RSA object, and any format or cryptographic failure becomes
 * false.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace TellaVio.Entities.Libs
{
    public class EmailMethod
    {
        /// <summary>
        /// These are static fields rather than const, so their values can be reassigned at run time
        /// and cannot serve as case labels.
        /// </summary>
        public static string SMTP = "SMTP";

        public static string CLOUD = "Cloud";
    }

    public class EmailUser
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public bool Admin { get; set; }
    }

    public class GrantTypes
    {
        public const string AuthorizationCode = "Authorization Code";
        public const string ClientCredentials = "Client Credentials";
        public const string ResourceOwnerCredentials = "Resource Owner Credentials";
        public const string RefreshToken = "Refresh Token";
    }

    public class PublicKeyHelper
    {
        public const string PUBLICKEY = "-----BEGIN PUBLIC KEY-----\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA8EmWJUZ/Osz4vXtUU2S+\n" +
            "0M4BP9+s423gjMjoX+qP1iCnlcRcFWxthQGN2CWSMZwR/vY9V0un/nsIxhZSWOH9\n" +
            "iKzqUtZD4jt35jqOTeJ3PCSr48JirVDNLet7hRT37Ovfu5iieMN7ZNpkjeIG/CfT\n" +
            "/QQl7R+kO/EnTmL3QjLKQNV/HhEbHS2/44x7PPoHqSqkOvl8GW0qtL39gTLWgAe8\n" +
            "01/w5PmcQ38CKG0oT2gdJmJqIxNmAEHkatYGHcMDtXRBpOhOSdraFj6SmPyHEmLB\n" +
            "ishaq7Jm8NPPNK9QcEQ3q+ERa5M6eM72PpF93g2p5cjKgyzzfoIV09Zb/LJ2aW2g\n" +
            "QwIDAQAB\n" +
            "-----END PUBLIC KEY-----";

        /// <summary>
        /// True only when signature (Base64) is an RSA signature of data (SHA-256, PKCS#1 v1.5)
        /// that verifies against PUBLICKEY; an empty or malformed signature is refused.
        /// </summary>
        public static bool VerifySignature(byte[] data, string signature)
        {
            if (data == null || string.IsNullOrWhiteSpace(signature))
                return false;
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportParameters(ReadPublicKey(PUBLICKEY));
                    return rsa.VerifyData(data, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (FormatException)
            {
                // Bad Base64 in the signature and an unexpected DER tag thrown by ReadHeader both
                // end here.
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads modulus and exponent from a PEM SubjectPublicKeyInfo (DER: SEQUENCE { SEQUENCE
        /// { algorithm }, BIT STRING { SEQUENCE { INTEGER n, INTEGER e } } }).
        /// </summary>
        private static RSAParameters ReadPublicKey(string pem)
        {
            // Drops the lines starting with "-----", which are the BEGIN and END markers, and
            // joins the rest so the Base64 body decodes as one piece.
            byte[] der = Convert.FromBase64String(string.Concat(pem.Split('\n').Where(l => !l.StartsWith("-----"))));
            int pos = 0;
            // Ignoring the returned length leaves pos at the outer SEQUENCE's content, so parsing
            // steps into it rather than over it.
            ReadHeader(der, ref pos, 0x30);
            // Here the length is added to pos, which skips the algorithm SEQUENCE entirely.
            pos += ReadHeader(der, ref pos, 0x30);
            ReadHeader(der, ref pos, 0x03);
            pos++; // unused-bits byte of the BIT STRING
            ReadHeader(der, ref pos, 0x30);
            byte[] modulus = ReadInteger(der, ref pos);
            byte[] exponent = ReadInteger(der, ref pos);
            return new RSAParameters { Modulus = modulus, Exponent = exponent };
        }

        /// <summary>
        /// Checks the tag, returns the content length and leaves pos at the content.
        /// </summary>
        private static int ReadHeader(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
                throw new FormatException("Unexpected DER tag.");
            int length = der[pos++];
            // A first length byte above 0x80 gives the count of big-endian length bytes that
            // follow. For 0x81 0xC8, one byte follows and the length is 200.
            if (length > 0x80)
            {
                int bytes = length - 0x80;
                for (length = 0; bytes > 0; bytes--)
                    length = length * 256 + der[pos++];
            }
            return length;
        }

        private static byte[] ReadInteger(byte[] der, ref int pos)
        {
            int length = ReadHeader(der, ref pos, 0x02);
            // For content 00 C1 F2 of length 3, sign is 1, so value is C1 F2. pos still advances
            // by all 3 bytes and lands on the next element.
            int sign = der[pos] == 0 ? 1 : 0; // leading zero that keeps the integer positive
            byte[] value = new byte[length - sign];
            Array.Copy(der, pos + sign, value, 0, value.Length);
            pos += length;
            return value;
        }
    }

    public class ScannerRegisterResults
    {
        public string ErrorMessage { get; set; }
        public bool Success { get; set; }
    }
}
