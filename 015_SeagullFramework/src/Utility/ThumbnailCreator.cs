using System;
using System.Drawing;
using System.IO;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Makes a preview picture of any file at DesiredSize: an image file is scaled to fit; any
    /// other file is drawn as its associated icon above its file name on white.
    /// </summary>
    public class ThumbnailCreator
    {
        private Size _desiredSize = new Size(256, 256);

        public Size DesiredSize
        {
            get { return _desiredSize; }
            set { _desiredSize = value; }
        }

        public Bitmap GetThumbnail(string fileName)
        {
            try
            {
                using (Image source = Image.FromFile(fileName))
                {
                    return BtThumbnail.Fit(source, _desiredSize);
                }
            }
            catch (OutOfMemoryException)
            {
                // GDI+ reports a file it cannot decode this way.
            }
            catch (ArgumentException)
            {
            }

            Bitmap bmp = new Bitmap(_desiredSize.Width, _desiredSize.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                int y = 0;
                using (Icon icon = Icon.ExtractAssociatedIcon(fileName))
                {
                    if (icon != null)
                    {
                        g.DrawIcon(icon, (bmp.Width - icon.Width) / 2, (bmp.Height - icon.Height) / 2);
                        y = (bmp.Height + icon.Height) / 2 + 4;
                    }
                }
                using (Font font = new Font(FontFamily.GenericSansSerif, 9f))
                {
                    g.DrawString(Path.GetFileName(fileName), font, Brushes.Black, new RectangleF(0, y, bmp.Width, bmp.Height - y),
                        new StringFormat { Alignment = StringAlignment.Center });
                }
            }
            return bmp;
        }
    }
}
