using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Seagull.Framework.Win32;
using Kernel32 = Seagull.Framework.Win32.Kernel32;

namespace Seagull.Framework.OS
{
    /// <summary>
    /// Provides helper-methods working with system and accessing hardware-resources.
    /// </summary>
    public class SystemUtility
    {
        #region Process

        /// <summary>
        /// Retrieves the full path of the current running application.
        /// </summary>
        /// <returns>Full path of the current running application on success.</returns>
        public static string GetCurrentProcessPath()
        {
            // Any failure of the process query falls back to the entry assembly's location.
            try
            {
                return GetProcessPath(Process.GetCurrentProcess());
            }
            catch
            {
                // fall back with EntryAssembly's Location if GetProcessPath failed
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                {
                    // GetEntryAssembly returns null when the process was started from unmanaged
                    // code; the original exception is rethrown then.
                    throw;
                }
                return assembly.Location;
            }
        }

        /// <summary>
        /// Retrieves the full path of the executable file of the specified process.
        /// </summary>
        /// <param name="process">A reference to the System.Diagnostics.Process
        /// instance to retrieve process path.</param>
        /// <returns>Full path of the executable file of the specified process
        /// on success; String.Empty if the process is null.</returns>
        public static string GetProcessPath(Process process)
        {
            if (process == null)
            {
                return string.Empty;
            }

            // Windows Vista and later (major version 6+) use the limited-query access right, which
            // needs less privilege than reading MainModule. That right does not exist on earlier
            // versions.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                return GetExecutablePathByProcessId(process.Id);
            }

            return process.MainModule.FileName;
        }

        /// <summary>
        /// Retrieves full path of the executable file of the process that corresponding to
        /// the specified process identifier.
        /// </summary>
        /// <param name="processId">Process identifier</param>
        /// <returns>Full path of the executable file of the process that corresponding to
        /// the specified process identifier.</returns>
        /// <exception cref="Win32Exception">The process can't be opened or its image name can't be queried.</exception>
        private static string GetExecutablePathByProcessId(int processId)
        {
            // Buffer of 1024 characters; an image path longer than this makes the query fail and
            // ends in a Win32Exception.
            StringBuilder builder = new StringBuilder(1024);

            IntPtr hProcess = Kernel32.OpenProcess(Kernel32.ProcessAccessRights.PROCESS_QUERY_LIMITED_INFORMATION, false, (uint)processId);
            if (hProcess != IntPtr.Zero)
            {
                try
                {
                    // Passed in as the buffer size and set on return to the number of characters
                    // written.
                    int capacity = builder.Capacity;
                    if (Kernel32.QueryFullProcessImageName(hProcess, 0, builder, out capacity))
                    {
                        return builder.ToString();
                    }
                }
                finally
                {
                    // The handle is closed whether the query succeeds or fails.
                    Kernel32.CloseHandle(hProcess);
                }
            }

            // Reached when either the open or the query fails; carries the last Win32 error code.
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        #endregion
    }
}
