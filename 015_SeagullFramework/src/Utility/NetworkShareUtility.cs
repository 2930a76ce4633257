using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Utility class for enumerating the share names that a user has access to on other hosts.
    /// </summary>
    public class NetworkShareUtility
    {
        // These defs are taken from lmshare.h
        protected const int MAX_PATH = 260;
        /// <summary>
        /// Zero is the success code NetShareEnum returns; anything else is a Win32 or network error
        /// code.
        /// </summary>
        protected const int NO_ERROR = 0;
        protected const int ERROR_ACCESS_DENIED = 5;
        protected const int ERROR_WRONG_LEVEL = 124;
        protected const int ERROR_MORE_DATA = 234;
        protected const int ERROR_NOT_CONNECTED = 2250;
        protected const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        protected const int MAX_SI50_ENTRIES = 20;

        /// <summary>
        /// Native DLL function for enumerating network shares
        /// </summary>
        /// <param name="lpServerName">Name of the server that is being queried</param>
        /// <param name="dwLevel">The info lvel for getting info on the shares.</param>
        /// <param name="lpBuffer">A pointer to a SHARE_INFO_1 struct with share info</param>
        /// <param name="dwPrefMaxLen">The maximum length in bytes that the function should return. Alloc -1 to aquire all the data.</param>
        /// <param name="entriesRead">The number of entries read from the server</param>
        /// <param name="totalEntries">The number of entries left unread</param>
        /// <param name="hResume">A value to resume from</param>
        /// <returns></returns>
        [DllImport("netapi32", CharSet = CharSet.Unicode)]
        protected static extern int NetShareEnum(
             string lpServerName,
             int dwLevel,
             out System.IntPtr lpBuffer,
             int dwPrefMaxLen,
             out int entriesRead,
             out int totalEntries,
             ref int hResume);

        /// <summary>
        /// Free memory allocated by native DLL functions
        /// </summary>
        /// <param name="lpBuffer"></param>
        /// <returns></returns>
        [DllImport("netapi32")]
        protected static extern int NetApiBufferFree(System.IntPtr lpBuffer);

        /// <summary>
        /// A delegate for functions that convert from a native param to an usable param
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="R"></typeparam>
        /// <param name="param"></param>
        /// <returns></returns>
        public delegate R Func<T, R>(T param);

        /// <summary>
        /// The share types that are members of this enum are also members of the user
        /// defined unicode types that NetShareEnum can return.
        /// </summary>
        public enum ShareType
        {
            Disk = 0,
            Printer = 1,
            Device = 2,
            IPC = 3,
            /// <summary>
            /// The special-share bit is the high bit, so a share that is both disk and special
            /// reads back as a value other than Disk and will not match a plain ShareType
            /// comparison.
            /// </summary>
            Special = unchecked((int)0x80000000)
        }

        /// <summary>
        /// This struct is taken from lmshare.h and defines the data returned in the buffer by NetShareEnum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct SHARE_INFO_1
        {
            /// <summary>
            /// Field order and string marshalling must match the native layout exactly, because
            /// entries are read by stepping through the buffer by the size of this struct.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public ShareType ShareType;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
        }

        /// <summary>
        /// This struct is taken from lmshare.h and defines the data returned in the buffer by NetShareEnum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct SHARE_INFO_2
        {
            /// <summary>
            /// Same layout rule as SHARE_INFO_1; this struct is declared but the enumeration calls
            /// here only ask for level 1.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public ShareType ShareType;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
            public int Permissions;
            public int MaxUsers;
            public int CurrentUsers;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Path;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Password;
        }

        /// <summary>
        /// Determines if the user has access to the IPC$ share on the server.
        /// </summary>
        /// <param name="serverName">The server to check.</param>
        /// <returns>True if the user has access to the IPC$ share.</returns>
        public static bool HaveAccessToShare(string serverName)
        {
            bool haveAccess = false;

            // Level 1 means the buffer holds SHARE_INFO_1 entries.
            int dwLevel = 1;
            int entriesRead;
            int totalRead = 0;
            uint error = 0;
            int hResume = 0;

            IntPtr pBuffer = IntPtr.Zero;

            try
            {
                // A preferred length of -1 asks for all entries in one call, so no resume loop is
                // needed.
                error = (uint)NetShareEnum(serverName, dwLevel, out pBuffer, -1, out entriesRead, out totalRead, ref hResume);

                // Access denied counts as access here: the server answered, so it is reachable
                // even though listing was refused. A successful call with zero entries counts as
                // no access.
                if ((NO_ERROR == error && entriesRead > 0) || ERROR_ACCESS_DENIED == error)
                {
                    haveAccess = true;
                }
            }
            catch
            {
            }
            finally
            {
                // Always free up the buffer that may have been allocated.
                if (IntPtr.Zero != pBuffer)
                {
                    // The native call owns this buffer; it must be released with NetApiBufferFree,
                    // not with Marshal.FreeHGlobal.
                    NetApiBufferFree(pBuffer);
                }
            }

            return haveAccess;
        }

        /// <summary>
        /// Enumerates the shares that the user has access to.
        /// </summary>
        /// <param name="serverName">The server name to enumerate from, includes the leading slashes.</param>
        /// <param name="shareTypes">The types of shares to get.</param>
        /// <param name="includeServerName">Indicates if the server name should be part of the returned share name.</param>
        /// <returns></returns>
        public static List<string> EnumerateShareNames(string serverName, ShareType shareTypes, bool includeServerName = true)
        {
            IntPtr pBuffer = IntPtr.Zero;
            List<string> shareNames = new List<string>();

            // The native call is given the bare host name; leading and trailing backslashes are
            // removed so "\\host" and "host" behave the same, and the name is rebuilt below with
            // its own slashes.
            serverName = serverName.Trim(new char[] { '\\' });

            try
            {
                int totalRead;
                int entriesRead;
                int hResume = 0;

                // A null serverName throws on Trim above before this call is reached.
                uint retVal = (uint)NetShareEnum(serverName, 1, out pBuffer, -1, out entriesRead, out totalRead, ref hResume);

                // If we don't have permission then just return an empty list.
                if (ERROR_ACCESS_DENIED == retVal)
                {
                    // The finally block still runs on this early return, so any buffer is freed.
                    return shareNames;
                }

                if (NO_ERROR == retVal && entriesRead > 0)
                {
                    System.Type t = typeof(SHARE_INFO_1);
                    int structSize = Marshal.SizeOf(t);

                    // Pointers are stepped as 64-bit integers so the walk works in both 32- and
                    // 64-bit processes; each step is one SHARE_INFO_1, e.g. 24 bytes in a 64-bit
                    // process.
                    for (long i = 0, iptr = pBuffer.ToInt64(); i < entriesRead; ++i, iptr += structSize)
                    {
                        IntPtr pItem = new IntPtr(iptr);
                        SHARE_INFO_1 shareItem = (SHARE_INFO_1)Marshal.PtrToStructure(pItem, t);

                        // The type must match exactly, so only one ShareType value can be asked
                        // for per call; flags cannot be combined.
                        if (shareItem.ShareType == shareTypes && !string.IsNullOrEmpty(shareItem.NetName))
                        {
                            if (includeServerName)
                            {
                                // For server "host" and share "Labels" this yields
                                // "\\host\Labels".
                                shareNames.Add(string.Format("\\\\{0}\\{1}", serverName, shareItem.NetName));
                            }
                            else
                            {
                                shareNames.Add(shareItem.NetName);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Always free up the buffer that may have been allocated.
                if (IntPtr.Zero != pBuffer)
                {
                    NetApiBufferFree(pBuffer);
                }
            }

            return shareNames;
        }

        /// <summary>
        /// Runs a parameterized function asynchronously with a timeout. The function must return a result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="R"></typeparam>
        /// <param name="functionToExcute"></param>
        /// <param name="timeOut"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static R AsyncCall<T, R>(Func<T, R> functionToExcute, System.TimeSpan timeOut, T param)
        {
            // The state holds one flag that tells the cleanup callback whether the call timed out,
            // in which case the callback has to end the call itself.
            System.Object[] asyncState = new object[1] { false };

            // The flag in asyncState is read by AsyncCleanup when the call completes, possibly
            // long after this method has returned.
            System.IAsyncResult aRes = functionToExcute.BeginInvoke(param, new System.AsyncCallback(AsyncCleanup<T, R>), asyncState);

            // Wait for the request to storm in or timeout.
            if (aRes.AsyncWaitHandle.WaitOne(timeOut))
            {
                // EndInvoke here collects the result; the cleanup callback skips EndInvoke in this
                // case because the flag is still false.
                return functionToExcute.EndInvoke(aRes);
            }
            else
            {
                // Setting the flag hands the EndInvoke duty to the callback. If the call finishes
                // between the wait timing out and this line, the callback may see false and
                // EndInvoke is never called.
                asyncState[0] = true;
                // On timeout the caller cannot tell a default result from a real one.
                return default(R);
            }
        }

        /// <summary>
        /// Cleans up the return memory allocated from the functionToExecute in the async call
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="R"></typeparam>
        /// <param name="result"></param>
        private static void AsyncCleanup<T, R>(System.IAsyncResult result)
        {
            // The cast holds for results from delegate BeginInvoke, which are always AsyncResult.
            AsyncResult res = (AsyncResult)result;

            // Get the async state.
            object[] state = result.AsyncState as object[];
            if (null == state || state.Length < 1)
            {
                return;
            }

            // Guards the unboxing below against a state set up by some other caller.
            if (state[0].GetType() != typeof(bool))
            {
                return;
            }

            bool timedOut = (bool)state[0];

            Func<T, R> func = res.AsyncDelegate as Func<T, R>;

            if (null != func)
            {
                if (timedOut)
                {
                    // Get the result for the function and free the native memory.
                    try
                    {
                        func.EndInvoke(result);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
