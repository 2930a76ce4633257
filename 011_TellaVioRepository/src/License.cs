using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using System;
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
                return PublicKeyHelper.VerifySignature(text, parts[1]) ? Encoding.UTF8.GetString(text) : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
