using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TellaVio.Repository
{
    /// <summary>
    /// A licence key as the settings hold it: the licence text and its RSA signature (SHA-256,
    /// PKCS#1 v1.5), each in Base64, joined by a dot. A key counts only when the signature
    /// verifies against PublicKeyHelper.PUBLICKEY; anything else is refused.
    /// </summary>
    public class License
    {
        /// <summary>
        /// The signed licence text, e.g. "Seats=10;Readers=5;Tenants=1".
        /// </summary>
        public string LicenseKey { get; }

        public License(string key)
        {
            LicenseKey = Verify(key) ?? throw new TellaVioLicenseException("Bad License Key.");
        }

        public static bool VerifyLicense(string key)
        {
            return Verify(key) != null;
        }

        public static LicenseKey GetLicenseKeyInstance(string key)
        {
            return new LicenseKey(new License(key).LicenseKey);
        }

        /// <summary>
        /// The licence text when the signature verifies, else null.
        /// </summary>
        private static string Verify(string key)
        {
            string[] parts = key?.Trim().Split('.');
            if (parts == null || parts.Length != 2)
                return null;
            try
            {
                byte[] text = Convert.FromBase64String(parts[0]);
                byte[] signature = Convert.FromBase64String(parts[1]);
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportParameters(ReadPublicKey(PublicKeyHelper.PUBLICKEY));
                    return rsa.VerifyData(text, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) ? Encoding.UTF8.GetString(text) : null;
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads modulus and exponent from a PEM SubjectPublicKeyInfo (DER: SEQUENCE { SEQUENCE
        /// { algorithm }, BIT STRING { SEQUENCE { INTEGER n, INTEGER e } } }).
        /// </summary>
        private static RSAParameters ReadPublicKey(string pem)
        {
            byte[] der = Convert.FromBase64String(string.Concat(pem.Split('\n').Where(l => !l.StartsWith("-----"))));
            int pos = 0;
            ReadHeader(der, ref pos, 0x30);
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
            int sign = der[pos] == 0 ? 1 : 0; // leading zero that keeps the integer positive
            byte[] value = new byte[length - sign];
            Array.Copy(der, pos + sign, value, 0, value.Length);
            pos += length;
            return value;
        }
    }
}
