using System.Drawing;

namespace Seagull.Librarian
{
	/// <summary>
	/// A caller's own shortcut button for the file dialog: text, the folder it opens and an icon
	/// (null for the shell's).
	/// </summary>
	public class ShortcutFolderButton
	{
		public ShortcutFolderButton(string text, string path, Image icon)
		{
			Text = text;
			Path = path;
			Icon = icon;
		}

		public string Text { get; private set; }

		public string Path { get; private set; }

		public Image Icon { get; private set; }
	}
}
