/*
 * Reads the operating system version once at construction, and again on each Reload, through the
 * Win32 GetVersionEx call. The values it returns are copied into read-only properties. Reload
 * clears every property first, so after an exception the properties hold zeros and an empty
 * Version, and IsInErrorState is true. Reload returns true when no exception was thrown.
 */
namespace Seagull.Framework.Utility
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides access to the operating system version information.
    /// </summary>
    public class OsVersionInfoEx
    {
        /// <summary>
        /// The native call fills this struct in place, so the field order and sizes make up its
        /// layout; C# structs default to sequential layout.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// Marshalled as an inline fixed buffer of 128 characters, not as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public Byte wProductType;
            public Byte wReserved;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        private const byte ServerProductType = 3;
        
        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int BuildNumber { get; private set; }
        
        public int PlatformId { get; private set; }

        public string Version { get; private set; }

        public Int16 ServicePackMajor { get; private set; }

        public Int16 ServicePackMinor { get; private set; }

        public Int16 SuiteMask { get; private set; }

        public byte ProductType { get; private set; }

        /// <summary>
        /// After a failed Reload, ProductType is 0, so IsServer is false.
        /// </summary>
        public bool IsServer { get { return this.ProductType == ServerProductType; } }

        public bool IsInErrorState { get; private set; }

        #region Construction/Destruction

        public OsVersionInfoEx()
        {
            this.Reload();
        }

        #endregion

        #region Public methods

        public bool Reload()
        {
            this.Clear();

            OSVERSIONINFOEX osVersionInfo;
            osVersionInfo = new OSVERSIONINFOEX();
            // The size must be filled in before the call, because GetVersionEx reads it to tell
            // which structure it was given.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                GetVersionEx(ref osVersionInfo);

                this.Major = osVersionInfo.dwMajorVersion;
                this.Minor = osVersionInfo.dwMinorVersion;
                this.BuildNumber = osVersionInfo.dwBuildNumber;
                this.PlatformId = osVersionInfo.dwPlatformId;
                // Version receives the szCSDVersion text, not the major and minor numbers.
                this.Version = osVersionInfo.szCSDVersion;
                this.ServicePackMajor = osVersionInfo.wServicePackMajor;
                this.ServicePackMinor = osVersionInfo.wServicePackMinor;
                this.SuiteMask = osVersionInfo.wSuiteMask;
                this.ProductType = osVersionInfo.wProductType;
            }
            catch (Exception)
            {
                // Only an exception, such as a failed native binding, sets the error state.
                this.IsInErrorState = true;
            }

            return !this.IsInErrorState;
        }

        #endregion

        private void Clear()
        {
            // Clearing first keeps values from an earlier successful Reload from surviving a
            // failed one.
            this.Major = this.Minor = this.BuildNumber = this.PlatformId = 0;
            this.Version = string.Empty;
            this.SuiteMask = this.ServicePackMajor = this.ServicePackMinor = 0;
            this.ProductType = 0;
            this.IsInErrorState = false;
        }
    }
}
