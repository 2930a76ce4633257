/*
 * Abstracts an open-file dialog that returns a path, given a default path, extension and filter.
 */
namespace TellaVio.Installer.Models
{
    public interface IPickFile
    {
        string OpenFileDialog(string defaultPath, string defaultExtension = "", string filter = "");
    }
}
