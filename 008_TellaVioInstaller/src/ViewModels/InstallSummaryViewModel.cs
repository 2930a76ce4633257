/*
 * Runs the install from InstallInformation and turns each part's outcome into a line of summary
 * text. Install clears lastError, awaits the database part, then runs the service part, and joins
 * their lines. Each part catches its own exceptions and reports through Failed, which appends to
 * lastError. A database failure therefore does not stop the service attempt, and success means
 * lastError stayed empty.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using TellaVio.Installer.Libs;
using TellaVio.Installer.Libs.DatabaseInstallers;

namespace TellaVio.Installer.ViewModels
{
    /// <summary>
    /// Screen that shows the install summary text. Install runs what the options screens gathered:
    /// the database with the installer of the chosen type, then the alarm monitoring service.
    /// </summary>
    public class InstallSummaryViewModel : ScreenViewModel
    {
        private readonly InstallInformation installInformation;
        private readonly ServiceHelper serviceHelper;
        private string _installSummary;

        public InstallSummaryViewModel(InstallInformation installInformation, ServiceHelper serviceHelper)
        {
            this.installInformation = installInformation;
            this.serviceHelper = serviceHelper;
        }

        public const string InstallSummaryProperty = "InstallSummary";

        public override string Name { get { return "Install Summary"; } }

        public string InstallSummary
        {
            get { return _installSummary; }
            set
            {
                _installSummary = value;
                OnPropertyChanged(InstallSummaryProperty);
            }
        }

        /// <summary>
        /// Label for the next-screen button.
        /// </summary>
        public override string NextText { get { return "Install More Features"; } }

        /// <summary>
        /// Writes one summary line for what each part did or why it failed; false when a part
        /// failed, with its lines in lastError.
        /// </summary>
        public async Task<bool> Install()
        {
            lastError = string.Empty;
            // The database part is awaited before InstallAms runs, so the two parts never overlap.
            InstallSummary = await InstallDatabase() + Environment.NewLine + InstallAms();
            return lastError.Length == 0;
        }

        private string Failed(string part, Exception e)
        {
            string line = $"{part} failed: {e.Message}";
            // Two failures give two lines joined by a newline, and the first has no leading
            // newline.
            lastError += (lastError.Length == 0 ? "" : Environment.NewLine) + line;
            return line;
        }

        private async Task<string> InstallDatabase()
        {
            var info = installInformation;
            string part = $"Database {info.DatabaseName} on {info.DatabaseServer}";
            try
            {
                // A blank port means the default. SQL Server then gets the bare server name,
                // otherwise "host,1500" style text. PostgreSQL gets 5432 or the parsed port; a
                // non-numeric port makes int.Parse throw, which becomes a Failed line.
                bool defaultPort = string.IsNullOrWhiteSpace(info.DatabasePort);
                DatabaseInstaller installer = info.DatabaseType == DatabaseServerType.SqlServer
                    ? (DatabaseInstaller)new SqlServerDatabaseInstaller(defaultPort ? info.DatabaseServer : info.DatabaseServer + "," + info.DatabasePort, info.DatabaseName, info.DatabaseUsername, info.DatabasePassword, null)
                    : new PostgreDatabaseInstaller(info.DatabaseServer, info.DatabaseName, info.DatabaseUsername, info.DatabasePassword, null, defaultPort ? 5432 : int.Parse(info.DatabasePort));
                // CreateDatabase reports a refused connection only as false, so this call shows why.
                bool existed = await installer.DatabaseExists(info.DatabaseName);
                if (!await installer.CreateDatabase(info.DatabaseName))
                    throw new Exception("the database could not be created");
                // Comparing versions before and after InstallTables shows whether anything was
                // applied. Equal versions, e.g. 1.2 both times, give "already at version 1.2".
                double before = await installer.GetVersionNumber();
                await installer.InstallTables();
                double after = await installer.GetVersionNumber();
                // The "0.0##" format keeps at least one decimal, e.g. 3 becomes "3.0" and 1.25
                // stays "1.25".
                string version = after.ToString("0.0##", CultureInfo.InvariantCulture);
                if (after == before)
                    return $"{part}: already at version {version}";
                return $"{part}: {(existed ? "existed" : "created")}, tables and data installed to version {version}";
            }
            catch (Exception e)
            {
                return Failed(part, e);
            }
        }

        private string InstallAms()
        {
            string part = Constants.APPNAMEAMS;
            // ServiceHelper drives sc.exe and the Windows service manager.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return $"{part}: not installed, Windows services cannot be installed on this system";
            try
            {
                // An existing service skips the publish and create steps, so its files are left as
                // they are.
                if (serviceHelper.AMSInstalled())
                    return $"{part}: already installed";
                // Copies the bundled service folder beside the installer into Program Files,
                // replacing any earlier copy.
                serviceHelper.PublishApp(Path.Combine(Constants.APPDIR, Constants.APPNAMEAMS), ServiceHelper.PROGFILESDIR_AMS);
                // A non-zero sc.exe result is turned into an exception, so Failed records it in
                // lastError.
                if (!serviceHelper.InstallWindowsService(ServiceHelper.PROGFILESDIR_AMS, ServiceHelper.EXENAME_AMS, ServiceHelper.WSNAME_AMS))
                    throw new Exception("sc.exe could not create the service");
                return $"{part}: installed";
            }
            catch (Exception e)
            {
                return Failed(part, e);
            }
        }
    }
}
