using Seagull.Framework.Logging;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Seagull.Framework.Imaging
{
    /// <summary>
    /// Wraps SHGetStockIconInfo to return stock shell icons as GDI+ icons or WPF bitmaps.
    /// </summary>
    public static class ShellStockIcons
    {
        #region Win32 SHGetStockIconInfo APIs

        /// <summary>
        /// Shell stock icon information structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ShellStockIconInfo
        {
            /// <summary>
            /// Must hold the marshalled size of this struct before the call, or the API rejects it.
            /// </summary>
            public UInt32 cbSize;
            public IntPtr hIcon;
            public Int32 iSysIconIndex;
            public Int32 iIcon;
            /// <summary>
            /// Fixed 260-character buffer, matching the native structure layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String szPath;
        }
        
        /// <summary>
        /// Retrieves information about system-defined Shell icons.
        /// </summary>
        /// <param name="siid">
        /// Type: SHSTOCKICONID 
        /// A SHSTOCKICONID value that identifies the icon. For a 
        /// complete list of stock
        /// icon identifiers see SHGetStockIconInfo()       
        /// </param>
        /// <param name="uFlags">
        /// Type: UINT 
        /// One or more SHGSI flags that identify the icon to return. For a complete
        /// list of flags see SHGetStockIconInfo()
        /// </param>
        /// <param name="psii">
        /// Type: SHSTOCKICONINFO* 
        /// A pointer to a SHSTOCKICONINFO structure that receives the icon information.
        /// </param>
        [DllImport("Shell32.dll")]
        private static extern int SHGetStockIconInfo(
            ShellStockIconIds siid,
            ShellStockIconOptions uFlags,
            ref ShellStockIconInfo psii);

        #endregion

        #region Win32 User32 APIs

        [DllImport("User32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        #endregion

        #region Internal Helpers

        /// <summary>
        /// The returned Icon wraps the native handle without copying it, so the handle is not
        /// destroyed here and the caller owns it.
        /// </summary>
        public static System.Drawing.Icon GetIcon(ShellStockIconIds iconId, ShellStockIconOptions options = ShellStockIconOptions.Icon)
        {
            IntPtr iconHandle = GetIconHandle(iconId, options);
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(iconHandle);
            return icon;
        }

        public static BitmapSource GetBitmapSource(ShellStockIconIds iconId, ShellStockIconOptions options = ShellStockIconOptions.Icon)
        {
            return (BitmapSource)GetImageSourceFromId(iconId, options);
        }

        /// <summary>
        /// Major version 6 and above has the Shield stock icon; older systems fall back to the GDI+
        /// system shield.
        /// </summary>
        public static BitmapSource GetVersionCorrectShieldIcon(ShellStockIconOptions options)
        {
            // Get the Shield icon based on the environment (Operating System and version).
            bool isVistaOrNewer = (Environment.OSVersion.Version.Major >= 6);
            if (isVistaOrNewer)
            {
                return GetBitmapSource(ShellStockIconIds.Shield, options);
            }
            else
            {
                // This handle belongs to the shared SystemIcons instance, yet
                // GetImageSourceFromHandle destroys it after conversion.
                IntPtr hIcon = System.Drawing.SystemIcons.Shield.Handle;
                return (BitmapSource)GetImageSourceFromHandle(hIcon);
            }
        }

        private static IntPtr GetIconHandle(ShellStockIconIds iconId, ShellStockIconOptions options)
        {
            // The Icon flag is always forced on, so hIcon is filled whatever options the caller
            // passes.
            options |= ShellStockIconOptions.Icon;

            // Instantiate a new information structure and set its size based on current size (to be populated in the Win32 API).
            ShellStockIconInfo iconInfo = new ShellStockIconInfo();
            iconInfo.cbSize = (uint)Marshal.SizeOf(typeof(ShellStockIconInfo));

            // Pass the composed structure to the Win32 function call (which will return the HIcon value).
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(iconId, options, ref iconInfo));
            // A failing HRESULT has already thrown above, so only a successful call reaches this
            // return.
            return iconInfo.hIcon;
        }

        private static ImageSource GetImageSourceFromId(ShellStockIconIds iconId, ShellStockIconOptions options)
        {
            // Get the icon handle based on ID and options.
            var hIcon = GetIconHandle(iconId, options);

            // Get the Image Source from the icon handle and return the result.
            return GetImageSourceFromHandle(hIcon);
        }
        
        /// <summary>
        /// Takes ownership of hIcon: it is destroyed even when conversion throws, so callers must
        /// not reuse it.
        /// </summary>
        private static ImageSource GetImageSourceFromHandle(IntPtr hIcon)
        {
            ImageSource imageSource = null;

            try
            {
                //  This will create software stretched images
                imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, null);
            }
            finally
            {
                DestroyIcon(hIcon);
            }

            return imageSource;
        }

        #endregion
    }

    public class ResourceImageNotFoundException : Exception
    {
        public ResourceImageNotFoundException(string message) : base(message) { }
    }
}
