#region

using System.Management;
using Microsoft.Win32;

#endregion

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Allows for querying and testing systems for installed Operating System patches
    /// </summary>
    public static class WindowsPatchFinder
    {
        private const string KBMainPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string KBWow64Path = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        private const string HotFixQuery = @"select * from Win32_QuickFixEngineering";

        private const string DisplayName = @"DisplayName";
        private const string HotFixID = @"HotFixID";

        /// <summary>
        /// Checks to see if a patch with the specified Windows Update kbName is installed
        /// </summary>
        public static bool IsKBInstalled(string kbName)
        {
            //Check both the Wow64 and Native paths for the kbName
            if(FindRegistryValueContaining(KBMainPath, DisplayName, kbName))
            {
                return true;
            }
            if(FindRegistryValueContaining(KBWow64Path, DisplayName,kbName))
            {
                return true;
            }
            //Fallback to WMI (will only work for OS HotFixes)
            return FindKBWithWMI(kbName);
        }

        /// <summary>
        /// Iterates over a the keys at the specified registry path searching each child key for a certain value name containing the kbName
        /// </summary>
        public static bool FindRegistryValueContaining(string registryPath, string valueName, string valueText)
        {
            using (var uninstallRegistryKey = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (uninstallRegistryKey == null)
                    return false;
                foreach (var subkeyName in uninstallRegistryKey.GetSubKeyNames())
                {
                    using (var currentRegistryKey = uninstallRegistryKey.OpenSubKey(subkeyName))
                    {
                        try
                        {
                            var kb = currentRegistryKey.GetValue(valueName) as string;
                            if (!string.IsNullOrEmpty(kb) && kb.Contains(valueText))
                            {
                                return true;
                            }
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch
                        {
                            // do nothing.
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the WMI interface to query for OS HotFix updates with a matching kbName
        /// </summary>
        public static bool FindKBWithWMI(string kbName)
        {
            var query = new ObjectQuery(HotFixQuery);
            var searcher = new ManagementObjectSearcher(query);
            searcher.Options.UseAmendedQualifiers = true;

            var searchResults = searcher.Get();

            foreach (ManagementObject line in searchResults)
            {
                foreach (PropertyData item in line.Properties)
                {
                    if (item.Name == HotFixID && line[item.Name].ToString() == kbName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
