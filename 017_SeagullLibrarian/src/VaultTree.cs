using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LogicNP.FolderViewControl;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
	/// <summary>
	/// The shell folder tree with the vault added as a branch of its own: vault folders are custom
	/// nodes whose UserData is the folder's VaultItem. Vault folders are read when first expanded.
	/// </summary>
	internal class VaultTree : UserControl
	{
		private readonly FolderView _folderView;
		private readonly HashSet<FOVTreeNode> _loaded = new HashSet<FOVTreeNode>();
		private bool _showVault;

		public VaultTree()
		{
			_folderView = new FolderView { Dock = DockStyle.Fill, Name = "folderView" };
			_folderView.BeforeExpand += FolderView_BeforeExpand;
			_folderView.AfterLabelEdit += FolderView_AfterLabelEdit;
			_folderView.NodeAdd += FolderView_NodeAdd;
			Controls.Add(_folderView);
		}

		public event NodeAddHandler VaultNodeAdded;

		/// <summary>
		/// Raised after vault nodes were re-read or renamed.
		/// </summary>
		public event EventHandler AfterUpdate;

		public event BeforeLabelEditHandler BeforeLabelEdit
		{
			add { _folderView.BeforeLabelEdit += value; }
			remove { _folderView.BeforeLabelEdit -= value; }
		}

		public event AfterLabelEditHandler AfterLabelEdit
		{
			add { _folderView.AfterLabelEdit += value; }
			remove { _folderView.AfterLabelEdit -= value; }
		}

		public FolderView FolderView
		{
			get { return _folderView; }
		}

		public ShellUtilities Utilities
		{
			get { return _folderView.Utilities; }
		}

		public CultureInfo Culture { get; set; }

		public FOVTreeNode RootVaultNode { get; set; }

		/// <summary>
		/// Whether the vault branch is shown; hiding it removes the branch.
		/// </summary>
		public bool ShowVault
		{
			get { return _showVault; }
			set
			{
				_showVault = value;
				if (!value && RootVaultNode != null)
				{
					RootVaultNode.Remove();
					_loaded.Clear();
					RootVaultNode = null;
				}
			}
		}

		public FOVTreeNode SelectedNode
		{
			get { return _folderView.SelectedNode; }
			set { _folderView.SelectedNode = value; }
		}

		/// <summary>
		/// The selected folder's path: a vault path for a vault node.
		/// </summary>
		public string SelectedPath
		{
			get
			{
				FOVTreeNode node = SelectedNode;
				if (node == null)
				{
					return string.Empty;
				}

				VaultItem item = node.UserData as VaultItem;
				return node.IsCustom() && item != null ? item.Path : node.Path;
			}
		}

		/// <summary>
		/// Adds the vault's root node after the Desktop branch.
		/// </summary>
		public void AddRootVaultNode()
		{
			if (RootVaultNode != null)
			{
				return;
			}

			_showVault = true;
			RootVaultNode = _folderView.AddCustomNode(null, FileDialog.VaultRootName, NewFolderItem(Constants.VaultRootString, FileDialog.VaultRootName));
		}

		/// <summary>
		/// Reads the subfolders of the vault folder directory into parent (once).
		/// </summary>
		public void AddVaultTreeNodes(FOVTreeNode parent, string directory)
		{
			if (parent == null || _loaded.Contains(parent))
			{
				return;
			}

			VaultItem wanted = new VaultItem();
			wanted.Name = string.Empty;
			wanted.Path = string.Empty;
			ICollection<VaultItem> folders = Vault.GetDirectoryListing(directory, ListingFlags.DirectoriesOnly | ListingFlags.NotDeleted, wanted.Keys, false);
			_folderView.BeginUpdate();
			try
			{
				parent.Nodes.Clear();
				_loaded.Add(parent);
				foreach (VaultItem folder in folders.OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
				{
					AddFolderNode(parent, folder.Name, folder.Path);
				}
			}
			finally
			{
				_folderView.EndUpdate();
			}
		}

		/// <summary>
		/// AddVaultTreeNodes that reports a failure instead of throwing it.
		/// </summary>
		public bool TryAddVaultTreeNodes(FOVTreeNode parent, string directory)
		{
			try
			{
				AddVaultTreeNodes(parent, directory);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Whether the vault folder location has a subfolder called name (ignoring case); its path
		/// goes to newDirectory.
		/// </summary>
		public bool IsVaultNode(string name, string location, out string newDirectory)
		{
			newDirectory = string.Empty;
			VaultItem wanted = new VaultItem();
			wanted.Name = string.Empty;
			wanted.Path = string.Empty;
			foreach (VaultItem folder in Vault.GetDirectoryListing(location, ListingFlags.DirectoriesOnly | ListingFlags.NotDeleted, wanted.Keys, false))
			{
				if (string.Equals(folder.Name, name, StringComparison.CurrentCultureIgnoreCase))
				{
					newDirectory = folder.Path;
					return true;
				}
			}

			return false;
		}

		public void SelectVaultNodeByPath(string path)
		{
			SelectVaultNodeByPath(path, true);
		}

		/// <summary>
		/// Selects the vault folder at path, reading the folders on the way; the deepest folder
		/// found is selected when the rest of the path is missing.
		/// </summary>
		public void SelectVaultNodeByPath(string path, bool processFolderSelect)
		{
			FOVTreeNode node = FindVaultNode(path);
			if (node != null)
			{
				SelectedNode = node;
				node.EnsureVisible();
			}
		}

		public void SetSelectedNodeToVault()
		{
			if (RootVaultNode != null)
			{
				SelectedNode = RootVaultNode;
			}
		}

		/// <summary>
		/// Adds the vault folder name (just made in the vault) under parent.
		/// </summary>
		public void AddNewVaultTreeNode(FOVTreeNode parent, string name)
		{
			VaultItem parentItem = parent != null ? parent.UserData as VaultItem : null;
			if (parentItem == null || parent.FindChild(name) != null)
			{
				return;
			}

			AddFolderNode(parent, name, VaultPath.Combine(parentItem.Path, name));
		}

		/// <summary>
		/// Makes a new folder in the selected folder (vault or file system) and starts renaming it.
		/// </summary>
		public void AddNewFolder()
		{
			FOVTreeNode parent = SelectedNode;
			if (parent == null)
			{
				return;
			}

			string baseName = Properties.Resources.newFolderName;
			string name = baseName;
			for (int i = 2; parent.FindChild(name) != null; i++)
			{
				name = baseName + " (" + i + ")";
			}

			FOVTreeNode node;
			VaultItem parentItem = parent.UserData as VaultItem;
			if (parent.IsCustom() && parentItem != null)
			{
				string path = VaultPath.Combine(parentItem.Path, name);
				if (!Vault.MakeDirectory(path))
				{
					return;
				}

				node = AddFolderNode(parent, name, path);
			}
			else
			{
				Directory.CreateDirectory(Path.Combine(parent.Path, name));
				parent.ExecuteShellCommand(ShellCommands.Refresh);
				node = parent.FindChild(name);
			}

			if (node != null)
			{
				SelectedNode = node;
				node.BeginEdit();
			}
		}

		/// <summary>
		/// Re-reads every vault folder that was read, keeping the selected vault folder selected
		/// where it still exists.
		/// </summary>
		public void RefreshVault()
		{
			if (RootVaultNode == null)
			{
				return;
			}

			string selected = SelectedNode != null && SelectedNode.IsCustom() ? SelectedPath : null;
			RefreshVaultNode(RootVaultNode);
			if (selected != null)
			{
				SelectVaultNodeByPath(selected);
			}
		}

		public void RefreshVaultNode(FOVTreeNode node)
		{
			VaultItem item = node != null ? node.UserData as VaultItem : null;
			if (item == null)
			{
				return;
			}

			List<string> expanded = node.Nodes.OfType<FOVTreeNode>().Where(n => _loaded.Contains(n)).Select(n => n.Text).ToList();
			foreach (FOVTreeNode child in node.Nodes.OfType<FOVTreeNode>())
			{
				Forget(child);
			}

			_loaded.Remove(node);
			AddVaultTreeNodes(node, item.Path);
			foreach (string name in expanded)
			{
				FOVTreeNode child = node.FindChild(name);
				if (child != null)
				{
					RefreshVaultNode(child);
				}
			}

			OnAfterUpdate();
		}

		public void RemoveNodeByPath(string path)
		{
			FOVTreeNode node = FindLoadedNode(RootVaultNode, path);
			if (node != null && node != RootVaultNode)
			{
				Forget(node);
				node.Remove();
			}
		}

		/// <summary>
		/// Deletes the selected vault folder from the vault and the tree, selecting its parent.
		/// </summary>
		public void DeleteSelectedNode()
		{
			FOVTreeNode node = SelectedNode;
			VaultItem item = node != null ? node.UserData as VaultItem : null;
			if (item == null || node == RootVaultNode)
			{
				return;
			}

			try
			{
				if (Vault.Delete(item.Path, string.Format(Properties.Resources.defaultCommentDeleteFolder, item.Path)))
				{
					SelectedNode = node.Parent;
					Forget(node);
					node.Remove();
				}
			}
			catch (Exception ex)
			{
				Support.HandleException(ex);
			}
		}

		/// <summary>
		/// Starts renaming the selected vault folder.
		/// </summary>
		public void RenameVaultNode()
		{
			FOVTreeNode node = SelectedNode;
			if (node != null && node.IsCustom() && node != RootVaultNode)
			{
				node.BeginEdit();
			}
		}

		/// <summary>
		/// Follows a rename made in the vault: the child oldName of parent becomes newName (it is
		/// added when the tree does not show it yet).
		/// </summary>
		public void RenameVaultNode(FOVTreeNode parent, string oldName, string newName)
		{
			VaultItem parentItem = parent != null ? parent.UserData as VaultItem : null;
			if (parentItem == null)
			{
				return;
			}

			FOVTreeNode node = parent.FindChild(oldName);
			if (node == null)
			{
				AddNewVaultTreeNode(parent, newName);
			}
			else
			{
				Forget(node);
				node.Text = newName;
				node.UserData = NewFolderItem(VaultPath.Combine(parentItem.Path, newName), newName);
			}

			OnAfterUpdate();
		}

		private void OnAfterUpdate()
		{
			if (AfterUpdate != null)
			{
				AfterUpdate(this, EventArgs.Empty);
			}
		}

		private static VaultItem NewFolderItem(string path, string name)
		{
			VaultItem item = new VaultItem();
			item.Path = path;
			item.Name = name;
			item.IsDirectory = true;
			return item;
		}

		/// <summary>
		/// A vault folder node shows an expander until its subfolders are read.
		/// </summary>
		private FOVTreeNode AddFolderNode(FOVTreeNode parent, string name, string path)
		{
			FOVTreeNode node = _folderView.AddCustomNode(parent, name, NewFolderItem(path, name));
			node.Nodes.Add(new TreeNode(string.Empty));
			return node;
		}

		private void Forget(FOVTreeNode node)
		{
			_loaded.Remove(node);
			foreach (FOVTreeNode child in node.Nodes.OfType<FOVTreeNode>())
			{
				Forget(child);
			}
		}

		private FOVTreeNode FindVaultNode(string path)
		{
			if (RootVaultNode == null || string.IsNullOrEmpty(path) || !path.StartsWith(Constants.VaultPrefix))
			{
				return null;
			}

			FOVTreeNode node = RootVaultNode;
			string rest = path.Length > Constants.VaultRootLength ? path.Substring(Constants.VaultRootLength) : string.Empty;
			foreach (string part in rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				AddVaultTreeNodes(node, ((VaultItem)node.UserData).Path);
				FOVTreeNode child = node.FindChild(part);
				if (child == null)
				{
					break;
				}

				node = child;
			}

			return node;
		}

		private FOVTreeNode FindLoadedNode(FOVTreeNode node, string path)
		{
			if (node == null)
			{
				return null;
			}

			VaultItem item = node.UserData as VaultItem;
			if (item != null && string.Equals(item.Path, path, StringComparison.CurrentCultureIgnoreCase))
			{
				return node;
			}

			foreach (FOVTreeNode child in node.Nodes.OfType<FOVTreeNode>())
			{
				FOVTreeNode found = FindLoadedNode(child, path);
				if (found != null)
				{
					return found;
				}
			}

			return null;
		}

		private void FolderView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			FOVTreeNode node = e.Node as FOVTreeNode;
			VaultItem item = node != null ? node.UserData as VaultItem : null;
			if (node != null && node.IsCustom() && item != null && !_loaded.Contains(node))
			{
				try
				{
					AddVaultTreeNodes(node, item.Path);
				}
				catch (Exception ex)
				{
					e.Cancel = true;
					Support.HandleException(ex);
				}
			}
		}

		/// <summary>
		/// A vault folder renamed in the tree is renamed in the vault; a failure cancels the edit.
		/// </summary>
		private void FolderView_AfterLabelEdit(object sender, FolderViewNodeLabelEditEventArgs e)
		{
			VaultItem item = e.Node != null && e.Node.IsCustom() ? e.Node.UserData as VaultItem : null;
			if (item == null || e.Node == RootVaultNode || string.Equals(e.Node.Text, e.Label, StringComparison.CurrentCulture))
			{
				return;
			}

			try
			{
				string newPath = VaultPath.Combine(VaultPath.GetDirectoryName(item.Path), e.Label);
				if (Vault.Rename(item.Path, newPath, null))
				{
					Forget(e.Node);
					e.Node.UserData = NewFolderItem(newPath, e.Label);
					OnAfterUpdate();
				}
				else
				{
					e.CancelEdit = true;
				}
			}
			catch (Exception ex)
			{
				e.CancelEdit = true;
				Support.HandleException(ex);
			}
		}

		private void FolderView_NodeAdd(object sender, FolderViewEventArgs e)
		{
			if (e.Node != null && e.Node.IsCustom() && VaultNodeAdded != null)
			{
				VaultNodeAdded(this, e);
			}
		}
	}
}
