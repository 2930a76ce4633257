using System;
using System.Windows.Forms;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Wraps a raw window handle so it can be passed wherever an IWin32Window is required.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        private IntPtr _hwnd;
    }
}
