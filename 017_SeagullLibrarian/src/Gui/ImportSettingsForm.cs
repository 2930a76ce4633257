using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Seagull.Librarian.LocationSetup;

namespace Seagull.Librarian.Gui.Dialogs
{
	/// <summary>
	/// Lets the user pick which of the setting files found in an import are applied; all start
	/// checked.
	/// </summary>
	public class ImportSettingsForm : Form
	{
		private readonly CheckedListBox _files;
		private readonly List<SetupLocation> _locations;

		public ImportSettingsForm(IEnumerable<SetupLocation> files)
		{
			_locations = files.ToList();
			Text = Seagull.Librarian.Properties.Resources.locationSetup;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(360, 260);

			_files = new CheckedListBox { Location = new Point(12, 12), Size = new Size(336, 200), CheckOnClick = true, Name = "filesListBox" };
			foreach (SetupLocation location in _locations)
			{
				_files.Items.Add(location.LocalizedName, true);
			}

			Button ok = new Button { Text = "OK", Location = new Point(192, 224), DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = "Cancel", Location = new Point(273, 224), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { _files, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public IEnumerable<SetupLocation> SelectedFiles
		{
			get { return _files.CheckedIndices.Cast<int>().Select(i => _locations[i]).ToList(); }
		}
	}
}
