/*
 * Loads X509 certificates either by thumbprint from the certificate stores or from a PFX file with
 * its password.
 */
namespace TellaVio.Web.Libs
{
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    public class CertificateHelper
    {
        /// <summary>
        /// Searches the current user's personal store first and falls back to the local machine's;
        /// returns null when neither holds the certificate.
        /// </summary>
        public static X509Certificate2 GetCertificate(string thumbprint)
        {
            var cert = GetCertificate(StoreName.My, StoreLocation.CurrentUser, thumbprint)
                ?? GetCertificate(StoreName.My, StoreLocation.LocalMachine, thumbprint);
            return cert;
        }

        public static X509Certificate2 GetCertificate(StoreName name, StoreLocation location, string thumbprint)
        {
            using (var store = new X509Store(name, location))
            {
                store.Open(OpenFlags.ReadOnly);

                // validOnly false returns expired or untrusted certificates too, and
                // SingleOrDefault throws if more than one certificate matches.
                var results = store.Certificates.Find(
                    X509FindType.FindByThumbprint,
                    thumbprint,
                    validOnly: false);

                return results.OfType<X509Certificate2>().SingleOrDefault();
            }
        }

        /// <summary>
        /// Reads the whole PFX into memory and imports its private key into the machine key set
        /// rather than the user's.
        /// </summary>
        public static X509Certificate2 GetCertificate(string pfxPath, string pfxPassword)
        {
            using (var inFile = File.OpenRead(pfxPath))
                using (var stream = new MemoryStream())
                {
                    inFile.CopyTo(stream);
                    var certificate = new X509Certificate2(stream.ToArray(), pfxPassword, X509KeyStorageFlags.MachineKeySet);
                    return certificate;
                }
        }
    }
}
