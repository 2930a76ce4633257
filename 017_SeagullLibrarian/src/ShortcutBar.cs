/*
 * Shows a vertical tool strip with one button per ShortcutButtonItem and keeps a dictionary from
 * each item to its button, so items can be found and removed later. Clicking a button unchecks the
 * others, checks it and asks FolderViewControl to select the button's target. The target is chosen
 * in order: the PIDL first, then a vault path, then a file system path, else the vault root. Until
 * FolderViewControl is set, a click only moves the check mark.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
	/// <summary>
	/// The basic view's column of shortcut buttons (Documents, Desktop, Computer, …, the vault).
	/// Clicking one opens its folder in the tree of FolderViewControl and marks it selected.
	/// </summary>
	internal class ShortcutBar : UserControl
	{
		private readonly ToolStrip _strip;
		/// <summary>
		/// Keyed by the item itself; ShortcutButtonItem does not override equality, so two separate
		/// items with the same path get two buttons.
		/// </summary>
		private readonly Dictionary<ShortcutButtonItem, ToolStripButton> _buttons = new Dictionary<ShortcutButtonItem, ToolStripButton>();

		public ShortcutBar()
		{
			_strip = new ToolStrip
			{
				Dock = DockStyle.Fill,
				GripStyle = ToolStripGripStyle.Hidden,
				LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow,
				ImageScalingSize = new System.Drawing.Size(32, 32),
				Name = "shortcutStrip"
			};
			Controls.Add(_strip);
		}

		public ShortcutFolderViewControl FolderViewControl { get; set; }

		/// <summary>
		/// Adds a button at the end; null or an item already shown adds nothing.
		/// </summary>
		public void AddButton(ShortcutButtonItem item)
		{
			if (item == null || _buttons.ContainsKey(item))
			{
				return;
			}

			ToolStripButton button = new ToolStripButton(item.Text, item.Icon)
			{
				TextImageRelation = TextImageRelation.ImageAboveText,
				ImageScaling = ToolStripItemImageScaling.SizeToFit,
				Tag = item
			};
			button.Click += Button_Click;
			_buttons.Add(item, button);
			_strip.Items.Add(button);
		}

		public void RemoveButton(ShortcutButtonItem item)
		{
			ToolStripButton button;
			if (item != null && _buttons.TryGetValue(item, out button))
			{
				_strip.Items.Remove(button);
				_buttons.Remove(item);
			}
		}

		public void ClearSelected()
		{
			foreach (ToolStripButton button in _buttons.Values)
			{
				button.Checked = false;
			}
		}

		private void Button_Click(object sender, EventArgs e)
		{
			ToolStripButton button = (ToolStripButton)sender;
			ShortcutButtonItem item = (ShortcutButtonItem)button.Tag;
			// Clearing every button first keeps at most one checked.
			ClearSelected();
			button.Checked = true;
			if (FolderViewControl == null)
			{
				return;
			}

			// A PIDL wins even when Path is also set.
			if (item.PIDL != null)
			{
				FolderViewControl.VaultTree.FolderView.SelectNode(item.PIDL, true);
			}
			else if (!string.IsNullOrEmpty(item.Path) && item.Path.StartsWith(Constants.VaultPrefix))
			{
				FolderViewControl.SelectVaultNodeByPath(item.Path);
			}
			else if (!string.IsNullOrEmpty(item.Path))
			{
				FolderViewControl.VaultTree.FolderView.SelectNode(item.Path, true);
			}
			else
			{
				FolderViewControl.SetSelectedNodeToVault();
			}
		}
	}
}
