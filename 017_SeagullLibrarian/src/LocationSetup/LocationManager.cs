/*
 * Keeps per-application location settings in memory and saves user overrides to an XML file that
 * several processes can share. Callers first register each setting with InitSetting, which builds
 * the application-then-name lookup. The first GetSetting call then loads the XML once and copies
 * stored values onto only the registered settings. Reads, resets and saves all go through
 * GetSetting, and SaveSettings writes an element for each overridden setting and removes the
 * element of each setting back on its default. A named system mutex, created once per process in
 * the static constructor, serializes file access across processes.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

using Seagull.Framework;
using Seagull.Framework.XML;
using Seagull.Framework.Logging;

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Location Manager, keeps track off the whole locations setup.
    /// </summary>
    public class LocationManager
    {
        /// <summary>
        /// Named mutex shared by every LocationManager in the process and, through its name, by any
        /// other process that opens the same name; LoadSettings and SaveSettings hold it while they
        /// touch the file.
        /// </summary>
        private static Mutex _xmlFile_mutex;
        private static Log _log;

        static LocationManager()
        {
            _log = new Log();
            
            // The access rule grants the world SID full control, so processes running under other
            // accounts can open and wait on the same named mutex.
            SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            MutexAccessRule mutexAccessRuleset = new MutexAccessRule(securityIdentifier, MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(mutexAccessRuleset);
            
            bool createdNew;
            // initiallyOwned is false, so no thread holds the mutex after construction; createdNew
            // is not read, so it makes no difference which process created the mutex first.
            _xmlFile_mutex = new Mutex(false, "Seagull.Librarian.LocationSetup.LocationManager", out createdNew, mutexSecurity);
        }

        #region "-- member variables --"

        string _xmlPath;
        bool _loaded;

        /// <summary>
        /// Two-level lookup keyed by application name, then setting name. Only InitSetting adds
        /// entries; LoadSettings only updates entries that already exist.
        /// </summary>
        Dictionary<string, Dictionary<string, LocationSetting>> _settingsByApp = new Dictionary<string, Dictionary<string, LocationSetting>>();

        LocationResolution _locationResolver = new LocationResolution();
        
        #endregion

        #region "-- contructor --"
        public LocationManager(string xmlPath)
        {
            // The path is resolved once here, and LoadSettings and SaveSettings both use this
            // resolved value.
            _xmlPath = _locationResolver.GetFullPath(xmlPath);
        }

        /// <summary>
        /// Registers a setting under app and name, creating the inner dictionary the first time an
        /// app is seen. The default is stored in the form returned by the resolver's
        /// GetRelativePath. Dictionary.Add throws ArgumentException if the same app and name pair
        /// is registered twice. Registration must happen before the first GetSetting, because the
        /// XML is read only once and only registered settings pick up stored values.
        /// </summary>
        public LocationSetting InitSetting(string app, string name, string defaultValue)
        {
            Dictionary<string, LocationSetting> settingsByName;
            _settingsByApp.TryGetValue(app, out settingsByName);
            if (settingsByName == null)
            {
                settingsByName = new Dictionary<string, LocationSetting>();
                _settingsByApp.Add(app, settingsByName);
            }

            LocationSetting setting = new LocationSetting( this, app, name, _locationResolver.GetRelativePath(defaultValue));
            settingsByName.Add(name, setting);

            return setting;
        }

        /// <summary>
        /// Returns the resolved path of the setting's current value, or an empty string for an
        /// unknown app or name. If the value has no extension and is neither an existing directory
        /// nor an existing file, it is created as a directory. Any error during that check is
        /// swallowed, and the path is still returned.
        /// </summary>
        public  string GetLocation(string app, string name)
        {
            LocationSetting setting = GetSetting(app, name);
            
            if (setting == null)
                return "";

            // Validate that directory/locations exist upon startup
            string path = _locationResolver.GetFullPath(setting.Value);
            try
            {
                // But First Check to see if this is a directory
                if (!SeagullPath.HasExtension(path) &&
                    !SeagullDirectory.Exists(path) &&
                    !SeagullFile.Exists(path))
                {
                    // Create this directory
                    SeagullDirectory.CreateDirectory(path);
                }
            }
            catch
            {
                // Obviously something wrong with the value of the path, Do nothing
                // Path doesn't exist and we couldn't create it
            }

            return path;
        }

        /// <summary>
        /// Resolves the default value instead of the current one; an unknown setting gives an empty
        /// string.
        /// </summary>
        public string GetDefaultLocation(string app, string name)
        {
            LocationSetting setting = GetSetting(app, name);
            
            if (setting == null)
                return "";
            
            return _locationResolver.GetFullPath(setting.DefaultValue);
        }

        /// <summary>
        /// An unknown setting counts as using its default, so this returns true.
        /// </summary>
        public bool IsDefault(string app, string name)
        {
            LocationSetting setting = GetSetting(app, name);
            if (setting == null)
                return true;
            return setting.IsUsingDefault;
        }
        
        /// <summary>
        /// Resets and writes the file only when the setting was overridden, so a default or unknown
        /// setting leaves the file untouched.
        /// </summary>
        public void ResetToDefault(string app, string name)
        {
            LocationSetting setting = GetSetting(app, name);
            if (setting == null)
                return;
            if (!setting.IsUsingDefault)
            {
                setting.ResetToDefault();
                SaveSettings();
            }
        }
        
        /// <summary>
        /// Lazy load: the first call reads the XML and sets _loaded, and later calls use the
        /// in-memory values. A missing app or name makes the indexer throw KeyNotFoundException,
        /// which is caught, logged through the assert log and returned as null. The public getters
        /// above rely on that null.
        /// </summary>
        public LocationSetting GetSetting(string application, string name)
        {
            if (!_loaded)
            {
                LoadSettings();
                _loaded = true;
            }

            try
            {
                return _settingsByApp[application][name];
            }
            catch (Exception)
            {
                _log.Assert(name + " or " + application + " is not a valid location setting.");
                return null;
            }
        }

        /// <summary>
        /// Under the mutex, reads the XML and copies the Value attribute of each element into the
        /// matching registered setting's UserValue. Applications and names that are not registered
        /// are skipped. A missing file leaves every setting on its default. Parse errors inside the
        /// inner try are swallowed, so values applied before the error are kept.
        /// </summary>
        public void LoadSettings()
        {
            if (!File.Exists(_xmlPath))
                return;

            XmlTextReader reader = null;
            try
            {
                if (_xmlFile_mutex.WaitOne())
                {

                    using (FileStream fileStream = File.OpenRead(_xmlPath))
                    {
                        try
                        {
                            reader = new XmlTextReader(fileStream);
                            XmlDocument doc = new SafeXmlDocument();
                            doc.Load(reader);

                            foreach (XmlNode appNode in doc.GetElementsByTagName("Application"))
                            {
                                XmlAttribute appAttr = appNode.Attributes["Name"];
                                Dictionary<string, LocationSetting> settingsByName;
                                _settingsByApp.TryGetValue(appAttr.Value, out settingsByName);

                                if (settingsByName != null)
                                {
                                    foreach (XmlNode locationNode in appNode.ChildNodes)
                                    {
                                        XmlAttribute attribNode = locationNode.Attributes["Name"];
                                        LocationSetting setting;
                                        settingsByName.TryGetValue(attribNode.Value, out setting);

                                        if (setting != null)
                                        {
                                            XmlAttribute valueNode = locationNode.Attributes["Value"];
                                            if (valueNode == null || string.IsNullOrEmpty(valueNode.Value))
                                            {
                                                return;
                                            }
                                            
                                            setting.UserValue = valueNode.Value;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                _xmlFile_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Loads the existing file, or builds a new LocationSetup document when none exists, then
        /// merges in the in-memory state and rewrites the whole file. The mutex is held throughout,
        /// so reads and writes from other processes do not interleave with it. Elements for apps
        /// and names not registered here stay as they were.
        /// </summary>
        public void SaveSettings()
        {
            XmlTextReader reader = null;
            try
            {
                if (_xmlFile_mutex.WaitOne())
                {
                    XmlDocument doc = null;
                    XmlElement parentNode = null;
                    if (File.Exists(_xmlPath))
                    {
                        using (FileStream fileStream = File.OpenRead(_xmlPath))
                        {
                            reader = new XmlTextReader(fileStream);
                            doc = new SafeXmlDocument();
                            doc.Load(reader);
                            parentNode = doc.GetElementsByTagName("LocationSetup")[0] as XmlElement;
                        }
                    }
                    else
                    {
                        // The folder is created first so that the StreamWriter below can create
                        // the new file inside it.
                        string directory = Path.GetDirectoryName(_xmlPath);
                        Directory.CreateDirectory(directory);

                        // Create new settings document
                        doc = new XmlDocument();
                        XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                        doc.AppendChild(xmldecl);
                        parentNode = doc.CreateElement("LocationSetup");
                        parentNode.SetAttribute("Version", "9.3");
                        doc.AppendChild(parentNode);
                    }
                    
                    foreach (string appName in _settingsByApp.Keys)
                    {
                        Dictionary<string, LocationSetting> settingsByName = _settingsByApp[appName];

                        XmlElement appNode = XmlSupport.GetApplicationElement(appName, parentNode, true);

                        foreach (string name in settingsByName.Keys)
                        {
                            LocationSetting setting = settingsByName[name];

                            // The location element is created only when there is a value to write;
                            // for a default setting an existing element is looked up but never
                            // created.
                            bool generateNode = !setting.IsUsingDefault;

                            XmlElement locationNode = XmlSupport.GetLocationElement(name, appNode, generateNode);

                            if (setting.IsUsingDefault)
                            {
                                if (locationNode != null)
                                {
                                    // With the element removed, the next load leaves this setting
                                    // on its default.
                                    appNode.RemoveChild(locationNode);
                                }
                            }
                            else
                            {
                                locationNode.SetAttribute("Value", setting.UserValue);
                            }
                        }
                    }

                    using (StreamWriter sw = new StreamWriter(_xmlPath))
                    using (XmlTextWriter textWriter = new XmlTextWriter(sw))
                    {
                        textWriter.Formatting = Formatting.Indented;
                        // Indented with three spaces, the same formatting the export methods in
                        // LocationSetup use.
                        textWriter.Indentation = 3;
                        doc.Save(textWriter);
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                _xmlFile_mutex.ReleaseMutex();
            }
        }

        #endregion

        #region "-- internal --"

        /// <summary>
        /// Lets other classes in this assembly convert between full paths and stored paths through
        /// the same resolver as the manager.
        /// </summary>
        internal string ResolveRelativePath(string relativePath)
        {
            return _locationResolver.GetFullPath(relativePath);
        }

        internal string GetRelativePath(string path)
        {
            return _locationResolver.GetRelativePath(path);
        }
        #endregion
    }
}
