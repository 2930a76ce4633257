/*
 * Installs, removes, starts and stops Windows services, and copies application files into Program
 * Files for them. Service lookups scan ServiceController.GetServices by name. Install and delete
 * run sc.exe elevated through the shell with the runas verb and treat exit code 0 as success.
 * PublishApp deletes any existing target folder before it copies the local tree, so a publish
 * replaces the folder rather than merging into it. Files are published first, then the service is
 * created pointing at the copied exe; UninstallWindowsService stops a service itself before
 * deleting it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace TellaVio.Installer
{
    public class ServiceHelper
    {
        /// <summary>
        /// Fixed Program Files (x86) folders ending in a backslash, so Path.Combine with an exe
        /// name yields the full binary path.
        /// </summary>
        public const string PROGFILESDIR_AMS = @"C:\Program Files (x86)\InfinID Technologies\Alarm Monitoring Service\";
        public const string PROGFILESDIR_PRINTSERVER = @"C:\Program Files (x86)\InfinID Technologies\TellaVio Print Server\";
 
        /// <summary>
        /// Service names; AMSInstalled and PrintServerInstalled compare them exactly and
        /// case-sensitively, while GetService ignores case.
        /// </summary>
        public const string WSNAME_AMS = @"Alarm Monitoring Service";
        public const string WSNAME_PRINTSERVER = @"TellaVio Print Server";

        public const string EXENAME_AMS = @"TellaVio.AlarmMonitoringService.exe";
        public const string EXENAME_PRINTSERVER = @"TellaVio.PrintServer.exe";

        const string PROGFILESJALREVEXDIR = @"C:\Program Files (x86)\InfinID Technologies\";
        const string LOCALPUBLISHDIR_AMS = @"Alarm Monitoring Service";
        const string LOCALPUBLISHDIR_PRINTSERVER = @"TellaVio Print Server";

        const string LOCALPUBLISHDIRAPPSETTINGS = @"Alarm Monitoring Service\appsettings.json";

        const string SCEXEPATH = @"C:\Windows\system32\sc.exe";

        string rootDir;

        public ServiceHelper()
        {
            // Folder that holds the running installer assembly.
            rootDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        public bool AMSInstalled()
        {
            // Returns true only for an exact, case-sensitive ServiceName match; each call
            // enumerates all installed services.
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == WSNAME_AMS);
            return service != null;
        }

        public bool PrintServerInstalled()
        {
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == WSNAME_PRINTSERVER);
            return service != null;
        }

        /// <summary>
        /// Returns true also when the service does not exist, because StopService treats a missing
        /// service as stopped.
        /// </summary>
        public bool StopAMS()
        {
            return StopService(WSNAME_AMS); ;
        }
        /// <summary>
        /// Returns true also when the service does not exist; see StartService.
        /// </summary>
        public bool StartAMS()
        {
            return StartService(WSNAME_AMS);
        }

        public bool StopPrintServer()
        {
            return StopService(WSNAME_PRINTSERVER);
        }

        public bool StartPrintServer()
        {
            return StartService(WSNAME_PRINTSERVER);
        }

        public bool InstallWindowsService(string progFilesDir, string exeName, string serviceName)
        {
            //create the windows service
            //C:\Windows\System32\sc.exe create "TellaVio Print Server" binPath= "C:\Program Files (x86)\InfinID Technologies\TellaVio Print Server\TellaVio.PrintServer.exe" DisplayName= "TellaVio Print Server" start= delayed-auto
            string c = "create \"" + StripQuotes(serviceName) +"\"";
            // sc.exe needs the space after each "option=" token. Quotes are stripped from the name
            // so an embedded quote cannot end the quoted argument early.
            c += " binPath= \"" + Path.Combine(progFilesDir, exeName) + "\"";
            c += " DisplayName= \"" + StripQuotes(serviceName) + "\"";
            c += " start= delayed-auto";

            var psi = new ProcessStartInfo(SCEXEPATH, c);
            psi.CreateNoWindow = false;
            psi.UseShellExecute = true;
            // UseShellExecute must be true for the runas verb to raise the elevation prompt.
            psi.Verb = "runas";

            // If the elevation prompt is declined, Process.Start throws instead of returning, and
            // the exception reaches the caller.
            var p = Process.Start(psi);
            p.WaitForExit();
            // ExitCode is read before Close, because Close releases the process handle it depends
            // on.
            int exitCode = p.ExitCode;
            p.Close();

            // Any non-zero sc.exe code, for example one returned because the service name already
            // exists, gives false.
            return exitCode == 0;
        }

        public bool UninstallWindowsService(string serviceName)
        {
            //make sure stopped
            StopService(serviceName);

            //and delete
            var psi = new ProcessStartInfo(SCEXEPATH, $"delete \"{StripQuotes(serviceName)}\"");
            psi.CreateNoWindow = false;
            psi.UseShellExecute = true;
            psi.Verb = "runas";

            // The result of the earlier StopService call is not checked, so the delete runs even
            // if stopping failed.
            var p = Process.Start(psi);
            p.WaitForExit();
            int exitCode = p.ExitCode;
            p.Close();

            return exitCode == 0;
        }

        private static string StripQuotes(string value)
        {
            // A null name returns null, which both concatenation and interpolation render as empty
            // text.
            return value?.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Returns true or throws; it never returns false. Errors from deleting or copying
        /// propagate to the caller.
        /// </summary>
        public bool PublishApp(string localDirectory, string remoteDirectory)
        {
            if (Directory.Exists(remoteDirectory))
            {
                DeleteDirectory(remoteDirectory);
            }
            if(!Directory.Exists(PROGFILESJALREVEXDIR))
            {
                Directory.CreateDirectory(PROGFILESJALREVEXDIR);
            }
            // Overwrite is off in DirectoryCopy, which works here only because the target was
            // deleted just above.
            DirectoryCopy(localDirectory, remoteDirectory, true);
            return true;
        }

        public static ServiceController GetService(string serviceName)
        {
            // Matching ignores case through ToLower, and the method returns null when no service
            // matches. A null serviceName throws.
            var service = ServiceController.GetServices().FirstOrDefault(d => d.ServiceName.ToLower() == serviceName.ToLower());
            return service;
        }


        /// <summary>
        /// Polls the status up to 30 times, about 100 ms apart, while the service is in a pending
        /// state. If the service is missing it returns false at once. If the service is still
        /// pending after 30 polls, for example StartPending, the loop ends and it returns false.
        /// </summary>
        public static bool IsServiceRunning(string serviceName)
        {
            ServiceControllerStatus status;
            uint count = 0;
            do
            {
                // A fresh controller is fetched on each pass, so the status is current without a
                // Refresh call.
                ServiceController scTemp = GetService(serviceName);
                if (scTemp == null)
                    return false;
                else 
                    Thread.Sleep(100);

                status = scTemp.Status;
                switch (status)
                {
                    case ServiceControllerStatus.Stopped:
                    case ServiceControllerStatus.Running:
                        break;
                    default:
                        ++count;
                        // Inside a do-while loop, continue jumps to the while condition, so the
                        // pending count limits the retries.
                        continue;
                }
                // Reached only for Stopped or Running, which ends polling early.
                break;
            } 
            while (count < 30);

            return status == ServiceControllerStatus.Running;
        }

        public static bool IsServiceInstalled(string serviceName)
        {
            ServiceController sc = GetService(serviceName);
            return (sc != null);
        }

        /// <summary>
        /// Returns true for a missing service. It returns false if Start throws, for example
        /// because the service is already running, or if the service ends up Stopped.
        /// </summary>
        public static bool StartService(string serviceName)
        {
            try
            {
                ServiceController scService = GetService(serviceName);
                if (scService == null) return true;

                // The controller caches Status, so the following loop refreshes it on each pass to
                // see the service change state.
                scService.Start();
                // With no timeout this waits until the service reaches Running, or returns to Stopped.
                do { Thread.Sleep(100); scService.Refresh(); }
                while (scService.Status != ServiceControllerStatus.Running && scService.Status != ServiceControllerStatus.Stopped);
                return scService.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// stops service. return true if service stopped, else return false if any issues
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool StopService(string serviceName)
        {
            try
            {
                ServiceController scService = GetService(serviceName);
                // A missing service counts as already stopped.
                if (scService == null) return true;

                // Stop throws on a service that is already stopped, which this check avoids.
                if (scService.Status != ServiceControllerStatus.Stopped)
                    scService.Stop();
                // With no timeout, this blocks until the service reports Stopped.
                scService.WaitForStatus(ServiceControllerStatus.Stopped);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The controller is built directly from the name, so a missing service makes Stop throw
        /// and the method return false. Stop also throws on a service that is already stopped, so a
        /// restart only succeeds from a running state.
        /// </summary>
        public static bool RestartService(string serviceName, int timeoutMilliseconds = 10000)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {                
                int millisec1 = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                // count the rest of the timeout
                int millisec2 = Environment.TickCount;
                // Start gets whatever is left of the total budget, e.g. 10000 ms minus a 3500 ms
                // stop leaves 6500 ms. If the stop had used up the whole budget, the first
                // WaitForStatus would already have thrown.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// https://learn.microsoft.com/en-us/dotnet/standard/io/how-to-copy-directories
        /// </summary>
        /// <param name="target_dir"></param>
        public static void DeleteDirectory(string target_dir)
        {
            // Deletes the tree depth first: files, then subfolders, then the folder itself, which
            // is empty by then.
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                // Resetting attributes clears flags such as ReadOnly that would make File.Delete
                // fail.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            // A non-recursive delete, which succeeds because all contents were removed above.
            Directory.Delete(target_dir, false);
        }

        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is false, so an existing file at the destination throws IOException.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // The flag is passed down, so the copy recurses through every level.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
