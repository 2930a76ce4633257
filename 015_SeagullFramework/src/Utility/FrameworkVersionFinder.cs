/*
 * Decides whether a given .NET Framework version is installed by reading the local machine
 * registry and the file version of the runtime's mscorwks.dll. A static table maps each
 * FrameworkVersion to its registry key, value names, minimum version and prerequisite.
 * IsVersionInstalled checks the install flag and recursively requires the prerequisite chain. It
 * then calls CheckDotNetVersion, which gets the exact version from GetExactVersion, records it in
 * the table and compares both the registry version and the file version with the minimum.
 * GetInstalledVersion reports that recorded value, so until IsVersionInstalled has reached the
 * version check it returns the table's initial version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Settings for one framework version; InstalledVersion is the one field written after the
	/// table is built, and CheckDotNetVersion writes it.
	/// </summary>
	public class FrameworkVersionInfo
	{
		public string RegistryKey { get; set; }
		public string InstallKey { get; set; }
		public string VersionKey { get; set; }
		public Version InitialVersion { get; set; }
		public Version InstalledVersion { get; set; }
		public FrameworkVersion Prerequisite { get; set; }
		/// <summary>
		/// Second key tried when RegistryKey lacks the value; only the 4.0 and 4.5 entries set it.
		/// </summary>
		public string AuxiliaryKey { get; set; }
	}

	public static class FrameworkVersionFinder
	{
		private const string DotNetInstallRootRegKeyName = @"Software\Microsoft\.NETFramework";
		private const string DotNetInstallRootRegValueName = @"InstallRoot";
		private const string DotNet10RegKeyName = @"Software\Microsoft\.NETFramework\Policy\v1.0";
		private const string DotNet11RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322";
		private const string DotNet20RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v2.0.50727";
		private const string DotNet30RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.0";
		private const string DotNet35RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.5";
		private const string DotNet40ClientRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4\Client";
		private const string DotNet40FullRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4\Full";
		private const string DotNet10RegValueName = @"3705";
		private const string DotNetStandardInstallRegValueName = @"Install";
		private const string DotNetStandardSPRegValueName = @"SP";
		private const string DotNetStandardVersionRegValueName = @"Version";
		private const string DotNet10SPxMSIRegKeyName = @"Software\Microsoft\Active Setup\Installed Components\{78705f0d-e8db-4b2d-8193-982bdda15ecd}";
		private const string DotNet20PlusBuildRegValueName = @"Increment";

		private const string DotNet10VersionString = @"v1.0.3705";
		private const string DotNet11VersionString = @"v1.1.4322";
		private const string DotNet20VersionString = @"v2.0.50727";
		private const string DotNetMscorwks = @"mscorwks.dll";

		/// <summary>
		/// Shared and mutable, because CheckDotNetVersion writes InstalledVersion into these
		/// entries.
		/// </summary>
		private static Dictionary<FrameworkVersion, FrameworkVersionInfo> _frameworkVersions;

		/// <summary>
		/// 4.0 and 4.5 share the same keys and differ only in InitialVersion, so the minimum
		/// version is what tells them apart. The prerequisite chain runs from 4.x to 3.5, then to
		/// 3.0, then to 2.0.
		/// </summary>
		static FrameworkVersionFinder()
		{ 	
			_frameworkVersions = new Dictionary<FrameworkVersion, FrameworkVersionInfo>()
			{
				{FrameworkVersion.Version10, new FrameworkVersionInfo() { RegistryKey = DotNet10RegKeyName, InstallKey = DotNet10RegValueName, VersionKey = DotNetStandardVersionRegValueName, InitialVersion = new Version(1, 0, 3705, 0)}},				
				{FrameworkVersion.Version11, new FrameworkVersionInfo() { RegistryKey = DotNet11RegKeyName, InstallKey = DotNetStandardInstallRegValueName, VersionKey = DotNetStandardVersionRegValueName, InitialVersion = new Version(1, 1, 4322, 573)}},
				{FrameworkVersion.Version20, new FrameworkVersionInfo() { RegistryKey = DotNet20RegKeyName, InstallKey = DotNetStandardInstallRegValueName, VersionKey = DotNetStandardVersionRegValueName, InitialVersion = new Version(2, 0, 50727, 42)}},
				{FrameworkVersion.Version30, new FrameworkVersionInfo() { RegistryKey = DotNet30RegKeyName, InstallKey = DotNetStandardInstallRegValueName, VersionKey = DotNetStandardVersionRegValueName, InitialVersion = new Version(3, 0, 4506, 26), Prerequisite = FrameworkVersion.Version20}},
				{FrameworkVersion.Version35, new FrameworkVersionInfo() { RegistryKey = DotNet35RegKeyName, InstallKey = DotNetStandardInstallRegValueName, VersionKey = DotNetStandardVersionRegValueName, InitialVersion = new Version(3, 5, 21022, 8), Prerequisite = FrameworkVersion.Version30}},
				{FrameworkVersion.Version40, new FrameworkVersionInfo() { RegistryKey = DotNet40ClientRegKeyName, AuxiliaryKey = DotNet40FullRegKeyName, InstallKey = DotNetStandardInstallRegValueName, VersionKey = DotNetStandardVersionRegValueName, InitialVersion = new Version(4, 0, 30319, 0), Prerequisite = FrameworkVersion.Version35}},
				{FrameworkVersion.Version45, new FrameworkVersionInfo() { RegistryKey = DotNet40ClientRegKeyName, AuxiliaryKey = DotNet40FullRegKeyName, InstallKey = DotNetStandardInstallRegValueName, VersionKey = DotNetStandardVersionRegValueName, InitialVersion = new Version(4, 5, 50709, 0), Prerequisite = FrameworkVersion.Version35}},
			};
		}

		/// <summary>
		/// Throws KeyNotFoundException for a version missing from the table. For 4.0 and 4.5, the
		/// full key is read only when the client key's DWORD value cannot be read; every other
		/// version except 1.0 needs a DWORD equal to 1.
		/// </summary>
		public static bool IsVersionInstalled(FrameworkVersion aFrameworkVersion)
		{
			FrameworkVersionInfo info = _frameworkVersions[aFrameworkVersion];
			
			bool installed = false;
			string installValueStr = string.Empty;
			int installValueInt = 0;
			
			switch (aFrameworkVersion)
			{
			case FrameworkVersion.Version10:
				// Any string value counts as installed; its content is not checked.
				installed = GetRegistryValue(RegistryHive.LocalMachine, info.RegistryKey, info.InstallKey, RegistryValueKind.String, out installValueStr);
				break;
			case FrameworkVersion.Version40:
			case FrameworkVersion.Version45:
				if (GetRegistryValue(RegistryHive.LocalMachine, info.RegistryKey, info.InstallKey, RegistryValueKind.DWord, out installValueInt))
				{
					installed = installValueInt == 1;
				}
				else if (GetRegistryValue(RegistryHive.LocalMachine, info.AuxiliaryKey, info.InstallKey, RegistryValueKind.DWord, out installValueInt))
				{
					installed = installValueInt == 1;
				}
				break;
			default:
				if (GetRegistryValue(RegistryHive.LocalMachine, info.RegistryKey, info.InstallKey, RegistryValueKind.DWord, out installValueInt))
				{
					installed = installValueInt == 1;
				}
				break;
			}
			
			if (installed && info.Prerequisite != FrameworkVersion.None)
			{
				// Recursive, so checking 4.5 also runs the full check for 3.5, 3.0 and 2.0,
				// including their version comparisons.
				installed &= ((IsVersionInstalled(info.Prerequisite)));
			}

			// Short-circuits, so CheckDotNetVersion, and the InstalledVersion it records, runs
			// only after the flag and prerequisites pass.
			return installed && CheckDotNetVersion(aFrameworkVersion);
		}

		public static string GetInstalledVersion(FrameworkVersion aFrameworkVersion)
		{
			FrameworkVersionInfo info = _frameworkVersions[aFrameworkVersion];

			if (info.InstalledVersion != default(Version))
			{
				return info.InstalledVersion.ToString();
			}
			else
			{
				return info.InitialVersion.ToString();
			}
		}

		/// <summary>
		/// Returns 0 when the value is missing or of another kind, because GetRegistryValue resets
		/// its out value before it can fail.
		/// </summary>
		public static int GetServicePackLevel(FrameworkVersion aFrameworkVersion)
		{
			FrameworkVersionInfo info = _frameworkVersions[aFrameworkVersion];
			int servicePackLevel = 0;

			try
			{
				switch (aFrameworkVersion)
				{
					case FrameworkVersion.Version10:
						{
							string valueStr = string.Empty;
							if (GetRegistryValue(RegistryHive.LocalMachine, DotNet10SPxMSIRegKeyName, info.VersionKey, RegistryValueKind.String, out valueStr))
							{
								// The service pack is the part after the last comma, so a value
								// such as "1,0,3705,3" gives 3; a value with no comma leaves 0.
								int commaPos = valueStr.LastIndexOf(',');
								if (commaPos > 0)
								{
									Int32.TryParse(valueStr.Substring(commaPos + 1), out servicePackLevel);
								}
							}
						}
						break;
					case FrameworkVersion.Version40:
					case FrameworkVersion.Version45:
						// The client key is tried first, and the full key only if the client key
						// has no DWORD SP value.
						if (!GetRegistryValue(RegistryHive.LocalMachine, info.RegistryKey, DotNetStandardSPRegValueName, RegistryValueKind.DWord, out servicePackLevel))
						{
							GetRegistryValue(RegistryHive.LocalMachine, info.AuxiliaryKey, DotNetStandardSPRegValueName, RegistryValueKind.DWord, out servicePackLevel);
						}
						break;
					default:
						GetRegistryValue(RegistryHive.LocalMachine, info.RegistryKey, DotNetStandardSPRegValueName, RegistryValueKind.DWord, out servicePackLevel);
						break;
				}
			}
			catch (IOException)
			{
				servicePackLevel = 0; //just return default
			}

			return servicePackLevel;
		}

		/// <summary>
		/// Returns null when no version can be built. Returns 0.0 from GetDotNetExactVersion when
		/// the value is absent. CheckDotNetVersion treats both results as not installed.
		/// </summary>
		private static Version GetExactVersion(FrameworkVersion aFrameworkVersion)
		{
			FrameworkVersionInfo info = _frameworkVersions[aFrameworkVersion];
			string regValue = string.Empty;

			switch (aFrameworkVersion)
			{
				case FrameworkVersion.Version10:
					GetRegistryValue(RegistryHive.LocalMachine, DotNet10SPxMSIRegKeyName, info.VersionKey, RegistryValueKind.String, out regValue);
					if (!string.IsNullOrEmpty(regValue))
					{
						int commaPos = regValue.LastIndexOf(',');
						if (commaPos > 0)
						{
							// The three fields before the last comma form the version, so
							// "1,0,3705,3" becomes 1.0.3705; any other count of fields returns
							// null.
							string[] parts = regValue.Substring(0, commaPos).Split(',');
							if (parts.Length != 3)
							{
								return null;
							}
							return new Version(Convert.ToInt32(parts[0], NumberFormatInfo.InvariantInfo), Convert.ToInt32(parts[1], NumberFormatInfo.InvariantInfo), Convert.ToInt32(parts[2], NumberFormatInfo.InvariantInfo));
						}
					}
					break;
				case FrameworkVersion.Version11:
					int installvalue = 0;
					// This reads InstallKey as a DWord and requires it to equal
					// 1; the version itself comes from the constant key path, "1.1.4322".
					if (GetRegistryValue(RegistryHive.LocalMachine, info.RegistryKey, info.InstallKey, RegistryValueKind.DWord, out installvalue) && installvalue == 1)
					{
						const string keytest = DotNet11RegKeyName;
						// Splitting the constant path on "NDP\v" leaves "1.1.4322" as the second
						// piece.
						var lastPieceOfKey = keytest.Split(new string[] { "NDP\\v" }, StringSplitOptions.None);
						if (lastPieceOfKey.Length == 2)
						{
							return new Version(lastPieceOfKey[1]);
						}
					}
					break;
				case FrameworkVersion.Version20:
					try
					{
						Version version20 = GetDotNetExactVersion(info.RegistryKey, info.VersionKey, out regValue);
						// A missing Version value reads as 0.0 and takes the Increment fallback below.
						if (version20.Major > 0)
						{
							return version20;
						}
						// Sends a zero result into the same fallback as a failed read.
						throw new IOException();
					}
					catch (IOException)
					{
						//All machines are not consistent in how this piece of data is written to the registry so if we have an exception in the above function, 
						//we will query for the version in the way that .NET Framework 1.0 setup sets it to the registry and will construct the version from those parts.
						//These comments came from the original .NET File Version Utility from The Code Project which has proved pretty reliable.
						Version version = GetDotNetExactVersion(info.RegistryKey, DotNet20PlusBuildRegValueName, out regValue);
						// The padded Increment value supplies the major part, so "42" reads as
						// 42.0.0.0. The result is then 2.0.50727 from the key path, with 42 as the
						// revision.
						if (version.Major > 0 && !string.IsNullOrEmpty(regValue))
						{
							const string keytest = DotNet20RegKeyName;
							string[] lastPieceOfKey = keytest.Split(new string[] { "NDP\\v" }, StringSplitOptions.None);
							if (lastPieceOfKey.Length == 2)
							{
								string[] versionNumbers = lastPieceOfKey[1].Split(new char[] { '.' });
								if (versionNumbers.Length == 3)
								{
									return new Version(Convert.ToInt32(versionNumbers[0], NumberFormatInfo.InvariantInfo), Convert.ToInt32(versionNumbers[1], NumberFormatInfo.InvariantInfo), Convert.ToInt32(versionNumbers[2], NumberFormatInfo.InvariantInfo), version.Major);
								}	
							}
						}
						// When the fallback also fails, control leaves the switch and the method
						// returns null.
						break;
					}
				case FrameworkVersion.Version40:
				case FrameworkVersion.Version45:
					Version result = GetDotNetExactVersion(info.RegistryKey, info.VersionKey, out regValue);
					// exceptional case: Our client key has a release version of the master version '4'... but make sure the != check stays at 4. Future support sub-versions will return the result properly(e.g. 4.5)
					if (result.Major != 4)
						return GetDotNetExactVersion(info.AuxiliaryKey, info.VersionKey, out regValue);
					return result;
				default:
					return GetDotNetExactVersion(info.RegistryKey, info.VersionKey, out regValue);
			}
			return null;
		}

		/// <summary>
		/// Gets raw dot version data from the Service Pack registry value.
		/// Returned version is in the format "1.0.3705" as per Appendix G of .NET Framework deploymet guide.
		/// </summary>
		/// <returns></returns>
		private static Version GetDotNetExactVersion(string key, string value, out string regValue)
		{
			// Starts as 0.0, which callers read as no version when the value is missing, empty or
			// not a string.
			Version version = new Version();
			if (GetRegistryValue(RegistryHive.LocalMachine, key, value, RegistryValueKind.String, out regValue) &&
				!string.IsNullOrEmpty(regValue))
			{
				List<string> versionParts = new List<string>(regValue.Split(new char[] { '.' }));
				// Pads to four parts, so "4.0.30319" becomes "4.0.30319.0"; the padded text is
				// also handed back through regValue.
				if (versionParts.Count < 4)
				{
					//not sure if there are cases when this isn't a full 4 part value, but this is a safeguard
					while (versionParts.Count < 4)
					{
						versionParts.Add("0");
					}
					regValue = string.Join(".", versionParts.ToArray());
				}

				version = new Version(regValue);
			}
			return version;
		}

		/// <summary>
		/// Gets a specified registry value.
		/// </summary>
		/// <typeparam name="T">The type to convert the data in the registry value to.</typeparam>
		/// <param name="key">Registry key containing the value to retrieve.</param>
		/// <param name="value">Registry value to retrieve.</param>
		/// <param name="kind">Type of value expected.</param>
		/// <param name="data">Data retrived.</param>
		/// <returns>True on success.</returns>
		private static bool GetRegistryValue<T>(RegistryHive hive, string key, string value, RegistryValueKind kind, out T data)
		{
			// Reset first so that every false return leaves the default value in data.
			data = default(T);

			// An empty machine name opens the local machine's hive.
			using (RegistryKey rootKey = RegistryKey.OpenRemoteBaseKey(hive, string.Empty))
			{
				if (rootKey == null)
				{
					return false;
				}
				using (RegistryKey regKey = rootKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
				{
					if (regKey == null)
					{
						return false;
					}
					// A missing value returns false before GetValueKind is called.
					if (regKey.GetValue(value, null) == null)
					{
						return false;
					}
					RegistryValueKind registryValueKind = regKey.GetValueKind(value);
					// A value of another kind, such as a string where a DWORD is asked for, counts
					// as absent and is not converted.
					if (registryValueKind != kind)
					{
						return false;
					}
					var regValue = regKey.GetValue(value, null);
					if (regValue == null)
					{
						return false;
					}
					// Converts with the invariant culture into the requested type, for example a
					// DWORD into int or a string into string.
					data = (T)Convert.ChangeType(regValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			return true;
		}

		/// <summary>
		/// Records the registry version as InstalledVersion before comparing, so the value is kept
		/// even when the check fails. The registry version must be at least InitialVersion. The
		/// mscorwks.dll product version is then compared with this version's own minimum for 1.0
		/// and 1.1, and with the 2.0 minimum for later versions, whose file path is in the 2.0
		/// folder.
		/// </summary>
		private static bool CheckDotNetVersion(FrameworkVersion aFrameworkVersion)
		{
			string mscorwksPath = GetMscorwksPath(aFrameworkVersion);
			
			Version regKeyValue = GetExactVersion(aFrameworkVersion);
			// A null or major-0 result means the registry held no usable version.
			if (regKeyValue == null || regKeyValue.Major == 0)
			{
				return false; //1740957 - 'Version 4.0 not installed'
			}

			FrameworkVersionInfo info = _frameworkVersions[aFrameworkVersion];

			FileVersionInfo mscorwks = null;
			info.InstalledVersion = regKeyValue; //report what is in the registry 
			if (!string.IsNullOrEmpty(mscorwksPath))
			{
				mscorwks = FileVersionInfo.GetVersionInfo(mscorwksPath);
			}

			bool result = regKeyValue >= info.InitialVersion;
			if (result && mscorwks != null)
			{
				switch (aFrameworkVersion)
				{
					case FrameworkVersion.Version10:
					case FrameworkVersion.Version11:
						return new Version(mscorwks.ProductVersion) >= info.InitialVersion;
					default:
						return new Version(mscorwks.ProductVersion) >= _frameworkVersions[FrameworkVersion.Version20].InitialVersion;
				}
			}
			else
			{
				return result;
			}				
		}

		/// <summary>
		/// Gets the directory the .NET Framework was installed to and returns that value.
		/// </summary>
		/// <returns></returns>
		private static string GetInstallRoot()
		{
			// Returns empty when the InstallRoot value is missing or not a string.
			string installRoot = string.Empty;
			GetRegistryValue(RegistryHive.LocalMachine, DotNetInstallRootRegKeyName, DotNetInstallRootRegValueName, RegistryValueKind.String, out installRoot);
			return installRoot;
		}

		/// <summary>
		/// Gets the full path to mscorwks.dll for the specified version of .NET.
		/// </summary>
		/// <param name="aFrameworkVersion">Instance of DotNetFrameworkVersion.</param>
		/// <returns>The full path to mscorwks.dll for the specified version, or string.Empty if version is not implemented.</returns>
		private static string GetMscorwksPath(FrameworkVersion aFrameworkVersion)
		{
			// 1.0 and 1.1 use their own runtime folders under the install root; every later
			// version uses the 2.0 folder.
			string mscorwksPath = string.Empty;

			switch (aFrameworkVersion)
			{
				case FrameworkVersion.Version10:
					mscorwksPath = Path.Combine(Path.Combine(GetInstallRoot(), DotNet10VersionString), DotNetMscorwks);
					break;
				case FrameworkVersion.Version11:
					mscorwksPath = Path.Combine(Path.Combine(GetInstallRoot(), DotNet11VersionString), DotNetMscorwks);
					break;
				default:
					mscorwksPath = Path.Combine(Path.Combine(GetInstallRoot(), DotNet20VersionString), DotNetMscorwks);
					break;
			}

			return mscorwksPath;
		}
	}
}
