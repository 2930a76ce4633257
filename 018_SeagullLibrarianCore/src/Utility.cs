using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Names of the current user as the vault records them (LibUsers). Windows gives the
	/// principal and display names through secur32 GetUserNameEx; where that call does not exist
	/// or the account has no such name, the plain user name stands in for the display name and
	/// the principal name is empty.
	/// </summary>
	public static class Utility
	{
		[DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetUserNameEx(EXTENDED_NAME_FORMAT nameFormat, StringBuilder userName, ref uint size);

		public static string GetUserName()
		{
			return Environment.UserName;
		}

		public static string GetUserPrincipalName()
		{
			return GetUserNameEx(EXTENDED_NAME_FORMAT.NameUserPrincipal) ?? string.Empty;
		}

		/// <summary>
		/// A size for display: bytes below 1 KB, else KB, MB, GB or TB with up to two decimals.
		/// </summary>
		public static string ToHumanReadableBytes(long bytes)
		{
			string[] units = { Properties.Resources.LibBytes, "KB", "MB", "GB", "TB" };
			double size = bytes;
			int unit = 0;
			for (; size >= 1024 && unit < units.Length - 1; unit++)
				size /= 1024;
			return (unit == 0 ? bytes.ToString() : size.ToString("0.##")) + " " + units[unit];
		}

		public static string GetDisplayName()
		{
			return GetUserNameEx(EXTENDED_NAME_FORMAT.NameDisplay) ?? GetUserName();
		}

		private static string GetUserNameEx(EXTENDED_NAME_FORMAT format)
		{
			try
			{
				uint size = 256;
				StringBuilder name = new StringBuilder((int)size);
				if (GetUserNameEx(format, name, ref size) && name.Length > 0)
					return name.ToString();
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
			return null;
		}
	}
}
