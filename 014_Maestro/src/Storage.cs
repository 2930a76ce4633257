/*
 * Collects the fixed names for persistent storage: the product's registry root, folders under the
 * common application data directory, data file names and the default database name. Every value is
 * computed once, in a static field initializer or static constructor, when its nested class is
 * first used.
 */
using System;
using System.IO;

namespace Maestro
{
    public static class Storage
    {
        public static readonly String LocalConnectionString = @"local:propagate=true;";

        public static class Registry
        {
            public static readonly string RootName = @"SOFTWARE\Seagull Scientific\"
                + Identity.Product.Name;

            public static readonly string PrinterSubKey = @"PrintLink";
        }

        public static class Directory
        {
            public static readonly string ApplicationData;
            public static readonly string Logs;
            public static readonly string Transfer;

            static Directory()
            {
                string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                ApplicationData = folder + @"\Seagull\" + Maestro.Identity.Product.Name;
                Logs = ApplicationData + @"\Logs";
                Transfer = ApplicationData + @"\Transfer";
            }
        }

        public static class File
        {
            public static readonly string PeerCacheFile;
            public static readonly string UniversalDataFile;
            public static readonly string PeerCachePath;
            public static readonly string UniversalDataPath;

            static File()
            {
                // The file names embed the channel port, so first use of this class reads
                // Channel.Port, which in turn reads the registry under Registry.RootName. Port
                // 9000 gives "PeerCache_9000.sdf". A later SetPort does not change these readonly
                // values.
                PeerCacheFile = "PeerCache_" + Library.Networking.Channel.Port + ".sdf";
                UniversalDataFile = "UniversalData_" + Library.Networking.Channel.Port + ".sdf";
                PeerCachePath = Path.Combine(Directory.ApplicationData, PeerCacheFile);
                UniversalDataPath = Path.Combine(Directory.ApplicationData, UniversalDataFile);
            }
        }

        public static class Database
        {
            public static readonly string DefaultName = Maestro.Identity.Product.ShortName;
        }
    }
}
