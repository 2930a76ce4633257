using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Win32;

using Seagull.Framework.Logging;
using Seagull.Framework.Properties;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Provides methods for accessing and manipulating default printer settings on the
    /// Windows system level.
    /// </summary>
    public class DefaultPrinterSetupUtility
    {
        private static Log _logger = new Log();

        /// <summary>
        /// Byte values because the native registry call takes BOOL-like byte flags.
        /// </summary>
        private const byte TRUE = 1;
        private const byte FALSE = 0;

        private const int HwndBroadcast = 0xffff;

        // All of the changes we're interested in are expected to go to the Local Machine hive; however we also check the 
        // Current User hive since it is possible as a non-admin user to change the settings there as well.
        // In either case, they may be overwritten by settings that happen to come to the Local Machine hive afterwards.
        private const uint REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;
        /// <summary>
        /// Lets the notification stay registered after the registering thread exits, since the
        /// monitor task may run on pool threads.
        /// </summary>
        private const uint REG_NOTIFY_THREAD_AGNOSTIC = 0x10000000;

        // The top level BarTender Printer Settings.
        private const string PrinterSettingsKey = @"SOFTWARE\Seagull Scientific\BarTender\PrinterSettings";

        // The subkey for the share printer setting.
        private const string ShareDefaultPrinterKeyName = "ShareDefaultPrinter";

        // The subkey for the all users share printer setting.
        private const string AllUsersShareDefaultPrinterKeyName = "AllUsersShareDefaultPrinter";

        // The subkey for the default printer setting.
        private const string DefaultPrinterKeyName = "DefaultPrinter";

        // Whether SYSTEM user launched the service
        private static bool _isSystemUser = false;

        // Wait task for monitoring the printer settings in the registry
        private static System.Threading.ManualResetEvent _monitorExitEvent = null;
        /// <summary>
        /// Set and cleared together with _monitorExitEvent; a non-null exit event is what marks
        /// monitoring as active.
        /// </summary>
        private static System.Threading.Tasks.Task _printerSettingsMonitor = null;

        [DllImport("Winspool.drv", PreserveSig = true)]
        private static extern bool SetDefaultPrinter(string printerName);

        /// <summary>
        /// Declared but not called in this file; used for broadcast notifications with
        /// HwndBroadcast.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]

        private static extern bool SendNotifyMessage(int hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint RegisterWindowMessage(string message);

        /// <summary>
        /// With fAsynchronous set to 1 the call returns at once and signals hEvent on the next
        /// change; each registration fires only once and must be renewed.
        /// </summary>
        [DllImport("advapi32.dll")]
        static extern uint RegNotifyChangeKeyValue(IntPtr hKey, byte bWatchSubtree, uint dwNotifyFilter, IntPtr hEvent, byte fAsynchronous);

        /// <summary>
        /// Starts watching the PrinterSettings registry key and calls 
        /// given action when we notice that value under the key was changed.
        /// </summary>
        /// <param name="notifyPrinterSettingsChanged">Action to call to notify that printer settings were changed.</param>
        public static void StartWatchingPrinterSettingsRegistry(
            Action notifyPrinterSettingsChanged)
        {
            // Already monitoring?
            if (null != _monitorExitEvent)
            {
                // Not thread safe: two callers at once can both pass this check and start two
                // monitors.
                return;
            }

            // Created before the task starts so StopWatchingPrinterSettingsRegistry can signal it
            // even before the task runs.
            _monitorExitEvent = new System.Threading.ManualResetEvent(false);

            // Make sure PrinterSettings\Share* values exist before trying to watch the registry key.
            // (We don't care what this designation really is, as long as it exists.)
            SetDefaultPrinterSettings(IsShareDefaultPrinter(), IsShareDefaultPrinterForAllUsers());

            System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            // SYSTEM has no loaded user hive of its own, so the current-user key is skipped for it
            // throughout.
            _isSystemUser = identity.IsSystem;

            // Create the current user subkey in the registry if it isn't SYSTEM user 
            // (which doesn't have the current user hive).
            if (!_isSystemUser)
            {
                // Creating the key here guarantees the OpenSubKey in the task finds it; a missing
                // key would give null and the notify call would throw.
                using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(
                    PrinterSettingsKey,
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    subKey.Close();
                }
            }

            // Start a task in order to check for changes to the default printer.  The registry
            // watching call runs asynchronously and signals events that the task waits on.
            _printerSettingsMonitor = Task.Factory.StartNew(delegate
            {
                // Monitor registry for changes and exceptions.
                using (RegistryKey localPrinterSettingsKey = Registry.LocalMachine.OpenSubKey(
                    PrinterSettingsKey,
                    RegistryKeyPermissionCheck.ReadSubTree,
                    System.Security.AccessControl.RegistryRights.Notify))
                {
                    // Stays null for SYSTEM; notifyForCurrentUser is then never set, so this key
                    // is never used.
                    using (RegistryKey currentUserPrinterSettingsKey = _isSystemUser ? null : Registry.CurrentUser.OpenSubKey(
                        PrinterSettingsKey,
                        RegistryKeyPermissionCheck.ReadSubTree,
                        System.Security.AccessControl.RegistryRights.Notify))
                    {
                        using (System.Threading.AutoResetEvent localChangedEvent = new System.Threading.AutoResetEvent(false))
                        {
                            using (System.Threading.AutoResetEvent currentUserChangedEvent = new System.Threading.AutoResetEvent(false))
                            {
                                // The events we watch for.
                                System.Threading.WaitHandle[] handles =
                                {
                                    localChangedEvent,
                                    currentUserChangedEvent,
                                    _monitorExitEvent
                                };

                                // Both hives start armed; after that only the hive that fired is
                                // re-armed, because the other registration is still pending.
                                bool notifyForLocal = true;
                                bool notifyForCurrentUser = !_isSystemUser;
                                bool exitMonitor = false;

                                while (!exitMonitor)
                                {
                                    //
                                    // Monitor both local machine and current user registry hives for changes.
                                    //
                                    if (notifyForLocal)
                                    {
                                        // The return code is ignored; a failed registration means
                                        // that hive is silently no longer watched.
                                        RegNotifyChangeKeyValue(
                                            localPrinterSettingsKey.Handle.DangerousGetHandle(),
                                            0,
                                            REG_NOTIFY_CHANGE_LAST_SET | REG_NOTIFY_THREAD_AGNOSTIC,
                                            localChangedEvent.SafeWaitHandle.DangerousGetHandle(),
                                            1);
                                    }

                                    if (notifyForCurrentUser)
                                    {
                                        RegNotifyChangeKeyValue(
                                            currentUserPrinterSettingsKey.Handle.DangerousGetHandle(),
                                            0,
                                            REG_NOTIFY_CHANGE_LAST_SET | REG_NOTIFY_THREAD_AGNOSTIC,
                                            currentUserChangedEvent.SafeWaitHandle.DangerousGetHandle(),
                                            1);
                                    }

                                    // Cleared so that a hive is only re-armed once its event
                                    // fires.
                                    notifyForLocal = notifyForCurrentUser = false;

                                    // Index order follows the handles array: 0 local machine, 1
                                    // current user, 2 exit.
                                    switch (System.Threading.WaitHandle.WaitAny(handles))
                                    {
                                        case 0:
                                            // Local changed
                                            // Keep the registry monitoring, but notify for new changes but only from the local machine hive
                                            notifyForLocal = true;
                                            // The callback runs on the monitor task; an exception
                                            // from it ends the task and stops monitoring.
                                            notifyPrinterSettingsChanged();

                                            break;

                                        case 1:
                                            // Current user changed
                                            // Keep the registry monitoring, but notify for new changes but only from the current user hive
                                            notifyForCurrentUser = true;
                                            notifyPrinterSettingsChanged();

                                            break;

                                        default:
                                            // Monitor exit event or an error
                                            exitMonitor = true;
                                            break;
                                    }
                                }

                                // Closing the key cancels its pending notification before the
                                // events are disposed.
                                localPrinterSettingsKey.Close();
                                currentUserPrinterSettingsKey?.Close();

                                localChangedEvent.Close();
                                currentUserChangedEvent.Close();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Stops monitoring the PrinterSettings registry key
        /// </summary>
        public static void StopWatchingPrinterSettingsRegistry()
        {
            // Nothing to do if we were never monitoring
            if (null != _monitorExitEvent)
            {
                // The order matters: the exit event is signalled and the task given time to leave
                // before the event is disposed under it.
                try
                {
                    _monitorExitEvent.Set();

                    // Let the task winddown
                    _printerSettingsMonitor.Wait(TimeSpan.FromMilliseconds(500));

                    // If the task has not finished within 500 ms it may still be using this event;
                    // any resulting exception is swallowed below.
                    _monitorExitEvent.Dispose();
                    _printerSettingsMonitor.Dispose();
                }
                catch
                {
                    // Not going to worry about any exceptions thrown here
                }
                finally
                {
                    // Cleared even on failure so a later StartWatchingPrinterSettingsRegistry can
                    // start a fresh monitor.
                    _printerSettingsMonitor = null;
                    _monitorExitEvent = null;
                }
            }
        }

        /// <summary>
        /// Gets the default printer name.
        /// </summary>
        /// <returns>The default printer name.</returns>
        public static string GetDefaultPrinterName()
        {
            // Stays empty when sharing is on, which makes IsPrinterInstalled false and falls
            // through to the Windows default.
            string printerName = string.Empty;

            // If we're NOT sharing a default printer, get the users account default printer instead of the machine default printer.
            // If none exists in the local registry, fall back to the BarTender default in the machine registry (which may not
            // exist).
            if (!IsShareDefaultPrinter())
            {
                if (!IsShareDefaultPrinterForAllUsers())
                {
                    // Read only when neither setting shares; otherwise the machine-wide value is
                    // used.
                    printerName = GetDefaultPrinterNameInRegistry(Registry.CurrentUser);
                }

                if (string.IsNullOrWhiteSpace(printerName))
                {
                    // GetDefaultPrinterNameInRegistry can return null, which IsNullOrWhiteSpace
                    // handles.
                    printerName = GetDefaultPrinterNameInRegistry(Registry.LocalMachine);
                }
            }

            // Fall back to the physical machine's default printer if the printer found above
            // is not installed on the system.
            if (!IsPrinterInstalled(printerName))
            {
                // Also reached when the saved printer has been removed from the system.
                printerName = GetWindowsDefaultPrinterName();
            }

            return printerName;
        }

        /// <summary>
        /// Gets a string describing what the current default printer name looks like.
        /// </summary>
        /// <param name="defaultPrinterName">The default printer name.</param>
        /// <returns>A string describing the default printer name.</returns>
        public static string GetCurrentDefaultPrinterString(
            string defaultPrinterName)
        {
            // The resource string takes the printer name as {0}.
            return string.Format(Resources.IDS_PRNSTAT_DEFAULT, defaultPrinterName);
        }

        /// <summary>
        /// Sets the default printer name to the place in the registry we are using for the
        /// default printer name.
        /// </summary>
        /// <param name="printerName">The name of the printer to set to that place in the registry.</param>
        public static void SetDefaultPrinterName(
            string printerName)
        {
            // Do not do anything if the passed in string is empty.
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return;
            }

            // Writes to the same place GetDefaultPrinterName reads from, so a later read returns
            // this printer when it is installed.
            if (!IsShareDefaultPrinter())
            {
                if (!IsShareDefaultPrinterForAllUsers())
                {
                    SetDefaultPrinterNameInRegistry(Registry.CurrentUser, printerName);
                }
                else
                {
                    SetDefaultPrinterNameInRegistry(Registry.LocalMachine, printerName);
                }
            }
            else
            {
                SetWindowsDefaultPrinterName(printerName);
            }
        }

        /// <summary>
        /// Reads the registry to determine if BarTender is supposed to use the default Windows
        /// default printer.  BarTender has two registry entries, ShareDefaultPrinter and 
        /// AllUsersShareDefaultPrinter, to determine where it should look for the default printer,
        /// the Windows default printer or the BarTender implementation of the default printer.  This
        /// method reads the ShareDefaultPrinter regitry entry to determine if the printer should be
        /// shared.
        /// </summary>
        /// <returns>True if the BarTender software shares the default printer with the Windows
        /// system, false otherwise.  This routine also returns true if it is unable to determine
        /// sharing information.</returns>
        public static bool IsShareDefaultPrinter()
        {
            // A missing key or empty value counts as sharing; only a non-empty value other than
            // "Yes" in any case turns it off.
            bool shareDefaultPrinter = true;

            RegistryKey barTenderRegistryKey = Registry.LocalMachine.OpenSubKey(PrinterSettingsKey);

            if (barTenderRegistryKey != null)
            {
                // A non-string value such as a DWORD becomes null and therefore counts as sharing.
                string value = barTenderRegistryKey.GetValue(ShareDefaultPrinterKeyName, null) as string;

                if
                (
                    !string.IsNullOrWhiteSpace(value) &&
                    !value.Equals("Yes", StringComparison.OrdinalIgnoreCase)
                )
                {
                    shareDefaultPrinter = false;
                }

                barTenderRegistryKey.Close();
            }

            return shareDefaultPrinter;
        }

        /// <summary>
        /// Reads the registry to determine if BarTender is supposed to use the default BarTender
        /// default printer for all users (or service and client applications).  BarTender has two
        /// registry entries, ShareDefaultPrinter and AllUsersShareDefaultPrinter, to determine 
        /// where it should look for the default printer, the Windows default printer or the 
        /// BarTender implementation of the default printer.  This method reads the 
        /// AllUsersShareDefaultPrinter regitry entry to determine if the printer should be shared with
        /// all users on the machine.
        /// </summary>
        /// <returns>True if the BarTender software shares the default printer with all custromers
        /// of the software, false otherwise.  This routine also returns true if it is unable to 
        /// determine sharing information.</returns>
        public static bool IsShareDefaultPrinterForAllUsers()
        {
            // Same rule as IsShareDefaultPrinter: missing or empty means true.
            bool shareForAllUsers = true;

            RegistryKey barTenderRegistryKey = Registry.LocalMachine.OpenSubKey(PrinterSettingsKey);

            if (barTenderRegistryKey != null)
            {
                string value = barTenderRegistryKey.GetValue(AllUsersShareDefaultPrinterKeyName, null) as string;

                if
                (
                    !string.IsNullOrWhiteSpace(value) &&
                    !value.Equals("Yes", StringComparison.OrdinalIgnoreCase)
                )
                {
                    shareForAllUsers = false;
                }

                barTenderRegistryKey.Close();
            }

            return shareForAllUsers;
        }

        /// <summary>
        /// Sets the value of the registry keys shareDefaultPrinter and shareForAllUsers.
        /// </summary>
        /// <param name="shareDefaultPrinter">true if BarTender should use the default
        /// Windows default printer, false if BarTender should use the BarTender settings for 
        /// the default printer.</param>
        /// <param name="shareForAllUsers">>true if BarTender should share the default printer
        /// with all users of the software, false otherwise.</param>
        public static void SetDefaultPrinterSettings(
            bool shareDefaultPrinter,
            bool shareForAllUsers)
        {
            // Writes to the local machine hive, which needs administrator rights; failures are
            // only logged.
            SetShareDefaultPrinter(shareDefaultPrinter);
            SetShareDefaultPrinterForAllUsers(shareForAllUsers);
        }

        /// <summary>
        /// Determines whether the passed in printer name is the Name of a printer that is found on the 
        /// current machine.
        /// </summary>
        /// <param name="printerName">The printer name.</param>
        /// <returns>true if the printer is installed; false otherwise.</returns>
        public static bool IsPrinterInstalled(string printerName)
        {
            // A null or blank name is never installed.
            bool retValue = false;

            if (!string.IsNullOrWhiteSpace(printerName))
            {
                try
                {
                    // Address the scenario where we require native BarTender printer drivers in 'enhanced processing'
                    // since we cannot enumerate Win32 printers.
                    foreach (PrinterInformation printerInfo in PrinterUtility.GetPrinterInfoList(
                        PrinterInfoListSources.BartenderNativePrinters,
                        PrinterInfoListContentFilter.IncludePrinterName,
                        PrinterInfoListPrinterFilter.NormalList))
                    {
                        // Names compare case-insensitively, matching how the registry values are
                        // compared elsewhere here.
                        if (printerInfo.PrinterName.Equals(printerName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                    // Now check for matches with Win32 printers that are available on the system.
                    foreach (PrinterInformation printerInfo in PrinterUtility.GetPrinterInfoList(
                        PrinterInfoListSources.Win32Printers,
                        PrinterInfoListContentFilter.IncludePrinterName,
                        PrinterInfoListPrinterFilter.NormalList))
                    {
                        if (printerInfo.PrinterName.Equals(printerName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception excep)
                {
                    _logger.Assert("Exception while checking if printer is intalled - {0}", excep.Message);
                    return false;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Gets the name of the default print stored in the passed in RegistryKey.
        /// </summary>
        /// <param name="registryKey">The RegistryKey that contains a PrinterSettings
        /// registry entry.</param>
        /// <returns>The default printer or null if the entry was not found.</returns>
        public static string GetDefaultPrinterNameInRegistry(
            RegistryKey registryKey)
        {
            // The default value to use if we don't find the entry.
            string retValue = string.Empty;

            if (registryKey != null)
            {
                using (RegistryKey bartenderPrinterSettingsKey = registryKey.OpenSubKey(PrinterSettingsKey))
                {
                    if (bartenderPrinterSettingsKey != null)
                    {
                        // A missing value gives null, not the empty default, so callers must
                        // handle both.
                        retValue = bartenderPrinterSettingsKey.GetValue(DefaultPrinterKeyName, null) as string;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Gets the name of the default printer.
        /// </summary>
        /// <returns>The name of the default printer.</returns>
        public static string GetWindowsDefaultPrinterName()
        {
            string defaultPrinterName = PrinterUtility.GetWindowsDefaultPrinterName();

            return defaultPrinterName;
        }

        /// <summary>
        /// Sets the regkey value to the passed in shareDefaultPrinter string.
        /// </summary>
        /// <param name="shareDefaultPrinter">true if BarTender should share it's default
        /// printer with the default Windows default printer, false otherwise.</param>
        private static void SetShareDefaultPrinter(
            bool shareDefaultPrinter)
        {
            const string shareDefaultPrinterYes = "Yes";
            const string shareDefaultPrinterNo = "No";

            try
            {
                RegistryKey barTenderRegistryKey = Registry.LocalMachine.CreateSubKey(
                    PrinterSettingsKey,
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                                
                if (barTenderRegistryKey != null)
                {
                    // Writes only when the stored value differs, so unchanged settings do not fire
                    // the registry monitor.
                    string value = shareDefaultPrinter ? shareDefaultPrinterYes : shareDefaultPrinterNo;

                    string valueToCheck = barTenderRegistryKey.GetValue(ShareDefaultPrinterKeyName, null) as string;

                    if (string.IsNullOrWhiteSpace(valueToCheck) ||
                        !valueToCheck.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        barTenderRegistryKey.SetValue(ShareDefaultPrinterKeyName, value);
                    }

                    barTenderRegistryKey.Close();
                }
            }
            catch (Exception e)
            {
                _logger.Assert(e.Message);
            }
        }

        /// <summary>
        /// Sets the value for the default printer to the passed in string.
        /// </summary>
        /// <param name="shareForAllUsers">true if BarTender should share the default printer
        /// to all users of the BarTender software, false otherwise.</param>
        private static void SetShareDefaultPrinterForAllUsers(
            bool shareForAllUsers)
        {
            const string shareDefaultPrinterYes = "Yes";
            const string shareDefaultPrinterNo = "No";

            try
            {
                RegistryKey barTenderRegistryKey = Registry.LocalMachine.CreateSubKey(
                    PrinterSettingsKey,
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                                
                if (barTenderRegistryKey != null)
                {
                    // Same write-only-on-change rule as SetShareDefaultPrinter.
                    string value = shareForAllUsers ? shareDefaultPrinterYes : shareDefaultPrinterNo;

                    string valueToCheck = barTenderRegistryKey.GetValue(AllUsersShareDefaultPrinterKeyName, null) as string;

                    if (string.IsNullOrWhiteSpace(valueToCheck) ||
                        !valueToCheck.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        barTenderRegistryKey.SetValue(AllUsersShareDefaultPrinterKeyName, value);
                    }

                    barTenderRegistryKey.Close();
                }
            }
            catch (Exception e)
            {
                _logger.Assert(e.Message);
            }
        }

        /// <summary>
        /// Sets the name of the location to store the default printer name.
        /// </summary>
        /// <param name="registryKey">The RegistryKey that contains a PrinterSettings
        /// registry entry.</param>
        /// <param name="printerName">The default printer name to set.</param>
        private static void SetDefaultPrinterNameInRegistry(
            RegistryKey registryKey,
            string printerName)
        {
            try
            {
                if (registryKey != null)
                {
                    RegistryKey bartenderPrinterSettingsKey = registryKey.CreateSubKey(
                        PrinterSettingsKey,
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
                                
                    if (bartenderPrinterSettingsKey != null)
                    {
                        string valueToCheck = bartenderPrinterSettingsKey.GetValue(DefaultPrinterKeyName, null) as string;
                        // Skipping an unchanged write avoids a needless change notification to the
                        // registry monitor.
                        if (string.IsNullOrWhiteSpace(valueToCheck) ||
                            !valueToCheck.Equals(printerName, StringComparison.OrdinalIgnoreCase))
                        {
                            bartenderPrinterSettingsKey.SetValue(DefaultPrinterKeyName, printerName);
                        }

                        bartenderPrinterSettingsKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Assert(e.Message);
            }
        }

        private static void SetWindowsDefaultPrinterName(
            string printerName)
        {
            string defaultPrinterName = GetWindowsDefaultPrinterName();

            try
            {
                // SetDefaultPrinter reports failure by its return value, which is ignored; the
                // catch only covers a marshalling or loading exception.
                SetDefaultPrinter(printerName);
            }
            catch (Exception)
            {
                SetDefaultPrinter(defaultPrinterName);
            }
        }
    }
}
