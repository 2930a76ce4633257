/*
 * User control that shows either a bar of shortcut buttons for shell folders or a vault tree,
 * switched by ShowBasicView. Most vault members forward straight to the tree. The others tie it to
 * the dialog singleton FileDialogForm.Instance for focus, the location box and permission checks.
 * SetupShortCutButtons reads the custom buttons and LibrarianButtonText once, so set those before
 * calling it. Renaming shares the _renamePermissionChecked flag between RenameVaultNode and the
 * BeforeLabelEdit handler, so one edit is checked only once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Framework.Utility;

namespace Seagull.Librarian {
  partial class ShortcutFolderViewControl : UserControl {
    /// <summary>
    /// Custom buttons keyed by kind; only the Docs entry is read. Add throws on a duplicate key, so
    /// each kind can be set only once.
    /// </summary>
    Dictionary<ShortcutButton, ShortcutFolderButton> _shortcutButtons =
      new Dictionary<ShortcutButton, ShortcutFolderButton>();

    public ShortcutFolderViewControl() {
      InitializeComponent();
      vaultTree.Culture = CultureSupport.CurrentCulture; 
      // Gives the bar a back reference to this control.
      shortcutBar1.FolderViewControl = this;
    }

    internal LogicNP.FolderViewControl.FOVTreeNode RootVaultNode {
      get { return vaultTree.RootVaultNode; }
      set {vaultTree.RootVaultNode = value;}
    }

    public VaultTree VaultTree {
      get { return vaultTree; }
    }

    internal bool ShowVault {
      get { return vaultTree.ShowVault; }
      // Keeps the bar's vault button in step with the tree: it is added on true and removed on
      // false.
      set {
        vaultTree.ShowVault = value;
        if (value)
          shortcutBar1.AddButton(_vaultButton);
        else
          shortcutBar1.RemoveButton(_vaultButton);
      }
    }

    /// <summary>
    /// Created by SetupShortCutButtons and null before that runs.
    /// </summary>
    private ShortcutButtonItem _vaultButton;
    private string _librarianButtonText = string.Empty;
    public string LibrarianButtonText {
      set { _librarianButtonText = value; }
    }
    
    /// <summary>
    /// Becomes true on the first AddVaultTreeNodes call and is never reset.
    /// </summary>
    bool _isVaultTreeInitialized = false;
    internal bool IsVaultTreeInitialized {
      get { return _isVaultTreeInitialized; }
    }

    public bool ShowBasicView {
      get { return shortcutBar1.Visible; }
      // Bar and tree are mutually exclusive: true shows the bar and hides the tree, and false does
      // the reverse and clears the bar's selection. The getter reads the bar's Visible, which is
      // also false while this control itself is hidden.
      set {
        shortcutBar1.Visible = value;
        vaultTree.Visible = !value;
        if (!value) 
          shortcutBar1.ClearSelected();
      }
    }

    /// <summary>
    /// Adds buttons in a fixed order: Documents, Desktop, Computer, Network, then Recent for the
    /// OpenComposition dialog only, then the vault button if ShowVault is already true. Each shell
    /// icon comes from the tree's shell utilities and is turned into an Image by the dialog's
    /// IconConverter.
    /// </summary>
    internal void SetupShortCutButtons() {
      Image convertImage;
      IconConverter converter = FileDialogForm.Instance.ImageConverter;

      ShortcutButtonItem docButton = new ShortcutButtonItem();

      // A custom Docs entry supplies the text and a Path instead of a PIDL; its own icon is used
      // if set, otherwise the shell Documents icon.
      if (_shortcutButtons.ContainsKey(ShortcutButton.Docs)) {
        if (_shortcutButtons[ShortcutButton.Docs].Icon != null)
          docButton.Icon = _shortcutButtons[ShortcutButton.Docs].Icon;
        else {
          convertImage = (Image) converter.ConvertTo(vaultTree.Utilities.GetShellIconFromPIDL(vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Documents), LogicNP.FolderViewControl.ShellIconTypes.ICON_SMALL),typeof(Image));
          docButton.Icon = convertImage;
        }
        docButton.Text = _shortcutButtons[ShortcutButton.Docs].Text;
        docButton.Path = _shortcutButtons[ShortcutButton.Docs].Path;

      } else {
        convertImage = (Image)converter.ConvertTo(vaultTree.Utilities.GetShellIconFromPIDL(vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Documents), LogicNP.FolderViewControl.ShellIconTypes.ICON_SMALL), typeof(Image));
        docButton.Icon = convertImage;
        // Without a custom entry, the button targets the Documents special folder by PIDL and is
        // labelled with its shell display name.
        docButton.Text = GetSpecialFolderDisplayName(LogicNP.FolderViewControl.SpecialFolders.Documents);
        docButton.PIDL = vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Documents);
      }

      shortcutBar1.AddButton(docButton);

      ShortcutButtonItem desktopButton = new ShortcutButtonItem();
      convertImage = (Image)converter.ConvertTo(vaultTree.Utilities.GetShellIconFromPIDL(vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Desktop), LogicNP.FolderViewControl.ShellIconTypes.ICON_SMALL), typeof(Image));
      desktopButton.Icon = convertImage;
      desktopButton.Text = GetSpecialFolderDisplayName(LogicNP.FolderViewControl.SpecialFolders.Desktop);
      desktopButton.PIDL = vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Desktop);
      shortcutBar1.AddButton(desktopButton);

      ShortcutButtonItem computerButton = new ShortcutButtonItem();
      convertImage = (Image)converter.ConvertTo(vaultTree.Utilities.GetShellIconFromPIDL(vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.MyComputer), LogicNP.FolderViewControl.ShellIconTypes.ICON_SMALL), typeof(Image));
      computerButton.Icon = convertImage;
      computerButton.Text = GetSpecialFolderDisplayName(LogicNP.FolderViewControl.SpecialFolders.MyComputer);
      computerButton.PIDL = vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.MyComputer);
      shortcutBar1.AddButton(computerButton);

      ShortcutButtonItem networkButton = new ShortcutButtonItem();
      convertImage = (Image)converter.ConvertTo(vaultTree.Utilities.GetShellIconFromPIDL(vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Network), LogicNP.FolderViewControl.ShellIconTypes.ICON_SMALL), typeof(Image));
      networkButton.Icon = convertImage;
      networkButton.Text = GetSpecialFolderDisplayName(LogicNP.FolderViewControl.SpecialFolders.Network);
      networkButton.PIDL = vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Network);
      shortcutBar1.AddButton(networkButton);

      if (FileDialogForm._dialogType == FileDialogForm.DialogType.OpenComposition) {     // only for the open dialog.
        ShortcutButtonItem recentButton = new ShortcutButtonItem();
        convertImage = (Image)converter.ConvertTo(vaultTree.Utilities.GetShellIconFromPIDL(vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Recent), LogicNP.FolderViewControl.ShellIconTypes.ICON_SMALL), typeof(Image));
        recentButton.Icon = convertImage;
        recentButton.Text = GetSpecialFolderDisplayName(LogicNP.FolderViewControl.SpecialFolders.Recent);
        recentButton.PIDL = vaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.Recent);
        shortcutBar1.AddButton(recentButton);
      }

      _vaultButton = new ShortcutButtonItem();
      // The embedded Librarian resource goes through the same converter as the shell icons.
      convertImage = (Image)converter.ConvertTo(Seagull.Librarian.Properties.Resources.Librarian, typeof(Image));
      _vaultButton.Icon = convertImage;

      // A null or empty text falls back to the product name.
      if (_librarianButtonText != null && _librarianButtonText != string.Empty) {
        _vaultButton.Text = _librarianButtonText;
      }
      else {
        _vaultButton.Text = Seagull.Librarian.Core.Identity.Product.Name;
      }

      // When ShowVault is false here, setting it to true later adds this same item.
      if (ShowVault)
        shortcutBar1.AddButton(_vaultButton);

    }

    public void SetCustomShortcutButton(ShortcutButton button_type, ShortcutFolderButton button) {
      _shortcutButtons.Add(button_type, button);
    }

    private string GetSpecialFolderDisplayName(LogicNP.FolderViewControl.SpecialFolders folder) {
      LogicNP.FolderViewControl.PIDL pidl = vaultTree.Utilities.GetSpecialFolderPIDL(folder);
      return vaultTree.Utilities.GetDisplayNameFromPIDL(pidl, LogicNP.FolderViewControl.DisplayNameFlags.SHGDN_NORMAL);
    }



    internal void AddNewVaultTreeNode(LogicNP.FolderViewControl.FOVTreeNode parent, string name) {
      vaultTree.AddNewVaultTreeNode(parent, name);
    }

    internal void AddRootVaultNode() {
      vaultTree.AddRootVaultNode();
    }

    internal void AddVaultTreeNodes(LogicNP.FolderViewControl.FOVTreeNode parent, string directory) {
      vaultTree.AddVaultTreeNodes(parent, directory);
      if (!_isVaultTreeInitialized)
        _isVaultTreeInitialized = true;
    }

    internal void SelectVaultNodeByPath(string path) {
      vaultTree.SelectVaultNodeByPath(path);
    }

    internal void SelectVaultNodeByPath(string path, bool processFolderSelect) {
      // The flag is set on the dialog before the selection, so it is in place when the tree
      // reacts.
      FileDialogForm.Instance.ProcessFolderChange = processFolderSelect;
      vaultTree.SelectVaultNodeByPath(path, processFolderSelect);
    }

    internal void SetSelectedNodeToVault() {
      vaultTree.SetSelectedNodeToVault();
    }

    public void RefreshVault() {
      vaultTree.RefreshVault();
    }

    public void RefreshVaultNode(LogicNP.FolderViewControl.FOVTreeNode node) {
      vaultTree.RefreshVaultNode(node);
    }

    internal void RemoveNodeByPath(string path) {
      vaultTree.RemoveNodeByPath(path);
    }

    public void ExecuteCommandonVault(LogicNP.FolderViewControl.ShellCommands command) {
      // Only delete and rename are handled; other commands do nothing.
      switch (command) {
        case LogicNP.FolderViewControl.ShellCommands.SHC_DELETE:
          DeleteSelectedNode();
          break;
        case LogicNP.FolderViewControl.ShellCommands.SHC_RENAME:
          RenameVaultNode();
          break;
      }
    }

    /// <summary>
    /// Returns without deleting if HasPermission denies File_Remove; otherwise only a Yes in the
    /// warning box deletes the selected node.
    /// </summary>
    void DeleteSelectedNode() {
      // check write permissions
      if (!FileDialogForm.HasPermission(Seagull.Services.SecuritySettings.Contracts.SecurityPermission.File_Remove, true))
        return;

      if (MessageBox.Show(this, Seagull.Librarian.Properties.Resources.confirmDeleteFolderPrompt,
          Seagull.Librarian.Properties.Resources.confirmDeleteFolderTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
          == DialogResult.Yes) { 

        vaultTree.DeleteSelectedNode();
      }
    }

    /// <summary>
    /// Set by RenameVaultNode after its own permission check and cleared by the next
    /// BeforeLabelEdit, so that edit is not checked twice.
    /// </summary>
    bool _renamePermissionChecked = false;
    /// <summary>
    /// Rename is gated by the same File_Remove permission as delete.
    /// </summary>
    void RenameVaultNode() {
      // check write permissions
      if (!FileDialogForm.HasPermission(Seagull.Services.SecuritySettings.Contracts.SecurityPermission.File_Remove, true))
        return;

     // Set before the tree starts the edit, because the BeforeLabelEdit handler reads it.
     _renamePermissionChecked = true;

      vaultTree.RenameVaultNode();
    }

    internal void RenameVaultNode(LogicNP.FolderViewControl.FOVTreeNode parent, string oldName, string newName) {
      vaultTree.RenameVaultNode(parent, oldName, newName);
    }

    private void vaultTree_AfterLabelEdit(object sender, LogicNP.FolderViewControl.FolderViewNodeLabelEditEventArgs e) {
      // Restores the Open and Cancel button focus setting that BeforeLabelEdit turned off.
      FileDialogForm.Instance.SetFocusOnOpenButton(true);
      FileDialogForm.Instance.SetFocusOnCancelButton(true);
    }

    private void vaultTree_BeforeLabelEdit(object sender, LogicNP.FolderViewControl.FolderViewNodeLabelEditEventArgs e) {
      // Only nodes whose IsCustom() is true are checked, and a denial cancels the edit. When the
      // flag is set it is consumed instead, so the following edit is checked again.
      if (!_renamePermissionChecked) {
        // check permissions if rename not called from ExecuteCommandOnVault
        if (e.Node.IsCustom() && !FileDialogForm.HasPermission(Seagull.Services.SecuritySettings.Contracts.SecurityPermission.File_Remove, true)) {
          e.CancelEdit = true;
          return;
        }
      } else {
        _renamePermissionChecked = false;
      }

      FileDialogForm.Instance.SetFocusOnOpenButton(false);
      FileDialogForm.Instance.SetFocusOnCancelButton(false);
    }

    private void vaultTree_AfterUpdate(object sender, EventArgs e) {
      // Copies the selected node's vault path into the dialog's location box; a node whose
      // UserData is not a VaultItem leaves the box unchanged.
      Seagull.Librarian.Core.VaultItem item = vaultTree.FolderView.SelectedNode.UserData as Seagull.Librarian.Core.VaultItem;
      if (item != null)
        FileDialogForm.Instance.SetLocationComboBoxPath(item.Path);
    }

  }
}
