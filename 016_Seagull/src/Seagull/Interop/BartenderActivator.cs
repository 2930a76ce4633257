using System;
using System.Runtime.InteropServices;

namespace Seagull.Interop
{
    /// <summary>
    /// Encapsulates the Bartender activator components.
    /// </summary>
    public partial class BartenderActivator : IDisposable
    {
        private static Guid CLSID_Application;
        private static Guid IID_Application;

        private UserSpecificProcess _process;
        private string _commandLineLicenseCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="BartenderActivator"/> class.
        /// </summary>
        public BartenderActivator()
        {
            _process = new UserSpecificProcess();
            _commandLineLicenseCode = string.Empty;
        }

        /// <summary>
        /// There is no finalizer, so the server is released only through an explicit Dispose or
        /// Clear.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Clear();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            return;
        }

        /// <summary>
        /// Activates the server.
        /// </summary>
        /// <param name="desktopSize">Size of the desktop heap.</param>
        /// <returns>Activated object.</returns>
        public BarTender.Application Activate(uint desktopSize, out int processId)
        {
            // Only this overload passes a desktop heap size. The others pass 0.
            return this.Activate(IntPtr.Zero, null, null, null, desktopSize, IntPtr.Zero, out processId);
        }

        /// <summary>
        /// Activates the server.
        /// </summary>
        /// <param name="userName">User account name.</param>
        /// <param name="domain">User account domain.</param>
        /// <param name="password">User account password.</param>
        /// <returns>Activated object.</returns>
        public BarTender.Application Activate(string userName, string domain, string password, out int processId)
        {
            return this.Activate(IntPtr.Zero, userName, domain, password, 0, IntPtr.Zero, out processId);
        }

        /// <summary>
        /// Activates the server.
        /// </summary>
        /// <param name="userToken">User account token.</param>
        /// <returns>Activated object.</returns>
        public BarTender.Application Activate(IntPtr userToken, out int processId)
        {
            return this.Activate(userToken, null, null, null, 0, IntPtr.Zero, out processId);
        }

        /// <summary>
        /// Activates the server.
        /// </summary>
        /// <param name="parentWindow">Parent window handle.</param>
        /// <returns>Activated object.</returns>
        public BarTender.Application ActivateWithParentWindow(IntPtr parentWindow, out int processId)
        {
            return this.Activate(IntPtr.Zero, null, null, null, 0, parentWindow, out processId);
        }

        /// <summary>
        /// Releases the server.
        /// </summary>
        public void Clear()
        {
            _process.Clear();
        }

        /// <summary>
        /// Sets command line license code.
        /// </summary>
        /// <param name="licenseCode">License code.</param>
        public void SetCommandLineLicenseCode(string licenseCode)
        {
            // Stored for later activations. It does not affect a server that is already running.
            this._commandLineLicenseCode = licenseCode;
        }

        static BartenderActivator()
        {
            // The first Guid field is a signed int, so a value with the high bit set is written as
            // a negative number.
            BartenderActivator.CLSID_Application = new Guid(-1186835898, (short) 0x4131, (short) 0x11d2, 0xbe, 0x48, 0, 0x40, 5, 160, 0x4e, 0xdf);
            BartenderActivator.IID_Application = new Guid(0x75248841, (short) 0x42d0, (short) 0x11d2, 0xb7, 0xd3, 0, 0x10, 0x4b, 0x63, 0x9f, 0x6f);
            return;
        }
    }
}
