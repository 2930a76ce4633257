/*
 * Collects static printer helpers for Windows. These read status bit flags, launch the system
 * printer dialogs and wizards through rundll32, explorer and control, and build or split UNC
 * printer paths. They also check whether a printer is local, connected or the default, and get or
 * create a per-machine GUID in the registry. A printer counts as local when its name has no
 * leading backslash. On a cluster, every computer is treated as remote, so paths always carry a
 * computer name. Most query helpers trace exceptions and return false; the GUID helper traces and
 * rethrows.
 */
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Net;
using Microsoft.Win32;

using Seagull.Framework;
using Seagull.Framework.OS;
using Seagull.Framework.Utility;

namespace Maestro
{
    public static class PrinterUtility
    {

        #region PrinterStatusSeverity Enumeration

        public enum PrinterStatusSeverity
        {
            Normal,
            Warning,
            Error
        }

        #endregion


        #region PrinterStatusFlags Enumeration

        [Flags]
        private enum PrinterStatusFlags : uint
        {
#pragma warning disable 1591
            PRINTER_STATUS_PAUSED           = 0x01,

            PRINTER_STATUS_OFFLINE          = 0x80,
            PRINTER_STATUS_PRINTING         = 0x400,
#pragma warning restore 1591
        }

        #endregion


        #region Printer Status

        /// <summary>
        /// Tests the highest bit first, so a value with both top bits set (0xC0000000) is an Error.
        /// Only the top bit gives Error; the next bit alone gives Warning, and any other value
        /// gives Normal.
        /// </summary>
        public static PrinterStatusSeverity GetPrinterStatusSeverity(uint extendedStatusFlags)
        {
            if ((extendedStatusFlags & 0x80000000) != 0)
                return PrinterStatusSeverity.Error;

            if ((extendedStatusFlags & 0x40000000) != 0)
                return PrinterStatusSeverity.Warning;

            return PrinterStatusSeverity.Normal;
        }


        public static bool IsPrinterStatusPaused(uint statusFlags)
        {
            return (statusFlags & (uint)PrinterStatusFlags.PRINTER_STATUS_PAUSED) != 0;
        }

        public static bool IsPrinterStatusOffline(uint statusFlags)
        {
            return (statusFlags & (uint)PrinterStatusFlags.PRINTER_STATUS_OFFLINE) != 0;
        }

        public static bool IsPrinterStatusPrinting(uint statusFlags)
        {
            return (statusFlags & (uint)PrinterStatusFlags.PRINTER_STATUS_PRINTING) != 0;
        }

        #endregion


        #region Wizards, Dialogs, etc.

        private static void RunDLL32(string arguments)
        {
            System.Diagnostics.Process.Start(SystemInfo.RunDll32Path, arguments);
        }

        public static void ServerProperties(string computerName)
        {
            // Major version 6 and above passes the computer with /c; older systems pass it with
            // /n.
            if (Environment.OSVersion.Version.Major >= 6) // Vista Version is also 6
                RunDLL32(String.Format("printui.dll,PrintUIEntry /s /c\\\\{0}", computerName));
            else
                RunDLL32(String.Format("printui.dll,PrintUIEntry /s /n\\\\{0}", computerName));
        }

        public static void PrintersFolder(string computerName)
        {
            // The local Printers folder opens through control.exe. A remote computer's folder
            // opens in explorer at that computer's UNC path followed by a shell namespace GUID.
            if (IsComputerLocal(computerName))
                System.Diagnostics.Process.Start(SystemInfo.ControlPath, @"Printers");
            else
            {
                string computerArgument = "/n,\\\\" + computerName + "\\::{2227A280-3AEA-1069-A2DE-08002B30309D}";
                System.Diagnostics.Process.Start(SystemInfo.ExplorerPath, computerArgument);
            }
        }

        public static void AddPrinterWizard(string computerName)
        {
            RunDLL32(String.Format("printui.dll,PrintUIEntry /il /c\\\\{0}", computerName));
        }

        public static void AddDriverWizard(string computerName)
        {
            RunDLL32(String.Format("printui.dll,PrintUIEntry /id /c\\\\{0}", computerName));
        }

        public static void PrinterProperties(string printerName)
        {
            RunDLL32(String.Format("printui.dll,PrintUIEntry /n\"{0}\" /p", printerName));
        }

        public static void PrintingPreferences(string printerName)
        {
            RunDLL32(String.Format("printui.dll,PrintUIEntry /n\"{0}\" /e", printerName));
        }

        public static void PrinterQueue(string printerName)
        {
            RunDLL32(String.Format("printui.dll,PrintUIEntry /n\"{0}\" /o", printerName));
        }

        public static void PrintTestPage(string printerName)
        {
            RunDLL32(String.Format("printui.dll,PrintUIEntry /n\"{0}\" /k", printerName));
        }
        #endregion


