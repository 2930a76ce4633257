namespace Seagull.Librarian
{
	partial class FileDialogForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			VaultListView.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileDialogForm));
			this.BaseTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.locationStripBar = new System.Windows.Forms.ToolStrip();
			this.locationBar_BackButton = new System.Windows.Forms.ToolStripButton();
			this.locationBar_ForwardButton = new System.Windows.Forms.ToolStripButton();
			this.locationBar_HistoryDropDown = new System.Windows.Forms.ToolStripDropDownButton();
			this.locationBar_LocationLabel = new System.Windows.Forms.ToolStripLabel();
			this.locationComboBox = new ToolStripSHComboBox();
			this.locationBar_RefreshButton = new System.Windows.Forms.ToolStripButton();
			this.locationBar_ParentFolderButton = new System.Windows.Forms.ToolStripButton();
			this.fileStripBar = new System.Windows.Forms.ToolStrip();
			this.fileBar_FileDropDown = new System.Windows.Forms.ToolStripDropDownButton();
			this.OrganizeMenu_NewFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.OrganizeMenu_Separator1 = new System.Windows.Forms.ToolStripSeparator();
			this.OrganizeMenu_Cut = new System.Windows.Forms.ToolStripMenuItem();
			this.OrganizeMenu_Copy = new System.Windows.Forms.ToolStripMenuItem();
			this.OrganizeMenu_Paste = new System.Windows.Forms.ToolStripMenuItem();
			this.OrganizeMenu_Separator2 = new System.Windows.Forms.ToolStripSeparator();
			this.OrganizeMenu_SelectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.OrganizeMenu_Separator3 = new System.Windows.Forms.ToolStripSeparator();
			this.OrganizeMenu_Delete = new System.Windows.Forms.ToolStripMenuItem();
			this.OrganizeMenu_Rename = new System.Windows.Forms.ToolStripMenuItem();
			this.OrganizeMenu_Properties = new System.Windows.Forms.ToolStripMenuItem();
			this.fileBar_ViewDropDown = new System.Windows.Forms.ToolStripDropDownButton();
			this.ViewMenu_Thumbnails = new System.Windows.Forms.ToolStripMenuItem();
			this.ViewMenu_Tiles = new System.Windows.Forms.ToolStripMenuItem();
			this.ViewMenu_List = new System.Windows.Forms.ToolStripMenuItem();
			this.ViewMenu_Details = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.ViewMenu_Layout = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenu_NavigationPane = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenu_DetailsPane = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenu_PreviewPane_Button = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.LayoutMenu_BasicView_Button = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenu_AdvancedView_Button = new System.Windows.Forms.ToolStripMenuItem();
			this.fileBar_CreateFolderButton = new System.Windows.Forms.ToolStripButton();
			this.ExplorerLayout = new System.Windows.Forms.TableLayoutPanel();
			this.explorerSplitContainer = new System.Windows.Forms.SplitContainer();
			this.shortcutFolderViewControl1 = new ShortcutFolderViewControl();
			this.previewSplitContainer = new System.Windows.Forms.SplitContainer();
			this.vaultListControl = new VaultListControl();
			this.detailsSplitContainer = new System.Windows.Forms.SplitContainer();
			this.previewBox = new FileDialogImagePreviewBox();
			this.detailsListView = new System.Windows.Forms.ListView();
			this.detailsProperties = new System.Windows.Forms.ColumnHeader();
			this.detailsValue = new System.Windows.Forms.ColumnHeader();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.fileNameLabel = new System.Windows.Forms.Label();
			this.fileTypeLabel = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.fileNameComboBox = new System.Windows.Forms.ComboBox();
			this.filterCombobox = new System.Windows.Forms.ComboBox();
			this.buttonOpen = new System.Windows.Forms.Button();
			this.BaseTableLayout.SuspendLayout();
			this.locationStripBar.SuspendLayout();
			this.fileStripBar.SuspendLayout();
			this.ExplorerLayout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.explorerSplitContainer)).BeginInit();
			this.explorerSplitContainer.Panel1.SuspendLayout();
			this.explorerSplitContainer.Panel2.SuspendLayout();
			this.explorerSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.previewSplitContainer)).BeginInit();
			this.previewSplitContainer.Panel1.SuspendLayout();
			this.previewSplitContainer.Panel2.SuspendLayout();
			this.previewSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.detailsSplitContainer)).BeginInit();
			this.detailsSplitContainer.Panel1.SuspendLayout();
			this.detailsSplitContainer.Panel2.SuspendLayout();
			this.detailsSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.previewBox)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// BaseTableLayout
			// 
			this.BaseTableLayout.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.BaseTableLayout, "BaseTableLayout");
			this.BaseTableLayout.Controls.Add(this.locationStripBar, 0, 0);
			this.BaseTableLayout.Controls.Add(this.fileStripBar, 0, 1);
			this.BaseTableLayout.Controls.Add(this.ExplorerLayout, 0, 2);
			this.BaseTableLayout.Controls.Add(this.tableLayoutPanel1, 0, 3);
			this.BaseTableLayout.Name = "BaseTableLayout";
			// 
			// locationStripBar
			// 
			resources.ApplyResources(this.locationStripBar, "locationStripBar");
			this.locationStripBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.locationStripBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.locationBar_BackButton,
			this.locationBar_ForwardButton,
			this.locationBar_HistoryDropDown,
			this.locationBar_LocationLabel,
			this.locationComboBox,
			this.locationBar_RefreshButton,
			this.locationBar_ParentFolderButton});
			this.locationStripBar.Name = "locationStripBar";
			this.locationStripBar.TabStop = true;
			// 
			// locationBar_BackButton
			// 
			this.locationBar_BackButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.locationBar_BackButton, "locationBar_BackButton");
			this.locationBar_BackButton.Image = global::Seagull.Librarian.Properties.Resources.NavBack;
			this.locationBar_BackButton.Name = "locationBar_BackButton";
			this.locationBar_BackButton.Click += new System.EventHandler(this.locationBackButton_Click);
			// 
			// locationBar_ForwardButton
			// 
			this.locationBar_ForwardButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.locationBar_ForwardButton, "locationBar_ForwardButton");
			this.locationBar_ForwardButton.Image = global::Seagull.Librarian.Properties.Resources.NavForward;
			this.locationBar_ForwardButton.Name = "locationBar_ForwardButton";
			this.locationBar_ForwardButton.Click += new System.EventHandler(this.locationForwardButton_Click);
			// 
			// locationBar_HistoryDropDown
			// 
			this.locationBar_HistoryDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
			resources.ApplyResources(this.locationBar_HistoryDropDown, "locationBar_HistoryDropDown");
			this.locationBar_HistoryDropDown.Name = "locationBar_HistoryDropDown";
			// 
			// locationBar_LocationLabel
			// 
			this.locationBar_LocationLabel.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
			this.locationBar_LocationLabel.Name = "locationBar_LocationLabel";
			resources.ApplyResources(this.locationBar_LocationLabel, "locationBar_LocationLabel");
			// 
			// locationComboBox
			// 
			this.locationComboBox.BorderStyle = LogicNP.ShComboBoxControl.BorderStyles.None;
			this.locationComboBox.Name = "locationComboBox";
			resources.ApplyResources(this.locationComboBox, "locationComboBox");
			// 
			// locationBar_RefreshButton
			// 
			this.locationBar_RefreshButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.locationBar_RefreshButton.Image = global::Seagull.Librarian.Properties.Resources.Repeat;
			resources.ApplyResources(this.locationBar_RefreshButton, "locationBar_RefreshButton");
			this.locationBar_RefreshButton.Name = "locationBar_RefreshButton";
			this.locationBar_RefreshButton.Click += new System.EventHandler(this.locationBar_RefreshButton_Click);
			// 
			// locationBar_ParentFolderButton
			// 
			this.locationBar_ParentFolderButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.locationBar_ParentFolderButton.Image = global::Seagull.Librarian.Properties.Resources.GoToParentFolder;
			resources.ApplyResources(this.locationBar_ParentFolderButton, "locationBar_ParentFolderButton");
			this.locationBar_ParentFolderButton.Name = "locationBar_ParentFolderButton";
			this.locationBar_ParentFolderButton.Click += new System.EventHandler(this.parentFolderButton_Click);
			// 
			// fileStripBar
			// 
			this.fileStripBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.fileStripBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileBar_FileDropDown,
			this.fileBar_ViewDropDown,
			this.fileBar_CreateFolderButton});
			resources.ApplyResources(this.fileStripBar, "fileStripBar");
			this.fileStripBar.Name = "fileStripBar";
			this.fileStripBar.TabStop = true;
			// 
			// fileBar_FileDropDown
			// 
			this.fileBar_FileDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.OrganizeMenu_NewFolder,
			this.OrganizeMenu_Separator1,
			this.OrganizeMenu_Cut,
			this.OrganizeMenu_Copy,
			this.OrganizeMenu_Paste,
			this.OrganizeMenu_Separator2,
			this.OrganizeMenu_SelectAll,
			this.OrganizeMenu_Separator3,
			this.OrganizeMenu_Delete,
			this.OrganizeMenu_Rename,
			this.OrganizeMenu_Properties});
			this.fileBar_FileDropDown.Image = global::Seagull.Librarian.Properties.Resources.document;
			resources.ApplyResources(this.fileBar_FileDropDown, "fileBar_FileDropDown");
			this.fileBar_FileDropDown.Name = "fileBar_FileDropDown";
			this.fileBar_FileDropDown.DropDownOpening += new System.EventHandler(this.fileBar_FileDropDown_Click);
			// 
			// OrganizeMenu_NewFolder
			// 
			this.OrganizeMenu_NewFolder.Image = global::Seagull.Librarian.Properties.Resources.NewFolder;
			resources.ApplyResources(this.OrganizeMenu_NewFolder, "OrganizeMenu_NewFolder");
			this.OrganizeMenu_NewFolder.Name = "OrganizeMenu_NewFolder";
			this.OrganizeMenu_NewFolder.Click += new System.EventHandler(this.createFolderButton_Click);
			// 
			// OrganizeMenu_Separator1
			// 
			this.OrganizeMenu_Separator1.Name = "OrganizeMenu_Separator1";
			resources.ApplyResources(this.OrganizeMenu_Separator1, "OrganizeMenu_Separator1");
			// 
			// OrganizeMenu_Cut
			// 
			this.OrganizeMenu_Cut.Image = global::Seagull.Librarian.Properties.Resources.Cut;
			resources.ApplyResources(this.OrganizeMenu_Cut, "OrganizeMenu_Cut");
			this.OrganizeMenu_Cut.Name = "OrganizeMenu_Cut";
			this.OrganizeMenu_Cut.Click += new System.EventHandler(this.OrganizeMenu_Cut_Click);
			// 
			// OrganizeMenu_Copy
			// 
			this.OrganizeMenu_Copy.Image = global::Seagull.Librarian.Properties.Resources.Copy;
			resources.ApplyResources(this.OrganizeMenu_Copy, "OrganizeMenu_Copy");
			this.OrganizeMenu_Copy.Name = "OrganizeMenu_Copy";
			this.OrganizeMenu_Copy.Click += new System.EventHandler(this.OrganizeMenu_Copy_Click);
			// 
			// OrganizeMenu_Paste
			// 
			this.OrganizeMenu_Paste.Image = global::Seagull.Librarian.Properties.Resources.Paste;
			resources.ApplyResources(this.OrganizeMenu_Paste, "OrganizeMenu_Paste");
			this.OrganizeMenu_Paste.Name = "OrganizeMenu_Paste";
			this.OrganizeMenu_Paste.Click += new System.EventHandler(this.OrganizeMenu_Paste_Click);
			// 
			// OrganizeMenu_Separator2
			// 
			this.OrganizeMenu_Separator2.Name = "OrganizeMenu_Separator2";
			resources.ApplyResources(this.OrganizeMenu_Separator2, "OrganizeMenu_Separator2");
			// 
			// OrganizeMenu_SelectAll
			// 
			this.OrganizeMenu_SelectAll.Name = "OrganizeMenu_SelectAll";
			resources.ApplyResources(this.OrganizeMenu_SelectAll, "OrganizeMenu_SelectAll");
			this.OrganizeMenu_SelectAll.Click += new System.EventHandler(this.OrganizeMenu_SelectAll_Click);
			// 
			// OrganizeMenu_Separator3
			// 
			this.OrganizeMenu_Separator3.Name = "OrganizeMenu_Separator3";
			resources.ApplyResources(this.OrganizeMenu_Separator3, "OrganizeMenu_Separator3");
			// 
			// OrganizeMenu_Delete
			// 
			this.OrganizeMenu_Delete.Image = global::Seagull.Librarian.Properties.Resources.Delete;
			resources.ApplyResources(this.OrganizeMenu_Delete, "OrganizeMenu_Delete");
			this.OrganizeMenu_Delete.Name = "OrganizeMenu_Delete";
			this.OrganizeMenu_Delete.Click += new System.EventHandler(this.OrganizeMenu_Delete_Click);
			// 
			// OrganizeMenu_Rename
			// 
			this.OrganizeMenu_Rename.Name = "OrganizeMenu_Rename";
			resources.ApplyResources(this.OrganizeMenu_Rename, "OrganizeMenu_Rename");
			this.OrganizeMenu_Rename.Click += new System.EventHandler(this.OrganizeMenu_Rename_Click);
			// 
			// OrganizeMenu_Properties
			// 
			this.OrganizeMenu_Properties.Image = global::Seagull.Librarian.Properties.Resources.Properties;
			resources.ApplyResources(this.OrganizeMenu_Properties, "OrganizeMenu_Properties");
			this.OrganizeMenu_Properties.Name = "OrganizeMenu_Properties";
			this.OrganizeMenu_Properties.Click += new System.EventHandler(this.OrganizeMenu_Properties_Click);
			// 
			// fileBar_ViewDropDown
			// 
			this.fileBar_ViewDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ViewMenu_Thumbnails,
			this.ViewMenu_Tiles,
			this.ViewMenu_List,
			this.ViewMenu_Details,
			this.toolStripSeparator4,
			this.ViewMenu_Layout});
			this.fileBar_ViewDropDown.Image = global::Seagull.Librarian.Properties.Resources.ThumbnailView;
			resources.ApplyResources(this.fileBar_ViewDropDown, "fileBar_ViewDropDown");
			this.fileBar_ViewDropDown.Name = "fileBar_ViewDropDown";
			// 
			// ViewMenu_Thumbnails
			// 
			this.ViewMenu_Thumbnails.Name = "ViewMenu_Thumbnails";
			resources.ApplyResources(this.ViewMenu_Thumbnails, "ViewMenu_Thumbnails");
			this.ViewMenu_Thumbnails.Click += new System.EventHandler(this.ViewMenu_Thumbnails_Click);
			// 
			// ViewMenu_Tiles
			// 
			this.ViewMenu_Tiles.Name = "ViewMenu_Tiles";
			resources.ApplyResources(this.ViewMenu_Tiles, "ViewMenu_Tiles");
			this.ViewMenu_Tiles.Click += new System.EventHandler(this.ViewMenu_Tiles_Click);
			// 
			// ViewMenu_List
			// 
			this.ViewMenu_List.Name = "ViewMenu_List";
			resources.ApplyResources(this.ViewMenu_List, "ViewMenu_List");
			this.ViewMenu_List.Click += new System.EventHandler(this.ViewMenu_List_Click);
			// 
			// ViewMenu_Details
			// 
			this.ViewMenu_Details.Name = "ViewMenu_Details";
			resources.ApplyResources(this.ViewMenu_Details, "ViewMenu_Details");
			this.ViewMenu_Details.Click += new System.EventHandler(this.ViewMenu_Details_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			// 
			// ViewMenu_Layout
			// 
			this.ViewMenu_Layout.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.LayoutMenu_NavigationPane,
			this.LayoutMenu_DetailsPane,
			this.LayoutMenu_PreviewPane_Button,
			this.toolStripSeparator5,
			this.LayoutMenu_BasicView_Button,
			this.LayoutMenu_AdvancedView_Button});
			this.ViewMenu_Layout.Name = "ViewMenu_Layout";
			resources.ApplyResources(this.ViewMenu_Layout, "ViewMenu_Layout");
			// 
			// LayoutMenu_NavigationPane
			// 
			this.LayoutMenu_NavigationPane.Checked = true;
			this.LayoutMenu_NavigationPane.CheckOnClick = true;
			this.LayoutMenu_NavigationPane.CheckState = System.Windows.Forms.CheckState.Checked;
			this.LayoutMenu_NavigationPane.Name = "LayoutMenu_NavigationPane";
			resources.ApplyResources(this.LayoutMenu_NavigationPane, "LayoutMenu_NavigationPane");
			this.LayoutMenu_NavigationPane.CheckedChanged += new System.EventHandler(this.LayoutMenu_NavigationPane_CheckedChanged);
			// 
			// LayoutMenu_DetailsPane
			// 
			this.LayoutMenu_DetailsPane.Checked = true;
			this.LayoutMenu_DetailsPane.CheckOnClick = true;
			this.LayoutMenu_DetailsPane.CheckState = System.Windows.Forms.CheckState.Checked;
			this.LayoutMenu_DetailsPane.Name = "LayoutMenu_DetailsPane";
			resources.ApplyResources(this.LayoutMenu_DetailsPane, "LayoutMenu_DetailsPane");
			this.LayoutMenu_DetailsPane.CheckedChanged += new System.EventHandler(this.LayoutMenu_DetailsPane_CheckedChanged);
			// 
			// LayoutMenu_PreviewPane_Button
			// 
			this.LayoutMenu_PreviewPane_Button.Checked = true;
			this.LayoutMenu_PreviewPane_Button.CheckOnClick = true;
			this.LayoutMenu_PreviewPane_Button.CheckState = System.Windows.Forms.CheckState.Checked;
			this.LayoutMenu_PreviewPane_Button.Name = "LayoutMenu_PreviewPane_Button";
			resources.ApplyResources(this.LayoutMenu_PreviewPane_Button, "LayoutMenu_PreviewPane_Button");
			this.LayoutMenu_PreviewPane_Button.CheckedChanged += new System.EventHandler(this.ViewMenu_Preview_CheckedChanged);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
			// 
			// LayoutMenu_BasicView_Button
			// 
			this.LayoutMenu_BasicView_Button.Checked = true;
			this.LayoutMenu_BasicView_Button.CheckOnClick = true;
			this.LayoutMenu_BasicView_Button.CheckState = System.Windows.Forms.CheckState.Checked;
			this.LayoutMenu_BasicView_Button.Name = "LayoutMenu_BasicView_Button";
			resources.ApplyResources(this.LayoutMenu_BasicView_Button, "LayoutMenu_BasicView_Button");
			this.LayoutMenu_BasicView_Button.Click += new System.EventHandler(this.basicViewToolStripMenuItem_Click);
			// 
			// LayoutMenu_AdvancedView_Button
			// 
			this.LayoutMenu_AdvancedView_Button.CheckOnClick = true;
			this.LayoutMenu_AdvancedView_Button.Name = "LayoutMenu_AdvancedView_Button";
			resources.ApplyResources(this.LayoutMenu_AdvancedView_Button, "LayoutMenu_AdvancedView_Button");
			this.LayoutMenu_AdvancedView_Button.Click += new System.EventHandler(this.advancedViewToolStripMenuItem_Click);
			// 
			// fileBar_CreateFolderButton
			// 
			this.fileBar_CreateFolderButton.Image = global::Seagull.Librarian.Properties.Resources.NewFolder;
			resources.ApplyResources(this.fileBar_CreateFolderButton, "fileBar_CreateFolderButton");
			this.fileBar_CreateFolderButton.Name = "fileBar_CreateFolderButton";
			this.fileBar_CreateFolderButton.Click += new System.EventHandler(this.createFolderButton_Click);
			// 
			// ExplorerLayout
			// 
			resources.ApplyResources(this.ExplorerLayout, "ExplorerLayout");
			this.ExplorerLayout.Controls.Add(this.explorerSplitContainer, 0, 0);
			this.ExplorerLayout.Name = "ExplorerLayout";
			// 
			// explorerSplitContainer
			// 
			resources.ApplyResources(this.explorerSplitContainer, "explorerSplitContainer");
			this.explorerSplitContainer.Name = "explorerSplitContainer";
			// 
			// explorerSplitContainer.Panel1
			// 
			this.explorerSplitContainer.Panel1.Controls.Add(this.shortcutFolderViewControl1);
			// 
			// explorerSplitContainer.Panel2
			// 
			this.explorerSplitContainer.Panel2.Controls.Add(this.previewSplitContainer);
			this.explorerSplitContainer.TabStop = false;
			// 
			// shortcutFolderViewControl1
			// 
			resources.ApplyResources(this.shortcutFolderViewControl1, "shortcutFolderViewControl1");
			this.shortcutFolderViewControl1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.shortcutFolderViewControl1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.shortcutFolderViewControl1.Name = "shortcutFolderViewControl1";
			this.shortcutFolderViewControl1.ShowBasicView = true;
			// 
			// previewSplitContainer
			// 
			this.previewSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this.previewSplitContainer, "previewSplitContainer");
			this.previewSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.previewSplitContainer.Name = "previewSplitContainer";
			// 
			// previewSplitContainer.Panel1
			// 
			this.previewSplitContainer.Panel1.Controls.Add(this.vaultListControl);
			// 
			// previewSplitContainer.Panel2
			// 
			this.previewSplitContainer.Panel2.Controls.Add(this.detailsSplitContainer);
			this.previewSplitContainer.TabStop = false;
			// 
			// vaultListControl
			// 
			this.vaultListControl.AllowMultiSelect = true;
			this.vaultListControl.Cursor = System.Windows.Forms.Cursors.Default;
			resources.ApplyResources(this.vaultListControl, "vaultListControl");
			this.vaultListControl.FileViewVisible = true;
			this.vaultListControl.FolderView = null;
			this.vaultListControl.Name = "vaultListControl";
			this.vaultListControl.VaultViewVisible = true;
			this.vaultListControl.AfterFill += new System.EventHandler(this.vaultListControl_AfterFill);
			// 
			// detailsSplitContainer
			// 
			resources.ApplyResources(this.detailsSplitContainer, "detailsSplitContainer");
			this.detailsSplitContainer.Name = "detailsSplitContainer";
			// 
			// detailsSplitContainer.Panel1
			// 
			this.detailsSplitContainer.Panel1.Controls.Add(this.previewBox);
			// 
			// detailsSplitContainer.Panel2
			// 
			this.detailsSplitContainer.Panel2.Controls.Add(this.detailsListView);
			// 
			// previewBox
			// 
			this.previewBox.BackColor = System.Drawing.Color.Gray;
			resources.ApplyResources(this.previewBox, "previewBox");
			this.previewBox.Name = "previewBox";
			// 
			// detailsListView
			// 
			this.detailsListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.detailsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.detailsProperties,
			this.detailsValue});
			resources.ApplyResources(this.detailsListView, "detailsListView");
			this.detailsListView.FullRowSelect = true;
			this.detailsListView.MultiSelect = false;
			this.detailsListView.Name = "detailsListView";
			this.detailsListView.UseCompatibleStateImageBehavior = false;
			this.detailsListView.View = System.Windows.Forms.View.Details;
			// 
			// detailsProperties
			// 
			resources.ApplyResources(this.detailsProperties, "detailsProperties");
			// 
			// detailsValue
			// 
			resources.ApplyResources(this.detailsValue, "detailsValue");
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fileNameLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fileTypeLabel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.fileNameComboBox, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.filterCombobox, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.buttonOpen, 2, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// fileNameLabel
			// 
			resources.ApplyResources(this.fileNameLabel, "fileNameLabel");
			this.fileNameLabel.Name = "fileNameLabel";
			// 
			// fileTypeLabel
			// 
			resources.ApplyResources(this.fileTypeLabel, "fileTypeLabel");
			this.fileTypeLabel.Name = "fileTypeLabel";
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// fileNameComboBox
			// 
			this.fileNameComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.fileNameComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			resources.ApplyResources(this.fileNameComboBox, "fileNameComboBox");
			this.fileNameComboBox.FormattingEnabled = true;
			this.fileNameComboBox.Name = "fileNameComboBox";
			this.fileNameComboBox.TextUpdate += new System.EventHandler(this.fileNameComboBox_TextUpdate);
			this.fileNameComboBox.Click += new System.EventHandler(this.fileNameComboBox_Click);
			this.fileNameComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.fileNameComboBox_KeyDown);
			this.fileNameComboBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.fileNameComboBox_PreviewKeyDown);
			// 
			// filterCombobox
			// 
			resources.ApplyResources(this.filterCombobox, "filterCombobox");
			this.filterCombobox.DropDownHeight = 300;
			this.filterCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.filterCombobox.Name = "filterCombobox";
			this.filterCombobox.SelectedIndexChanged += new System.EventHandler(this.filterCombobox_SelectedIndexChanged);
			// 
			// buttonOpen
			// 
			resources.ApplyResources(this.buttonOpen, "buttonOpen");
			this.buttonOpen.Name = "buttonOpen";
			this.buttonOpen.UseVisualStyleBackColor = true;
			this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
			// 
			// FileDialogForm
			// 
			this.AcceptButton = this.buttonOpen;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.BaseTableLayout);
			this.DoubleBuffered = true;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FileDialogForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FileDialogForm_FormClosing);
			this.Load += new System.EventHandler(this.FileDialogForm_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FileDialogForm_KeyDown);
			this.Resize += new System.EventHandler(this.FileDialogForm_Resize);
			this.BaseTableLayout.ResumeLayout(false);
			this.BaseTableLayout.PerformLayout();
			this.locationStripBar.ResumeLayout(false);
			this.locationStripBar.PerformLayout();
			this.fileStripBar.ResumeLayout(false);
			this.fileStripBar.PerformLayout();
			this.ExplorerLayout.ResumeLayout(false);
			this.explorerSplitContainer.Panel1.ResumeLayout(false);
			this.explorerSplitContainer.Panel1.PerformLayout();
			this.explorerSplitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.explorerSplitContainer)).EndInit();
			this.explorerSplitContainer.ResumeLayout(false);
			this.previewSplitContainer.Panel1.ResumeLayout(false);
			this.previewSplitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.previewSplitContainer)).EndInit();
			this.previewSplitContainer.ResumeLayout(false);
			this.detailsSplitContainer.Panel1.ResumeLayout(false);
			this.detailsSplitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.detailsSplitContainer)).EndInit();
			this.detailsSplitContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.previewBox)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel BaseTableLayout;
		private System.Windows.Forms.ToolStrip locationStripBar;
		private System.Windows.Forms.ToolStripLabel locationBar_LocationLabel;
		private System.Windows.Forms.ToolStrip fileStripBar;
		private System.Windows.Forms.TableLayoutPanel ExplorerLayout;
		private System.Windows.Forms.SplitContainer explorerSplitContainer;
		private System.Windows.Forms.SplitContainer previewSplitContainer;
		private System.Windows.Forms.Label fileNameLabel;
		private System.Windows.Forms.Button buttonOpen;
		private System.Windows.Forms.Label fileTypeLabel;
		private System.Windows.Forms.ComboBox filterCombobox;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ToolStripButton locationBar_BackButton;
		private System.Windows.Forms.ToolStripButton locationBar_RefreshButton;
		private System.Windows.Forms.ToolStripButton locationBar_ParentFolderButton;
		private System.Windows.Forms.ToolStripButton fileBar_CreateFolderButton;
		private System.Windows.Forms.ToolStripButton locationBar_ForwardButton;
		private System.Windows.Forms.ToolStripDropDownButton locationBar_HistoryDropDown;
		private ToolStripSHComboBox locationComboBox;
		private System.Windows.Forms.ToolStripDropDownButton fileBar_ViewDropDown;
		private System.Windows.Forms.ToolStripMenuItem ViewMenu_Thumbnails;
		private System.Windows.Forms.ToolStripMenuItem ViewMenu_Tiles;
		private System.Windows.Forms.ToolStripMenuItem ViewMenu_List;
		private System.Windows.Forms.ToolStripMenuItem ViewMenu_Details;
		private System.Windows.Forms.ToolStripDropDownButton fileBar_FileDropDown;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_NewFolder;
		private System.Windows.Forms.ToolStripSeparator OrganizeMenu_Separator1;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_Cut;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_Copy;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_Paste;
		private System.Windows.Forms.ToolStripSeparator OrganizeMenu_Separator2;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_SelectAll;
		private System.Windows.Forms.ToolStripSeparator OrganizeMenu_Separator3;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_Delete;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_Rename;
		private System.Windows.Forms.ToolStripMenuItem OrganizeMenu_Properties;
		private VaultListControl vaultListControl;
		private System.Windows.Forms.ComboBox fileNameComboBox;
		private System.Windows.Forms.SplitContainer detailsSplitContainer;
		private System.Windows.Forms.ListView detailsListView;
		private System.Windows.Forms.ColumnHeader detailsProperties;
		private System.Windows.Forms.ColumnHeader detailsValue;
		private ShortcutFolderViewControl shortcutFolderViewControl1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem ViewMenu_Layout;
		private System.Windows.Forms.ToolStripMenuItem LayoutMenu_NavigationPane;
		private System.Windows.Forms.ToolStripMenuItem LayoutMenu_DetailsPane;
		private System.Windows.Forms.ToolStripMenuItem LayoutMenu_PreviewPane_Button;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem LayoutMenu_BasicView_Button;
		private System.Windows.Forms.ToolStripMenuItem LayoutMenu_AdvancedView_Button;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private FileDialogImagePreviewBox previewBox;
	}
}
