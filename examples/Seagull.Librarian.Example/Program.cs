// Shows the vault library's file dialog and folder browser on the file system (run under
// xvfb-run): each dialog opens at a folder, a screenshot of it is saved, and it closes itself.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Seagull.Librarian;
using Seagull.Librarian.LocationSetup;

namespace Seagull.Librarian.Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
            string shots = args.Length > 1 ? args[1] : Path.GetTempPath();

            // Explorer's "show hidden files" choice, which Windows always has and the list reads.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced"))
                if (key.GetValue("Hidden") == null) key.SetValue("Hidden", 2);

            CloseSoon(Path.Combine(shots, "file-dialog.png"));
            FileDialog dialog = new FileDialog { Title = "Open a label", InitialDirectory = folder, Filter = "All files|*.*" };
            Console.WriteLine("File dialog: {0} {1}", dialog.Open(), dialog.FileName);

            CloseSoon(Path.Combine(shots, "folder-browser.png"));
            string chosen;
            bool picked = new FolderStrategy("Choose a folder", false).SelectLocation(folder, null, out chosen);
            Console.WriteLine("Folder browser: {0} {1}", picked, chosen);
            return 0;
        }

        /// <summary>
        /// After two seconds, saves a picture of the open dialog and closes it.
        /// </summary>
        private static void CloseSoon(string screenshot)
        {
            Timer timer = new Timer { Interval = 2000 };
            timer.Tick += (sender, e) =>
            {
                timer.Dispose();
                Form form = Form.ActiveForm ?? (Application.OpenForms.Count > 0 ? Application.OpenForms[Application.OpenForms.Count - 1] : null);
                if (form == null) return;
                using (Bitmap bitmap = new Bitmap(form.Width, form.Height))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                        g.CopyFromScreen(form.Location, Point.Empty, form.Size);
                    bitmap.Save(screenshot, ImageFormat.Png);
                }
                Console.WriteLine("{0}: {1}x{2}, saved {3}", form.Text, form.Width, form.Height, screenshot);
                form.Close();
            };
            timer.Start();
        }
    }
}
