using System;
using Seagull.License;

namespace Seagull.License.Example
{
    /// <summary>
    /// Asks the licence checks what a label-printing program may use. On this machine the licence store
    /// reports no activation, so every feature is refused and every program hidden.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            Licensing.Refresh();
            Console.WriteLine("Licensed edition: {0}", Licensing.EditionLevel);

            foreach (var feature in new[] { FeatureId.UseDatabases, FeatureId.Automation, FeatureId.DocumentEncryption })
            {
                FeatureInfo info;
                string needs = Licensing.LookupFeature(feature, out info) ? ((BtEditionLevel)info.Level).ToString() : "any edition";
                Console.WriteLine("{0,-20} needs {1,-20} -> {2}", feature, needs,
                                  Licensing.IsFeatureLicensed(feature) ? "licensed" : "refused");
            }

            Console.WriteLine("{0,-20} -> {1}", SecurityFeature.Encryption, Licensing.IsFeatureLicensed(SecurityFeature.Encryption) ? "licensed" : "refused");
            Console.WriteLine("{0,-20} -> {1}", MaestroFeature.PrinterManagement, Licensing.IsFeatureLicensed(MaestroFeature.PrinterManagement) ? "licensed" : "refused");
            Console.WriteLine("{0,-20} -> {1}", "BarTend.exe", Licensing.GetApplicationVisibility("BarTend.exe"));
            return 0;
        }
    }
}
