/*
 * Impersonates a Windows identity for the lifetime of an instance, first loading that user's
 * profile when the process runs as LocalSystem. The constructor loads the profile and then
 * impersonates. Dispose undoes the impersonation and only then unloads the profile, so a using
 * block around the code can run it as the given user.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Seagull.Framework.Utility
{
    [SuppressMessage("Microsoft.Reliability","CA2004:RemoveCallsToGCKeepAlive", Justification = "Although the documentation for WindowsIdentity.Impersonate says to specify 'using (WindowsIdentity.GetCurrent().Impersonate())', that causes a failure on Windows XP.")]
    public class ImpersonationContext : IDisposable
    {
        /// <summary>
        /// Mirrors the Win32 PROFILEINFO structure, so field order and Unicode string marshalling
        /// must stay as they are for userenv.dll to read it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ProfileInfo
        {
            public Int32 dwSize;
            public Int32 dwFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpUserName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpProfilePath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDefaultPath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpServerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpPolicyPath;
            public IntPtr hProfile;
        }

        [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public extern static bool LoadUserProfile(IntPtr hToken, ref ProfileInfo lpProfileInfo);

        [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public extern static bool UnloadUserProfile(IntPtr hToken, IntPtr lpProfileInfo);

        /// <summary>
        /// A null identity gives a context that neither impersonates nor loads a profile, and
        /// disposing it does nothing beyond marking it disposed.
        /// </summary>
        public ImpersonationContext(WindowsIdentity identity)
        {
            if (identity != null)
            {
                // Runs before Impersonate because LoadUserProfile checks
                // WindowsIdentity.GetCurrent, which must still be the process identity at that
                // point.
                LoadUserProfile(identity);
                _context = identity.Impersonate();
                _impersonatedIdentity = identity;
            }
        }

        ~ImpersonationContext()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second Dispose throws ObjectDisposedException, and the finalizer path releases
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool managed)
        {
            if (managed)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException("The impersonation context has already been disposed");
                }

                if (_context != null)
                {
                    _context.Undo();
                    _context.Dispose();
                    _context = null;
                }

                UnLoadUserProfile();

                disposed = true;
            }
        }

        private void LoadUserProfile(WindowsIdentity identity)
        {
            // The profile is loaded only when the current identity is LocalSystem; otherwise
            // hProfile stays zero and UnLoadUserProfile does nothing.
            if (identity == null || !WindowsIdentity.GetCurrent().User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                return;

            _profileInfo = new ProfileInfo();
            // LoadUserProfile requires dwSize to equal the marshalled size of the structure.
            _profileInfo.dwSize = Marshal.SizeOf(_profileInfo);
            _profileInfo.lpUserName = identity.Name;
            _profileInfo.dwFlags = 1; // PI_NOUI
            // On success Windows fills hProfile, which UnLoadUserProfile later needs.
            if (!LoadUserProfile(identity.Token, ref _profileInfo))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        private void UnLoadUserProfile()
        {
            // Skips unloading when no profile was loaded or no identity was impersonated.
            if (_profileInfo.hProfile == IntPtr.Zero || _impersonatedIdentity == null)
                return;

            if (!UnloadUserProfile(_impersonatedIdentity.Token, _profileInfo.hProfile))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private WindowsImpersonationContext _context;
        private bool disposed;
        private ProfileInfo _profileInfo;
        private WindowsIdentity _impersonatedIdentity;
    }
}
