/*
 * Shows the revision history of one vault file in a dialog and lets the user pick one revision to
 * open. The constructor stores the file's VaultItem, and the Load handler fills the list from
 * Vault.GetFileRevisionHistory with one row per revision. Selecting a row enables Open. Clicking
 * Open with a row selected sets RevisionFileName, which the caller reads once the dialog returns
 * OK.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Seagull.Framework.Controls;
using Seagull.Librarian.Core;



namespace Seagull.Librarian
{
    internal class GetRevisionForm : FrameworkForm
    {
        #region Form
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button buttonCancel;
        private Button buttonOpen;
        private ListView revisionListView;
        private ColumnHeader revisionColumn;
        private ColumnHeader modifiedColumn;
        private ColumnHeader modifiedByColumn;
        private ColumnHeader commentColumn;
        #endregion

        /// <summary>
        /// Implement the form-specific clean-up of Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region "Windows Form Designer generated code"

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( GetRevisionForm ) );
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOpen = new System.Windows.Forms.Button();
            this.revisionListView = new System.Windows.Forms.ListView();
            this.revisionColumn = new System.Windows.Forms.ColumnHeader();
            this.modifiedColumn = new System.Windows.Forms.ColumnHeader();
            this.modifiedByColumn = new System.Windows.Forms.ColumnHeader();
            this.commentColumn = new System.Windows.Forms.ColumnHeader();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources( this.tableLayoutPanel1, "tableLayoutPanel1" );
            this.tableLayoutPanel1.Controls.Add( this.flowLayoutPanel1, 0, 1 );
            this.tableLayoutPanel1.Controls.Add( this.revisionListView, 0, 0 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources( this.flowLayoutPanel1, "flowLayoutPanel1" );
            this.flowLayoutPanel1.Controls.Add( this.buttonCancel );
            this.flowLayoutPanel1.Controls.Add( this.buttonOpen );
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources( this.buttonCancel, "CancelButton" );
            this.buttonCancel.Name = "CancelButton";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOpen
            // 
            this.buttonOpen.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources( this.buttonOpen, "OpenButton" );
            this.buttonOpen.Name = "OpenButton";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.OpenButton_Click);
            // 
            // revisionListView
            // 
            this.revisionListView.AllowColumnReorder = true;
            this.revisionListView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.revisionColumn,
            this.modifiedColumn,
            this.modifiedByColumn,
            this.commentColumn} );
            resources.ApplyResources( this.revisionListView, "revisionListView" );
            this.revisionListView.FullRowSelect = true;
            this.revisionListView.MultiSelect = false;
            this.revisionListView.Name = "revisionListView";
            this.revisionListView.UseCompatibleStateImageBehavior = false;
            this.revisionListView.View = System.Windows.Forms.View.Details;
            this.revisionListView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler( this.revisionListView_ItemSelectionChanged);
            // 
            // revisionColumn
            // 
            resources.ApplyResources( this.revisionColumn, "revisionColumn" );
            // 
            // modifiedColumn
            // 
            resources.ApplyResources( this.modifiedColumn, "modifiedColumn" );
            // 
            // modifiedByColumn
            // 
            resources.ApplyResources( this.modifiedByColumn, "modifiedByColumn" );
            // 
            // commentColumn
            // 
            resources.ApplyResources( this.commentColumn, "commentColumn" );
            // 
            // GetRevisionForm
            // 
            this.AcceptButton = this.buttonOpen;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.tableLayoutPanel1 );
            this.MinimizeBox = false;
            this.Name = "GetRevisionForm";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.GetRevisionForm_Load);
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout( false );
            this.ResumeLayout( false );
        }

        #endregion

        public string RevisionFileName
        {
            get 
            { 
                return _revisionFileName; 
            } 
        }

        /// <summary>
        /// Stays empty unless Open is clicked with a row selected, so a cancelled dialog leaves it
        /// empty.
        /// </summary>
        private string _revisionFileName = string.Empty;
        private VaultItem _vaultItem = null;


        public GetRevisionForm( VaultItem vaultItem)
        {
            InitializeComponent();
            _vaultItem = vaultItem;
        }

        private void revisionListView_ItemSelectionChanged( object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
        {
            // MultiSelect is false, so at most one row is selected, and Open is enabled exactly
            // while one is.
            if (revisionListView.SelectedItems.Count > 0)
            {
                buttonOpen.Enabled = true;
            }
            else
                buttonOpen.Enabled = false;
        }


        private void GetRevisionForm_Load( object sender, EventArgs e)
        {
            try
            {
                // Any exception from the query or from building rows is swallowed. The dialog then
                // opens with an empty or partial list.
                var revItems = Vault.GetFileRevisionHistory( _vaultItem.Path);
                foreach (VaultItem vItem in revItems)
                {
                    ListViewItem listViewItem = new ListViewItem();
                    // This text is the revision number that OpenButton_Click later appends to the
                    // path.
                    listViewItem.Text = vItem.Revision.ToString();
                    listViewItem.Tag = vItem;
                    AddSubRevisionItems(listViewItem, vItem);
                    revisionListView.Items.Add(listViewItem);
                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Add all the subitems for the provided revision item
        /// </summary>
        /// <param name="listViewItem">Parent ListViewItem that will host the subitems</param>
        /// <param name="vItem">vault item that contains the revision values to create subitems.</param>
        private void AddSubRevisionItems(ListViewItem listViewItem, VaultItem vItem)
        {
            //Assuming TimeOfLastModification will always be populated.
            ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
            // Subitems must be added in header order (modified, modified by, comment), because the
            // first column is the item's own Text.
            subItem.Text = vItem.ModifiedTime.ToString();
            listViewItem.SubItems.Add(subItem);

            subItem = new ListViewItem.ListViewSubItem();
            // A null user or comment becomes an empty subitem, so every row keeps three subitems
            // and the columns stay aligned.
            if (vItem.UserName != null)
            {
                subItem.Text = vItem.UserName.ToString();
            }
            else
            {
                subItem.Text = string.Empty;
            }
            listViewItem.SubItems.Add(subItem);

            subItem = new ListViewItem.ListViewSubItem();
            if (vItem.Comment != null)
            {
                subItem.Text = vItem.Comment.ToString();
            }
            else
            {
                subItem.Text = string.Empty;
            }
            listViewItem.SubItems.Add(subItem);
        }

        private void OpenButton_Click( object sender, EventArgs e)
        {
            if (revisionListView.SelectedItems.Count == 0)
            {
                // The button's DialogResult is OK, which would close the form. Resetting it to
                // None keeps the dialog open when nothing is selected.
                this.DialogResult = DialogResult.None;
                return;
            }
            // For example, path "Docs/a.txt" with revision "3" selected gives "Docs/a.txt?3".
            _revisionFileName = string.Format("{0}?{1}", _vaultItem.Path, revisionListView.SelectedItems[0].Text);
        }

    }
}
