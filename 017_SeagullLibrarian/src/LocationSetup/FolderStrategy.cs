/*
 * Lets a user pick a folder and reports on folders, acting as the folder kind of location
 * strategy. SelectLocation opens a folder browser at the nearest existing ancestor of the current
 * location. Status, Explore and Create all rely on Exists, which asks SeagullDirectory, so
 * librarian paths and file system paths are checked the same way. Copy and Move do nothing and
 * report false.
 */
using System.IO;
using System.Windows.Forms;

using Seagull.Framework.OS;
using Seagull.Librarian.Core;
using Seagull.IO;
using Seagull.Services.SecuritySettings.Client;

namespace Seagull.Librarian.LocationSetup
{
    public class FolderStrategy : ILocationStrategy
    {
        private string _description;
        private bool _allowLibrarianPaths;

        #region ILocationStrategy Members

        public LocationType LocationType
        {
            get { return LocationType.Folder; }
        }

        public FolderStrategy(string description, bool allowLibrarianPaths)
        {
            _description = description;
            _allowLibrarianPaths = allowLibrarianPaths;
        }

        public bool SelectLocation(string currentLocation, IWin32Window parent, out string newLocation)
        {
            newLocation = null;

            // The wait cursor covers the time spent walking up to an existing folder and building
            // the browser.
            Cursor.Current = Cursors.WaitCursor;

            FolderBrowserDialog browser = new FolderBrowserDialog();
            try
            {
                string startPath = currentLocation;
                // This climbs to the nearest existing ancestor. For example, if "C:\a\b" is
                // missing but "C:\a" exists, the browser starts at "C:\a". If no ancestor exists,
                // GetParent returns null and RootFolder is set to null. An exception leaves
                // RootFolder unset.
                while (!SeagullDirectory.Exists(startPath))
                {
                    startPath = SeagullDirectory.GetParent(startPath);
                    if (startPath == null)
                        break;
                }
                browser.RootFolder = startPath;
            }
            catch
            {
            }

            if (_description != null)
                browser.Description = _description;
            // Librarian locations appear in the browser only when the constructor allowed
            // librarian paths.
            browser.ShowVault = _allowLibrarianPaths;
            if (browser.ShowDialog(parent) == DialogResult.OK)
            {
                newLocation = browser.SelectedPath;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports false for every input and copies nothing.
        /// </summary>
        public bool Copy(string source, IWin32Window parent, string destination)
        {
            return false;
        }

        public bool Move(string source, IWin32Window parent, string destination)
        {
            return false;
        }

        public bool Exists(string path)
        {
            return SeagullDirectory.Exists(path);
        }

        public LocationStatus Status(string path)
        {
            // A librarian path is judged only on whether it exists, so a missing one counts as
            // inaccessible rather than not found.
            bool isSchemePath = SeagullPath.IsLibrarian(path);
            bool exists = Exists(path);

            if (isSchemePath)
            {
                if (!exists)
                    return LocationStatus.LocationInaccessible;

                return LocationStatus.LocationExists;
            }

            // For a file system path, the root decides between the two failure cases. For example,
            // "Z:\x" with no Z: drive is inaccessible, while a missing "C:\x" is not found.
            string pathRoot = System.IO.Path.GetPathRoot(path);
            bool pathRootAccessible = pathRoot != null && System.IO.Directory.Exists(pathRoot);

            if (exists)
                return LocationStatus.LocationExists;

            if (!pathRootAccessible)
                return LocationStatus.LocationInaccessible;

            return LocationStatus.LocationNotFound;
        }

        public bool Explore(string path)
        {
            // The existence check and the Explorer launch both run inside the scoped security
            // context. The quotes keep a path with spaces as one argument.
            using (new ScopedSecurityContext())
            {
                if (!Exists(path))
                    return false;

                System.Diagnostics.Process.Start(SystemInfo.ExplorerPath, "\"" + path + "\"");
                return true;
            }
        }

        /// <summary>
        /// Creates nothing and succeeds only if the folder is already there.
        /// </summary>
        public bool Create(string path)
        {
            return Exists(path);
        }

        #endregion
    }
}
