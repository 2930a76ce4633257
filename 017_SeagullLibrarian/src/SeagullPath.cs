/*
 * Sends path, file and directory operations either to the vault or to the local file system. The
 * choice depends on whether the path starts with the vault root string. Vault paths go through
 * Vault and VaultPath calls, and other paths go through System.IO.
 */
using System;
using Seagull.Librarian.Core;
using System.IO;

namespace Seagull.Librarian
{
	public static class SeagullPath
	{
		public static bool HasExtension(string path)
		{
			return System.IO.Path.HasExtension(path);
		}

		public static string GetExtension(string path)
		{
			return System.IO.Path.GetExtension(path);
		}

		public static string GetFileName(string path)
		{
			return System.IO.Path.GetFileName(path);
		}

		public static bool IsLibrarian(string path)
		{
			return path.StartsWith(Constants.VaultRootString);
		}

		public static string Combine(string path1, string path2)
		{
			if (SeagullPath.IsLibrarian(path1))
			{
				return VaultPath.Combine(path1, path2);
			}
			else
			{
				return System.IO.Path.Combine(path1, path2);
			}
		}
	}

	public static class SeagullFile
	{
		public static bool Exists(string path)
		{
			if (SeagullPath.IsLibrarian(path))
			{
                // The existence check runs inside a ScopedSecurityContext that is disposed when it
                // returns. The VaultItem's IsDirectory flag is false here and true in
                // SeagullDirectory.Exists.
                using (Seagull.Services.SecuritySettings.Client.ScopedSecurityContext context = new Seagull.Services.SecuritySettings.Client.ScopedSecurityContext())
				{
					VaultItem item = new VaultItem();
					item.IsDirectory = false;
					return Vault.Exists(path, item);
				}
			}
			else
			{
				return File.Exists(path);
			}
		}
	}

	public static class SeagullDirectory
	{
		public static bool Exists(string path)
		{
			if (SeagullPath.IsLibrarian(path))
			{
                using (Seagull.Services.SecuritySettings.Client.ScopedSecurityContext context = new Seagull.Services.SecuritySettings.Client.ScopedSecurityContext())
				{
					VaultItem item = new VaultItem();
					item.IsDirectory = true;
					return Vault.Exists(path, item);
				}
			}
			else
			{
				return Directory.Exists(path);
			}
		}

		public static void CreateDirectory(string path)
		{
			if (SeagullPath.IsLibrarian(path))
			{
				Vault.MakeDirectory(path);
			}
			else
			{
				Directory.CreateDirectory(path);
			}
		}

		public static string GetParent(string path)
		{
			if (SeagullPath.IsLibrarian(path))
			{
				// Searches backward only through the characters after the root prefix, so the root
				// is never split. Null is returned when no '/' follows the root.
				int index = path.LastIndexOf('/', path.Length - 1, path.Length - Constants.VaultRootLength);
				if (index == -1)
				{
					return null;
				}
				else
				{
					return path.Substring(0, index);
				}
			}
			else
			{
				DirectoryInfo info = Directory.GetParent(path);
				if (info != null)
				{
					return info.FullName;
				}
				else
				{
					return null;
				}
			}
		}

		public static SeagullDriveType GetDriveType(string path)
		{
			if (SeagullPath.IsLibrarian(path))
			{
				return SeagullDriveType.Librarian;
			}
			// new Uri throws on a relative path, so non-vault paths must be absolute here.
			Uri uri = new Uri(path);
			if (uri.IsUnc)
				return SeagullDriveType.Network;
			DriveInfo info = new DriveInfo(path);
			// The cast maps DriveType to SeagullDriveType by numeric value.
			return (SeagullDriveType)info.DriveType;
		}
	}
}
