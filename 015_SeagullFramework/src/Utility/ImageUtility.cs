using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Static helpers for images and icons. Native work goes through SLImage and GDI calls; managed
    /// work goes through System.Drawing.
    /// </summary>
    public static class ImageUtility
    {
        /// <summary>
        /// Converts the given source image file into a PNG file with the given destination name.
        /// </summary>
        public static bool ConvertImageFileToPNG(string sourceName, string destName)
        {
            // Passing 0 for both maximum dimensions asks the native converter for no resizing, as
            // opposed to the overload below.
            return UnmanagedMethods.ConvertImageFileToPNG(sourceName, destName, 0, 0);
        }

        /// <summary>
        /// Converts the given source image file into a PNG file with the given destination name and resizes it to the given maximum dimensions.
        /// </summary>
        public static bool ConvertImageFileToPNG(string sourceName, string destName, int maxWidth, int maxHeight)
        {
            return UnmanagedMethods.ConvertImageFileToPNG(sourceName, destName, maxWidth, maxHeight);
        }

        /// <summary>
        /// Converts the given source EMF file into a PDF file with the given destination name.
        /// </summary>
        public static bool ConvertEmfToPDF(string sourceName, string destName)
        {
            return UnmanagedMethods.ConvertEmfToPDF(sourceName, destName);
        }

        /// <summary>
        /// Merges multiple source PDF files into one target PDF file.
        /// </summary>
        /// <param name="srcfiles">The source PDF files list.</param>
        /// <param name="targetPdfFile">The target combined PDF file.</param>
        /// <returns>
        ///   <c>true</c> if the merge process was successful; otherwise, <c>false</c>.
        /// </returns>
        public static bool CreateMergedPdfFile(List<string> srcfiles, string targetPdfFile)
        {
            // The native merge takes one string, so the source paths are joined with AppendLine,
            // one path per line. An empty list passes an empty string.
            var srcFilesBuffer = new System.Text.StringBuilder();
            foreach (string srcFile in srcfiles)
            {
                srcFilesBuffer.AppendLine(srcFile);
            }

            return UnmanagedMethods.CreateMergedPdfFile(srcFilesBuffer.ToString(), targetPdfFile);
        }

        /// <summary>
        /// Gets the file filter string for opening image files, which includes all supported types.
        /// </summary>
        public static string OpenImageFileFilter
        {
            get { return UnmanagedMethods.GetImageFileFilter(false); }
        }

        /// <summary>
        /// Gets the file filter string for saving image files, which includes all supported types.
        /// </summary>
        public static string SaveImageFileFilter
        {
            get { return UnmanagedMethods.GetImageFileFilter(true); }
        }

        /// <summary>
        /// Gets the large icon for the given special folder type.
        /// </summary>
        public static Icon GetSpecialFolderLargeIcon(Environment.SpecialFolder specialFolder)
        {
            // The Environment.SpecialFolder value is passed to the native side as its integer
            // value.
            IntPtr hIcon = UnmanagedMethods.GetSpecialFolderLargeIcon((int)specialFolder);
            if (hIcon != IntPtr.Zero)
            {
                // Icon.FromHandle does not take ownership of the handle, so disposing the returned
                // Icon does not destroy hIcon.
                return Icon.FromHandle(hIcon);
            }

            // Callers get null rather than an exception when no icon handle comes back.
            return null;
        }

        /// <summary>
        /// Creates an icon that is the original icon with 50% alpha
        /// </summary>
        public static Icon CreateDimmedIcon(Icon original)
        {
            // The bitmap from ToBitmap is dimmed into a new bitmap, so the original icon is left
            // unchanged.
            using (Bitmap source = original.ToBitmap())
            using (Bitmap halfOpacity = DimBitmap(source))
            {
                // The returned Icon owns a copy of the native icon handle made by GetHicon.
                return CreateOwnedIcon(halfOpacity);
            }
        }

        /// <summary>
        /// Creates an icon from the bitmap that owns its own handle.
        /// </summary>
        private static Icon CreateOwnedIcon(Bitmap bitmap)
        {
            IntPtr hIcon = bitmap.GetHicon();
            try
            {
                using (Icon temp = Icon.FromHandle(hIcon))
                {
                    return (Icon)temp.Clone();
                }
            }
            finally
            {
                UnmanagedMethods.DestroyIcon(hIcon);
            }
        }

        /// <summary>
        /// Creates icons that is an icon with an other as overlay.
        /// </summary>
        public static Icon OverlayIcons(Icon bottomIcon, Icon topIcon)
        {
            // Both icons are converted to bitmaps first so they can be drawn onto a shared canvas.
            Bitmap bottomImage = bottomIcon.ToBitmap();
            Bitmap topImage = topIcon.ToBitmap();

            // make top icon has transparent area
            topImage.MakeTransparent();

            // create a bitmap to hold the combined image
            var finalImage = new Bitmap(bottomImage.Width, bottomImage.Height);

            // get a graphics object from the image so we can draw on it
            using (var g = Graphics.FromImage(finalImage))
            {
                // set background color
                g.DrawImage(bottomImage, new Point(0, 0));
                // The top image is drawn second so it lands over the bottom one. The canvas takes
                // the bottom icon's size, so a larger top icon is clipped.
                g.DrawImage(topImage, new Point(0, 0));
            }

            // As with the other icon builders, the returned Icon owns a copy of the handle.
            Icon result = CreateOwnedIcon(finalImage);
            bottomImage.Dispose();
            topImage.Dispose();
            finalImage.Dispose();
            return result;
        }

        /// <summary>
        /// Creates a icon that is a combination of two icons.
        /// </summary>
        public static Icon CombineIcons(Icon leftIcon, Icon rightIcon)
        {
            // The result is as wide as both icons together and as tall as the left icon. For
            // example, 16x16 and 32x32 give a 48x16 canvas, which clips the right icon.
            Bitmap imgLeft = leftIcon.ToBitmap();
            Bitmap imgRight = rightIcon.ToBitmap();

            // create a bitmap to hold the combined image
            var finalImage = new Bitmap(imgLeft.Width + imgRight.Width, imgLeft.Height);

            // get a graphics object from the image so we can draw on it
            using (var g = Graphics.FromImage(finalImage))
            {
                // draw icons
                g.DrawImage(imgLeft, new Point(0, 0));
                // The right icon starts exactly where the left icon ends, so the two never
                // overlap.
                g.DrawImage(imgRight, new Point(imgLeft.Width, 0));
            }

            // The returned Icon owns a copy of the handle.
            Icon result = CreateOwnedIcon(finalImage);
            imgLeft.Dispose();
            imgRight.Dispose();
            finalImage.Dispose();
            return result;
        }

        /// <summary>
        /// Reduces the brightness of the given bitmap.
        /// </summary>
        public static Bitmap DimBitmap(Bitmap original)
        {
            // The output always has the same size as the original. The white clear below fills the
            // area the dimmed image blends over.
            var newBitmap = new Bitmap(original.Width, original.Height);
            Graphics graphics = Graphics.FromImage(newBitmap);
            graphics.Clear(Color.White);

            // This matrix scales only the alpha row. Red, green and blue pass through unchanged
            // and alpha is halved, so 255 becomes about 128.
            var colorMatrix = new ColorMatrix(new[]
                                                  {
                                                      new[] {1.0f, 0.0f, 0.0f, 0.0f, 0.0f},
                                                      new[] {0.0f, 1.0f, 0.0f, 0.0f, 0.0f},
                                                      new[] {0.0f, 0.0f, 1.0f, 0.0f, 0.0f},
                                                      new[] {0.0f, 0.0f, 0.0f, 0.5f, 0.0f}, // Set 50% of the original alpha
                                                      new[] {0.0f, 0.0f, 0.0f, 0.0f, 1.0f}
                                                  });

            // The color matrix only takes effect when these attributes are passed to DrawImage.
            var imageAttributes = new ImageAttributes();

            // Apply matrix to imageAttributes May hold many number of attributes
            imageAttributes.SetColorMatrix(colorMatrix);

            // The source and destination rectangles match, so the image is copied pixel for pixel
            // with only the matrix applied.
            graphics.DrawImage(original, // original bitmap
                               new Rectangle(0, 0, original.Width, original.Height), // Rectangle
                               0, 0, original.Width, original.Height, // Size of the Source Rectangle
                               GraphicsUnit.Pixel, // Unit of measurement used by Original BMP
                               imageAttributes);

            graphics.Dispose();
            return newBitmap;
        }

        /// <summary>
        /// Creates a thumbnail version of an image that was previously converted to an icon.
        /// </summary>
        /// <remarks>
        /// Image cannot be larger than the thumbnail's dimensions.
        /// </remarks>
        public static Image CreateThumbnailIconFromIcon(Image original)
        {
            // The thumbnail is a fixed 96x96 canvas. An image larger than 96 in either dimension
            // is not drawn, and the canvas is returned untouched.
            var newBitmap = new Bitmap(96, 96);
            if (original.Height <= 96 && original.Width <= 96)
            {
                // Half of the leftover space goes on each side to center the image. For example, a
                // 32-wide image gets (96-32)/2 = 32 pixels of left padding.
                int paddedX = (96 - original.Width)/2;
                int paddedY = (96 - original.Height)/2;

                using (Graphics g = Graphics.FromImage(newBitmap))
                {
                    g.FillRectangle(Brushes.White, 0, 0, 96, 96);
                    g.DrawImage(original, new Rectangle(paddedX, paddedY, original.Width, original.Height));
                    // The border uses 95 because DrawRectangle covers width+1 pixels, so 0..95
                    // fits inside the 96-pixel canvas.
                    g.DrawRectangle(SystemPens.GrayText, 0, 0, 95, 95);
                }
            }

            // The result is built from a GDI bitmap handle made by GetHbitmap. Bitmap.FromHbitmap
            // copies the pixels and does not delete that handle, so it is deleted afterwards.
            IntPtr hBitmap = newBitmap.GetHbitmap();
            Image result = Bitmap.FromHbitmap(hBitmap);
            UnmanagedMethods.DeleteObject(hBitmap);
            newBitmap.Dispose();
            return result;
        }

        /// <summary>
        /// Resize an image to the given dimension keeping the aspect ratio.
        /// </summary>
        public static Image ResizeImage(Image originalImage, Size newDimension, bool keepAspectRatio = true, Brush backgroundBrush = null, bool highQuality = false)
        {
            int newWidth = newDimension.Width;
            // The width is fitted first. For example, a 200x100 image fitted into 50x50 gets
            // height 100*50/200 = 25. A zero-width source divides by zero here.
            int newHeight = keepAspectRatio ? originalImage.Height * newDimension.Width / originalImage.Width : newDimension.Height;
            // If the width-fitted height overflows the box, the image is fitted by height instead.
            // For example, 100x200 into 50x50 gives width 25 and height 50.
            if (keepAspectRatio && newHeight > newDimension.Height)
            {
                newWidth = originalImage.Width * newDimension.Height / originalImage.Height;
                newHeight = newDimension.Height;
            }

            // The canvas always has the requested size, not the scaled size. Any unused area is
            // left transparent unless a background brush is given.
            var newImage = new Bitmap(newDimension.Width, newDimension.Height);
            // Copying the source DPI keeps the physical size the same as the source image.
            newImage.SetResolution(originalImage.HorizontalResolution, originalImage.VerticalResolution);

            using (Graphics g = Graphics.FromImage(newImage))
            {
                if (highQuality)
                {
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                }

                if (backgroundBrush != null)
                {
                    g.FillRectangle(backgroundBrush, g.ClipBounds);
                }

                // Any leftover space is split evenly, which centers the scaled image
                // (letterboxing).
                int positionX = (newDimension.Width - newWidth) / 2;
                int positionY = (newDimension.Height - newHeight) / 2;

                g.DrawImage(originalImage, positionX, positionY, newWidth, newHeight);
            }

            return newImage;
        }

        /// <summary>
        /// Converts the bitmap to monochrome.
        /// </summary>
        public static Bitmap ConvertToBitsPerPixel(Bitmap b, int bpp)
        {
            switch (bpp)
            {
                case 1:
                case 8:

                    // Only 1 and 8 bits per pixel are handled. Any other depth throws an
                    // ArgumentException.
                    int width = b.Width;
                    int height = b.Height;
                    // GetHbitmap makes a GDI copy of the bitmap that must be deleted. It is
                    // deleted in the housekeeping step below.
                    IntPtr hbm = b.GetHbitmap();

                    var bmi = new UnmanagedMethods.BITMAPINFO();

                    // Initialize the header to the BITMAPINFO structure
                    bmi.biSize = 40;
                    bmi.biWidth = width;
                    // A positive height makes a bottom-up DIB, which is the usual GDI layout.
                    bmi.biHeight = height;
                    bmi.biPlanes = 1;
                    bmi.biBitCount = (short)bpp;
                    bmi.biCompression = UnmanagedMethods.BI_RGB;

                    // Calculate the image size in bytes
                    bmi.biSizeImage = (uint)(((width + 7) & 0xFFFFFFF8) * height / 8);

                    // Set dpi
                    bmi.biXPelsPerMeter = 1000000;
                    bmi.biYPelsPerMeter = 1000000;

                    // Now for the colour table.
                    uint ncols = 1u << bpp;
                    bmi.biClrUsed = ncols;
                    bmi.biClrImportant = ncols;
                    bmi.cols = new uint[256];

                    if (bpp == 1)
                    {
                        bmi.cols[0] = UnmanagedMethods.MAKERGB(0, 0, 0);
                        bmi.cols[1] = UnmanagedMethods.MAKERGB(255, 255, 255);
                    }
                    else
                    {
                        // For 8 bpp, palette entry i is the gray with all three channels equal to
                        // i, so BitBlt maps colors onto the nearest gray.
                        for (int i = 0; i < ncols; i++)
                        {
                            bmi.cols[i] = UnmanagedMethods.MAKERGB(i, i, i);
                        }
                    }

                    // Create the monochrome bitmap
                    IntPtr bits0;
                    // The DIB section defines the target depth. Its pixel memory (bits0) is owned
                    // by hbm0.
                    IntPtr hbm0 = UnmanagedMethods.CreateDIBSection(IntPtr.Zero, ref bmi, UnmanagedMethods.DIB_RGB_COLORS, out bits0, IntPtr.Zero, 0);

                    // Get screen DC
                    IntPtr sdc = UnmanagedMethods.GetDC(IntPtr.Zero);

                    // Create a memory DC for the source and select
                    // the original bitmap into it
                    IntPtr sourceDC = UnmanagedMethods.CreateCompatibleDC(sdc);
                    // The bitmaps must be selected into device contexts before BitBlt can copy
                    // between them.
                    UnmanagedMethods.SelectObject(sourceDC, hbm);

                    // Create a memory DC for the destination and select the monochrome bitmap into it
                    IntPtr memoryDC = UnmanagedMethods.CreateCompatibleDC(sdc);
                    UnmanagedMethods.SelectObject(memoryDC, hbm0);

                    // BitBlt from the 32-bit to the 1-bit bitmap
                    UnmanagedMethods.BitBlt(memoryDC, 0, 0, width, height, sourceDC, 0, 0, UnmanagedMethods.SRCCOPY);

                    // FromHbitmap copies the pixels, so hbm0 can be deleted after this.
                    Bitmap ret = Image.FromHbitmap(hbm0);

                    // The device contexts are released before the bitmaps are deleted. The
                    // selected bitmaps are never selected back out first.
                    UnmanagedMethods.DeleteDC(sourceDC);
                    UnmanagedMethods.DeleteDC(memoryDC);
                    UnmanagedMethods.ReleaseDC(IntPtr.Zero, sdc);

                    // Housekeeping
                    UnmanagedMethods.DeleteObject(hbm);
                    UnmanagedMethods.DeleteObject(hbm0);

                    return ret;

                default:
                    throw new ArgumentException("1 or 8", "bpp");
            }
        }

        /// <summary>
        /// The check decodes the bytes and reports any exception as false. The decoded image is not
        /// disposed.
        /// </summary>
        public static bool IsValidImage(byte[] dataBytes)
        {
            try
            {
                using (var memStream = new MemoryStream(dataBytes))
                {
                    Image.FromStream(memStream);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The class has only static members, so no disposal pattern is needed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable", Justification = "only static methods")]
        private class UnmanagedMethods
        {
            internal const int SRCCOPY = 0xCC0020;
            internal const uint BI_RGB = 0u;
            internal const uint DIB_RGB_COLORS = 0;

            [DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal static extern bool ConvertImageFileToPNG(string sourceName, string destName, int maxWidth, int maxHeight);

            [DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal static extern bool ConvertEmfToPDF(string pSourceName, string pDestName);

            [DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.BStr)]
            internal static extern string GetImageFileFilter(bool save);

            [DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr GetSpecialFolderLargeIcon(int specialFolder);

            [DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            internal static extern bool CreateMergedPdfFile(string sourceFiles, string outputFileName);

            #region P/Invokes

            [DllImport("gdi32.dll")]
            internal static extern bool DeleteObject(IntPtr hObject);
            [DllImport("user32.dll")]
            internal static extern bool DestroyIcon(IntPtr hIcon);
            [DllImport("user32.dll")]
            internal static extern IntPtr GetDC(IntPtr hwnd);
            [DllImport("gdi32.dll")]
            internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);
            [DllImport("user32.dll")]
            internal static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
            [DllImport("gdi32.dll")]
            internal static extern int DeleteDC(IntPtr hdc);
            [DllImport("gdi32.dll")]
            internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
            [DllImport("gdi32.dll")]
            internal static extern int BitBlt(IntPtr hdcDst, int xDst, int yDst, int w, int h, IntPtr hdcSrc, int xSrc, int ySrc, int rop);
            [DllImport("gdi32.dll")]
            internal static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi, uint Usage, out IntPtr bits, IntPtr hSection, uint dwOffset);

            #endregion

            internal static uint MAKERGB(int r, int g, int b)
            {
                // The channels are packed blue, red, green from low to high, not in the order of
                // the parameters. Gray values are unaffected because all three channels match.
                return (uint)((b & 255) | ((r & 255) << 8) | ((g & 255) << 16));
            }

            #region Structs

            /// <summary>
            /// This is a BITMAPINFOHEADER followed by a 256-entry colour table. The field order
            /// must match the native layout for marshalling.
            /// </summary>
            internal struct BITMAPINFO
            {
                public UInt32 biSize;
                public Int32 biWidth;
                public Int32 biHeight;
                public Int16 biPlanes;
                public Int16 biBitCount;
                public UInt32 biCompression;
                public UInt32 biSizeImage;
                public Int32 biXPelsPerMeter;
                public Int32 biYPelsPerMeter;
                public UInt32 biClrUsed;
                public UInt32 biClrImportant;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
                public UInt32[] cols;
            }

            #endregion
        }
    }
}
