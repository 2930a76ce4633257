using System.Drawing;
using System.Windows.Forms;
using Seagull.License.Edition;

namespace Seagull.License.About.Presentation
{
    /// <summary>The start-up splash screen; an OEM edition's logo replaces the default one.</summary>
    public class SplashRtfForm : RtfForm
    {
        public SplashRtfForm() : base(OemData.Instance.SplashLogoPath)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 300);
        }
    }
}
