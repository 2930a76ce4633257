using System.Collections.Generic;

namespace Seagull.Framework.FileAssociations
{
    /// <summary>
    /// Contains the information needed to associate a file extension/file type
    /// with an external executable.
    /// </summary>
    public class FileExeAssociationInfo
    {
        /// <summary>
        /// The file extension that serves as the "Key".
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// The file type name of the extension.
        /// </summary>
        public string FileType { get; set; }

        /// <summary>
        /// The localized text describing the file type.
        /// </summary>
        public string FileDescription { get; set; }
        
        /// <summary>
        /// The executable to associate.
        /// </summary>
        public string Executable { get; set; }

        /// <summary>
        /// The executable or the DLL to use for the default icon, normally the
        /// same value as Executable.
        /// </summary>
        public string ExecutableIconDLL { get; set; }

        /// <summary>
        /// The command line parameters to be used on the executable.
        /// </summary>
        public string CommandLineParameter { get; set; }

        /// <summary>
        /// Optional DDE commands to register for the file type.
        /// </summary>
        public List<DDECommandRegisterInfo> DDECommands { get; set; }

        /// <summary>
        /// The index of the icon used as DefaultIcon.
        /// </summary>
        public int IconID { get; set; }

        /// <summary>
        /// The PerceivedType entry of the file type.
        /// </summary>
        public string PerceivedType { get; set; }
    }

    /// <summary>
    /// Contains the information about a DDE command
    /// </summary>
    public class DDECommandRegisterInfo
    {
        /// <summary>
        /// The verb of the command, e.g. open or print.
        /// </summary>
        public string Verb { get; set; }

        /// <summary>
        /// The text shown for the verb.
        /// </summary>
        public string VerbDescription { get; set; }

        /// <summary>
        /// The command line parameters used for the verb.
        /// </summary>
        public string CommandLineParameter { get; set; }

        /// <summary>
        /// Whether this verb is the default verb. Only one verb can be the default.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
