using System;
using System.Reflection;
using System.IO;

namespace Seagull.Framework.AppManager
{
    /// <summary>
    /// This class stores the names of the applications that can be launched or terminated.
    /// It also provides methods to retrieve the name of the current application
    /// </summary>
    public static class ApplicationName
    {
        /// <summary>
        /// Every public string field in this class takes part in CurrentApplicationName's matching.
        /// Adding a constant adds a candidate name.
        /// </summary>
        public const string ActivationWizard = "ActivationWizard.exe";
        public const string AdministrationConsole = "AdminConsole.exe";
        public const string ProcessBuilder = "ProcessBuilder.exe";
        public const string BarTender = "BarTend.exe";
        public const string DatabaseWizard = "SystemDatabaseWizard.exe";
        public const string DataBuilder = "DataBuilder.exe";
        public const string HistoryExplorer = "HistoryExplorer.exe";
        public const string IntegrationBuilder = "IntegrationBuilder.exe";
        public const string Librarian = "Librarian.exe";
        public const string PrinterMaestro = "Maestro.exe";
        public const string PrintStation = "PrintStation.exe";
        public const string ReprintConsole = "ReprintConsole.exe";
        public const string SupportCollector = "SupportCollector.exe";
        public const string SystemInfo = "SysInfo.exe";

        /// <summary>
        /// Get the name of the current application.
        /// Normally this will find the exact name, but if running in the IDE, the exe name
        /// will be followed by .vshost
        /// </summary>
        public static string CurrentApplicationName
        {
            get
            {
                string myPath = Assembly.GetEntryAssembly().Location;
                if (!string.IsNullOrEmpty(myPath))
                {
                    // The first field whose value appears anywhere in the full path wins, ignoring
                    // case. Directory names in the path count too.
                    foreach (FieldInfo field in typeof(ApplicationName).GetFields())
                    {
                        if (field.FieldType == typeof(string))
                        {
                            string name = field.GetValue(null) as string;
                            if (!string.IsNullOrEmpty(name))
                            {
                                if (myPath.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    return name;
                                }
                            }
                        }
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the friendly name of the current application, if it is one that we launch or terminate.
        /// Otherwise it returns the name of the current application
        /// </summary>
        public static string CurrentApplicationFriendlyName
        {
            get
            {
                string currentApplicationName = ApplicationName.CurrentApplicationName;
                // Only names returned from the constants above can match here. SystemInfo has no
                // friendly name and falls through.
                switch (currentApplicationName)
                {
                    case ActivationWizard:
                        return Properties.Resources.BarTenderActivationWizard;

                    case AdministrationConsole:
                        return Properties.Resources.BarTenderAdministrationConsole;

                    case ProcessBuilder:
                        return Properties.Resources.BarTenderProcessBuilder;

                    case BarTender:
                        return Properties.Resources.BarTenderDesigner;

                    case DatabaseWizard:
                        return Properties.Resources.BarTenderSystemDatabaseWizard;

                    case DataBuilder:
                        return Properties.Resources.BarTenderDataBuilder;

                    case HistoryExplorer:
                        return Properties.Resources.BarTenderHistoryExplorer;

                    case IntegrationBuilder:
                        return Properties.Resources.BarTenderIntegrationBuilder;

                    case Librarian:
                        return Properties.Resources.BarTenderLibrarian;

                    case PrinterMaestro:
                        return Properties.Resources.BarTenderPrinterMaestro;

                    case PrintStation:
                        return Properties.Resources.BarTenderPrintStation;

                    case ReprintConsole:
                        return Properties.Resources.BarTenderReprintConsole;

                    case SupportCollector:
                        return Properties.Resources.BarTenderSupportCollector;
                }

                // This is either the executable file name or an empty string when nothing matched.
                return currentApplicationName;
            }
        }

        /// <summary>
        /// Get whether a specified application is installed.
        /// </summary>
        /// <param name="appName">The name of the application. Use one of the constants defined in this class.</param>
        public static bool IsInstalled(string appName)
        {
            // Both this method and GetExecutablePath resolve against the entry assembly's folder,
            // not the working directory.
            return File.Exists(Path.Combine(RootFolder, appName));
        }

        /// <summary>
        /// Get the full path of the executable.
        /// </summary>
        /// <param name="appName">The name of the application. Use one of the constants defined in this class.</param>
        public static string GetExecutablePath(string appName)
        {
            return Path.Combine(RootFolder, appName);
        }
        
        private static string RootFolder
        {
            get
            {
                // The folder is worked out on first use and then cached for the process.
                if (string.IsNullOrEmpty(_rootFolder))
                {
                    _rootFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }

                return _rootFolder;
            }
        }
        
        private static string _rootFolder;
    }
}
