/*
 * Wraps a pointer to a native LicenseKeyNative object, hands it to Module1 routines from Equals
 * and from the encrypt, decrypt and generate methods, and releases it with Module1.delete.
 * Passwords are passed as ANSI buffers and other text as UTF-16. Each buffer is freed in a finally
 * block, even when the native call throws. GetCommandLineKey instead derives a decimal string from
 * the current UTC minute and the machine name.
 */
using System;
using System.Runtime.InteropServices;

namespace Seagull.Interop
{
    public class LicenseKeyManaged : IDisposable
    {
        private IntPtr licenseKey;

        protected virtual void Dispose(bool disposing)
        {
            this.FreeLicenseKey();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            return;
        }

        private unsafe void FreeLicenseKey()
        {
            // Resetting to zero after the release lets both Dispose and the finalizer call this
            // without releasing a second time.
            if (this.licenseKey != IntPtr.Zero)
            {
                Module1.delete(this.licenseKey.ToPointer());
                this.licenseKey = IntPtr.Zero;
            }
            return;
        }

        ~LicenseKeyManaged()
        {
            this.FreeLicenseKey();
            return;
        }

        public override unsafe bool Equals(object obj)
        {
            LicenseKeyManaged other;
            bool result;
            // The exact runtime types must match. When they do, the result is whatever Module1.aah
            // returns for the two native pointers.
            if (object.ReferenceEquals(obj, null) || base.GetType() != obj.GetType())
            {
                result = false;
            }
            else
            {
                other = obj as LicenseKeyManaged;
                result = Module1.aah((LicenseKeyNative*)this.licenseKey.ToPointer(), (LicenseKeyNative*)other.licenseKey.ToPointer());
            }
            return result;
        }

        public unsafe string EncryptToString(string password)
        {
            IntPtr passwordPtr;
            string encrypted;
            passwordPtr = IntPtr.Zero;
            encrypted = null;
            try
            {
                passwordPtr = Marshal.StringToHGlobalAnsi(password);
                IntPtr encryptedPtr = new IntPtr((void*)Module1.aaf((LicenseKeyNative*)this.licenseKey.ToPointer(), (byte*)passwordPtr.ToPointer()));
                encrypted = Marshal.PtrToStringUni(encryptedPtr);
            }
            finally
            {
                if (passwordPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(passwordPtr);
                }
            }
            return encrypted;
        }

        public unsafe void DecryptFromString(string encryptedKey, string password)
        {
            IntPtr encryptedKeyPtr;
            IntPtr passwordPtr;
            encryptedKeyPtr = IntPtr.Zero;
            passwordPtr = IntPtr.Zero;
            try
            {
                encryptedKeyPtr = Marshal.StringToHGlobalUni(encryptedKey);
                passwordPtr = Marshal.StringToHGlobalAnsi(password);
                Module1.aae((LicenseKeyNative*)this.licenseKey.ToPointer(), (char*)encryptedKeyPtr.ToPointer(), (byte*)passwordPtr.ToPointer());
            }
            finally
            {
                // Each buffer is checked separately because the second allocation may fail after
                // the first succeeded, and the first must still be freed.
                if (encryptedKeyPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(encryptedKeyPtr);
                }
                if (passwordPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(passwordPtr);
                }
            }
        }

        public unsafe void GenerateNewKey()
        {
            Module1.aag((LicenseKeyNative*)this.licenseKey.ToPointer());
            return;
        }

        public string GetCommandLineKey()
        {
            string machineName;
            char character;
            int minute;
            uint multiplier;
            uint mask;
            uint key;
            DateTime now = DateTime.UtcNow;
            // Only the minute of the current UTC time is used, so the key changes every minute.
            minute = now.Minute;
            machineName = Environment.MachineName;
            character = 'a';
            // The second character of the machine name is used, and names shorter than two
            // characters fall back to 'a'.
            if (machineName.Length >= 2)
            {
                character = machineName[1];
            }
            mask = 0xAB56B877;
            multiplier = 60;
            // Because ^ binds more loosely than +, this is ((character * minute) * 60 + minute)
            // XOR mask, returned in decimal. For 'a' (97) at minute 10 that is 58210 XOR mask, and
            // at minute 0 it is just the mask.
            key = (uint)(character * minute) * multiplier + (uint)minute ^ mask;
            return Convert.ToString(key);
        }
    }
}
