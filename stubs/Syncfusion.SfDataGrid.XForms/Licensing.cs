// Stand-in for Syncfusion.Licensing (paid licence): registering a key validates nothing and
// licenses nothing; the stand-in grid needs no licence.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
