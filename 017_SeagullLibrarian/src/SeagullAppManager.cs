using System.Diagnostics;
using System.Reflection;
using Seagull.Framework.AppManager;

namespace Seagull.BtSystem.Support
{
	/// <summary>
	/// Which suite applications are installed beside the running program, and the System Database
	/// Setup wizard that the vault dialogs offer when the database is missing or outdated.
	/// </summary>
	public static class SeagullAppManager
	{
		/// <summary>
		/// Whether Librarian is installed beside the running program (never without one, e.g.
		/// in a test host).
		/// </summary>
		public static bool LibrarianInstalled
		{
			get { return Assembly.GetEntryAssembly() != null && ApplicationName.IsInstalled(ApplicationName.Librarian); }
		}

		/// <summary>
		/// Starts the wizard with the arguments and waits for it; nothing happens when it is not
		/// installed.
		/// </summary>
		public static void RunDatabaseWizard(string[] args)
		{
			RunWizard(string.Join(" ", args));
		}

		/// <summary>
		/// Runs the wizard in upgrade mode and returns its exit code (1 when the database was
		/// upgraded), or -1 when the wizard is not installed.
		/// </summary>
		public static int RunDatabaseWizardUpgrade()
		{
			return RunWizard("/Upgrade");
		}

		private static int RunWizard(string arguments)
		{
			if (Assembly.GetEntryAssembly() == null || !ApplicationName.IsInstalled(ApplicationName.DatabaseWizard))
			{
				return -1;
			}

			using (Process process = Process.Start(ApplicationName.GetExecutablePath(ApplicationName.DatabaseWizard), arguments))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}
	}
}
