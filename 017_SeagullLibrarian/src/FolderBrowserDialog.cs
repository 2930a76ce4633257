/*
 * Shows a modal dialog for picking a folder from the file system or, when enabled, from a vault
 * tree hosted in the same tree control, and returns the chosen path in SelectedPath with
 * DialogResult.OK. Typed paths are checked one segment at a time by two recursive verifiers: one
 * for vault paths starting with the vault prefix and split on '/', and one for file-system paths.
 * ProcessDirectory then selects the matching node in the tree. Tree selections go the other way:
 * FolderView_AfterSelect checks access, switches the autocomplete source, collapses the old
 * branch, expands the new node and copies the path into the text box. The handlers share the
 * _closing and _allowPathTextBoxUpdates flags and the last selected node, and the window bounds
 * are read from the registry on load and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using LogicNP.FolderViewControl;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Librarian.Core;
using Seagull.Librarian.Properties;
using Seagull.Framework.Controls;
using Seagull.BtSystem.Support;
using Seagull.Framework.Utility;

namespace Seagull.Librarian
{
	/// <summary>
	/// Customized FolderBrowserDialog. The main difference is the existence of the vault
	/// as a browseable location from this dialog.
	/// </summary>
	internal class FolderBrowserDialog : FrameworkForm
	{
        /// <summary>
        /// Text box that reports every key in TrappedKeys as an input key. The form then receives
        /// that key in KeyDown instead of it being handled as a dialog key, such as Return pressing
        /// the AcceptButton.
        /// </summary>
        private class PathTextBox : TextBox
        {
            private List<System.Windows.Forms.Keys> _trappedKeys = new List<System.Windows.Forms.Keys>();

            public List<System.Windows.Forms.Keys> TrappedKeys
            {
                get
                {
                    return _trappedKeys;
                }
            }

            /// <summary>
            /// The match is against the full keyData including modifiers, so with only Keys.Return
            /// trapped, Shift+Return still falls through to the base behavior.
            /// </summary>
            protected override bool IsInputKey(Keys keyData)
            {
                if (_trappedKeys != null)
                {
                    if (_trappedKeys.Contains(keyData))
                    {
                        return true;
                    }
                }
                return base.IsInputKey(keyData);
            }
        }

		#region Constructor
		public FolderBrowserDialog()
		{
			InitializeComponent();

			// The vault starts hidden; only the ShowVault setter turns it on, and only when the
			// Librarian is installed.
			vaultTree.ShowVault = false;
			vaultTree.FolderView.ShowSpecialFolders = false;
			vaultTree.FolderView.AfterSelect += new LogicNP.FolderViewControl.AfterSelectHandler(FolderView_AfterSelect);
			vaultTree.AfterLabelEdit += new LogicNP.FolderViewControl.AfterLabelEditHandler(vaultTree_AfterLabelEdit);
			vaultTree.BeforeLabelEdit += new LogicNP.FolderViewControl.BeforeLabelEditHandler(vaultTree_BeforeLabelEdit); ;

			// Return is trapped so that pressing Enter in the path box reaches
			// pathTextBox_KeyDown, which verifies the typed path, instead of going straight to the
			// Select button.
			pathTextBox.TrappedKeys.Add(Keys.Return);

            // if the tree is being changed by the NodeAdd event, no need to set the texbox text
            ((Control)vaultTree.FolderView).MouseDown += new MouseEventHandler(FolderView_MouseDown);
            vaultTree.VaultNodeAdded += new LogicNP.FolderViewControl.NodeAddHandler(FolderView_NodeAdd);
		}

        /// <summary>
        /// A click in the tree turns text box updates back on. The Return and slash keys in
        /// pathTextBox_KeyDown turn them off, so the selection they trigger does not overwrite what
        /// the user typed.
        /// </summary>
        void FolderView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _allowPathTextBoxUpdates = true;
        }

        /// <summary>
        /// Feeds the path of each vault node added to the tree into the text box's custom
        /// autocomplete list. For custom nodes the path comes from the VaultItem in UserData when
        /// present, otherwise from the node's own Path. Nodes that are neither folders nor custom
        /// are ignored, as are empty paths.
        /// </summary>
        void FolderView_NodeAdd(object sender, FolderViewEventArgs e)
        {
            if (e == null || e.Node == null)
            {
                return;
            }

            if (!e.Node.IsFolder() && !e.Node.IsCustom())
            {
                return;
            }

            string path = e.Node.Path;
            if (e.Node.IsCustom())
            {
                VaultItem cust = e.Node.UserData as VaultItem;
                if (cust != null)
                {
                    path = cust.Path;
                }
            }

            if (!string.IsNullOrEmpty(path))
            {
                pathTextBox.AutoCompleteCustomSource.Add(path);
            }
        }

		/// <summary>
		/// Refuses label edits for nodes whose path starts with "::", or whose path cannot be read
		/// at all. When an edit is allowed, the accept and cancel buttons are cleared so Enter and
		/// Esc go to the label editor. vaultTree_AfterLabelEdit restores them.
		/// </summary>
		void vaultTree_BeforeLabelEdit(object sender, LogicNP.FolderViewControl.FolderViewNodeLabelEditEventArgs e)
		{
			try
			{
				if (e.Node.Path.StartsWith("::"))
				{
					e.CancelEdit = true;
				}
			}
			catch (System.Exception)
			{
				e.CancelEdit = true;
			}

			if (!e.CancelEdit)
			{
				// disable operation confirmation with enter and esc keys so that
				// I can detect the enter key to confirm that I want to change
				// a directory name in the vault.
				this.AcceptButton = null;
				this.CancelButton = null;
			}
		}

		/// <summary>
		/// Restores the Enter and Esc buttons, reselects the edited node, and shows its path with
		/// the last segment replaced by the new label. Example: SelectedPath "C:\Data\Old" with
		/// label "New" gives "C:\Data\New". A path with no '/' or '\' shows the label alone.
		/// </summary>
		void vaultTree_AfterLabelEdit(object sender, LogicNP.FolderViewControl.FolderViewNodeLabelEditEventArgs e)
		{
			// re-enable operation confirmation with enter and esc keys
			this.AcceptButton = this.selectButton;
			this.CancelButton = this.cancelButton;

			vaultTree.FolderView.SelectedNode = e.Node;

			int i = vaultTree.SelectedPath.LastIndexOfAny(new char[] { '/', '\\' });
			if (i >= 0)
			{
				// remove the editted node name and insert the node's label
				pathTextBox.Text = vaultTree.SelectedPath.Substring(0, i + 1) + e.Label;
			}
			else
			{
				pathTextBox.Text = e.Label;
			}
		}

		/// <summary>
		/// Runs on every tree selection. In order, it checks access to the node, switches the
		/// autocomplete source, loads the vault root if needed, collapses the old branch, expands
		/// the new node, mirrors the path into the text box, and finally remembers the node in
		/// _currentSelected.
		/// </summary>
		void FolderView_AfterSelect(object sender, LogicNP.FolderViewControl.FolderViewEventArgs e)
		{
			UseWaitCursor = true;
			// DoEvents lets the wait cursor paint before the slower tree and file-system work
			// below.
			Application.DoEvents();

			if (e.Node == null)
			{
				return;
			}
			try
			{
				// if not allowed to operate on this directory do not handle any after select
				if (!testAccessToDirectory(e.Node.Path))
				{
					// Access was refused, and testAccessToDirectory has already reported it. The
					// tree and the text box are put back to the previous node. Other exceptions
					// from the check are swallowed, and the selection goes ahead.
					vaultTree.SelectedNode = _currentSelected;
					pathTextBox.Text = _currentSelected.Path;
                    _allowPathTextBoxUpdates = true;
					return;
				}
			}
			catch
			{
			}

			// Repainting is suspended here; both the normal path and the vault-loading error path
			// below end it with EndUpdate.
			vaultTree.FolderView.BeginUpdate();
			// Once closing has started, through AcceptAndClose, the cancel button or
			// OnFormClosing, selection changes caused by the form going away are not processed.
			if (!_closing)
			{
				if (e.Node.IsCustom())
				{
					// Vault nodes autocomplete from the custom list filled by FolderView_NodeAdd.
					// File-system nodes use the shell's directory autocomplete.
					if (pathTextBox.AutoCompleteSource == AutoCompleteSource.FileSystemDirectories)
					{
						pathTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
					}

					try
					{
						// The vault root is filled on demand the first time it is selected while
						// it still has no children. If loading fails, the previous node is
						// reselected and the handler stops.
						if (e.Node.Text == vaultTree.RootVaultNode.Text && !e.Node.HasChildren)
						{
							using (new ScopedSecurityContext())
							{
								vaultTree.AddVaultTreeNodes(vaultTree.RootVaultNode, Constants.VaultRootString);
							}
						}
					}
					catch (System.Exception exp)
					{
						Support.HandleException(exp, Resources.browseForFolder_Title);
						vaultTree.FolderView.SelectedNode = _currentSelected;
						vaultTree.FolderView.EndUpdate(false);
						this.UseWaitCursor = false;
						return;
					}
				}
				else
				{
					if (pathTextBox.AutoCompleteSource == AutoCompleteSource.CustomSource)
					{
						pathTextBox.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
					}
				}

				// collapse the selected node
				try
				{
					// do not process the beforeExpand on first before select event
					// for the desktop folder is called when the control is loaded
					if(_currentSelected != null &&
						!_currentSelected.IsDesktop() &&
						!isParentOf(_currentSelected, e.Node))
					{
						// The previous branch is collapsed only if there was a previous node, it
						// is not the desktop, and the new node is not beneath it. Selecting a
						// child of the current node therefore keeps the parent open. If the old
						// node has been removed, the collapse throws and the remembered node is
						// dropped.
						collapseToSelectedNode(_currentSelected, e.Node);
					}
				}
				catch (System.Exception)
				{
					// an error can occure when refreshing an item thats removed from the system
					_currentSelected = null;
				}

				// expand the selected node
				if (!e.Node.IsDesktop() &&
                    !EqualPathNodes(_currentSelected, e.Node))
				{
					// The new node is expanded unless it is the desktop or has the same path as
					// the previous one. If _currentSelected was just cleared, EqualPathNodes gets
					// one null and returns false, so the node is expanded.
					e.Node.Expanded = true;
				}

				vaultTree.FolderView.EndUpdate(true);
                if (_allowPathTextBoxUpdates)
                {
				    // The box is skipped while the user is typing, because it would replace the
				    // typed text with the node's path.
				    pathTextBox.Text = vaultTree.SelectedPath;
                }
                // dissallow user to select certain folders
                if (e.Node.IsSpecialFolder(SpecialFolders.MyComputer) ||
                    e.Node.IsSpecialFolder(SpecialFolders.NetworkNeighborhood))
                {
                    // My Computer and Network Neighborhood cannot be chosen and cannot receive a
                    // new folder, so both buttons are disabled while either is selected.
                    this.selectButton.Enabled = false;
                    this.newFolderButton.Enabled = false;
                }
                else
                {
                    this.selectButton.Enabled = true;
                    this.newFolderButton.Enabled = true;
                }
				// Kept for the next selection's collapse and expand tests, and for the rollback
				// when access is refused.
				_currentSelected = e.Node;
			}
            this.UseWaitCursor = false;
		}
		#endregion

		#region Properties
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

		/// <summary>
		/// Only read in FolderBrowser_Load, where it is browsed to using the same checks as a typed
		/// path.
		/// </summary>
		public string RootFolder
		{
			get
			{
				return _rootFolder;
			}
			set
			{
				_rootFolder = value;
			}
		}

		public bool ShowNewFolderButton
		{
			get
			{
				return _showNewFolderButton;
			}
			set
			{
				_showNewFolderButton = value;
			}
		}

		/// <summary>
		/// Without the Librarian installed, any value is forced to false on both the field and the
		/// tree. ProcessDirectory rejects vault paths while _showVault is false.
		/// </summary>
		public bool ShowVault
		{
			get
			{
				return _showVault;
			}
			set
			{
				if (SeagullAppManager.LibrarianInstalled)
				{
					_showVault = value;
					vaultTree.ShowVault = value;
				}
				else
				{
					_showVault = false;
					vaultTree.ShowVault = false;
				}
			}
		}

		/// <summary>
		/// Written by AcceptAndClose with the text box content, so read it after the dialog returns
		/// OK.
		/// </summary>
		public string SelectedPath
		{
			get
			{
				return _selectedPath;
			}
			set
			{
				_selectedPath = value;
			}
		}

		/// <summary>
		/// Shown in descriptionLabel on load, but only when not empty; otherwise the designer text
		/// stays.
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		public string SelectButtonText
		{
			set
			{
				this.selectButton.Text = value;
			}
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Builds the vault root and its first level, browses to RootFolder, applies the
		/// description and the new-folder button setting, then restores the saved window bounds.
		/// </summary>
		void FolderBrowser_Load(object sender, EventArgs e)
		{
			// if vault is visible
			if (vaultTree.ShowVault && SeagullAppManager.LibrarianInstalled)
			{
				using (new ScopedSecurityContext())
				{
					// The root node must exist before its first level is loaded. Deeper levels
					// load as nodes are expanded.
					vaultTree.AddRootVaultNode();

					// loads first level of vault tree which loads rest of the tree via the BeforeExpand event.
					vaultTree.TryAddVaultTreeNodes(vaultTree.RootVaultNode, Constants.VaultRootString);
				}
			}

			// root folder
			if (!string.IsNullOrEmpty(this.RootFolder))
			{
				// An invalid RootFolder shows the same "path does not exist" message as a typed
				// path would.
				ProcessDirectory(_rootFolder);
			}

			if (!string.IsNullOrEmpty(_description))
			{
				descriptionLabel.Text = _description;
			}

			this.newFolderButton.Visible = _showNewFolderButton;

			RegistryKey configKey = RegistryUtility.OpenKeyReadOnly(
	 Storage.Registry.RootName,
	 "UserRoot:Folder Browser");
			try
			{
				// Missing values default to a location of (-1, -1) and a size of 0 x 0. A zero
				// size always fails the minimum-size test below and falls back to the form's
				// current Size.
				Point startLocation = new Point(
						RegistryUtility.GetInt(configKey, "Location.X", -1),
						RegistryUtility.GetInt(configKey, "Location.Y", -1));

				Size startSize = new Size(
						RegistryUtility.GetInt(configKey, "Size.Width", 0),
						RegistryUtility.GetInt(configKey, "Size.Height", 0));
				// fix for case where client has declared minimum sizes even larger
				// than what is currently saved in the registry
				if (startSize.Width < this.MinimumSize.Width ||
					startSize.Height < this.MinimumSize.Height)
				{
					startSize = this.Size;
				}

				// Example: a rectangle saved at X=2000 on a 1920-pixel-wide primary screen does
				// not fit, so the form is centered on its parent instead.
				Rectangle startBounds = new Rectangle(startLocation, startSize);

				// test for form locatiion within the screen dimensions
				// FormStartPosition.WindowsDefaultPosition did not work.
				if (Screen.PrimaryScreen.Bounds.Contains(startBounds))
				{
					StartPosition = FormStartPosition.Manual;

					Size = startSize;
					Location = startLocation;
				}
				else
				{
					StartPosition = FormStartPosition.CenterParent;
				}
			}
			finally
			{
				// OpenKeyReadOnly may return null when the key was never created, so the key is
				// disposed only when present.
				if (configKey != null)
				{
					configKey.Dispose();
				}
			}
		}

		/// <summary>
		/// Bounds are saved on every close, including cancel, under the same key that
		/// FolderBrowser_Load reads.
		/// </summary>
		private void FolderBrowser_FormClosing(object sender, FormClosingEventArgs e)
		{
			using (RegistryKey configKey = RegistryUtility.CreateKey(
								Storage.Registry.RootName,
								"UserRoot:Folder Browser"))
			{
				// write Bounds to registry
				RegistryUtility.SaveInt(configKey, "Location.X", this.Location.X);
				RegistryUtility.SaveInt(configKey, "Location.Y", this.Location.Y);
				RegistryUtility.SaveInt(configKey, "Size.Width", this.Size.Width);
				RegistryUtility.SaveInt(configKey, "Size.Height", this.Size.Height);
			}
		}

		private void selectButton_Click(object sender, System.EventArgs e)
		{
            // Verifies the typed path without moving the tree (browseToFolder false). Only a path
            // that resolves to a directory, or the vault root, closes the dialog; otherwise the
            // text is selected for correction.
            if (this.ProcessDirectory(pathTextBox.Text, false))
            {
				AcceptAndClose();
            }
            else
            {
                pathTextBox.SelectAll();
            }
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The flag is set after the base class raises FormClosing, so handlers run during
			// teardown see it and ignore further selections.
			base.OnFormClosing(e);

			_closing = true;
		}

		private void AcceptAndClose()
		{
			// _closing is set before Close so that selection events fired while the form closes
			// are ignored. The text box, not the tree, is the source of the result.
			_closing = true;
			this.SelectedPath = pathTextBox.Text;
			this.DialogResult = DialogResult.OK;
			Close();
		}
		#endregion

		#region helper methods

		private bool ProcessDirectory(string directory)
		{
			return ProcessDirectory(directory, true);
		}

		/// <summary>
		/// Returns true only when the path resolves to a directory or to the vault root. When
		/// browseToFolder is true, it also selects that node in the tree. Vault paths fail outright
		/// while the vault is hidden.
		/// </summary>
		private bool ProcessDirectory(string directory, bool browseToFolder)
		{
			if (string.IsNullOrEmpty(directory))
			{
				return false;
			}

			string newDirectory;
			bool isDirectory = false;

			// process vault items
			if (directory.StartsWith(Constants.VaultPrefix))
			{
				if (_showVault)
				{
					using (new ScopedSecurityContext())
					{
						try
						{
							// if the selection is just the vault root, just select it
							if (directory.Length == Constants.VaultRootLength)
							{
								// A path exactly as long as the vault root is taken to be the root
								// itself and is accepted without any further check.
								if (browseToFolder)
								{
									// if the selection is just the vault root, just select it
									if (vaultTree.RootVaultNode != null)
									{
										vaultTree.SelectVaultNodeByPath(Constants.VaultRootString);
									}
								}

								// no need to verify anything, vault root path is okay
								return true;
							}

							// Verification starts with an empty verified part.
							// VerifyVaultNodeOrFile recognizes the root string and puts it in
							// place itself.
							using (new ScopedSecurityContext())
							{
								// start a chain of verifications using the vault root as the verified part of path.//
								newDirectory = VerifyVaultNodeOrFile(directory, string.Empty, out isDirectory);
							}

							// only call select if the node is a vault node
							if (isDirectory)
							{
								// A partly valid path leaves isDirectory false, so the tree is
								// moved only when every segment was found.
								if (browseToFolder)
								{
									// make sure root node has been populated
									if (vaultTree.RootVaultNode != null && !vaultTree.RootVaultNode.HasChildren)
									{
										// The root's children must be loaded before
										// SelectVaultNodeByPath can find a node below it.
										using (new ScopedSecurityContext())
										{
											vaultTree.AddVaultTreeNodes(vaultTree.RootVaultNode, Constants.VaultRootString);
										}
									}

									vaultTree.SelectVaultNodeByPath(newDirectory);
								}
							}
						}
						catch (System.Exception exp)
						{
							// After a reported exception, the result is whatever isDirectory held
							// when it was thrown.
							Support.HandleException(exp, Resources.browseForFolder_Title);
						}
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				// process folders
				try
				{
					// start a chain of verifications using an empty string as the verified part of path.//
					newDirectory = VerifyDirectoryOrFile(directory, string.Empty, out isDirectory);

					// if not allowed to operate on this directory
					if (!testAccessToDirectory(newDirectory))
					{
						// The verifier returns the deepest prefix that exists even when a later
						// segment fails, so access is tested on that prefix.
						return false;
					}
				}
				catch
				{
					// Any exception from verifying or from the access check counts as "not a
					// directory".
					return false;
				}

				if (isDirectory)
				{
					if (browseToFolder)
					{
						// Paths starting with two separators, such as "\\server\share", are
						// selected by string. Local paths first try the Desktop, Personal and
						// Recent shell folders, so those land on the shell's own node.
						if (newDirectory.StartsWith(new string(System.IO.Path.DirectorySeparatorChar, 2)))
						{
							vaultTree.FolderView.SelectNode(newDirectory, true, true);
						}
						else
						{
							PIDL pidl = GetSpecialFolderPIDLForPath(newDirectory);
							if (pidl != null)
							{
								vaultTree.FolderView.SelectNode(pidl, true);
							}
							else
							{
								vaultTree.FolderView.SelectNode(newDirectory, true);
							}
						}
					}
				}
			}
			return isDirectory;
		}

		/// <summary>
		/// Walks a vault path recursively. path is the part not yet checked, and verifiedPath is
		/// the prefix already confirmed. Each call consumes one '/'-separated segment. ".." goes up
		/// a level, and an unknown segment shows an error and returns the confirmed prefix with
		/// isDirectory false. Example: root + "A/B" strips the root, confirms "A" through
		/// IsVaultNode, then checks "B" as the last segment.
		/// </summary>
		private string VerifyVaultNodeOrFile(string path, string verifiedPath, out bool isDirectory)
		{
			// An empty remainder returns the prefix as not a directory. This means a path ending
			// in '/' also reports isDirectory false.
			if (string.IsNullOrEmpty(path))
			{
				isDirectory = false;
				return verifiedPath;
			}

			// process vault root
			if (path.StartsWith(Constants.VaultRootString))
			{
				// The root string is consumed here, and the rest is checked with the root as the
				// confirmed prefix.
				return VerifyVaultNodeOrFile(path.Substring(Constants.VaultRootLength), Constants.VaultRootString, out isDirectory);
			}

			int slashIndex = path.IndexOf("/");
			string folder = string.Empty;
			string newDirectory;
			if (slashIndex == -1)
			{
				// A trailing ".." yields the parent path but always reports isDirectory false.
				if (path == "..")
				{
					// Got to root, or too far
					string tempPath;
					if (verifiedPath == Constants.VaultRootString)
					{
						// already on root node, stay on root
						tempPath = verifiedPath;
					}
					else
					{
						// based on absolute length assume files on vault root
						int backslashIndex = verifiedPath.LastIndexOf("/") < Constants.VaultRootLength ? Constants.VaultRootLength : verifiedPath.LastIndexOf("/");
						// The cut is made at the last '/', but never inside the root prefix. If
						// the last '/' lies before VaultRootLength, the cut is made at
						// VaultRootLength, which leaves just the root.
						tempPath = verifiedPath.Substring(0, backslashIndex);
					}
					isDirectory = false;
					return tempPath;
				}

				// path is a single vault node

				// test for path in vault
				isDirectory = vaultTree.IsVaultNode(path, verifiedPath, out newDirectory);
				if (isDirectory)
				{
					return newDirectory;
				}

				// Shows the first missing path and returns the confirmed prefix unchanged.
				MessageBox.Show(string.Format(Resources.pathDoesNotExist, VaultPath.Combine(verifiedPath, path)), Resources.browseForFolder_Title,
					MessageBoxButtons.OK, MessageBoxIcon.Error);

				// path does not exist; fall thru
				return verifiedPath;
			}
			else
			{
				folder = path.Substring(0, slashIndex);

				if (folder == "..")
				{
					// Got to root, or too far
					string tempPath;
					if (verifiedPath == Constants.VaultRootString)
					{
						// already on root node, stay on root
						tempPath = verifiedPath;
					}
					else
					{
						// based on absolute length assume files on vault root
						int backslashIndex = verifiedPath.LastIndexOf("/") < Constants.VaultRootLength ? Constants.VaultRootLength : verifiedPath.LastIndexOf("/");
						tempPath = verifiedPath.Substring(0, backslashIndex);
					}
					// A ".." in the middle moves the confirmed prefix up one level, and the walk
					// continues with the rest of the path.
					return VerifyVaultNodeOrFile(path.Substring(slashIndex + 1), tempPath, out isDirectory);
				}

				// path is a path to a vaultnode

				// test first node of path
				if (vaultTree.IsVaultNode(folder, verifiedPath, out newDirectory))
				{
					// Continue processing path by walking to next node
					return VerifyVaultNodeOrFile(path.Substring(slashIndex + 1), newDirectory, out isDirectory);
				}

				// path does not exist in vault
				string badPath = VaultPath.Combine(verifiedPath, folder);
				// The first missing segment is reported, and the prefix confirmed up to that point
				// is returned.
				MessageBox.Show(string.Format(Resources.pathDoesNotExist, badPath), Resources.browseForFolder_Title,
					MessageBoxButtons.OK, MessageBoxIcon.Error);

				isDirectory = false;
				return verifiedPath;
			}
		}

		/// <summary>
		/// Walks a file-system path recursively, confirming each segment with Directory.Exists.
		/// Example: "C:\Data\Sub" checks "C:\", then "C:\Data\", then combines "Sub" into
		/// "C:\Data\Sub". On a missing segment, it shows an error and returns the deepest existing
		/// prefix with isDirectory false.
		/// </summary>
		private string VerifyDirectoryOrFile(string path, string verifiedPath, out bool isDirectory)
		{
			// The whole path has been consumed. It counts as a directory if anything was
			// confirmed, so "C:\Data\" returns "C:\Data\" as a directory.
			if (string.IsNullOrEmpty(path))
			{
				if (string.IsNullOrEmpty(verifiedPath))
				{
					isDirectory = false;
				}
				else
				{
					isDirectory = true;
				}
				return verifiedPath;
			}

			int slashIndex;
			string rootProcessed;
			string rootUnProcessed;
			// For a path with two leading separators, the server name up to the next separator
			// becomes the first confirmed part. Example: "\\srv\share\x" confirms "\\srv" and
			// continues with "share\x". A bare "\\srv" returns not a directory.
			if (path.StartsWith(new string(System.IO.Path.DirectorySeparatorChar, 2)))
			{
				// process network destination
				slashIndex = path.IndexOf(System.IO.Path.DirectorySeparatorChar, 2);
				if (slashIndex == -1)
				{
					isDirectory = false;
					return path;
				}

				rootProcessed = path.Substring(0, slashIndex);
				rootUnProcessed = path.Substring(slashIndex + 1);

				return VerifyDirectoryOrFile(rootUnProcessed, rootProcessed, out isDirectory);
			}

			slashIndex = path.IndexOf(System.IO.Path.DirectorySeparatorChar);
			if (slashIndex == -1)
			{
				// path is a single directory
				string absoluteDirectory = System.IO.Path.Combine(verifiedPath, path);
				if (System.IO.Directory.Exists(absoluteDirectory))
				{
					isDirectory = true;
					return absoluteDirectory;
				}
				MessageBox.Show(string.Format(Resources.pathDoesNotExist, absoluteDirectory), Resources.browseForFolder_Title,
					MessageBoxButtons.OK, MessageBoxIcon.Error);

				isDirectory = false;
				return verifiedPath;
			}
			else
			{
				// path is a path to a directory
				rootProcessed = path.Substring(0, slashIndex + 1);

				string testDirectory = System.IO.Path.Combine(verifiedPath, rootProcessed);
				if (System.IO.Directory.Exists(testDirectory))
				{
					return VerifyDirectoryOrFile(path.Substring(slashIndex + 1), testDirectory, out isDirectory);
				}

				MessageBox.Show(string.Format(Resources.pathDoesNotExist, testDirectory), Resources.browseForFolder_Title,
					MessageBoxButtons.OK, MessageBoxIcon.Error);

				isDirectory = false;
				return verifiedPath;
			}
		}

		/// <summary>
		/// Returns the shell PIDL when the path is the Desktop, Personal or Recent folder, compared
		/// ignoring case; otherwise returns null. A trailing separator is removed with
		/// GetDirectoryName, which returns null for a drive root such as "C:\", so roots return
		/// null.
		/// </summary>
		private PIDL GetSpecialFolderPIDLForPath(string path)
		{
			string parent = path;
			if (path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ||
				path.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
			{
				parent = System.IO.Path.GetDirectoryName(path);
				if (parent == null)
				{
					return null;
				}
			}

			string testPath = vaultTree.Utilities.GetSpecialFolderPath(SpecialFolders.Desktop);
			if (parent.Equals(testPath, StringComparison.CurrentCultureIgnoreCase))
			{
				return vaultTree.Utilities.GetSpecialFolderPIDL(SpecialFolders.Desktop);
			}

			// verify personal folder
			testPath = vaultTree.Utilities.GetSpecialFolderPath(SpecialFolders.Personal);
			if (parent.Equals(testPath, StringComparison.CurrentCultureIgnoreCase))
			{
				return vaultTree.Utilities.GetSpecialFolderPIDL(SpecialFolders.Personal);
			}

			// verify recent folder
			testPath = vaultTree.Utilities.GetSpecialFolderPath(SpecialFolders.Recent);
			if (parent.Equals(testPath, StringComparison.CurrentCultureIgnoreCase))
			{
				return vaultTree.Utilities.GetSpecialFolderPIDL(SpecialFolders.Recent);
			}

			return null;
		}

		private void pathTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Once the text no longer begins with the vault prefix, ignoring case, autocomplete
			// switches back to file-system directories.
			if (!pathTextBox.Text.ToLower().StartsWith(Constants.VaultPrefix.ToLower()))
			{
				if (pathTextBox.AutoCompleteSource == AutoCompleteSource.CustomSource)
				{
					pathTextBox.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
				}
			}

			if (e.KeyCode == System.Windows.Forms.Keys.Return)
			{
                // Enter verifies the typed path and browses to it. Updates are suppressed so the
                // resulting selection does not rewrite the box. On success the dialog closes;
                // otherwise the text is selected.
                _allowPathTextBoxUpdates = false;
                if (!ProcessDirectory(pathTextBox.Text))
                {
                    pathTextBox.SelectAll();
                }
                else
                {
                    AcceptAndClose();
                }
            }
            // the slash keys
			else if (e.KeyCode == System.Windows.Forms.Keys.OemPipe ||
                     e.KeyCode == System.Windows.Forms.Keys.OemQuestion)
			{
				// OemPipe and OemQuestion are the backslash and slash keys. Without Shift, the
				// tree moves to the text typed so far. KeyDown fires before the separator is
				// inserted into the text, so the text does not yet include it.
				if (!e.Shift)
				{
					// process the path

                    _allowPathTextBoxUpdates = false;

					if (pathTextBox.Text.ToLower().StartsWith(Constants.VaultPrefix.ToLower()))
					{
						// Vault text is followed only if it, or it with "//" appended, is already
						// in the autocomplete list, which means a node with that path has already
						// been added.
						if (pathTextBox.AutoCompleteCustomSource.Contains(pathTextBox.Text))
						{
							vaultTree.SelectVaultNodeByPath(pathTextBox.Text);
						}
						else if (pathTextBox.AutoCompleteCustomSource.Contains(pathTextBox.Text + "//"))
						{
							vaultTree.SelectVaultNodeByPath(pathTextBox.Text + "//");
						}
					}
					else
					{
						if (Directory.Exists(pathTextBox.Text))
						{
							// File-system text is followed only if the directory exists, and a
							// trailing backslash is added for the select call.
							vaultTree.FolderView.SelectNode(pathTextBox.Text + "\\", true);
						}
					}
				}
			}
            else if (e.Control && e.KeyCode == System.Windows.Forms.Keys.A)
            {
                // Ctrl+A is handled here by selecting all of the text.
                pathTextBox.SelectAll();
            }
		}

		/// <summary>
		/// The accept button is cleared so that Enter confirms the new folder's name instead of the
		/// dialog. vaultTree_AfterLabelEdit restores it when a label edit ends. The selected node
		/// is expanded first, and then the folder is added.
		/// </summary>
		private void newFolderButton_Click(object sender, EventArgs e)
		{
			// the following line disables the form selection buttons. Thus when
			// a folder entry takes place its not mistaken for form completion.
			this.AcceptButton = null;

			if (!vaultTree.SelectedNode.Expanded)
			{
				vaultTree.SelectedNode.Expanded = true;
			}

			vaultTree.AddNewFolder();
		}

        /// <summary>
        /// Both null counts as equal, and exactly one null as not equal. Two vault nodes are
        /// compared by their VaultItem paths, and two file-system nodes by Path, both ignoring
        /// case. A vault node and a file-system node are never equal.
        /// </summary>
        private bool EqualPathNodes(FOVTreeNode node1, FOVTreeNode node2)
        {
            if (node1 == null &&
                node2 == null)
            {
                return true;
            }

            if (node1 == null ||
                node2 == null)
            {
                return false;
            }

            // both custom
            if (node1.IsCustom() && node2.IsCustom())
            {
                VaultItem vaultItem1 = node1.UserData as VaultItem;
                VaultItem vaultItem2 = node2.UserData as VaultItem;
                if (vaultItem1 != null &&
                    vaultItem2 != null &&
                    !string.IsNullOrEmpty(vaultItem1.Path) &&
                    !string.IsNullOrEmpty(vaultItem2.Path) &&
                    vaultItem1.Path.ToLower() == vaultItem2.Path.ToLower())
                {
                    return true;
                }
            }
            // both not custom
            if (!node1.IsCustom() &&
                !node2.IsCustom() &&
                !string.IsNullOrEmpty(node1.Path) &&
                !string.IsNullOrEmpty(node2.Path) &&
                node1.Path.ToLower() == node2.Path.ToLower())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieves the node that is the common ancestor of the two
        /// specified nodes if one exists. This is required for common hierarchy
        /// search and item collapse so that I do not have to collapse the entire
        /// hierarchy by going back to the root node.
        /// </summary>
        /// <param name="node1">The item to be collapsed.</param>
        /// <param name="node2">The node that is to stop the collapsing.</param>
        /// <returns>The common ancestor of node1 and node2, or null if none exists.</returns>
        private FOVTreeNode CommonAncestor(FOVTreeNode node1, FOVTreeNode node2)
        {
            // For node1 and each of its ancestors, walks node2 and its ancestors looking for an
            // equal Path, compared case-sensitively, and returns the node on node1's side. The
            // topmost node on either side is never compared, so nodes whose only shared ancestor
            // is the top node give null.
            FOVTreeNode node2Tmp = node2;
            while (node1.Parent != null)
            {
                // use while loop to move node2 up hierarchy until of common ancestry is found
                while (node2.Parent != null)
                {
                    // parent match found
                    if (node2.Path.Equals(node1.Path))
                    {
                        return node1;
                    }

                    // continue moving up hierarchy until common ancestor found or root desktop reached.
                    node2 = node2.Parent;
                }

                node1 = node1.Parent;
                node2 = node2Tmp;
            }

            return null;
        }

        /// <summary>
        /// Collapses all nodes in the hierarchy from rootCollapse
        /// </summary>
        /// <param name="toCollapse">The item to be collapsed.</param>
        /// <param name="stopNode">The node that is to stop the collapsing.</param>
        private void collapseToSelectedNode(FOVTreeNode toCollapse, FOVTreeNode stopNode)
        {
            // Toggle flips the old node's own expansion before the walk up its parents.
            toCollapse.Toggle();

            FOVTreeNode currentNode = toCollapse;
            // With no stop node, every node from the old one up to, but not including, the top
            // node is collapsed.
            if (stopNode == null)
            {
                while (currentNode != null && currentNode.Parent != null)
                {
                    currentNode.Expanded = false;
                    currentNode = currentNode.Parent;
                }
            }
            else if (currentNode.IsCustom() && stopNode.IsCustom())
            {
                // Vault branch: collapses upward until reaching a node with stopNode's vault path,
                // an ancestor of stopNode, or the common ancestor. The break comes after moving up
                // to the common ancestor and before collapsing it, so it stays expanded.
                FOVTreeNode ancestor = this.CommonAncestor(currentNode, stopNode);
                while (currentNode != null &&
                       !(stopNode.UserData as VaultItem).Path.Equals((currentNode.UserData as VaultItem).Path) &&
                       !isParentOf(currentNode, stopNode))
                {
                    currentNode.Expanded = false;

                    currentNode = currentNode.Parent;

                    if (ancestor != null && (currentNode.UserData as VaultItem).Path.Equals((ancestor.UserData as VaultItem).Path))
                    {
                        break;
                    }
                }
            }
            else if (!currentNode.IsCustom() && !stopNode.IsCustom())
            {
                // File-system branch: the same walk, compared by Path. It never collapses the
                // desktop, and the common ancestor stays expanded.
                FOVTreeNode ancestor = this.CommonAncestor(currentNode, stopNode);
                while (currentNode != null &&
                       !currentNode.IsDesktop() &&
                       !stopNode.Path.Equals(currentNode.Path))
                {
                    currentNode.Expanded = false;

                    currentNode = currentNode.Parent;

                    if (ancestor != null && currentNode.Path.Equals(ancestor.Path))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks up from childNode itself, so a node counts as its own parent. Vault nodes are
        /// compared by their VaultItem paths and file-system nodes by Path, both case-sensitively.
        /// A vault node and a file-system node never match.
        /// </summary>
        private bool isParentOf(FOVTreeNode possibleParent, FOVTreeNode childNode)
        {
            if (childNode.IsCustom())
            {
                if (!possibleParent.IsCustom())
                {
                    return false;
                }

                FOVTreeNode currentChildNode = childNode;
                VaultItem parentVaultItem = possibleParent.UserData as VaultItem;

                while (currentChildNode != null)
                {
                    VaultItem currentVaultItem = currentChildNode.UserData as VaultItem;
                    if (currentVaultItem.Path.Equals(parentVaultItem.Path))
                    {
                        return true;
                    }

                    currentChildNode = currentChildNode.Parent;
                }
            }
            else
            {
                if (possibleParent.IsCustom())
                {
                    return false;
                }
                FOVTreeNode currentChildNode = childNode;
                while (currentChildNode != null)
                {
                    if (string.Equals(possibleParent.Path, currentChildNode.Path))
                    {
                        return true;
                    }

                    currentChildNode = currentChildNode.Parent;
                }
            }

            return false;
        }

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// The designer gives this button DialogResult.Cancel, which closes the form. Setting
			// _closing stops selection handling during that close.
			_closing = true;
		}

		/// <summary>
		/// Tests access by listing subdirectories. Only UnauthorizedAccessException is reported and
		/// turned into false. Other exceptions, such as a missing or invalid path, reach the
		/// caller. Both callers catch them: FolderView_AfterSelect then carries on with the
		/// selection, and ProcessDirectory returns false.
		/// </summary>
		private bool testAccessToDirectory(string path)
		{
			try
			{
				DirectoryInfo directory = new DirectoryInfo(path);
				directory.GetDirectories();
				return true;
			}
			catch (UnauthorizedAccessException exp)
			{
				Support.HandleException(exp, Resources.browseForFolder_Title);
			}
			return false;
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout: description, tree, path row, then the button row. It also sets
		/// selectButton and cancelButton as the Enter and Esc buttons, which the label-edit
		/// handlers temporarily clear and restore.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderBrowserDialog));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.vaultTree = new VaultTree();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.folderLabel = new System.Windows.Forms.Label();
			this.pathTextBox = new FolderBrowserDialog.PathTextBox();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.selectButton = new System.Windows.Forms.Button();
			this.newFolderButton = new System.Windows.Forms.Button();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.vaultTree, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.descriptionLabel, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// vaultTree
			// 
			resources.ApplyResources(this.vaultTree, "vaultTree");
			this.vaultTree.Name = "vaultTree";
			this.vaultTree.RootVaultNode = null;
			this.vaultTree.ShowVault = false;
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.folderLabel, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.pathTextBox, 1, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// folderLabel
			// 
			resources.ApplyResources(this.folderLabel, "folderLabel");
			this.folderLabel.Name = "folderLabel";
			// 
			// pathTextBox
			// 
			this.pathTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.pathTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			resources.ApplyResources(this.pathTextBox, "pathTextBox");
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.pathTextBox_KeyDown);
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.flowLayoutPanel1, 1, 0);
			this.tableLayoutPanel3.Controls.Add(this.newFolderButton, 0, 0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.cancelButton);
			this.flowLayoutPanel1.Controls.Add(this.selectButton);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// selectButton
			// 
			resources.ApplyResources(this.selectButton, "selectButton");
			this.selectButton.Name = "selectButton";
			this.selectButton.UseVisualStyleBackColor = true;
			this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
			// 
			// newFolderButton
			// 
			resources.ApplyResources(this.newFolderButton, "newFolderButton");
			this.newFolderButton.Name = "newFolderButton";
			this.newFolderButton.UseVisualStyleBackColor = true;
			this.newFolderButton.Click += new System.EventHandler(this.newFolderButton_Click);
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// FolderBrowserDialog
			// 
			this.AcceptButton = this.selectButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tableLayoutPanel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FolderBrowserDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Load += new System.EventHandler(this.FolderBrowser_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FolderBrowser_FormClosing);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Mirrors vaultTree.ShowVault and decides whether ProcessDirectory accepts vault paths at
        /// all.
        /// </summary>
        private Boolean _showVault;
        private String _selectedPath = String.Empty;
        private String _rootFolder = String.Empty;
        private Boolean _showNewFolderButton = true;
        /// <summary>
        /// When false, tree selections leave the path box alone. Typing Return or a separator
        /// clears it, and a click in the tree or an access rollback sets it again.
        /// </summary>
        private Boolean _allowPathTextBoxUpdates = true;
        /// <summary>
        /// Once set, it is never cleared in this class, so no selection is processed after closing
        /// has started.
        /// </summary>
        private Boolean _closing;
        private VaultTree vaultTree;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button cancelButton;
        private Button selectButton;
        private Button newFolderButton;
        private TableLayoutPanel tableLayoutPanel2;
        private Label folderLabel;
        private PathTextBox pathTextBox;
        private TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// The last node accepted by FolderView_AfterSelect. It is null before the first selection,
        /// and after a collapse fails on a removed node.
        /// </summary>
        private FOVTreeNode _currentSelected;
        private string _title;
        private Label descriptionLabel;
        private string _description = string.Empty;
	}
}
