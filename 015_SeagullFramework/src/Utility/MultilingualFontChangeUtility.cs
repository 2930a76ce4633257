using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Draws a form's title with the form's own font where the system caption font differs from it
    /// (a multilingual font is in use), so the title shows in the same script as the form.
    /// Windows Vista and later only; elsewhere IsValid is false and the form shows its title itself.
    /// </summary>
    public class MultilingualFontChangeUtility
    {
        private const int WM_NCPAINT = 0x0085;
        private const int WM_NCACTIVATE = 0x0086;
        private const int WM_SETTEXT = 0x000C;

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        private readonly Form _form;

        public MultilingualFontChangeUtility(Form form)
        {
            _form = form;
        }

        /// <summary>
        /// True where the title has to be drawn by this utility.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT
                    && Environment.OSVersion.Version.Major >= 6
                    && _form != null && _form.Font != null
                    && !string.Equals(_form.Font.Name, SystemFonts.CaptionFont.Name, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Paints the title after the non-client area has been painted. Returns false when the title
        /// could not be drawn, true otherwise.
        /// </summary>
        public bool WndProcChangeTitleFontForMultilingualPlatforms(Message message, Form form, string title, bool hasIconOnTitleBar)
        {
            if (message.Msg != WM_NCPAINT && message.Msg != WM_NCACTIVATE && message.Msg != WM_SETTEXT)
                return true;

            IntPtr hdc = GetWindowDC(form.Handle);
            if (hdc == IntPtr.Zero)
                return false;

            try
            {
                using (Graphics graphics = Graphics.FromHdc(hdc))
                {
                    int border = SystemInformation.FrameBorderSize.Width;
                    int captionHeight = SystemInformation.CaptionHeight;
                    int left = border + (hasIconOnTitleBar ? SystemInformation.SmallIconSize.Width + 2 * border : border);
                    var bounds = new Rectangle(left, border, form.Width - left - 4 * captionHeight, captionHeight);
                    Color color = Form.ActiveForm == form ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText;
                    TextRenderer.DrawText(graphics, title, form.Font, bounds, color,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
                }
                return true;
            }
            finally
            {
                ReleaseDC(form.Handle, hdc);
            }
        }
    }
}
