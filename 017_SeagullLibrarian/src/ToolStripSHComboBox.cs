using System.Windows.Forms;
using LogicNP.ShComboBoxControl;

namespace Seagull.Librarian
{
	/// <summary>
	/// The location box of the file dialog's tool bar: the shell combo box, plus one entry for the
	/// vault that shows the vault folder being browsed.
	/// </summary>
	internal class ToolStripSHComboBox : ToolStripControlHost
	{
		private ShComboItem _vaultItem;

		public ToolStripSHComboBox()
			: base(new ShComboBox { Width = 300 })
		{
			ProcessSelectionChange = true;
		}

		public ShComboBox ShComboBoxControl
		{
			get { return (ShComboBox)Control; }
		}

		public BorderStyles BorderStyle
		{
			get { return ShComboBoxControl.BorderStyle; }
			set { ShComboBoxControl.BorderStyle = value; }
		}

		/// <summary>
		/// False while the box is changed by code, so its SelectionChanged handler does not move
		/// the tree; the handler sets it back.
		/// </summary>
		public bool ProcessSelectionChange { get; set; }

		public void AddVaultRootItem()
		{
			if (_vaultItem == null)
			{
				_vaultItem = ShComboBoxControl.AddCustomItem(FileDialog.VaultRootName);
			}
		}

		/// <summary>
		/// Shows a vault folder in the vault entry; the bare vault prefix shows the vault's name.
		/// </summary>
		public void ChangeVaultPath(string path)
		{
			if (_vaultItem == null)
			{
				return;
			}

			_vaultItem.Text = string.IsNullOrEmpty(path) || path.Length <= Seagull.Librarian.Core.Constants.VaultRootLength
				? FileDialog.VaultRootName : path;
			if (ShComboBoxControl.SelectedItem == _vaultItem)
			{
				ShComboBoxControl.Text = _vaultItem.Text;
			}
		}

		public void SelectVault()
		{
			if (_vaultItem != null && ShComboBoxControl.SelectedItem != _vaultItem)
			{
				ProcessSelectionChange = false;
				ShComboBoxControl.SelectedItem = _vaultItem;
			}
		}
	}
}
