/*
 * Runs the location setup dialog for one application and moves location values and setting-file
 * contents in and out of XML. Each SetupLocation wraps a setting already registered in a
 * LocationManager, and AddSetupLocation skips names the manager does not know. Show opens the
 * form. On OK it commits each modified location, raising Reset or Selected, then saves the manager
 * and stores the window layout in the registry. On any other result it undoes each modified
 * location and raises SelectionCanceled. Imports capture a backup of the current state and reapply
 * it when applying the file throws. Setting files are stored as deflate-compressed Base64 data
 * together with their uncompressed size.
 */
using System;

using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;

using Seagull.Framework.Logging;
using Seagull.Librarian.Gui.Dialogs;
using Seagull.Framework;
using Seagull.Framework.XML;
using Seagull.Framework.Utility;
using Seagull.Librarian.Core;

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Location setup event args.
    /// </summary>
    public class SelectingEventArgs : EventArgs
    {
        #region "-- member variables --"

        /// <summary>
        /// Snapshot of the location being changed, handed to Selecting handlers; Cancel is the only
        /// value a handler can change.
        /// </summary>
        private int _settingId;
        private string _currentPath;
        private string _selectedPath;

        /// <summary>
        /// Starts false; ValidateSelection rejects the selected path when any Selecting handler
        /// sets it to true.
        /// </summary>
        private bool _cancel;


        #endregion

        #region "-- constructor --"
        /// <summary>
        /// Location setup event args
        /// </summary>
        public SelectingEventArgs(int settingId, string currentPath, string selectedPath)
        {
            _settingId = settingId;
            _currentPath = currentPath;
            _selectedPath = selectedPath;
        }

        #endregion

        #region "-- properties --"

        public int SettingId
        {
            get { return _settingId; }
        }
        /// <summary>
        /// Path currently in use.
        /// </summary>
        public string CurrentPath
        {
            get { return _currentPath; }
        }
        /// <summary>
        /// Selected path.
        /// </summary>
        public string SelectedPath
        {
            get { return _selectedPath; }
        }
        /// <summary>
        /// Set to True to cancel selection, validation.
        /// </summary>
        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        #endregion
    }


    /// <summary>
    /// Location setup, meant to be exposed in the GUI for setting
    /// configurable Files and Folders neccessary for the Manager.
    /// </summary>
    public class LocationSetup
    {
        /// <summary>
        /// SettingId value for a location that has no id of its own.
        /// </summary>
        public const int IdUnspecified = -1;

        #region "-- events --"

        /// <summary>
        /// Raised when we are selecting a location. Note that no locations are 
        /// set prior to this event so that upon cancel, location manager will
        /// retain previous location.
        /// 
        /// Also note that this is where you would move the existing settings
        /// to another location if desired.
        /// </summary>
        public event SelectingEventHandler Selecting;

        /// <summary>
        /// Raised when we are canceling a location. Note that no locations are 
        /// set prior to this event so that upon cancel, location manager will
        /// retain previous location.
        /// </summary>
        public event SelectionEventHandler SelectionCanceled;

        /// <summary>
        /// Raised when we have selected a location. Note that the location
        /// has not been saved at this point if the user had selected to do
        /// so.
        /// </summary>
        public event SelectionEventHandler Selected;
        
        /// <summary>
        /// Event is fired for each location that has its value reset to it's default.
        /// </summary>
        public event SelectionEventHandler Reset;

        /// <summary>
        /// Reserved as an internal event. This event will be raised if the import settings is called.
        /// </summary>
        public event SelectionEventHandler Reload;

        #endregion

        #region "-- member variables --"

        /// <summary>
        /// Owns the LocationSetting objects wrapped here; its SaveSettings is what writes committed
        /// changes to disk.
        /// </summary>
        LocationManager _manager;
        string _applicationName;
        string _helpFile;

        #endregion

        #region "-- constructor --"

        /// <summary>
        /// Constructor.
        /// </summary>
        public LocationSetup(string applicationName, LocationManager manager)
        {
            _applicationName = applicationName;
            _manager = manager;
        }
        /// <summary>
        /// Add location setting
        /// </summary>
        /// <param name="settingId">Each location setting should have a unique, non-negative id. -1 is unspecified.</param>
        /// <param name="strategy">Dialog to use for choosing a location.</param>
        public void AddSetupLocation(string app, string name, int settingId, string localizedName, ILocationStrategy strategy)
        {
            // Only settings registered with the manager can appear in the dialog; for any other
            // name GetSetting logs and returns null.
            LocationSetting setting = _manager.GetSetting(app, name);

            // Don't Add it if it does not exist in settings.
            if(setting == null)
            {
                return;
            }

            // Create SetupLocation from settings.
            SetupLocation location = new SetupLocation(this, setting, settingId, localizedName, strategy);

            // Duplicates are not checked: adding the same name twice gives two entries, and
            // GetSetupLocationByName returns the first.
            _locations.Add(location);
        }

        /// <summary>
        /// Remove all location settings.
        /// </summary>
        public void ClearLocations()
        {
            _locations.Clear();
        }
        

        #endregion

        #region "-- properties --"

        /// <summary>
        /// Get Location manager.
        /// </summary>
        public LocationManager Manager
        {
            get{ return _manager; }
        }

        internal string ApplicationName
        {
            get{ return _applicationName; }
        }

        /// <summary>
        /// Set the base registry key to be used by LocationSetup.
        /// </summary>
        public static string BaseRegistryKey
        {
            set { _baseRegistryKey = value; }
        }
        
        /// <summary>
        /// Path to html file corresponding to help file for this setup dialog. If blank then help button will not be shown.
        /// </summary>
        public string HelpFile
        {
            get { return _helpFile; }
            set { _helpFile = value; }
        }
        #endregion

        #region "-- internal --"

        /// <summary>
        /// Static, so one base key is shared by all LocationSetup instances; set it before Show so
        /// the layout is stored under it.
        /// </summary>
        static string _baseRegistryKey = string.Empty;
        internal static string LocationSetupRegistryKey
        {
            get { return _baseRegistryKey + @"\Dialog Positions\Folder and File Locations Setup"; }
        }

        #endregion

        #region "-- public --"

        List<SetupLocation> _locations = new List<SetupLocation>();
        /// <summary>
        /// For internal use, will return all setting fields.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<SetupLocation> Locations
        {
            // Each call returns a new read-only wrapper over the same list, so it reflects later
            // additions but cannot change the list.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<SetupLocation>(_locations); }
        }

        internal System.Collections.ObjectModel.ReadOnlyCollection<SetupLocation> Files
        {
            // Copies the File-type entries into a new list, so this collection does not follow
            // later additions.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<SetupLocation>(GetLocationsByType( LocationType.File)); }
        }
        /// <summary>
        /// Show dialog and check for selection.
        /// </summary>
        public bool Show(IntPtr parent)
        {
            // Edits made in the form stay pending on each SetupLocation until the branch below
            // commits or undoes them.
            LocationSetupForm form = new LocationSetupForm(this);
            RestoreLocationSetupSettings(form);
            // The native owner handle is wrapped so the form opens as a modal dialog over that
            // window.
            if (form.ShowDialog(new Framework.Utility.WindowWrapper(parent)) != DialogResult.OK)
            {
                // Undo any applies
                foreach (SetupLocation location in _locations)
                {
                    UndoSelection(location);
                }
                
                // Returning here skips SaveSettings and the layout save, so a cancelled dialog
                // writes neither the XML file nor the registry.
                return false;
            }
            else
            {
                foreach (SetupLocation location in _locations)
                {
                    CommitSelection(location);
                }
            }
            // The save runs after every location is committed, so Selected and Reset handlers run
            // before the new values reach disk.
            _manager.SaveSettings();
            SaveLocationSetupSettings(form);
            return true;
        }


        #endregion

        #region "-- Private Methods --"


        

        /// <summary>
        /// Sends a validate event.
        /// </summary>
        internal bool ValidateSelection(SetupLocation location, string selectedPath)
        {
            // With no Selecting handlers every selection passes; a handler can veto a selection by
            // setting Cancel.
            if (this.Selecting != null)
            {
                SelectingEventArgs e = new SelectingEventArgs(location.SettingId, location.CurrentPath, selectedPath);
                this.Selecting(this, e);
                if (e.Cancel)
                {
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Sends a cancel event.
        /// </summary>
        internal void UndoSelection(SetupLocation location)
        {
            // A location that was not modified raises no event.
            if (!location.IsModified)
            {
                return;
            }
            location.UndoSelection();

            if (this.SelectionCanceled != null)
            {
                this.SelectionCanceled(this, new SelectionEventArgs(location.SettingId, location.CurrentPath));
            }
        }
        /// <summary>
        /// Sends a select or use default event.
        /// </summary>
        internal void CommitSelection(SetupLocation location)
        {
            if (!location.IsModified)
            {
                return;
            }
            location.CommitSelection();

            // The event depends on the state after the commit: a location left on its default
            // raises Reset, and any other raises Selected.
            if (location.Setting.IsUsingDefault)
            {
                if (this.Reset != null)
                {
                    this.Reset(this, new SelectionEventArgs(location.SettingId, location.CurrentPath));
                }
            }
            else
            {
                if (this.Selected != null)
                {
                    this.Selected(this, new SelectionEventArgs(location.SettingId, location.CurrentPath));
                }
            }
        }

        internal SetupLocation GetSetupLocationByName(string locationName)
        {
            foreach (SetupLocation location in _locations)
            {
                // Matching ignores case in the current culture, and the first match wins.
                if (location.Setting.Name.Equals(locationName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return location;
                }
            }
            return null;
        }

        /// <summary>
        /// Import setup settings from file
        /// </summary>
        /// <param name="xmlPath">path to xml file that contains settings</param>
        public void ImportLocations(string xmlPath)
        {
            // A missing file is ignored without any message.
            if (!File.Exists(xmlPath))
                return;

            try
            {
                XmlDocument xmlDocument = new SafeXmlDocument();
                using (FileStream fileStream = File.OpenRead(xmlPath))
                using (XmlTextReader reader = new XmlTextReader(fileStream))
                {
                    xmlDocument.Load(reader);
                }
                // False covers a document with no section for this application and any error while
                // applying it; after an error the backup has already been reapplied.
                if (!LoadLocationsXml(xmlDocument, true))
                {
                    MessageBox.Show(Properties.Resources.xmlInvalidError, Properties.Resources.locationSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.locationSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes only the locations not on their default, as built by CreateLocationsXml; any I/O
        /// error is shown in a message box instead of being thrown.
        /// </summary>
        public void ExportLocations(string xmlFilePath)
        {
            try
            {
                XmlDocument xmlDocument = CreateLocationsXml();

                using (StreamWriter sw = new StreamWriter(xmlFilePath))
                using (XmlTextWriter textWriter = new XmlTextWriter(sw))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.Indentation = 3;
                    xmlDocument.Save(textWriter);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.locationSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Every exception from LoadSettingsXml ends up in a message box here, including the one
        /// rethrown after a backup is restored.
        /// </summary>
        public void ImportSettings(string xmlPath)
        {
            if (!File.Exists(xmlPath))
                return;

            try
            {
                XmlDocument xmlDocument = new SafeXmlDocument();
                using (FileStream fileStream = File.OpenRead(xmlPath))
                using (XmlTextReader reader = new XmlTextReader(fileStream))
                {
                    xmlDocument.Load(reader);
                }

                LoadSettingsXml(xmlDocument, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.locationSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Exports the given locations; CreateSettingsXml skips any location that is not of File
        /// type.
        /// </summary>
        public void ExportSettings(string xmlFilePath, IEnumerable<SetupLocation> settingFiles)
        {
            try
            {
                XmlDocument xmlDocument = CreateSettingsXml(settingFiles);

                using (StreamWriter sw = new StreamWriter(xmlFilePath))
                using (XmlTextWriter textWriter = new XmlTextWriter(sw))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.Indentation = 3;
                    xmlDocument.Save(textWriter);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.locationSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Applies a LocationSetup document as pending values. Every location is first reset to its
        /// default. Then each child element that names a known location and has a non-empty Value
        /// sets that value as pending. Because of the reset, locations missing from the file end up
        /// on their default. When backupCurrentSettings is true, the current state is captured
        /// before the reset and reapplied if anything throws. The reapply passes false, so it takes
        /// no backup of its own and cannot recurse further.
        /// </summary>
        private bool LoadLocationsXml(XmlDocument xmlDocument, bool backupCurrentSettings)
        {
            if (xmlDocument == null)
                return false;

            XmlDocument backupDoc = null;
            try
            {
                XmlNode locationSetupNode = xmlDocument.GetElementsByTagName("LocationSetup")[0];
                XmlNode applicationNode = XmlSupport.GetApplicationElement(_applicationName, locationSetupNode, false);
                if (applicationNode == null)
                    return false;

                if (backupCurrentSettings)
                {
                    backupDoc = CreateLocationsXml();
                }

                foreach (SetupLocation location in _locations)
                {
                    location.ResetToDefault();
                }

                foreach (XmlNode settingNode in applicationNode.ChildNodes)
                {
                    XmlAttribute attribNode = settingNode.Attributes["Name"];

                    SetupLocation location = GetSetupLocationByName(attribNode.Value);
                    if (location != null)
                    {
                        XmlAttribute valueNode = settingNode.Attributes["Value"];
                        if (valueNode != null && !string.IsNullOrEmpty(valueNode.Value))
                        {
                            location.SetPendingValue(valueNode.Value);
                        }
                    }
                }
            }
            catch
            {
                if (backupDoc != null)
                {
                    try
                    {
                        LoadLocationsXml(backupDoc, false);
                    }
                    catch
                    {
                        // The backup xml is malformed, just keep going, import has already failed.    
                    }
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Builds a LocationSetup document with one element per non-default location, holding its
        /// current user value. Default locations are left out, so loading this document puts them
        /// back on their default.
        /// </summary>
        private XmlDocument CreateLocationsXml()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            xmlDocument.AppendChild(xmldecl);

            XmlElement settingsNode = xmlDocument.CreateElement("LocationSetup");
            settingsNode.SetAttribute("Version", "9.3");
            xmlDocument.AppendChild(settingsNode);

            XmlElement applicationNode = XmlSupport.GetApplicationElement(_applicationName, settingsNode, true);

            XmlElement elementUser;
            foreach (SetupLocation location in _locations)
            {
                if (!location.IsUsingDefault)
                {
                    elementUser = XmlSupport.GetLocationElement(location.Setting.Name, applicationNode, true);
                    elementUser.SetAttribute("Value", location.CurrentUserValue);
                }
            }

            applicationNode.SetAttribute("Name", _applicationName);
            settingsNode.AppendChild(applicationNode);


            return xmlDocument;
        }

        /// <summary>
        /// Reads file contents from an ApplicationSettings document. When backing up, it first lets
        /// the user choose which files to import. Each chosen file is then written, or deleted when
        /// its entry is null, committed, and reported through Reload. The backup is built from the
        /// same chosen files before any write. On failure it is replayed without the dialog, and
        /// the exception is rethrown.
        /// </summary>
        private void LoadSettingsXml(XmlDocument xmlDocument, bool backupCurrentSettings)
        {
            if (xmlDocument == null)
                return;

            XmlDocument backupDoc = null;
            try
            {
                Dictionary<SetupLocation, byte[]> pendingFileContents = new Dictionary<SetupLocation, byte[]>();

                if (!ReadSettingsXml(xmlDocument, out pendingFileContents))
                {
                    MessageBox.Show(Properties.Resources.xmlInvalidError, Properties.Resources.locationSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A document that cannot be read shows a message and changes nothing.
                    return;
                }

                IEnumerable<SetupLocation> selectedSettingFiles;

                if (backupCurrentSettings)
                {
                    ImportSettingsForm form = new ImportSettingsForm(pendingFileContents.Keys);

                    // Cancelling the chooser ends the import before any file is touched.
                    if (form.ShowDialog() != DialogResult.OK)
                        return;

                    selectedSettingFiles = form.SelectedFiles;

                    backupDoc = CreateSettingsXml(form.SelectedFiles);
                }
                else
                {
                    selectedSettingFiles = pendingFileContents.Keys;
                }

                byte[] fileBytes;
                string path;
                foreach (SetupLocation settingFile in selectedSettingFiles )
                {
                    // Skips any selected location that was not read from the document.
                    if (pendingFileContents.ContainsKey(settingFile))
                    {
                        fileBytes = pendingFileContents[settingFile];
                        path = settingFile.CurrentPath;

                        if (fileBytes != null)
                        {
                            //Write
                            File.WriteAllBytes(path, fileBytes);
                        }
                        else if (File.Exists(path))
                        {
                            // Delete
                            File.Delete(path);
                        }
                        // Reload handlers receive the id and path of each file that was written or
                        // deleted.
                        settingFile.CommitSelection();

                        if (this.Reload != null)
                        {
                            this.Reload(this, new SelectionEventArgs(settingFile.SettingId, settingFile.CurrentPath));
                        }
                    }
                }
            }
            catch
            {
                if (backupDoc != null)
                {
                    try
                    {
                        LoadSettingsXml(backupDoc, false);
                    }
                    catch
                    {
                        // The backup xml is malformed, just keep going, import has already failed.    
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Returns false unless there is exactly one ApplicationSettings element and everything
        /// parses; after a false return, settings may be null or partly filled. Only Settings
        /// elements whose Type names a known File location are kept. A Data element with empty text
        /// maps to null, which means no file.
        /// </summary>
        private bool ReadSettingsXml(XmlDocument xmlDocument, out Dictionary<SetupLocation, byte[]> settings)
        {
            settings = null;
            if (xmlDocument == null)
                return false;

            try
            {
                XmlNodeList appSettingsNodes = xmlDocument.GetElementsByTagName("ApplicationSettings");
                if (appSettingsNodes == null || appSettingsNodes.Count != 1)
                    return false;

                XmlElement appSettingsXml = appSettingsNodes[0] as XmlElement;
                if (appSettingsXml == null)
                    return false;

                settings = new Dictionary<SetupLocation, byte[]>();

                XmlNodeList settingNodes = appSettingsXml.GetElementsByTagName("Settings");
                foreach (XmlNode node in settingNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null && element.Name.Equals("Settings", StringComparison.InvariantCultureIgnoreCase))
                    {
                        SetupLocation setupLocation = GetSetupLocationByName(element.GetAttribute("Type"));
                        if (setupLocation != null && setupLocation.LocationType == LocationType.File)
                        {
                            XmlElement dataElement = element.GetElementsByTagName("Data")[0] as XmlElement;

                            byte[] fileBytes = null;
                            if (!string.IsNullOrEmpty(dataElement.InnerText))
                            {
                                // The text is Base64 of deflate data; the Size attribute gives the
                                // byte count before compression and sizes the output buffer.
                                fileBytes = Convert.FromBase64String(dataElement.InnerText);
                                int uncompressedSize = int.Parse(dataElement.GetAttribute("Size"));
                                fileBytes = DecompressBytes(fileBytes, uncompressedSize);
                            }
                            // Add throws if two Settings elements name the same location, and the
                            // catch below then makes the whole read return false.
                            settings.Add(setupLocation, fileBytes);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only File-type locations produce a Settings element. A file that does not exist gets an
        /// empty Data element, and importing that entry deletes the target file.
        /// </summary>
        private XmlDocument CreateSettingsXml(IEnumerable<SetupLocation> settingFiles)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            xmlDocument.AppendChild(xmldecl);

            XmlElement settingsNode = xmlDocument.CreateElement("ApplicationSettings");
            settingsNode.SetAttribute("Application", _applicationName);
            settingsNode.SetAttribute("Version", "9.3");
            xmlDocument.AppendChild(settingsNode);

            XmlElement settingElement, dataElement;
            string path;
            byte[] fileBytes;
            foreach (SetupLocation location in settingFiles)
            {
                settingElement = xmlDocument.CreateElement("Settings");
                settingElement.SetAttribute("Type", location.Setting.Name);

                if (location.LocationType == LocationType.File)
                {
                    dataElement = xmlDocument.CreateElement("Data");

                    if (location.Exists())
                    {
                        path = location.CurrentPath;
                        fileBytes = File.ReadAllBytes(path);

                        // Size is taken before compression, so a 10000-byte file stores
                        // Size="10000" whatever its compressed length; DecompressBytes needs this
                        // value to size its buffer.
                        dataElement.SetAttribute("Size", fileBytes.Length.ToString());                        
                        fileBytes = CompressBytes(fileBytes);

                        dataElement.InnerText = Convert.ToBase64String(fileBytes);
                    }

                    settingElement.AppendChild(dataElement);
                    settingsNode.AppendChild(settingElement);
                }
            }
            return xmlDocument;
        }


        /// <summary>
        /// Stores the form's size, position, last tab and column widths under the current user's
        /// key, creating the key when it is missing. Registry errors are swallowed, so saving the
        /// layout never makes Show fail.
        /// </summary>
        private void SaveLocationSetupSettings(LocationSetupForm locationSetupForm)
        {
            RegistryKey key = null;
            try
            {
                string keyName = LocationSetupRegistryKey;
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName, true);

                if (key == null)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyName);
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName, true);
                }

                key.SetValue("Height", locationSetupForm.Height);
                key.SetValue("Width", locationSetupForm.Width);
                key.SetValue("X", locationSetupForm.Location.X);
                key.SetValue("Y", locationSetupForm.Location.Y);
                key.SetValue("LastTab", locationSetupForm.SelectedTab);

                locationSetupForm.FoldersControl.SaveWidths("Folders");
                locationSetupForm.FilesControl.SaveWidths("Files");
            }
            catch
            {
                // Consume Registry errors
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Restores the layout only if the key exists. A missing or non-integer value throws inside
        /// the try, and the remaining steps, including column widths, are then skipped.
        /// </summary>
        private void RestoreLocationSetupSettings(LocationSetupForm locationSetupForm)
        {
            RegistryKey key = null;
            try
            {
                string keyName = LocationSetupRegistryKey;
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName, false);
                if (key != null)
                {
                    locationSetupForm.Height = (int)key.GetValue("Height");
                    locationSetupForm.Width = (int)key.GetValue("Width");
                    locationSetupForm.Location = new Point((int)key.GetValue("X"), (int)key.GetValue("Y"));
                    locationSetupForm.SelectedTab = (int)key.GetValue("LastTab");
                }

                locationSetupForm.FoldersControl.LoadWidths("Folders");
                locationSetupForm.FilesControl.LoadWidths("Files");
            }
            catch
            {
                // Consume Registry errors
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Keeps the order in which the locations were added.
        /// </summary>
        List<SetupLocation> GetLocationsByType(LocationType type)
        {
            List<SetupLocation> settings = new List<SetupLocation>();
            foreach (SetupLocation location in _locations)
            {
                if (location.LocationType == type)
                {
                    settings.Add(location);
                }
            }
            return settings;
        }

        #endregion

        #region Compression Methods

        /// <summary>
        /// The DeflateStream must be disposed before ToArray, because disposing flushes the last
        /// compressed block into the MemoryStream.
        /// </summary>
        private byte[] CompressBytes(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (System.IO.Compression.DeflateStream compressor = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Compress))
                {
                    compressor.Write(bytes, 0, bytes.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// uncompressedLength comes from the Size attribute. If the data inflates to fewer bytes,
        /// the rest of the buffer stays zero, and bytes beyond that length are never read.
        /// </summary>
        public byte[] DecompressBytes(byte[] compressed, int uncompressedLength)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(compressed, 0, compressed.Length);
                byte[] decompressedBytes = new byte[uncompressedLength];

                // Rewinds so the decompressor reads from the start of the bytes just written.
                ms.Position = 0;

                using (System.IO.Compression.DeflateStream decompressor = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Decompress))
                {
                    // Read is repeated until the buffer, sized from the stored length, is full or
                    // the stream ends.
                    int offset = 0;
                    int read;
                    while (offset < decompressedBytes.Length && (read = decompressor.Read(decompressedBytes, offset, decompressedBytes.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }
                return decompressedBytes;
            }
        }
        #endregion
    }
}
