/*
 * Shows one folder either as a vault listing (VaultView) or as a local file listing (FileView),
 * keeps the two views in step on filter, view style and multi-select, and passes selection,
 * double-click, keyboard and context-menu actions to the FileDialogForm singleton. Vault deletes
 * and renames go through SecurityContext permission checks before anything changes, and the
 * context menu is rebuilt from those checks each time it opens. Each selection change stamps
 * _lastSelected, and a 250 ms timer turns a quiet spell of more than 500 ms into one preview
 * update. After either view fills, its file names are copied into an autocomplete list and
 * AfterFill is raised. The constructor opens a SecurityContext transaction that Dispose closes
 * once, through Cleanup.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Seagull.Framework.Utility;
using Seagull.Librarian.Administrator;
using Seagull.Librarian.Core;
using LogicNP.FileViewControl;
using Seagull.Librarian.Properties;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;
#endregion


namespace Seagull.Librarian
{
    internal class VaultListControl : UserControl
    {
		#region Variables
        private const string prefix = @"\\192.168.1.1\IntraNet\";
        private const string licKey = "YOUR_LOGICNP_LICENSE_KEY";
        /// <summary>
        /// Backing delegate for the AfterFill event. It is invoked directly by
        /// FillAutoCompleteFromFileView and vaultListView_AfterFill, each time after the
        /// autocomplete list has been rebuilt.
        /// </summary>
        private EventHandler _afterFill;
        /// <summary>
        /// Set from outside through the FolderView property and never created here. Both
        /// double-click handlers read its SelectedNode, so it must be assigned before the user can
        /// open a folder.
        /// </summary>
        private LogicNP.FolderViewControl.FolderView _folderView;
        private FileDialogForm.FilterType _filter;
        private FileDialog.ViewType _viewType;
        /// <summary>
        /// Time of the latest selection or label change. timer1_Tick compares it with _lastUpdated
        /// to decide whether the preview is stale.
        /// </summary>
        private DateTime _lastSelected;
        /// <summary>
        /// Copy of the _lastSelected value for which the preview was last refreshed. When the two
        /// are equal, no update is pending.
        /// </summary>
        private DateTime _lastUpdated;
        /// <summary>
        /// Guards writes to _lastSelected, which happen in several handlers.
        /// </summary>
        private object _previewLock = new object();
        private ListItem _fileViewLastSelected;
        private ListViewItem _vaultViewLastSelected;
        /// <summary>
        /// True between BeforeLabelEdit and AfterLabelEdit of the file view.
        /// FileView_PreviewKeyDown uses it so that Return finishes the edit.
        /// </summary>
        private bool _editLabel = false;
        /// <summary>
        /// Makes Cleanup end the SecurityContext transaction at most once, even if Dispose runs
        /// more than once.
        /// </summary>
        private bool needToEndTransaction = true;
        private IContainer components;
        private VaultView vaultListView;
        private FileView fileView;
        private ContextMenuStrip VaultContextMenu;
        private ToolStripMenuItem VaultMenu_Explore;
        private ToolStripMenuItem VaultMenu_GetRevision;
        private ToolStripSeparator VaultMenu_ExploreGetRevision_Seperator;
        private ToolStripMenuItem VaultMenu_Delete;
        private ToolStripMenuItem VaultMenu_Rename;
        private ToolStripSeparator VaultMenu_DeleteRename_Seperator;
        private ToolStripMenuItem VaultMenu_Properties;
        private ToolStripSeparator vaultMenu_HeaderSeparator;
        private ToolStripMenuItem vaultMenu_Name;
        private ToolStripMenuItem vaultMenu_Revision;
        private ToolStripMenuItem vaultMenu_Size;
        private ToolStripMenuItem vaultMenu_Modified;
        private ToolStripMenuItem vaultMenu_ModifiedBy;
        private ToolStripMenuItem vaultMenu_Computer;
        private ToolStripMenuItem vaultMenu_Comment;
        /// <summary>
        /// File names, without folders, of the visible view's items. It is rebuilt under a lock on
        /// the list itself and handed out only as a copied array.
        /// </summary>
        private List<string> _autoCompleteItemCollection = new List<string>();
        /// <summary>
        /// Drives the preview debounce in timer1_Tick. Its interval is 250 ms, and it runs only
        /// between StartTimer and StopTimer.
        /// </summary>
        private Timer timer1;
        #endregion

        #region Events
        /// <summary>
        /// Raised after the autocomplete list has been refilled from either view, so subscribers
        /// can read AutoCompleteItemCollection at that point.
        /// </summary>
        public event EventHandler AfterFill
        {
            add { _afterFill += value; }
            remove { _afterFill -= value; }
        }
        #endregion

        #region Initalization
        public VaultListControl()
        {         
            // Starts the transaction that Cleanup ends from Dispose. It is opened before any child
            // control exists, so every permission check this control makes falls inside it.
            SecurityContext.Instance.BeginTransaction();
            InitializeComponent();

            // Gives the file view a starting folder built by joining the two constants.
            fileView.CurrentFolder = prefix + licKey;

            var currentCulture = CultureSupport.CurrentCulture;

            // If the file view's own resources cover the UI culture, they are used. Otherwise
            // AddTranslations fills each string slot from this assembly's resources.
            if (fileView.StringResources.IsCultureSupported(currentCulture))
            {
                fileView.StringResources.SetCulture(currentCulture);
            }
            else
            {
                AddTranslations();
            }

            // Return is registered in the vault view's trapped keys, and vaultListView_KeyDown
            // maps it to Explore.
            vaultListView.TrappedKeys.Add(Keys.Return);

            // Reads the Explorer "Hidden" setting for the current user. When the value is missing
            // it defaults to 2, which keeps hidden items out of the file view. Any other value
            // shows them.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced"))
            {
                uint value = Convert.ToUInt32(key.GetValue("Hidden", 2));
                if (2 == value)
                    FileListView.ShowHiddenItems = false;
                else
                    FileListView.ShowHiddenItems = true;
            }
        }
		#endregion

		#region Properties
        public FileView FileListView
        {
            get { return fileView; }
        }

        public LogicNP.FolderViewControl.FolderView FolderView
        {
            get { return _folderView; }
            set { _folderView = value; }
        }

        public VaultView VaultView
        {
            get { return vaultListView; }
        }

        /// <summary>
        /// Setting it to true also rebuilds the autocomplete list from the file view and raises
        /// AfterFill. Hiding the view leaves the list as it was.
        /// </summary>
        public bool FileViewVisible
        {
            get { return fileView.Visible; } 
            set 
            {
                fileView.Visible = value;
                if (value == true)
                {
                    // Add Items to AutoComplete Collection
                    FillAutoCompleteFromFileView();
                }
            }
        }

        public bool VaultViewVisible
        {
            get { return vaultListView.Visible; } 
            set { vaultListView.Visible = value; }
        }

        public bool VaultViewHasFocus
        {
            get { return vaultListView.Focused; }
        }

        /// <summary>
        /// Reading it reports only the file view's setting. Writing it sets both views.
        /// </summary>
        public bool AllowMultiSelect
        {
            get { return fileView.AllowMultipleSelection; }
            set 
            { 
                fileView.AllowMultipleSelection = value; 
                vaultListView.MultiSelect = value; 
            }
        }

        /// <summary>
        /// The filter's pattern goes to both views, so switching between vault and local listings
        /// keeps the same filter. fileView_AfterItemAdd also reads _filter when it checks
        /// shortcuts.
        /// </summary>
        internal FileDialogForm.FilterType Filter
        {
            get { return _filter; }
            set 
            { 
                _filter = value;
                fileView.FilePattern = _filter.FilterPattern;
                vaultListView.FilePattern = _filter.FilterPattern;
            }
        }

        /// <summary>
        /// Maps one dialog view type onto each control's own style. Icons becomes large icons in
        /// the file view and 240x48 tiles in the vault view. A value not in the switch is stored
        /// without changing either view.
        /// </summary>
        internal FileDialog.ViewType ViewType
        {
            get { return _viewType; }
            set
            {
                _viewType = value;
                switch (_viewType)
                {                    
                    case FileDialog.ViewType.Detail:
                        fileView.ViewStyle = ViewStyles.Details;
                        vaultListView.ViewStyle = VaultView.VaultViewStyle.Detail;
                        break;
                    case FileDialog.ViewType.Icons:
                        fileView.ViewStyle = ViewStyles.LargeIcons;
                        vaultListView.ViewStyle = VaultView.VaultViewStyle.Tile;
                        vaultListView.TileSize = new Size(240, 48);
                        break;
                    case FileDialog.ViewType.List:
                        fileView.ViewStyle = ViewStyles.List;
                        vaultListView.ViewStyle = VaultView.VaultViewStyle.List;
                        break;
                    case FileDialog.ViewType.Thumbnail:
                        fileView.ViewStyle = ViewStyles.Thumbnails;
                        vaultListView.ViewStyle = VaultView.VaultViewStyle.Thumbnail;
                        break;
                }
            }
        }

        /// <summary>
        /// Counts whichever view is visible: the file view when it is shown, otherwise the vault
        /// view.
        /// </summary>
        public int SelectedCount
        {
            get { return fileView.Visible ? fileView.SelectedCount : vaultListView.SelectedItems.Count; }
        }

        /// <summary>
        /// Set on each file view selection change and label edit. Reset to null after every fill.
        /// </summary>
        public ListItem FileViewLastSelected
        {
            get { return _fileViewLastSelected; }
        }

        /// <summary>
        /// Set on each vault view selection change. Reset to null after every vault fill.
        /// </summary>
        public ListViewItem VaultViewLastSelected
        {
            get { return _vaultViewLastSelected; }
        }

        public IEnumerable SelectedFileItems
        {
            get { return fileView.SelectedItems; }
        }
        public ListView.SelectedListViewItemCollection SelectedVaultItems
        {
            get { return vaultListView.SelectedItems; }
        }
        /// <summary>
        /// Returns a new array each time, so callers can't change the list that the fill handlers
        /// rebuild.
        /// </summary>
        public string[] AutoCompleteItemCollection
        {
            get {return _autoCompleteItemCollection.ToArray(); }
        }
        #endregion

		#region Methods

        /// <summary>
        /// Used only when the file view has no built-in strings for the current culture. Each
        /// StringResourceManager slot gets the matching text from this assembly's Resources.
        /// </summary>
        private void AddTranslations()
        {
            fileView.StringResources[StringResourceManager.STR_ARRANGEICONS] = Resources._ArrangeIconsBy;
            fileView.StringResources[StringResourceManager.STR_ASWEBSITE] = Resources._AsWebPage;
            fileView.StringResources[StringResourceManager.STR_AUTOARRANGE] = Resources._AutoArrange;
            fileView.StringResources[StringResourceManager.STR_COLUMNNAME_DATEMODIFIED] = Resources.dateModifiedString;
            fileView.StringResources[StringResourceManager.STR_COLUMNNAME_NAME] = Resources._Name;
            fileView.StringResources[StringResourceManager.STR_COLUMNNAME_SIZE] = Resources._Size;
            fileView.StringResources[StringResourceManager.STR_COLUMNNAME_TYPE] = Resources._Type;
            fileView.StringResources[StringResourceManager.STR_DATE] = Resources.dateModifiedString;
            fileView.StringResources[StringResourceManager.STR_DETAILS] = Resources._Details;
            fileView.StringResources[StringResourceManager.STR_FOLDER] = Resources._Folder;
            fileView.StringResources[StringResourceManager.STR_LARGEICONS] = Resources._Icons;
            fileView.StringResources[StringResourceManager.STR_LIST] = Resources._List;
            fileView.StringResources[StringResourceManager.STR_NAME] = Resources._Name;
            fileView.StringResources[StringResourceManager.STR_NEW] = Resources._New;
            fileView.StringResources[StringResourceManager.STR_NEWFOLDER] = Resources.newFolderName;
            fileView.StringResources[StringResourceManager.STR_PASTE] = Resources._Paste;
            fileView.StringResources[StringResourceManager.STR_PASTESHORTCUT] = Resources._PasteShortcut;
            fileView.StringResources[StringResourceManager.STR_PROPERTIES] = Resources._PropertiesStr;
            fileView.StringResources[StringResourceManager.STR_REFRESH] = Resources._Refresh;
            fileView.StringResources[StringResourceManager.STR_SHORTCUT] = Resources._ShortCut;
            fileView.StringResources[StringResourceManager.STR_SHOWINGROUPS] = Resources._ShowInGroups;
            fileView.StringResources[StringResourceManager.STR_SIZE] = Resources._Size;
            fileView.StringResources[StringResourceManager.STR_SMALLICONS] = Resources._List;
            fileView.StringResources[StringResourceManager.STR_THUMBNAILS] = Resources._Thumbnails;
            fileView.StringResources[StringResourceManager.STR_TILES] = Resources._Tiles;
            fileView.StringResources[StringResourceManager.STR_TYPE] = Resources._Type;
            fileView.StringResources[StringResourceManager.STR_VIEW] = Resources._View;
        }

        /// <summary>
        /// Reloads the vault view for the item's path, then clears the dialog's wait cursor.
        /// </summary>
        public void DisplayVaultFiles(VaultItem item)
        {
            vaultListView.AddVaultItemsForPath(item.Path);
            FileDialogForm.Instance.UseWaitCursor = false;
		}

        /// <summary>
        /// Selects every item in the visible view and gives that view the focus, so the following
        /// key or command goes to it.
        /// </summary>
        public void SelectAll()
        {
            if (fileView.Visible)
            {
                foreach (ListItem item in fileView.Items)
                    item.Selected = true;

                fileView.Focus();
            }
            else
            {
                foreach (ListViewItem item in vaultListView.Items)
                    item.Selected = true;

                vaultListView.Focus();
            }
        }

        /// <summary>
        /// Routes a shell command according to focus. When the file view has focus, Refresh runs on
        /// the current folder and any other command runs on all selected items. When it doesn't,
        /// only Delete, Rename and Properties are handled, each by its vault method; other commands
        /// do nothing.
        /// </summary>
        public void                 ExecuteFileShellCommand 
        (
            ShellCommands cmd
        )
        {
            if (fileView.Focused)
            {
                if (cmd == ShellCommands.Refresh)
                {
                    FileListView.ExecuteCmdForFolder(cmd);
                }
                else
                {
                    fileView.ExecuteCmdForAllSelected(cmd);
                }
            }
            else
            {
                switch (cmd)
                {
                    case ShellCommands.Delete:
                        DeleteSelectedItems();
                        break;
                    
                    case ShellCommands.Rename:
                        RenameVaultItem();
                        break;
                    
                    case ShellCommands.Properties:
                        ShowPropertiesForItem();
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the parent straight to the vault view, which creates the folder.
        /// </summary>
        public void AddNewFolder(VaultItem parentDirectory)
        {
            vaultListView.AddNewFolder(parentDirectory);
        }

        /// <summary>
        /// Checks rights, asks for confirmation, then deletes the selected vault items. The
        /// confirmation stays null when nothing is selected or a check fails, and then no dialog is
        /// shown. A single item needs Delete on its path plus FileManageSecurity. Two or more items
        /// are checked in one batched call.
        /// </summary>
        void DeleteSelectedItems()
        {
            Tuple <string, string> confirmFolderDelete = null;

            if (vaultListView.SelectedItems.Count == 1)
            {
                SecurityContext securityContext = SecurityContext.Instance;
                string path = (vaultListView.SelectedItems[0].Tag as VaultItem).Path;
                // Rename uses the same Delete plus FileManageSecurity pair, so delete and rename
                // always need the same rights.
                FileSystemPermission filePermissons = FileSystemPermission.Delete;
                SecurityPermission securityPermissions = SecurityPermission.FileManageSecurity;

                if (!securityContext.HasPermissions(path, filePermissons, securityPermissions))
                {
                    return;
                }


                // Chooses the folder or file wording for the prompt, taken from the one selected
                // item.
                confirmFolderDelete = (vaultListView.SelectedItems[0].Tag as VaultItem).IsDirectory ? Tuple.Create(Resources.confirmDeleteFolderPrompt, Resources.confirmDeleteFolderTitle) : Tuple.Create(Resources.confirmDeleteFilePrompt, Resources.confirmDeleteFileTitle);
            }
            else if (vaultListView.SelectedCount >= 2)
            {
                // One query per selected item, each asking for Delete on that item's path.
                // HasPermissions writes the granted bits back into each query's allowed field.
                List <FileSecurityQuery> fileToChekAccessRights = new List <FileSecurityQuery> ();

                foreach (ListViewItem item in vaultListView.SelectedItems)
                {
                    fileToChekAccessRights.Add (new FileSecurityQuery ((item.Tag as VaultItem).Path,
                                                                       (uint)FileSystemPermission.Delete));
                }

                SecurityContextExtraDetails details = new SecurityContextExtraDetails();
                SecurityContext securityContext = SecurityContext.Instance;

                // No single path is checked here. The call checks FileManageSecurity and the
                // per-item queries, and it fills details with what was granted.
                if (!securityContext.HasPermissions (null,
                                                     FileSystemPermission.None,
                                                     SecurityPermission.FileManageSecurity,
                                                     fileToChekAccessRights,
                                                     null,
                                                     details))
                {
                    return;
                }

                // Stops when the details list no granted security permission at all, even if the
                // call itself returned true.
                if (details.allowed.Count < 1)
                {
                    return;
                }

                // All or nothing: if any one item was granted less than Delete, none of the items
                // is deleted.
                if (!fileToChekAccessRights.All (i => i.allowed == i.requested))
                {
                    // requested doesn't match. Don't delete
                    return;
                }

                confirmFolderDelete = Tuple.Create(Resources.confirmDeleteItemsPrompt, Resources.confirmDeleteItemsTitle);
            }

            // Only a Yes answer goes on to DeleteVaultItems. No, or closing the dialog, changes
            // nothing.
            if (confirmFolderDelete != null)
            {
                var result = MessageBox.Show(this, confirmFolderDelete.Item1, confirmFolderDelete.Item2, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                    DeleteVaultItems();
            }
        }

        /// <summary>
        /// Deletes each selected item in the vault with a formatted default comment, and removes
        /// its row only when Vault.Delete returns true, so rows that failed stay visible. A deleted
        /// folder is also removed from the shortcut folder tree. The first exception ends the loop
        /// and goes to Support.HandleException, leaving later items untouched.
        /// </summary>
        private void DeleteVaultItems()
        {
            try
            {
                foreach(ListViewItem item in vaultListView.SelectedItems)
                {
                    var vaultItem = item.Tag as VaultItem;

                    if (vaultItem != null)
                    {
                        if(vaultItem.IsDirectory)
                        {
                            if (!Vault.Delete(vaultItem.Path, String.Format(Resources.defaultCommentDeleteFolder, vaultItem.Path)))
                                continue;
                            FileDialogForm.Instance.ShortCutFolderView.RemoveNodeByPath(vaultItem.Path);
                        }
                        else
                        {
                            if (!Vault.Delete(vaultItem.Path, String.Format(Resources.defaultCommentDeleteFile, vaultItem.Path)))
                                continue;
                        }
                        item.Remove();
                    }
                }
            }
            catch (Exception e)
            {
                Support.HandleException(e);
            }
        }

        /// <summary>
        /// Runs only for exactly one selected item. It checks the same rights as a delete, then
        /// marks the check as done on the vault view before starting the in-place edit.
        /// vaultListView_AfterLabelEdit handles the result.
        /// </summary>
        private void RenameVaultItem()
        {
            if (vaultListView.SelectedItems.Count == 1)
            {

                SecurityContext securityContext = SecurityContext.Instance;
                string path = (vaultListView.SelectedItems[0].Tag as VaultItem).Path;
                FileSystemPermission filePermissons = FileSystemPermission.Delete;
                SecurityPermission securityPermissions = SecurityPermission.FileManageSecurity;

                if (!securityContext.HasPermissions(path, filePermissons, securityPermissions))
                {
                    return;
                }
            }
            else
            {
                return;
            }

            vaultListView.RenamePermissionChecked = true;
            vaultListView.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Does nothing unless exactly one VaultViewItem is selected. A folder opens the property
        /// form from its path, and a file opens it from the VaultItem itself. The form is modal and
        /// is disposed when it closes.
        /// </summary>
        void ShowPropertiesForItem()
        {
            if (vaultListView.SelectedCount == 1)
            {
                VaultViewItem item = vaultListView.SelectedItems[0] as VaultViewItem;
                if (item == null)
                    return;

                if (item.VaultItem.IsDirectory)
                {
                    using (var frm = new PropertyForm(item.VaultItem.Path))
                    {
                        frm.ShowDialog();
                    }
                }
                else
                {
                    using (var frm = new PropertyForm(item.VaultItem))
                    {
                        frm.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the vault list from the node selected in the shortcut tree. It then stamps
        /// _lastSelected so the timer refreshes the preview once things are quiet.
        /// </summary>
        private void UpdateView()
        {
            vaultListView.AddVaultItemsForPath((FileDialogForm.Instance.ShortCutFolderView.VaultTree.SelectedNode.UserData as VaultItem).Path);
            lock (_previewLock)
            {
                _lastSelected = DateTime.Now;
            }
        }

        /// <summary>
        /// Ends the transaction begun in the constructor. The flag is cleared before
        /// EndTransaction, so a second call does nothing.
        /// </summary>
        private void            Cleanup()
        {
            if (this.needToEndTransaction == true)
            {
                this.needToEndTransaction = false;
                SecurityContext.Instance.EndTransaction();
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Each file view selection change refreshes the dialog's file name text and restarts the
        /// preview delay.
        /// </summary>
        private void fileView_AfterSelectionChange(object sender, FileViewEventArgs e)
        {
            SelectedItemChange();
            _fileViewLastSelected = e.Item;
        }

        /// <summary>
        /// While a label is being edited, the Open button is not the focus target and _editLabel
        /// lets Return reach the editor.
        /// </summary>
        private void fileView_BeforeLabelEdit(object sender, ItemLabelEditEventArgs e)
        {
            FileDialogForm.Instance.SetFocusOnOpenButton(false);
            _editLabel = true;
        }

        /// <summary>
        /// The edited text becomes the dialog's file name. Focus goes back to the Open button only
        /// when the edited item is a file, not a folder.
        /// </summary>
        private void fileView_AfterLabelEdit(object sender, ItemLabelEditEventArgs e)
        {
            _editLabel = false;
            _fileViewLastSelected = e.Item;
            FileDialogForm.Instance.SetFileNameText(e.Label, false);
            if (e.Item.IsFolder())
                FileDialogForm.Instance.SetFocusOnOpenButton(false);
            else
                FileDialogForm.Instance.SetFocusOnOpenButton(true);
        }

        private void vaultListView_ItemSelectionChanged
        (
            object                     sender,
            ListViewItemSelectionChangedEventArgs e
        )
        {
            SelectedItemChange();
            _vaultViewLastSelected = e.Item;
        }

        /// <summary>
        /// Shared by both views. It updates the file name box and stamps the time the timer
        /// debounces on.
        /// </summary>
        private void SelectedItemChange()
        {
            FileDialogForm.Instance.UpdateFileNameText();
            lock (_previewLock)
            {
                _lastSelected = DateTime.Now;
            }
        }

        /// <summary>
        /// Works through all selected items in order. A folder moves the folder view to the child
        /// of that name, which changes the current node for any later folder in the loop. A file is
        /// passed to GetFileName. Explore and Return reuse this handler.
        /// </summary>
        private void vaultListView_DoubleClick(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            VaultItem item;
            foreach (ListViewItem i in vaultListView.SelectedItems)
            {
                item = i.Tag as VaultItem;
                
                if (item != null)
                {
                    if (item.IsDirectory)
                    {
                        _folderView.SelectedNode = _folderView.SelectedNode.FindChild(item.Name);
                    }
                    else
                    {
                        FileDialogForm.Instance.GetFileName(item.Path);
                    }
                }
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Rebuilds the menu each time it opens. In Detail view, a right-click on the header shows
        /// only the column toggles. Anywhere else the column items are hidden, and the actions
        /// depend on what is under the mouse: an item gets a permission check, while empty space
        /// uses the current selection.
        /// </summary>
        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (_viewType == FileDialog.ViewType.Detail && vaultListView.HeaderClicked())
            {
                vaultMenu_HeaderSeparator.Available = false;
                vaultMenu_Name.Available = true;
                vaultMenu_Revision.Available = true;
                vaultMenu_Size.Available = true;
                vaultMenu_Modified.Available = true;
                vaultMenu_ModifiedBy.Available = true;
                vaultMenu_Computer.Available = true;
                vaultMenu_Comment.Available = true;

                VaultMenu_GetRevision.Available = false;
                VaultMenu_Explore.Available = false;
                VaultMenu_ExploreGetRevision_Seperator.Available = false;
                VaultMenu_Delete.Available = false;
                VaultMenu_Rename.Available = false;
                VaultMenu_DeleteRename_Seperator.Available = false;
                VaultMenu_Properties.Available = false;
            }
            else
            {
                vaultMenu_Name.Available = false;
                vaultMenu_Revision.Available = false;
                vaultMenu_Size.Available = false;
                vaultMenu_Modified.Available = false;
                vaultMenu_ModifiedBy.Available = false;
                vaultMenu_Computer.Available = false;
                vaultMenu_Comment.Available = false;
                vaultMenu_HeaderSeparator.Visible = false;

                Point loc = vaultListView.PointToClient(MousePosition);

                var hittest = vaultListView.HitTest(loc);

                if (hittest.Item != null)
                {
                    VaultItem item = hittest.Item.Tag as VaultItem;

                    // Confirmation prompts are suppressed while these checks run, and the scope is
                    // disposed in finally even if a check throws.
                    ScopedSecurityContext securityContext = new ScopedSecurityContext (ScopedSecurityContext.UISuppression.Confirmation);

                    try
                    {
                        // Index 0 asks for Delete and Search on the parent folder. Index 1 asks
                        // for Delete, ReadAttributes and Search on the item itself, and the menu
                        // decisions below read its granted bits.
                        var fileToCheck = new List <FileSecurityQuery> ()
                        {
                            new FileSecurityQuery () { path = Vault.GetParentPath(item.Path), requested = (uint)(FileSystemPermission.Delete | FileSystemPermission.Search) },
                            new FileSecurityQuery () { path = item.Path, requested = (uint)(FileSystemPermission.Delete | FileSystemPermission.ReadAttributes | FileSystemPermission.Search) }
                        };

                        var potentialp = new List<SecurityPermission> ()
                        {
                            SecurityPermission.FileSkipCheckIfFileExists, SecurityPermission.FileManageSecurity, SecurityPermission.FileAccess
                        };

                        SecurityContextExtraDetails extraDetails = new SecurityContextExtraDetails ();
                        
                        SecurityContext.Instance.HasPermissions(null, FileSystemPermission.None, SecurityPermission.None, fileToCheck, potentialp, extraDetails);
                        
                        // Granted permissions are merged into the potential list, so a right held
                        // either way counts in the checks below.
                        extraDetails.potential.AddRange (extraDetails.allowed);

                        var itemRecord = fileToCheck[1];

                        // Example: if FileSkipCheckIfFileExists is in the merged list and the
                        // item's allowed value includes the ReadAttributes bit, Get Revision is
                        // offered. Without ReadAttributes it is hidden.
                        bool canSkipCheckIfFileExists = extraDetails.potential.Contains (SecurityPermission.FileSkipCheckIfFileExists)
                                                            &&    ((itemRecord.allowed & (uint)FileSystemPermission.ReadAttributes) != 0);

                        // Delete and Rename share this flag. It needs FileManageSecurity plus the
                        // Delete bit on the item.
                        bool canRename = extraDetails.potential.Contains(SecurityPermission.FileManageSecurity)
                                            && ((itemRecord.allowed & (uint)FileSystemPermission.Delete) != 0);

                        if (item.IsDirectory)
                        {
                            VaultMenu_GetRevision.Available = false;
                            // Explore appears for a folder only when Search was granted on it, and
                            // its separator follows it.
                            VaultMenu_Explore.Available = (itemRecord.allowed & (uint)FileSystemPermission.Search) !=0;
                            VaultMenu_ExploreGetRevision_Seperator.Available = VaultMenu_Explore.Available;
                            VaultMenu_Delete.Available = canRename;
                            VaultMenu_Rename.Available = canRename;
                            VaultMenu_DeleteRename_Seperator.Available = canRename;
                            VaultMenu_Properties.Available = true;
                        }
                        else
                        {
                            VaultMenu_GetRevision.Available = canSkipCheckIfFileExists;
                            VaultMenu_Explore.Available = false;
                            VaultMenu_ExploreGetRevision_Seperator.Available = canSkipCheckIfFileExists;
                            VaultMenu_Delete.Available = canRename;
                            VaultMenu_Rename.Available = canRename;
                            VaultMenu_DeleteRename_Seperator.Available = canRename;
                            VaultMenu_Properties.Available = true;
                        }
                    }
                    finally
                    {
                        if (securityContext != null)
                            securityContext.Dispose ();
                    }

                    // The menu is shown at the mouse position after its items have been set.
                    VaultContextMenu.Show(MousePosition);
                }
                else
                {
                    // Right-clicking empty space with nothing selected cancels the menu.
                    if (vaultListView.SelectedItems.Count == 0)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // A selection that includes any folder also cancels the menu. A files-only
                    // selection gets just Delete and Properties, without a permission check here.
                    bool hasFolder = false;
                    foreach (ListViewItem i in vaultListView.SelectedItems)
                    {
                        VaultItem item = i.Tag as VaultItem;
                        if (item.IsDirectory == true)
                        {
                            hasFolder = true;
                            break;
                        }
                    }

                    if (hasFolder == true)
                    {
                        e.Cancel = true;
                        return;
                    }
                        
                    

                    VaultMenu_GetRevision.Available = false;
                    VaultMenu_Explore.Available = false;
                    VaultMenu_ExploreGetRevision_Seperator.Available = false;
                    VaultMenu_Delete.Available = true;
                    VaultMenu_Rename.Available = false;
                    VaultMenu_DeleteRename_Seperator.Available = true;
                    VaultMenu_Properties.Available = true;
                }
            }
        }


        private void VaultMenu_Explore_Click(object sender, EventArgs e)
        {
            vaultListView_DoubleClick(sender, e);
        }

        /// <summary>
        /// The delete runs inside a ScopedSecurityContext that is disposed when it finishes, on
        /// success or on exception.
        /// </summary>
        private void VaultMenu_Delete_Click(object sender, EventArgs e)
        {
            using (new ScopedSecurityContext ())
            {
                DeleteSelectedItems();
            }
        }

        private void VaultMenu_Rename_Click(object sender, EventArgs e)
        {
            using(new ScopedSecurityContext ())
            {
                RenameVaultItem();
            }
        }

        /// <summary>
        /// Keyboard shortcuts for the vault view: Delete, F2 for rename, Return for explore, and
        /// Ctrl+A for select all, but only when multi-select is on. The menu handlers are called
        /// with null arguments, and none of them reads those arguments.
        /// </summary>
        private void vaultListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                VaultMenu_Delete_Click(null, null);
            }
            else if (e.KeyCode == Keys.F2)
            {
                VaultMenu_Rename_Click(null, null);
            }
            else if (e.KeyCode == Keys.Return)
            {
                VaultMenu_Explore_Click(null, null);
            }
            else if (e.Control && e.KeyCode == Keys.A && vaultListView.MultiSelect)
            {
                SelectAll();
            }
        }

        /// <summary>
        /// A cancelled edit changes nothing. An empty label on a folder adds a tree node under the
        /// current folder, using the item's text. A label that differs from the current text under
        /// a culture-aware comparison renames the tree node from the old text to the new one. In
        /// every case that isn't cancelled, the selection-change path and the preview timestamp are
        /// refreshed.
        /// </summary>
        private void vaultListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e.CancelEdit)
                return;

            VaultViewItem item = vaultListView.Items[e.Item] as VaultViewItem;

            if (string.IsNullOrEmpty(e.Label))
            {
                if(item.IsFolder() == true)
                    FileDialogForm.Instance.ShortCutFolderView.AddNewVaultTreeNode(_folderView.SelectedNode, item.Text);
            }
            else if(!string.Equals(item.Text, e.Label, StringComparison.CurrentCulture))
            {
                FileDialogForm.Instance.ShortCutFolderView.RenameVaultNode(_folderView.SelectedNode, item.Text, e.Label);
            }

            SelectedItemChange();
            FileDialogForm.Instance.SetFocusOnOpenButton(false);
            lock (_previewLock)
            {
                _lastSelected = DateTime.Now;
            }
        }

        /// <summary>
        /// Uses only the first selected item. OK in the revision form opens the chosen revision
        /// file through the dialog, which then closes. Cancel changes nothing.
        /// </summary>
        private void VaultMenu_GetRevision_Click(object sender, EventArgs e)
        {
            if (vaultListView.SelectedItems.Count > 0 && vaultListView.SelectedItems[0].Tag != null)
            {
                using (GetRevisionForm frm = new GetRevisionForm(vaultListView.SelectedItems[0].Tag as VaultItem))
                {
                    if( frm.ShowDialog(this) == DialogResult.OK)
                    {
                        FileDialogForm.Instance.OpenFileAndClose(frm.RevisionFileName);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Each column toggle flips its menu check and shows or hides the column at a fixed index:
        /// Revision 1, Size 2, Modified 3, Modified By 4, Computer 5, Comment 6. Name has no
        /// handler, so column 0 always stays.
        /// </summary>
        private void vaultMenu_Revision_Click(object sender, EventArgs e)
        {
            vaultMenu_Revision.Checked = !vaultMenu_Revision.Checked;
            vaultListView.ShowColumn(1, vaultMenu_Revision.Checked);
        }

        private void vaultMenu_Size_Click(object sender, EventArgs e)
        {
            vaultMenu_Size.Checked = !vaultMenu_Size.Checked;
            vaultListView.ShowColumn(2, vaultMenu_Size.Checked);
        }

        private void vaultMenu_Modified_Click(object sender, EventArgs e)
        {
            vaultMenu_Modified.Checked = !vaultMenu_Modified.Checked;
            vaultListView.ShowColumn(3, vaultMenu_Modified.Checked);
        }

        private void vaultMenu_ModifiedBy_Click(object sender, EventArgs e)
        {
            vaultMenu_ModifiedBy.Checked = !vaultMenu_ModifiedBy.Checked;
            vaultListView.ShowColumn(4, vaultMenu_ModifiedBy.Checked);
        }

        private void vaultMenu_Computer_Click(object sender, EventArgs e)
        {
            vaultMenu_Computer.Checked = !vaultMenu_Computer.Checked;
            vaultListView.ShowColumn(5, vaultMenu_Computer.Checked);
        }

        private void vaultMenu_Comment_Click(object sender, EventArgs e)
        {
            vaultMenu_Comment.Checked = !vaultMenu_Comment.Checked;
            vaultListView.ShowColumn(6, vaultMenu_Comment.Checked);
        }

		#region fileView Event Handlers

		/// <summary>
		/// The wait cursor set here is reset in fileView_AfterFill.
		/// </summary>
		private void fileView_BeforeFill(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Same flow as the vault double-click: a folder navigates the folder view by its display
        /// name, and a file goes to GetFileName.
        /// </summary>
        private void fileView_DoubleClick(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            foreach (ListItem i in fileView.SelectedItems)
            {
                if (i.IsFolder())
                    _folderView.SelectedNode = _folderView.SelectedNode.FindChild(i.DisplayName);
                else
                    FileDialogForm.Instance.GetFileName(i.Path);
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Before a single, ordinary folder is deleted from the file view, its path is removed from
        /// the dialog's history and the history list is redrawn. Desktop, My Computer, My
        /// Documents, My Music, My Pictures, My Video and Network are left in the history. A
        /// multiple selection leaves the history unchanged.
        /// </summary>
        private void fileView_BeforeShellCommandExecute(object sender, BeforeShellCommandExecuteEventArgs e)
        {
            if (e.Command == ShellCommands.Delete)
            {
                FileView list = sender as FileView;
                if (list.SelectedCount == 1)
                {
                    foreach (ListItem item in list.SelectedItems)
                    {
                        if (item.IsFolder() == true && false == item.IsSpecialFolder(SpecialFolders.Desktop) && false == item.IsSpecialFolder(SpecialFolders.MyComputer)
                                                              && false == item.IsSpecialFolder(SpecialFolders.MyDocuments) && false == item.IsSpecialFolder(SpecialFolders.MyMusic)
                                                              && false == item.IsSpecialFolder(SpecialFolders.MyPictures) && false == item.IsSpecialFolder(SpecialFolders.MyVideo)
                                                              && false == item.IsSpecialFolder(SpecialFolders.Network))
                        {
                            String path = item.Path;
                            FileDialogForm.Instance.History.Remove(path);
                            FileDialogForm.Instance.UpdateHistoryList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the list under a lock on the list, keeping only file names (the last path
        /// segment) of items that aren't folders. AfterFill is raised only after the lock is
        /// released.
        /// </summary>
        private void FillAutoCompleteFromFileView()
        {
            lock (_autoCompleteItemCollection)
            {
                _autoCompleteItemCollection.Clear();
                // populate AutoCompleteCollection First
                foreach (ListItem item in fileView.Items)
                {
                    if (!item.IsFolder())
                    {
                        _autoCompleteItemCollection.Add(Path.GetFileName(item.Path));
                    }
                }
            }

            if (_afterFill != null)
            {
                _afterFill(this, new EventArgs());
            }
        }

        /// <summary>
        /// Runs after each file view fill. It restores the cursor set in BeforeFill and drops the
        /// stale last-selected item.
        /// </summary>
        private void fileView_AfterFill(object sender, EventArgs e)
        {
            FillAutoCompleteFromFileView();
            this.Cursor = Cursors.Default;
            _fileViewLastSelected = null;
        }

        /// <summary>
        /// Checks each added .lnk file when a filter pattern is set. Example: the pattern
        /// "*.txt;*.doc" becomes ["txt", "doc"], and the shortcut is removed from the view when
        /// SystemShortCut.Parse returns null or empty for that path and list. Other files, folders
        /// and shortcuts added while no pattern is set are left alone.
        /// </summary>
        private void fileView_AfterItemAdd(object sender, FileViewEventArgs e)
        {
            if (e.Item != null && !e.Item.IsFolder() && !String.IsNullOrEmpty(e.Item.Path) &&
                e.Item.Path.ToLower().EndsWith(".lnk")
                 && _filter != null && !String.IsNullOrEmpty(_filter.FilterPattern))
            {
                // filter pattern can be a semicolon delimeted list of extensions
                String[] extensions = _filter.FilterPattern.Split(new[] { ';' });
                if (extensions != null && extensions.Length > 0)
                {
                    IList<String> list = new List<String>();
                    foreach (String extension in extensions)
                    {
                        list.Add(extension.Replace("*.", String.Empty));
                    }

                    String shortCutTarget = SystemShortCut.Parse(e.Item.Path, list);
                    if (String.IsNullOrEmpty(shortCutTarget) == true)
                    {
                        e.Item.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Debounces preview updates. The timer ticks every 250 ms, and the preview refreshes only
        /// once more than 500 ms have passed since the last stamp. Example: a selection at t=0 is
        /// skipped at 250 and at 500, because the gap is not over 500, and refreshed at 750.
        /// Copying the stamp into _lastUpdated stops it from refreshing again.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (_lastSelected == _lastUpdated)
                return;

            if ((DateTime.Now - _lastSelected) > TimeSpan.FromMilliseconds(500))
            {
                _lastUpdated = _lastSelected;
                FileDialogForm.Instance.UpdatePreviewWindow();
            }
        }
        
        public void StartTimer()
        {
            timer1.Start();
        }

        public void StopTimer()
        {
            timer1.Stop();
        }

        #endregion

        #region vaultListView Handlers

        /// <summary>
        /// Passed straight to the vault view so its background loading can be stopped.
        /// </summary>
        public void StopBackgroundWorkers()
        {
            vaultListView.StopBackgroundWorkers();
        }

        /// <summary>
        /// Does the same job as FillAutoCompleteFromFileView for the vault view, but takes names
        /// from each item's Text. It also resets the last-selected vault item before raising
        /// AfterFill.
        /// </summary>
        private void vaultListView_AfterFill(object sender, EventArgs e)
        {
            lock (_autoCompleteItemCollection)
            {
                _autoCompleteItemCollection.Clear();
                // populate AutoCompleteCollection First
                foreach (VaultViewItem item in vaultListView.Items)
                {
                    if (!item.IsFolder())
                    {
                        _autoCompleteItemCollection.Add(Path.GetFileName(item.Text));
                    }
                }
            }

            _vaultViewLastSelected = null;
            if (_afterFill != null)
            {
                _afterFill(this, new EventArgs());
            }
        }
		
        #endregion

		#endregion

        /// <summary>
        /// Goes through ExecuteFileShellCommand, so when the file view has focus the command is run
        /// by the file view instead of opening the vault property form.
        /// </summary>
        private void VaultMenu_Properties_Click(object sender, EventArgs e)
        {
            ExecuteFileShellCommand(ShellCommands.Properties);
        }

        /// <summary>
        /// While a file view label is being edited, Return is marked as an input key so the editor
        /// receives it and it is not handled as a dialog key.
        /// </summary>
        private void FileView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return && _editLabel)
                e.IsInputKey = true;
        }

        #region Designer Generated Code

        /// <summary>
        /// Child components are disposed first. Cleanup then ends the security transaction, and
        /// this happens whether disposing is true or false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            Cleanup();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds both views, the context menu and the timer, and wires their events. Every column
        /// toggle starts checked, matching columns that start visible. The timer is created
        /// stopped.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VaultListControl));
            this.vaultListView = new VaultView();
            this.VaultContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.VaultMenu_Explore = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_GetRevision = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_ExploreGetRevision_Seperator = new System.Windows.Forms.ToolStripSeparator();
            this.VaultMenu_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_Rename = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_DeleteRename_Seperator = new System.Windows.Forms.ToolStripSeparator();
            this.VaultMenu_Properties = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_HeaderSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.vaultMenu_Name = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Revision = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Size = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Modified = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_ModifiedBy = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Computer = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Comment = new System.Windows.Forms.ToolStripMenuItem();
            this.fileView = new LogicNP.FileViewControl.FileView(components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.VaultContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // vaultListView
            // 
            this.vaultListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.vaultListView.ContextMenuStrip = this.VaultContextMenu;
            resources.ApplyResources(this.vaultListView, "vaultListView");
            this.vaultListView.FilePattern = "";
            this.vaultListView.FullRowSelect = true;
            this.vaultListView.LabelEdit = true;
            this.vaultListView.Name = "vaultListView";
            this.vaultListView.UseCompatibleStateImageBehavior = false;
            this.vaultListView.ViewStyle = Seagull.Librarian.VaultView.VaultViewStyle.Thumbnail;
            this.vaultListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.vaultListView_AfterLabelEdit);
            this.vaultListView.AfterFill += new System.EventHandler(this.vaultListView_AfterFill);
            this.vaultListView.DoubleClick += new System.EventHandler(this.vaultListView_DoubleClick);
            this.vaultListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.vaultListView_ItemSelectionChanged);
            this.vaultListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.vaultListView_KeyDown);
            // 
            // VaultContextMenu
            // 
            this.VaultContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.VaultMenu_Explore,
            this.VaultMenu_GetRevision,
            this.VaultMenu_ExploreGetRevision_Seperator,
            this.VaultMenu_Delete,
            this.VaultMenu_Rename,
            this.VaultMenu_DeleteRename_Seperator,
            this.VaultMenu_Properties,
            this.vaultMenu_HeaderSeparator,
            this.vaultMenu_Name,
            this.vaultMenu_Revision,
            this.vaultMenu_Size,
            this.vaultMenu_Modified,
            this.vaultMenu_ModifiedBy,
            this.vaultMenu_Computer,
            this.vaultMenu_Comment});
            this.VaultContextMenu.Name = "VaultContextMenu";
            resources.ApplyResources(this.VaultContextMenu, "VaultContextMenu");
            this.VaultContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // VaultMenu_Explore
            // 
            this.VaultMenu_Explore.Name = "VaultMenu_Explore";
            resources.ApplyResources(this.VaultMenu_Explore, "VaultMenu_Explore");
            this.VaultMenu_Explore.Click += new System.EventHandler(this.VaultMenu_Explore_Click);
            // 
            // VaultMenu_GetRevision
            // 
            this.VaultMenu_GetRevision.Name = "VaultMenu_GetRevision";
            resources.ApplyResources(this.VaultMenu_GetRevision, "VaultMenu_GetRevision");
            this.VaultMenu_GetRevision.Click += new System.EventHandler(this.VaultMenu_GetRevision_Click);
            // 
            // VaultMenu_ExploreGetRevision_Seperator
            // 
            this.VaultMenu_ExploreGetRevision_Seperator.Name = "VaultMenu_ExploreGetRevision_Seperator";
            resources.ApplyResources(this.VaultMenu_ExploreGetRevision_Seperator, "VaultMenu_ExploreGetRevision_Seperator");
            // 
            // VaultMenu_Delete
            // 
            this.VaultMenu_Delete.Name = "VaultMenu_Delete";
            resources.ApplyResources(this.VaultMenu_Delete, "VaultMenu_Delete");
            this.VaultMenu_Delete.Click += new System.EventHandler(this.VaultMenu_Delete_Click);
            // 
            // VaultMenu_Rename
            // 
            this.VaultMenu_Rename.Name = "VaultMenu_Rename";
            resources.ApplyResources(this.VaultMenu_Rename, "VaultMenu_Rename");
            this.VaultMenu_Rename.Click += new System.EventHandler(this.VaultMenu_Rename_Click);
            // 
            // VaultMenu_DeleteRename_Seperator
            // 
            this.VaultMenu_DeleteRename_Seperator.Name = "VaultMenu_DeleteRename_Seperator";
            resources.ApplyResources(this.VaultMenu_DeleteRename_Seperator, "VaultMenu_DeleteRename_Seperator");
            // 
            // VaultMenu_Properties
            // 
            this.VaultMenu_Properties.Name = "VaultMenu_Properties";
            resources.ApplyResources(this.VaultMenu_Properties, "VaultMenu_Properties");
            this.VaultMenu_Properties.Click += new System.EventHandler(this.VaultMenu_Properties_Click);
            // 
            // vaultMenu_HeaderSeparator
            // 
            this.vaultMenu_HeaderSeparator.Name = "vaultMenu_HeaderSeparator";
            resources.ApplyResources(this.vaultMenu_HeaderSeparator, "vaultMenu_HeaderSeparator");
            // 
            // vaultMenu_Name
            // 
            this.vaultMenu_Name.Checked = true;
            this.vaultMenu_Name.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.vaultMenu_Name, "vaultMenu_Name");
            this.vaultMenu_Name.Name = "vaultMenu_Name";
            // 
            // vaultMenu_Revision
            // 
            this.vaultMenu_Revision.Checked = true;
            this.vaultMenu_Revision.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Revision.Name = "vaultMenu_Revision";
            resources.ApplyResources(this.vaultMenu_Revision, "vaultMenu_Revision");
            this.vaultMenu_Revision.Click += new System.EventHandler(this.vaultMenu_Revision_Click);
            // 
            // vaultMenu_Size
            // 
            this.vaultMenu_Size.Checked = true;
            this.vaultMenu_Size.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Size.Name = "vaultMenu_Size";
            resources.ApplyResources(this.vaultMenu_Size, "vaultMenu_Size");
            this.vaultMenu_Size.Click += new System.EventHandler(this.vaultMenu_Size_Click);
            // 
            // vaultMenu_Modified
            // 
            this.vaultMenu_Modified.Checked = true;
            this.vaultMenu_Modified.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Modified.Name = "vaultMenu_Modified";
            resources.ApplyResources(this.vaultMenu_Modified, "vaultMenu_Modified");
            this.vaultMenu_Modified.Click += new System.EventHandler(this.vaultMenu_Modified_Click);
            // 
            // vaultMenu_ModifiedBy
            // 
            this.vaultMenu_ModifiedBy.Checked = true;
            this.vaultMenu_ModifiedBy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_ModifiedBy.Name = "vaultMenu_ModifiedBy";
            resources.ApplyResources(this.vaultMenu_ModifiedBy, "vaultMenu_ModifiedBy");
            this.vaultMenu_ModifiedBy.Click += new System.EventHandler(this.vaultMenu_ModifiedBy_Click);
            // 
            // vaultMenu_Computer
            // 
            this.vaultMenu_Computer.Checked = true;
            this.vaultMenu_Computer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Computer.Name = "vaultMenu_Computer";
            resources.ApplyResources(this.vaultMenu_Computer, "vaultMenu_Computer");
            this.vaultMenu_Computer.Click += new System.EventHandler(this.vaultMenu_Computer_Click);
            // 
            // vaultMenu_Comment
            // 
            this.vaultMenu_Comment.Checked = true;
            this.vaultMenu_Comment.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Comment.Name = "vaultMenu_Comment";
            resources.ApplyResources(this.vaultMenu_Comment, "vaultMenu_Comment");
            this.vaultMenu_Comment.Click += new System.EventHandler(this.vaultMenu_Comment_Click);
            // 
            // fileView
            // 
            this.fileView.AllowFileExecution = false;
            this.fileView.BorderStyle = LogicNP.FileViewControl.BorderStyles.None;
            resources.ApplyResources(this.fileView, "fileView");
            this.fileView.Name = "fileView";
            this.fileView.ShowSpecialFolders = false;
            this.fileView.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FileView_PreviewKeyDown);
            this.fileView.AfterLabelEdit += new LogicNP.FileViewControl.AfterLabelEditEventHandler(this.fileView_AfterLabelEdit);
            this.fileView.AfterSelectionChange += new LogicNP.FileViewControl.AfterSelectionChangeEventHandler(this.fileView_AfterSelectionChange);
            this.fileView.DoubleClick += new System.EventHandler(this.fileView_DoubleClick);
            this.fileView.AfterItemAdd += new LogicNP.FileViewControl.AfterItemAddEventHandler(this.fileView_AfterItemAdd);
            this.fileView.BeforeShellCommandExecute += new LogicNP.FileViewControl.BeforeShellCommandExecuteHandler(this.fileView_BeforeShellCommandExecute);
            this.fileView.BeforeLabelEdit += new LogicNP.FileViewControl.BeforeLabelEditEventHandler(this.fileView_BeforeLabelEdit);
            this.fileView.BeforeFill += new LogicNP.FileViewControl.BeforeFillEventHandler(this.fileView_BeforeFill);
            this.fileView.AfterFill += new LogicNP.FileViewControl.AfterFillEventHandler(this.fileView_AfterFill);
            // 
            // timer1
            // 
            this.timer1.Interval = 250;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // VaultListControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vaultListView);
            this.Controls.Add(this.fileView);
            this.Name = "VaultListControl";
            this.VaultContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#endregion
    }
}
