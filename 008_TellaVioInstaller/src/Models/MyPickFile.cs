/*
 * Shows the standard WPF open-file dialog with the given filter and default extension, and returns
 * the chosen path, or an empty string when nothing is chosen.
 */
namespace TellaVio.Installer.Models
{
    internal class MyPickFile : IPickFile
    {
        public string OpenFileDialog(string defaultPath, string defaultExtension = "", string filter = "")
        {
            Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog();
            d.Filter = filter;
            d.DefaultExt = defaultExtension;
            bool? result = d.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts as a choice, so
            // Cancel or closing the dialog gives the empty string.
            if (result == true)
            {
                return d.FileName;
            }

            return string.Empty;
        }
    }
}
