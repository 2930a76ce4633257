using System;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Librarian.Core;

namespace Seagull.Librarian.Administrator
{
	/// <summary>
	/// Shows the properties of a vault file or folder as name/value rows.
	/// </summary>
	public class PropertyForm : Form
	{
		private readonly ListView _list;

		/// <summary>
		/// Reads the item's properties from the vault.
		/// </summary>
		public PropertyForm(string path)
			: this(Vault.Get(path, Vault.DefaultRequestedProperties()))
		{
		}

		public PropertyForm(VaultItem item)
		{
			Text = item.Name;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(420, 320);

			_list = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill, Name = "propertiesListView" };
			_list.Columns.Add("Property", 140);
			_list.Columns.Add("Value", 260);
			foreach (VaultItem.Property key in item.Keys)
			{
				object value = item[key];
				if (value is byte[])
				{
					continue;
				}

				_list.Items.Add(new ListViewItem(new[] { key.ToString(), Convert.ToString(value) }));
			}

			Button close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
			Controls.Add(_list);
			Controls.Add(close);
			CancelButton = close;
		}
	}
}
