using System.Drawing;

namespace Seagull.Librarian
{
	/// <summary>
	/// One button of the shortcut bar: a shell folder (PIDL), a path, or, with neither, the vault.
	/// </summary>
	internal class ShortcutButtonItem
	{
		public Image Icon { get; set; }

		public string Text { get; set; }

		public string Path { get; set; }

		public LogicNP.FolderViewControl.PIDL PIDL { get; set; }
	}
}
