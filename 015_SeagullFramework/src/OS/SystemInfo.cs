/*
 * Gathers facts about the running Windows system once, in the static constructor, and exposes them
 * as static read-only fields. Tool paths come from the system directory and the SystemRoot
 * environment variable. The product name and build number come from the NT CurrentVersion registry
 * key, and the processor architecture from the session manager's environment key. The service pack
 * comes from Environment.OSVersion. Description is composed from those other fields, so it has to
 * be assigned after all of them.
 */
using System;
using System.IO;
using System.Management;
using System.Text;
using Microsoft.Win32;

namespace Seagull.Framework.OS
{
    /// <summary>
    /// This class holds information about the operating system.
    /// </summary>
    public class SystemInfo
    {
        public static readonly string RunDll32Path;
        public static readonly string ControlPath;
        public static readonly string ExplorerPath;
        /// <summary>
        /// Product name read from the registry, or an empty string when that value is absent.
        /// </summary>
        public static readonly string Caption;
        public static readonly string ServicePack;
        public static readonly string Architecture;
        public static readonly string Build;
        public static readonly string Description;

        /// <summary>
        /// The static constructor initializes the path information.
        /// </summary>
        static SystemInfo()
        {
            RunDll32Path = Path.Combine(Environment.SystemDirectory, @"rundll32.exe");
            ControlPath = Path.Combine(Environment.SystemDirectory, @"control.exe");
            ExplorerPath = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\explorer.exe");

            // Caption and Build are filled through out parameters, and each falls back to an empty
            // string when its registry value is missing.
            GetOSCaptionAndBuildFromRegistry(out Caption, out Build);

            ServicePack = GetOSServicePack();
            Architecture = GetOSArchitectureFromRegistry();
            // This must stay last: GetOSDescription reads Caption, Architecture, ServicePack and
            // Build, which would still be null if they were assigned after this line.
            Description = GetOSDescription();
        }

        private static void GetOSCaptionAndBuildFromRegistry(out string name, out string build)
        {
            RegistryKey keyWindowsNT = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            object productName = keyWindowsNT.GetValue("ProductName");
            name = productName != null ? (String)productName : String.Empty;
            object buildnumber = keyWindowsNT.GetValue("CurrentBuildNumber");
            build = buildnumber != null ? (String)buildnumber : String.Empty;
        }

        /// <summary>
        /// Builds a name from Environment.OSVersion rather than the registry. For example, version
        /// 6.1 on Win32NT gives "Windows 7". A major or minor number not listed here, or a non-NT
        /// platform, leaves just "Windows " with its trailing space.
        /// </summary>
        private static string GetOSCaptionLegacy()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            Version osVersion = osInfo.Version;
            string output = "Windows ";

            if (osInfo.Platform == PlatformID.Win32NT)
            {
                switch (osVersion.Major)
                {
                    case 3:
                        output += @"NT 3.51";
                        break;

                    case 4:
                        output += @"NT 4.0";
                        break;

                    case 5:
                        output += osVersion.Minor == 0 ? @"2000" : "XP";
                        break;

                    case 6:
                        if (osVersion.Minor == 0)
                        {
                            output += @"Vista";
                        }
                        else if (osVersion.Minor == 1)
                        {
                            output += @"7";
                        }
                        else if (osVersion.Minor == 2) //Works for both 8 and 8.1 based on the GetVersion() WIN32 api why the reason why there is no 8.1 string 
                        {
                            output += @"8";
                        }
                        break;
                }
            }

            return output;
        }

        private static string GetOSDescription()
        {
            // Appends only the non-empty parts, each with a leading space; e.g. Caption "Name",
            // Architecture "x64", an empty ServicePack and Build "1234" give "Name x64 build
            // 1234".
            StringBuilder strbld = new StringBuilder(Caption);

            if (!String.IsNullOrEmpty(Architecture))
            {
                strbld.AppendFormat(" {0}", Architecture);
            }

            if (!String.IsNullOrEmpty(ServicePack))
            {
                strbld.AppendFormat(" SP {0}", ServicePack);
            }

            if (!String.IsNullOrEmpty(Build))
            {
                strbld.AppendFormat(" build {0}", Build);
            }

            return strbld.ToString();
        }

        /// <summary>
        /// The ServicePack property doesn't work in Service mode.
        /// </summary>
        /// <returns>Service Pack string specifying the last installed Service Pack on the system.
        /// Empty string if No service pack is installed. Examples: "", "Service Pack 1", "Service Pack 2", "Service Pack 3", etc.</returns>
        private static string GetOSServicePack()
        {
            string sp = Environment.OSVersion.ServicePack;

            // A null, empty or single-space string is reported as empty, so GetOSDescription
            // leaves out its SP part.
            if (!String.IsNullOrEmpty(sp) && sp.ToString() != " ")
            {
                return sp;
            }

            return String.Empty;
        }

        private static string GetOSArchitectureFromRegistry()
        {
            RegistryKey keyWindowsNT = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
            string sysProc = (String)keyWindowsNT.GetValue("PROCESSOR_ARCHITECTURE");

            // The "86" test runs first, so a value containing both digit pairs is reported as x86;
            // a value such as "AMD64" yields x64, and anything else yields an empty string.
            if (sysProc.Contains(@"86"))
            {
                return @"x86";
            }
            if (sysProc.Contains(@"64"))
            {
                return @"x64";
            }

            return String.Empty;
        }
    }
}
