/*
 * Defines the operations that one storage strategy supplies for its LocationType: choosing a new
 * location in a dialog owned by a parent window, copying or moving content, checking whether a
 * path exists and what its status is, opening a path, and creating it.
 */
using System.Windows.Forms;

namespace Seagull.Librarian.LocationSetup
{
    public interface ILocationStrategy
    {
        #region Properties

        LocationType LocationType { get; }

        #endregion Properties

        #region Methods

        bool SelectLocation(string currentLocation, IWin32Window parent, out string newLocation);
        bool Copy(string source, IWin32Window parent, string destination);
        bool Move(string source, IWin32Window parent, string destination);
        bool Exists(string path);
        LocationStatus Status(string path);
        bool Explore(string path);
        bool Create(string path);

        #endregion Methods
    }
}
