using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using Seagull.Framework.Logging;

namespace Seagull.Framework.FileAssociations
{
    /// <summary>
    /// Writes HKEY_CLASSES_ROOT keys for each registration: the file type key with its icon and
    /// shell verbs, then the extension key that points at it.
    /// </summary>
    public class FileAssociationRegistrar
    {
        public List<FileExeAssociationInfo> Registrations { get; set; }
        private static Log _log = new Log();
        private const string ExecutableIconDLL = "Seagull.Interop.dll";
        public void Register()
        {
            //always err on the side of forcing y ourway into the registry

            if (Registrations == null)
            {
                // A null list only asserts and returns, so callers get no exception.
                _log.Assert(false, "NULL Registration list");
                return;
            }

            foreach (var registration in Registrations)
            {
                RegisterShellFileTypes(registration);
            }
        }

        public void Unregister()
        {
            //Brute force remove from registry and don't worry about what else was in it

            if (Registrations == null)
            {
                _log.Assert(false,"NULL Registration list");
                return;
            }

            try
            {
                foreach (var registration in Registrations)
                {
                    // Any exception, including one for an absent key, leaves the whole loop, and
                    // the catch below ignores it.
                    Registry.ClassesRoot.DeleteSubKeyTree(registration.FileExtension);
                    Registry.ClassesRoot.DeleteSubKeyTree(registration.FileType);
                }
            }
            catch
            {
                //if ya couldnt make it, it couldnt of been there en ya?  k.
            }
        }

        private void RegisterShellFileTypes(FileExeAssociationInfo fileAssociationInfo)
        {
            // Executable and icon paths are resolved against this assembly's folder, not the
            // working directory.
            string currentLocation = Assembly.GetExecutingAssembly().Location;
            currentLocation = Path.GetDirectoryName(currentLocation);

            //handle the launch executable
            string fullPath = Path.Combine(currentLocation, fileAssociationInfo.Executable);
            string fullIcon = Path.Combine(currentLocation, ExecutableIconDLL);

            //Now create the association in the registry
            if (!string.IsNullOrEmpty(fileAssociationInfo.FileType))
            {
                // The type key's default value is the display description, falling back to the
                // type name itself.
                using (var regkey = Registry.ClassesRoot.CreateSubKey(fileAssociationInfo.FileType))
                {
                    regkey.SetValue(string.Empty,
                                    string.IsNullOrEmpty(fileAssociationInfo.FileDescription)
                                        ? fileAssociationInfo.FileType
                                        : fileAssociationInfo.FileDescription);
                }

                //and now set the DefaultIcon for the file type from the icon DLL
                try
                {
                    // The assembly is loaded only for its Location; if the DLL is missing the icon
                    // is skipped and registration goes on.
                    var interopAssebmly = Assembly.LoadFrom(fullIcon);
                    // A negative number after the comma in DefaultIcon is a resource ID rather
                    // than an index, e.g. IconID 101 gives "...Seagull.Interop.dll,-101".
                    var iconIndex = -fileAssociationInfo.IconID;
                    var interopDLLIconStr = interopAssebmly.Location + "," + iconIndex.ToString();
                    using (var defaultIcon = Registry.ClassesRoot.CreateSubKey(fileAssociationInfo.FileType + "\\DefaultIcon"))
                    {
                        defaultIcon.SetValue(string.Empty, interopDLLIconStr);
                    }
                }
                catch (System.Exception)
                {
                    //nothing we can do
                }

                // A null DDECommands list registers no verbs and registration goes on.
                if (fileAssociationInfo.DDECommands != null)
                foreach (DDECommandRegisterInfo ddeCommandRegisterInfo in fileAssociationInfo.DDECommands)
                {
                    //shell - action - command
                    string commandLine = string.Format("\"{0}\" {1}", fullPath,
                                                       ddeCommandRegisterInfo.CommandLineParameter);
                    RegisterDdeCommand(fileAssociationInfo.FileType, ddeCommandRegisterInfo.Verb,
                                       ddeCommandRegisterInfo.VerbDescription, commandLine,
                                       ddeCommandRegisterInfo.IsDefault);
                }

                //and finally close the association on the file type
                if (!string.IsNullOrEmpty(fileAssociationInfo.FileExtension))
                {
                    // The extension is written last and only when FileType is set, so it never
                    // points at a type that wasn't created.
                    using (RegistryKey extensionKey = 
                        Registry.ClassesRoot.CreateSubKey(fileAssociationInfo.FileExtension)
                        )
                    {
                        extensionKey.SetValue(string.Empty, fileAssociationInfo.FileType);
                        //Make sure the perceived type is there also if given in the registration
                        if (!string.IsNullOrEmpty(fileAssociationInfo.PerceivedType))
                        {
                            extensionKey.SetValue("PerceivedType", fileAssociationInfo.PerceivedType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes {type}\shell\{verb}, with optional display text, and its command subkey.
        /// </summary>
        private void RegisterDdeCommand(string fileTypeId, string verb,
                                        string verbDescription, string commandLine, bool isDefault)
        {
            using (var regkey = Registry.ClassesRoot.CreateSubKey(string.Format("{0}\\shell\\{1}", fileTypeId, verb)))
            {
                if (!string.IsNullOrEmpty(verbDescription))
                {
                    regkey.SetValue(string.Empty, verbDescription);
                }
                //This is the only really important line.  This executes the command line.
                //also note that all subkeys are created as the default value.
                using (var commandKey = regkey.CreateSubKey("command"))
                {
                    commandKey.SetValue(string.Empty, commandLine);
                }
            }

            //sometimes we want to make a particular verb the action that happens if a user simply double
            //clicks on the associated file
            if (isDefault)
            {
                // The shell key's default value picks the double-click verb; with several
                // IsDefault verbs the last one written wins.
                using (var regkey = Registry.ClassesRoot.CreateSubKey(string.Format("{0}\\shell", fileTypeId)))
                {
                    regkey.SetValue(string.Empty, verb);
                    regkey.Close();
                }
            }
        }
    }
}
