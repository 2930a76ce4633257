using System.Text;

namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// The mobile device key check: the key is the RSA signature (SHA-256, PKCS#1 v1.5, Base64) of
    /// the scanner's device id, verified against PublicKeyHelper.PUBLICKEY as the server's licence
    /// key is. A key that does not verify, an empty or malformed key, or no device id is refused.
    /// </summary>
    public static class MobileLicense
    {
        public static bool VerifyLicense(string key, string deviceId)
        {
            return !string.IsNullOrEmpty(deviceId) && PublicKeyHelper.VerifySignature(Encoding.UTF8.GetBytes(deviceId), key);
        }
    }
}
