namespace Seagull.Librarian {
  partial class ShortcutFolderViewControl {

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShortcutFolderViewControl));
      this.vaultTree = new Seagull.Librarian.VaultTree();
      this.shortcutBar1 = new Seagull.Librarian.ShortcutBar();
      this.SuspendLayout();
      // 
      // vaultTree
      // 
      resources.ApplyResources(this.vaultTree, "vaultTree");
      this.vaultTree.Name = "vaultTree";
      this.vaultTree.RootVaultNode = null;
      this.vaultTree.ShowVault = false;
      this.vaultTree.BeforeLabelEdit += new LogicNP.FolderViewControl.BeforeLabelEditHandler(this.vaultTree_BeforeLabelEdit);
      this.vaultTree.AfterUpdate += new System.EventHandler(this.vaultTree_AfterUpdate);
      this.vaultTree.AfterLabelEdit += new LogicNP.FolderViewControl.AfterLabelEditHandler(this.vaultTree_AfterLabelEdit);
      // 
      // shortcutBar1
      // 
      this.shortcutBar1.BackColor = System.Drawing.SystemColors.Control;
      this.shortcutBar1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      resources.ApplyResources(this.shortcutBar1, "shortcutBar1");
      this.shortcutBar1.Name = "shortcutBar1";
      // 
      // ShortcutFolderViewControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.shortcutBar1);
      this.Controls.Add(this.vaultTree);
      this.Name = "ShortcutFolderViewControl";
      this.ResumeLayout(false);

    }

    #endregion

    private VaultTree vaultTree;
    private ShortcutBar shortcutBar1;
  }
}