        #region Utility Functions

        /// <summary>
        /// On a cluster, IsComputerLocal always returns false, so the name is prefixed with the
        /// cluster's computer name. For example, "Label1" becomes "\\node\Label1". Otherwise the
        /// bare name is returned.
        /// </summary>
        public static string PrinterPath(string printerName)
        {
            if (ComputerUtility.IsClustered())
                return PrinterUtility.PrinterPath(ComputerUtility.ComputerName, printerName);

            return printerName;
        }

        public static string PrinterPath(string computerName, string printerName)
        {
            if (IsComputerLocal(computerName))
                return printerName;

            return @"\\" + computerName + @"\" + printerName;
        }

        /// <summary>
        /// Keeps the text after the last backslash: "\\srv\Label1" gives "Label1". A name without a
        /// backslash is returned unchanged.
        /// </summary>
        public static string StripComputerName(string printerName)
        {
            int i;
            if ((i = printerName.LastIndexOf('\\')) >= 0)
                return printerName.Substring(i + 1);

            return printerName;
        }

        /// <summary>
        /// Returns false on a cluster even for this machine's own name. Otherwise it does a
        /// case-insensitive match against the host name.
        /// </summary>
        public static bool IsComputerLocal(string computerName)
        {
            if (ComputerUtility.IsClustered())
                return false;

            if (StringUtility.EqualInvariantCultureIgnoreCase(computerName, _hostName))
                return true;

            return false;
        }


        /// <summary>
        /// The monitor makes the read-or-create step atomic within this process, so concurrent
        /// first callers all get the same GUID. A new GUID is written in braced "B" format.
        /// Registry errors are traced and rethrown, and the monitor is released in the finally
        /// block either way.
        /// </summary>
        public static string GetLocalComputerGuid()
        {
            string computerGuid = null;

            try
            {
                System.Threading.Monitor.Enter(_computerGuidMonitor);

                using (RegistryKey key = RegistryUtility.CreateKey(Storage.Registry.RootName, "Root:Computer"))
                {
                    object data = key.GetValue("Computer GUID");

                    if (data != null)
                    {
                        computerGuid = data.ToString();
                    }
                    else
                    {
                        //Computer GUID not found, create new value
                        computerGuid = Guid.NewGuid().ToString("B");
                        key.SetValue("Computer GUID", computerGuid);    //Generate new GUID
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("PrinterUtility.GetLocalComputerGuid: Registry access failure.  " +
                    "Exception Message: {0}\n", ex.Message);
                throw;
            }
            finally
            {
                System.Threading.Monitor.Exit(_computerGuidMonitor);
            }

            return computerGuid;
        }

        /// <summary>
        /// Requires a non-empty name, since it reads the first character. Any name starting with a
        /// backslash counts as a network connection.
        /// </summary>
        public static bool IsPrinterLocal(string printerName)
        {
            return (printerName[0] != '\\');
        }

        /// <summary>
        /// Local printers are always reported as connected. A network name counts only if it
        /// appears, ignoring case, among the installed printers that are themselves network
        /// connections. An exception is traced and the method returns false.
        /// </summary>
        public static bool IsPrinterConnected(string printerName)
        {
            try
            {
                if (IsPrinterLocal(printerName))
                    return true;

                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    if (PrinterUtility.IsPrinterLocal(printer) == false &&
                        StringUtility.EqualInvariantCultureIgnoreCase(printer, printerName))
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("PrinterUtility.IsPrinterConnected: Exception Message: {0}\n", ex.Message);
            }

            return false;
        }

        // Purpose: To see if the printer is the default printer or not.
        public static bool IsDefaultPrinter(string printerName)
        {
            try
            {
                // Assigning the name to a fresh PrinterSettings selects that printer, so
                // IsDefaultPrinter answers for it.
                PrinterSettings printerSettings = new PrinterSettings();
                printerSettings.PrinterName = printerName;

                return printerSettings.IsDefaultPrinter;
            }
            catch (Exception ex)
            {
                Trace.TraceError("PrinterUtility.IsDefaultPrinter: Exception Message: {0}\n", ex.Message);
            }

            return false;
        }

        // Purpose: To see if printer is File port or not based on port type.
        public static bool IsFilePort(string portName)
        {
            // Exactly "FILE:" or any name containing a drive-style ":\" such as "C:\out.prn"
            // counts as a file port. A null portName throws on Contains.
            if ((portName == "FILE:") || (portName.Contains(@":\")))
                return true;

            return false;
        }

        #endregion


        #region Private Members

        /// <summary>
        /// Not lowercased, unlike the copy in Channel; comparisons use a case-insensitive match.
        /// </summary>
        private static string _hostName = System.Net.Dns.GetHostName();
        private static readonly object _computerGuidMonitor = new object();

        #endregion
    }
}
