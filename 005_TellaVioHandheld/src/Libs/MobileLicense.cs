namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// The mobile device key check (a key bound to the scanner's device id). The key scheme is not
    /// in this tree, so no key is accepted.
    /// </summary>
    public static class MobileLicense
    {
        public static bool VerifyLicense(string key, string deviceId)
        {
            return false;
        }
    }
}
