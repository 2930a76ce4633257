using System;
using System.Collections.Generic;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
	/// <summary>
	/// The name suggestions of the file dialog's name box: the files listed in the current folder,
	/// or the entries of a typed vault folder. LastOp and LastPath let the dialog skip rebuilding
	/// a list it already has.
	/// </summary>
	internal static class AutoCompleteHelper
	{
		public enum LastOperation
		{
			None,
			FillForCurrent,
			FillForPath
		}

		public static LastOperation LastOp { get; private set; }

		public static string LastPath { get; set; }

		public static void ResetLastOp()
		{
			LastOp = LastOperation.None;
			LastPath = null;
		}

		/// <summary>
		/// The file names of the folder shown in the dialog's list, with the vault root when the
		/// vault is shown.
		/// </summary>
		public static string[] FillAutoCompleteForCurrentView(bool showVault)
		{
			List<string> names = new List<string>();
			if (FileDialogForm.Instance != null)
			{
				names.AddRange(FileDialogForm.Instance.VaultListView.AutoCompleteItemCollection);
			}

			if (showVault)
			{
				names.Add(Constants.VaultRootString);
			}

			LastOp = LastOperation.FillForCurrent;
			return names.ToArray();
		}

		/// <summary>
		/// The full paths of the entries of a vault folder, e.g. "lib://a/" gives "lib://a/b.btw";
		/// a folder that cannot be listed gives none.
		/// </summary>
		public static string[] FillAutoCompleteForPath(string vaultPath)
		{
			List<string> paths = new List<string>();
			try
			{
				VaultItem wanted = new VaultItem();
				wanted.Name = string.Empty;
				foreach (VaultItem item in Vault.GetDirectoryListing(vaultPath, ListingFlags.NotDeleted, wanted.Keys, false))
				{
					paths.Add(vaultPath + item.Name);
				}
			}
			catch (Exception)
			{
			}

			LastOp = LastOperation.FillForPath;
			return paths.ToArray();
		}
	}
}
