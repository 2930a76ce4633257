/*
 * Opens help resources for a Windows Forms application. Compiled help files open through
 * Help.ShowHelp, while web pages and a PDF guide open through the shell. HelpPath holds the
 * current help file; SetHelpFile fills it from a localized lookup and ShowTopic uses it.
 * GetLocalizedHelpFilePath resolves a path relative to the executable's folder and prefers a copy
 * whose name carries the UI culture's parent name. Shell launches swallow their failures, so a
 * missing browser or file association shows nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using Seagull.Framework.AppManager;

namespace Seagull.Framework.Utility
{
	public static class HelpUtility
	{
		/// <summary>
		/// Empty until SetHelpFile or the setter runs; ShowTopic does nothing while it is empty.
		/// </summary>
		private static string _helpPath = string.Empty;
		public const string HelpFileName_BarTender = @"Help\BarTender.chm";

		/// <summary>
		/// Win32 call used to turn the VBScript help path into its short 8.3 form.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern int GetShortPathName(
			[MarshalAs(UnmanagedType.LPTStr)] string path,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath,
			int shortPathLength);

		/// <summary>
		/// url is passed as the topic to open inside the help file.
		/// </summary>
		public static void ShowTopic(Control parent, string url)
		{
			if (string.IsNullOrEmpty(HelpPath) == false)
			{
				Help.ShowHelp(parent, HelpPath, url);
			}
		}

		public static string HelpPath
		{
			get
			{
				return _helpPath;
			}
			set
			{
				_helpPath = value;
			}
		}

		/// <summary>
		/// Show Register on the Web page
		/// </summary>
		public static void ShowRegisterOnTheWeb()
		{
			string url = @"http://www.vendor.example/Apps/registration.aspx";

			// When the licensing key holds a string serial number, it is appended as the SN query
			// parameter; values of other types are ignored.
			RegistryKey productKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Seagull Scientific\BarTender\Licensing");
			if (productKey != null)
			{
				object obj = productKey.GetValue("SerialNumber");
				if ((obj != null) && (obj.GetType() == typeof(string)))
				{
					string registeredSerialNumber = obj as string;
					string newUrl = @url + "?SN=" + registeredSerialNumber;
					url = newUrl;
				}
			}

			// UseShellExecute with the open verb lets the system's default handler open the URL.
			Process p = new Process();
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "open";
			p.StartInfo.FileName = url;
			try
			{
				p.Start();
			}
			catch
			{
			}
		}

		public static void ShowSeagullOnTheWeb()
		{
			string url = @"http://www.vendor.example/";

			Process p = new Process();
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "open";
			p.StartInfo.FileName = url;
			try
			{
				p.Start();
			}
			catch
			{
			}
		}

		public static void ShowSupportAndTrainingOnTheWeb()
		{
			string url = @"https://support.vendor.example/hc/en-us";

			Process p = new Process();
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "open";
			p.StartInfo.FileName = url;
			try
			{
				p.Start();
			}
			catch
			{
			}
		}

		public static void ShowMaintenanceAgreementOnTheWeb()
		{
			string url = @"https://www.vendor.example/maintenance";

			Process p = new Process();
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "open";
			p.StartInfo.FileName = url;
			try
			{
				p.Start();
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
		}

		/// <summary>
		/// First looks for the guide named with the culture's three-letter Windows language name,
		/// for example "GSMENU.pdf" when that name is ENU. If that file is missing it tries the
		/// fallback file. Returns empty when neither exists in the executable's folder.
		/// </summary>
		private static string GetGSMFile()
		{
			CultureInfo ci = CultureSupport.CurrentCulture;
			string gsmFile = "GSM" + ci.ThreeLetterWindowsLanguageName + ".pdf";
			string appDir = Path.GetDirectoryName(Application.ExecutablePath);
			string gsmPath = Path.Combine(appDir, gsmFile);
			if (File.Exists(gsmPath))
			{
				return gsmPath;
			}
			else
			{
				gsmPath = Path.Combine(appDir, "GSMenu.pdf");
				if (File.Exists(gsmPath))
				{
					return gsmPath;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Uses the same lookup as ShowGettingStartedFile, so true means that call will find a
		/// file.
		/// </summary>
		public static bool GettingStartedFileExists()
		{
			string gsmPath = GetGSMFile();
			return !string.IsNullOrEmpty(gsmPath);
		}

		public static void ShowGettingStartedFile()
		{
			string gsmPath = GetGSMFile();
			if (string.IsNullOrEmpty(gsmPath))
				return;

			Process p = new Process();
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "open";
			p.StartInfo.FileName = gsmPath;
			try
			{
				p.Start();
			}
			catch
			{
			}
		}

		public static void ShowTrainingVideosOnTheWeb()
		{
			string url = @"http://www.vendor.example/aspx/bar-code-label-software-training-videos.aspx";

			Process p = new Process();
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "open";
			p.StartInfo.FileName = url;
			try
			{
				p.Start();
			}
			catch
			{
			}
		}

		public static void ShowKnowledgeBaseOnTheWeb()
		{
			string url = @"http://support.vendor.example/";

			Process p = new Process();
			p.StartInfo.UseShellExecute = true;
			p.StartInfo.Verb = "open";
			p.StartInfo.FileName = url;
			try
			{
				p.Start();
			}
			catch
			{
			}
		}

		public static void ShowVBScriptHelp(Control parent)
		{
			// Returns early when no browser version string is found in the registry.
			if (!HelpUtility.CheckIEVersion(true))
				return;

			string vbScriptFile = string.Empty;
			// German and French UI cultures get their own files; every other culture uses the
			// default file.
			switch (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant())
			{
				case "de":
					vbScriptFile = @"Help\VBS55gr.chm";
					break;
				case "fr":
					vbScriptFile = @"Help\VBS55fr.chm";
					break;
				default:
					vbScriptFile = @"Help\VBS55.chm";
					break;
			}

			string appDir = Path.GetDirectoryName(Application.ExecutablePath);
			string vbScript = Path.Combine(appDir, vbScriptFile);
			StringBuilder shortPath = new StringBuilder(256);

			// The return value is not checked; the buffer's content alone decides whether help is
			// shown, and nothing is shown while it stays empty.
			HelpUtility.GetShortPathName(vbScript, shortPath, shortPath.Capacity);
			string vbscriptPath = shortPath.ToString();

			if (!string.IsNullOrEmpty(vbscriptPath))
			{
				Help.ShowHelp(parent, vbscriptPath);
			}
		}

		/// <summary>
		/// True when either the localized or the default main help file exists.
		/// </summary>
		public static bool CanShowTechSupport => File.Exists(GetLocalizedHelpFilePath(HelpFileName_BarTender));
		
		public static void SetHelpFile(string rootHelpFile)
		{			
			HelpPath = HelpUtility.GetLocalizedHelpFilePath(rootHelpFile);
		}

		/// <summary>
		/// For example, "Help\X.chm" under UI culture de-DE becomes "Help\X.de.chm" in the
		/// executable's folder. If that file does not exist, the unlocalized path under the same
		/// folder is returned. Null or empty input returns empty.
		/// </summary>
		[Localizable(false)]
		public static string GetLocalizedHelpFilePath(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
				return string.Empty;

			string appDir = Path.GetDirectoryName(Application.ExecutablePath);
			CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
			//Files we want to localize could be in subfolders 
			//to the approot (i.e. Help or Samples).  Only the file name
			//is localized; the directory part of the path is kept as it is
			string fileName = Path.GetFileName(filePath);

			string fileNoExtension = Path.GetFileNameWithoutExtension(filePath);
			string extension = Path.GetExtension(filePath);
			string localName = fileNoExtension + "." + ci.Parent.Name + extension;
			// Replace swaps only the file name text, so the directory part stays as given.
			string localPath = filePath.Replace(fileName, localName);
			string localFile = Path.Combine(appDir, localPath);
			
			if (File.Exists(localFile))
				return localFile;

			//no match - return default
			return Path.Combine(appDir, filePath);
		}

		/// <summary>
		/// One executable name maps to a fixed help base name; any other executable uses its own
		/// name, so "App.exe" resolves "Help\App.chm".
		/// </summary>
		public static string GetLocalizedHelpFilePath()
		{
			string appName = ApplicationName.CurrentApplicationName == "BarTend.exe" 
				? "BarTender" 
				: Path.GetFileNameWithoutExtension(ApplicationName.CurrentApplicationName);

			return HelpUtility.GetLocalizedHelpFilePath(string.Format(@"Help\{0}.chm", appName));
		}

		/// <summary>
		/// Check if Internet Explorer is installed properly
		/// </summary>
		/// <param name="bShowError">
		/// if true, and if a Version string is not found,
		/// a message about IE not being installed is displayed.
		/// </param>
		/// <returns>true if Version string is found</returns>
		public static bool CheckIEVersion(bool bShowError)
		{
			// Any exception, such as a denied registry read, leaves the result false.
			bool bRet = false;
			try
			{
				RegistryKey key;
				object oVersion;

				/////////////////////////////////////////////////////////////////
				// Check if Ver 4.0 or later is installed
				key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer");
				if (key != null)
				{
					// Install IE4.0 or later if Version is null or empty.
					oVersion = key.GetValue("Version");
					// Only a non-empty string counts. "Version Vector" is read only when "Version"
					// is absent or not a string.
					if ((oVersion != null) && (oVersion.GetType() == typeof(string)))
					{
						string version = oVersion as string;
						bRet = (version.Length > 0);
					}
					else
					{
						// If Version is empty, See if Ver 3.0 is installed which has "Version Vector" defined
						// in the same key.
						oVersion = key.GetValue("Version Vector");
						if ((oVersion != null) && (oVersion.GetType() == typeof(string)))
						{
							string version = oVersion as string;
							bRet = (version.Length > 0);
						}
					}
				}
			}
			catch
			{
			}

			return (bRet);
		}
	}
}
