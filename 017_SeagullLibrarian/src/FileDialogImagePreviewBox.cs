using System.Windows.Forms;

namespace Seagull.Librarian
{
	/// <summary>
	/// The file dialog's preview pane: the selected file's thumbnail, scaled to fit.
	/// </summary>
	internal class FileDialogImagePreviewBox : PictureBox
	{
		public FileDialogImagePreviewBox()
		{
			SizeMode = PictureBoxSizeMode.Zoom;
		}
	}
}
