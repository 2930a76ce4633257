/*
 * Reads registry data through the native API so a caller can choose the 32-bit or 64-bit registry
 * view whatever its own bitness. RegHive holds predefined root key handles. The two GetRegKey
 * shortcuts forward to the general overload with a view flag that is OR'ed into the access mask,
 * and EnumValues64 lists value names in the 64-bit view. Each method opens the key, reads, and
 * closes the handle in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Seagull.Framework.Utility
{
    /// <summary>Represents the possible values for the XT2 registry base key</summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724884(v=vs.85).aspx
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724885(v=vs.85).aspx
    /// </remarks>
    public static class RegHive
    {
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        /// <summary>
        /// HKLM and HKCU are short aliases holding the same handle values as the full names above
        /// them.
        /// </summary>
        public static UIntPtr HKLM = RegHive.HKEY_LOCAL_MACHINE;
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
        public static UIntPtr HKCU = RegHive.HKEY_CURRENT_USER;
    }

    /// <summary>
    /// To be used with a 64-bit OS, this class allows one to access 32-bit registry hive from a 64-bit application, and vise versa.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa384129(v=vs.85).aspx
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724911(v=vs.85).aspx
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724862(v=vs.85).aspx
    /// </remarks>
    public static class RegistryWOW6432
    {
        [DllImport("Advapi32.dll")]
        static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out UIntPtr phkResult);

        [DllImport("Advapi32.dll")]
        static extern uint RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll")]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, ref uint lpType, StringBuilder lpData, ref uint lpcbData);

        [DllImport("Advapi32.dll")]
        static extern uint RegEnumValue(UIntPtr hKey, UInt32 index, StringBuilder valueName, ref UInt32 valueNameLen, IntPtr reserved, IntPtr type, IntPtr data, IntPtr dataLen);

        public static string GetRegKey64(UIntPtr inHive, String inKeyName, string inPropertyName)
        {
            return RegistryWOW6432.GetRegKey64(inHive, inKeyName, RegistryOperation.WOW64_64Key, inPropertyName);
        }

        public static string GetRegKey32(UIntPtr inHive, String inKeyName, string inPropertyName)
        {
            // The general GetRegKey64 overload reads whichever view its flag selects, here the
            // 32-bit one.
            return RegistryWOW6432.GetRegKey64(inHive, inKeyName, RegistryOperation.WOW64_32Key, inPropertyName);
        }

        public static string GetRegKey64(UIntPtr inHive, string inKeyName, RegistryOperation in32or64key, string inPropertyName)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx
                const int KEY_QUERY_VALUE = 0x0001;
                uint resultCode = RegOpenKeyEx(inHive,
                    inKeyName,
                    0,
                    KEY_QUERY_VALUE | (int)in32or64key,
                    out hKey);
                // A nonzero result is a Win32 error from opening the key. It is reported as null,
                // so callers can tell an unopened key from the empty string returned after an
                // exception.
                if (resultCode != 0)
                    return null;

                uint lpType = 0;
                uint lpcbData = 1024;
                StringBuilder lpData = new StringBuilder(1024);
                // The buffer holds 1024 characters and lpcbData passes that size in. The return
                // code is not checked, so the result is whatever text the builder holds after the
                // call.
                RegQueryValueEx(hKey, inPropertyName, 0, ref lpType, lpData, ref lpcbData);

                string strValue = lpData.ToString();

                return strValue;
            }
            catch
            {
            }
            finally
            {
                // Runs on every path, including the early null return, so an opened key is always
                // closed.
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }

            return string.Empty;
        }

        public static String[] EnumValues64(UIntPtr inHive, String inKeyName)
        {
            const int KEY_QUERY_VALUE = 0x0001; //http://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx
            const int KEY_WOW64_64KEY = 0x0100; //http://msdn.microsoft.com/en-us/library/windows/desktop/aa384129(v=vs.85).aspx

            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();

            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                uint resultCode = RegOpenKeyEx(inHive,
                    inKeyName,
                    0,
                    KEY_QUERY_VALUE | KEY_WOW64_64KEY,
                    out hKey);

                if (resultCode != 0)
                    return null;

                StringBuilder valueName = new StringBuilder(1024);
                uint valueNameLen = 1024;
                uint index = 0;
                // index++ passes the current index before advancing. The loop stops at the first
                // nonzero status, such as when no values remain, and only names are read because
                // the type and data pointers are zero.
                while (RegEnumValue(hKey, index++, valueName, ref valueNameLen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) == 0)
                {
                    items.Add(valueName.ToString());
                    // The length is in/out and comes back as the name's length, so it is reset to
                    // the buffer size before the next call.
                    valueNameLen = 1024;
                }
            }
            catch
            {
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }

            // After an exception, the names gathered so far are still returned.
            return items.ToArray();
        }
    }
}
