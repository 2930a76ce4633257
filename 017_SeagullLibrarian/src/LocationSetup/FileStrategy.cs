/*
 * Implements a location strategy in which a location is a single file on disk. SelectLocation
 * shows a file dialog that starts from the current path, or from the nearest ancestor folder that
 * exists, and returns the chosen path. Copy and Move ask before replacing an existing target, and
 * Status, Exists, Explore and Create check, show or make the file. Failures are reported in
 * message boxes and returned as false rather than thrown.
 */
using System;
using System.Windows.Forms;
using Seagull.Framework.OS;
using System.IO;

namespace Seagull.Librarian.LocationSetup
{
    public class FileStrategy : ILocationStrategy
    {
        /// <summary>
        /// Dialog settings from the constructor; _newFileContents stays null when the
        /// three-argument constructor is used.
        /// </summary>
        private string _dialogTitle;
        private string _fileTypeDescription;
        private string _fileExtension;        
        private byte[] _newFileContents;

        /// <summary>
        /// Builds a two-entry filter; for example, description "Config" and extension "xml" give
        /// "Config (*.xml)|*.xml|" followed by the all-files text and "|*.*".
        /// </summary>
        private string Filter
        {
            get
            {
                return String.Format(
                    "{0} (*.{1})|*.{1}|{2}|*.*"
                    , _fileTypeDescription
                    , _fileExtension
                    , Properties.Resources.allFileFilter
                    );
            }
        }

        #region ILocationStrategy Members

        public LocationType LocationType
        {
            get { return LocationType.File; }
        }

        /// <summary>
        /// Use this overload when Create should fill new files with the given bytes instead of
        /// leaving them empty.
        /// </summary>
        public FileStrategy(string dialogTitle, string fileTypeDescription, string fileExtension,
            byte[] newFileContents)
            : this(dialogTitle, fileTypeDescription, fileExtension)
        {            
            _newFileContents = newFileContents;
        }
        
        public FileStrategy(string dialogTitle, string fileTypeDescription, string fileExtension)
        {
            _dialogTitle = dialogTitle;
            _fileTypeDescription = fileTypeDescription;
            _fileExtension = fileExtension;            
        }

        /// <summary>
        /// Returns true and the chosen path only when the dialog ends with OK; otherwise
        /// newLocation stays null.
        /// </summary>
        public bool SelectLocation(string currentLocation, IWin32Window parent, out string newLocation)
        {            
            newLocation = null;

            FileDialog dialog = new FileDialog();
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.CreatePrompt = true;
            dialog.Title = _dialogTitle;
            dialog.DefaultExt = _fileExtension;
            dialog.Filter = Filter;

            // Restores saved view settings under the same key that is saved on OK, so later
            // dialogs reopen the same way.
            dialog.LoadViewSettings("Configuration Files");

            try
            {
                // An existing file is preselected directly; otherwise only its name is prefilled
                // and the folder is found below.
                if (File.Exists(currentLocation))
                {
                    dialog.FileName = currentLocation;
                }
                else
                {
                    dialog.FileName = Path.GetFileName(currentLocation);

                    string initialDirectory = currentLocation;
                    // Climbs to the nearest ancestor that exists; for C:\a\b\c.xml where only C:\a
                    // exists, it tries C:\a\b and then stops at C:\a, and it also stops at a root
                    // whose parent is null.
                    while (!Directory.Exists(initialDirectory))
                    {
                        DirectoryInfo parentDirectory = Directory.GetParent(initialDirectory);
                        if (parentDirectory == null)
                            break;
                        
                        initialDirectory = parentDirectory.FullName;
                    }

                    dialog.InitialDirectory = initialDirectory;
                }
            }
            catch { }

            if (dialog.Open(parent) == DialogResult.OK)
            {
                newLocation = dialog.FileName;
                dialog.SaveViewSettings("Configuration Files");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only after a successful copy; answering No to the replace prompt or any
        /// exception gives false.
        /// </summary>
        public bool Copy(string source, IWin32Window parent, string destination)
        {
            try
            {
                if (File.Exists(destination))
                {
                    DialogResult result =
                        MessageBox.Show(parent, String.Format(Properties.Resources.fileReplacePrompt, destination)
                            , Properties.Resources.fileExistsError
                            , MessageBoxButtons.YesNo
                            , MessageBoxIcon.Exclamation
                        );

                    // The third argument allows overwriting, which the user has just agreed to.
                    if (result == DialogResult.Yes)
                    {
                        File.Copy(source, destination, true);
                        return true;
                    }
                }
                else
                {
                    File.Copy(source, destination);
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.locationSetup
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Error
                    );
            }

            return false;
        }

        public bool Move(string source, IWin32Window parent, string destination)
        {
            try
            {
                if (File.Exists(destination))
                {
                    DialogResult result =
                        MessageBox.Show(parent, String.Format(Properties.Resources.fileReplacePrompt, destination)
                            , Properties.Resources.fileExistsError
                            , MessageBoxButtons.YesNo
                            , MessageBoxIcon.Exclamation
                        );

                    // File.Move does not overwrite, so the existing target is deleted first.
                    if (result == DialogResult.Yes)
                    {
                        File.Delete(destination);
                        File.Move(source, destination);
                        return true;
                    }
                }
                else
                {
                    File.Move(source, destination);
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.locationSetup
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Error
                    );
            }

            return false;
        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// A missing file on a reachable root counts as not found, while an unreachable root, such
        /// as an unmapped drive, counts as inaccessible.
        /// </summary>
        public LocationStatus Status(string path)
        {
            string rootPath = Path.GetPathRoot(path);

            bool fileExists = Exists(path);
            bool rootExists = (rootPath != null) ? Directory.Exists(rootPath) : false;

            if (fileExists)
                return LocationStatus.LocationExists;

            if (!rootExists)
                return LocationStatus.LocationInaccessible;

            return LocationStatus.LocationNotFound;
        }

        public bool Explore(string path)
        {
            // Uses the folder that holds the file, so Explorer opens on the folder itself.
            path = Path.GetDirectoryName(path);

            if (!SeagullDirectory.Exists(path))
                return false;

            System.Diagnostics.Process.Start(SystemInfo.ExplorerPath, path);

            return true;
        }

        public bool Create(string path)
        {
            try
            {
                // Returns true for an existing file without changing it.
                if (File.Exists(path))
                    return true;

                // File.Create returns an open stream, and disposing it releases the handle so the
                // new file is not left locked.
                if (_newFileContents == null)
                    File.Create(path).Dispose();
                else
                    File.WriteAllBytes(path, _newFileContents);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.locationSetup
                   , MessageBoxButtons.OK
                   , MessageBoxIcon.Error
                   );
            }

            return false;
        }

        #endregion
    }
}
