/*
 * Implements a modal open/save dialog that browses both the local shell namespace and a library
 * vault, and hands back the chosen path or paths through FileName, FileNames and
 * SelectedDirectory. Callers set the option properties before showing it, and FileDialogForm_Load
 * turns them into filters, view settings and a starting folder. Navigation runs through the folder
 * tree's AfterSelect event, which switches the list between file and vault views, records history
 * and refreshes the toolbar state. Typed names go through GetFileName, which walks the text one
 * segment at a time: against the vault on the UI thread, or against the disk on a
 * BackgroundWorker. OpenVerifiedLocation then either navigates to a folder or closes the dialog
 * with OK. Previews are decoded on thread-pool threads and handed back to the UI thread with
 * BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Threading;
using System.Drawing.Imaging;
using System.Xml.XPath;
using System.ComponentModel;

using Seagull.Framework.Utility;
using Seagull.Framework.Controls;
using Vault = Seagull.Librarian.Core.Vault;
using VaultItem = Seagull.Librarian.Core.VaultItem;
using VaultOverwritePrompt = Seagull.Librarian.VaultOverwritePrompt;
using Identity = Seagull.Librarian.Core.Identity;
using Utility = Seagull.Librarian.Core.Utility;
using Constants = Seagull.Librarian.Core.Constants;
using Support = Seagull.Librarian.Support;
using Seagull.Librarian.Core;
using Seagull.Services.SecuritySettings.Contracts;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Librarian.Properties;
using System.Runtime.CompilerServices;

namespace Seagull.Librarian
{
	[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
	internal partial class FileDialogForm : FrameworkForm, IMessageFilter
	{

		/// <summary>
		/// Signature used to pass a decoded preview image from a thread-pool thread back to the UI
		/// thread through BeginInvoke.
		/// </summary>
		public delegate void PreviewRenderDelegate(Image previewImage);

		/// <summary>
		/// Parameterless callback that lets ChangeComboBoxAutoCompleteSource defer
		/// UpdateAutoCompleteSource until the current text edit has been handled.
		/// </summary>
		public delegate void AutoCompleteDelegate();

		/// <summary>
		/// Matches ThreadSafeMessageBox so that method can re-invoke itself on the UI thread when
		/// it is called from a worker thread.
		/// </summary>
		private delegate DialogResult MessageBoxDelegate(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon, bool canceled);

		/// <summary>
		/// Open versus save behaviour. Save turns on the overwrite prompts in both verify methods.
		/// Any value other than Open gets the save title and the Save caption in
		/// FileDialogForm_Load.
		/// </summary>
		public enum DialogType
		{
			Open,
			Save,
			OpenComposition
		}

		/// <summary>
		/// One entry of the file type combo box: the text shown to the user and the
		/// semicolon-separated pattern applied to the list.
		/// </summary>
		internal class FilterType
		{
			private string _displayName;
			private string _filterPattern;
			/// <summary>
			/// A pattern that contains "*.*" is kept unchanged. Any other pattern gets the shortcut
			/// extension appended so that shortcut files also match, e.g. "*.btw;*.txt" becomes
			/// "*.btw;*.txt;*.lnk".
			/// </summary>
			public FilterType(string displayName, string filterPattern)
			{
				_displayName = displayName;
				if (filterPattern.Contains("*.*"))
				{
					this._filterPattern = filterPattern;
				}
				else
				{
					List<string> fps = new List<string>();
					foreach (var fp in filterPattern.Split(';'))
					{
						fps.Add(fp);
					}
					fps.Add("*" + FileDialogForm.ShortCutExtension);
					this._filterPattern = string.Join(";", fps.ToArray());
				}
			}

			public string DisplayName
			{
				get { return _displayName; }
			}

			public string FilterPattern
			{
				get { return _filterPattern; }
			}

			/// <summary>
			/// The combo box draws its items through ToString, so the display name is the text the
			/// user sees.
			/// </summary>
			public override string ToString()
			{
				return this.DisplayName;
			}
		}

		#region Variables
		/// <summary>
		/// Carries the outcome of a background path check from VerifyDirectoryOrFileWorker_DoWork
		/// to its completion handler, which passes both values to OpenVerifiedLocation.
		/// </summary>
		private class ReturnStateRunWorkerCompleted
		{
			public string Path { get; set; }
			public bool IsFile { get; set; }
		}

		private const string ShortCutExtension = ".lnk";
		/// <summary>
		/// Static, so the mode set through Mode is shared by every instance of the form and
		/// persists after a dialog closes.
		/// </summary>
		internal static DialogType _dialogType = DialogType.Open;
		/// <summary>
		/// Set in the constructor to the most recently created form. Static helpers such as
		/// ShowDenyMessage, and UpdateFileNameText, reach the form through it.
		/// </summary>
		private static FileDialogForm _instance = null;
		/// <summary>
		/// When false, the next FolderView_AfterSelect does not add the selected folder to history.
		/// The back, forward and history handlers clear it before they select a node, and
		/// AfterSelect sets it back to true afterwards.
		/// </summary>
		private bool _processFolderChange = true;

		public static FileDialogForm Instance
		{
			get { return _instance; }
		}

		internal bool InRefreshMode
		{
			set { inRefresh = value; }
		}

		/// <summary>
		/// Static flag that RefreshView raises around the vault refresh, so FolderView_AfterSelect
		/// does not reload the vault list or the location box while RefreshVault runs.
		/// </summary>
		private static bool inRefresh = false;
		/// <summary>
		/// UTC time of the last vault refresh. It starts at DateTime's minimum, so the first
		/// refresh always passes the two-second check in RefreshView.
		/// </summary>
		private DateTime lastRefreshTime = new DateTime();

		public List<string> RecentDocuments
		{
			get { return _recentDocs; }
		}

		private ThumbnailCreator _thumbNailCreator = FilePreviewUtility.ThumbnailCreator;

		internal ThumbnailCreator ThumbNailCreator
		{
			get { return _thumbNailCreator; }
		}

		/// <summary>
		/// Shared by all instances and created on first use through the ImageConverter property.
		/// </summary>
		private static IconConverter _imageConverter = null;

		internal IconConverter ImageConverter
		{
			get
			{
				if (_imageConverter == null)
				{
					_imageConverter = new IconImageConverter();
				}
				return _imageConverter;
			}
		}

		internal PathHistory History
		{
			get { return _history; }
		}

		internal bool ProcessFolderChange
		{
			set { _processFolderChange = value; }
		}

		/// <summary>
		/// Splitter positions remembered for the advanced and basic navigation views. SetBasicView
		/// saves the current position into the mode being left and applies the one stored for the
		/// mode being entered.
		/// </summary>
		private int _advancedDistance = 200;
		private int _basicDistance = 100;

		/// <summary>
		/// The history drop-down item for the current location. The back, forward and history
		/// handlers move its check, bold font and arrow image to the neighbouring item.
		/// </summary>
		private ToolStripMenuItem _currentlyChecked = null;
		private List<string> _recentDocs = new List<string>();
		private PathHistory _history = new PathHistory();
		/// <summary>
		/// Set by Cut and Copy and cleared by Paste. It decides whether Paste is enabled in
		/// fileBar_FileDropDown_Click and RefreshOrganizeMenu_NoSelection.
		/// </summary>
		private bool _pasteItemAvaliable = false;
		private string _initialDirectory = String.Empty;
		/// <summary>
		/// Uses the "Name|pattern|Name|pattern" form. "*.*" or an empty string produces a single
		/// all-files entry in FileDialogForm_Load.
		/// </summary>
		private string _filter = "*.*";
		private string _title;
		private int _filterIndex = 0;
		private bool _showPreview = true;
		private bool _showDetails = true;
		private bool _showBasicView = true;
		private bool _showVault = true;
		private string _fileName = String.Empty;
		private FileDialog.ViewType _fileView;
		private Size _formSize;
		internal bool _formClosing = false;
		private bool _checkFileExists = false;
		private bool _checkPathExists = false;
		private bool _multiSelect = false;
		private bool _overwritePrompt = false;
		private string _defaultExt = String.Empty;

		private string[] _fileNames = null;
		private bool _createPrompt = false;
		private string _okButtonText = String.Empty;
		private string _cancelButtonText = String.Empty;
		private bool _selectOnlyDirectories = false;
		private string _selectedDirectory = String.Empty;
		private bool _filterUpdatesExt = false;
		/// <summary>
		/// -1 means no saved width. A positive value is applied to the preview splitter on load,
		/// and the list panel's width is written back on an OK close.
		/// </summary>
		private int _verticalSplitterDistance = -1;
		/// <summary>
		/// Map from column name to width. SetUpDetailColumnWidth applies it on load and
		/// SaveDetailColumnWidth replaces it on an OK close.
		/// </summary>
		private IDictionary<string, int> _fileViewDetaiViewParameters = null;
		/// <summary>
		/// Every background path check started by StartVerifyDirectoryOrFileWorkers is kept here,
		/// so that navigation and closing can cancel the ones still running. Finished workers stay
		/// in the list.
		/// </summary>
		private List<BackgroundWorker> _verifyDirectoryOrFileWorkers = null;
		/// <summary>
		/// Counts consecutive Escape presses seen by ProcessKeyDownEvent. Any other key resets it.
		/// </summary>
		private int _escapeCounter;

		/// <summary>
		/// Win32 message and key-state values. PreFilterMessage uses them to map the side mouse
		/// buttons to back and forward.
		/// </summary>
		private const int WM_XBUTTONDOWN = 0x020B;
		private const int MK_XBUTTON1 = 0x0020;
		private const int MK_XBUTTON2 = 0x0040;

		/// <summary>
		/// Autocomplete objects for the file name box: the compound source bound to the combo box,
		/// the shell file-system list added to it, and the custom list of library or current-view
		/// names. All three are released in FileDialogForm_FormClosing.
		/// </summary>
		private CompoundCustomSource compoundAutoComplete = null;
		private IACList2 iacl2ListObject = null;
		private CustomSourceList acCustomList = null;
		#endregion

		#region Constructor
		/// <summary>
		/// Instance is set before the controls are built, and the worker list exists before any
		/// path check can be queued.
		/// </summary>
		public FileDialogForm()
		{
			this.HasIconOnTitleBar = true;
			_instance = this;
			_verifyDirectoryOrFileWorkers = new List<BackgroundWorker>();
			this.InitializeForm();
		}

		/// <summary>
		/// Removes the application-wide message filter added in InitializeForm. Without this, the
		/// closed form would keep receiving side-button messages.
		/// </summary>
		void OnFormClosed(Object sender, FormClosedEventArgs e)
		{
			Application.RemoveMessageFilter(this);
		}

		private void InitializeForm()
		{
			InitializeComponent();

			// The form is registered as an application-wide message filter, so the side mouse
			// buttons navigate history even when a child control has focus.
			Application.AddMessageFilter(this);
			this.FormClosed += OnFormClosed;

			// Clamps the designer size to the primary screen's working area, e.g. an 1100x800 form
			// on a 1024x738 working area becomes 1024x738. The result goes into _formSize, the
			// baseline FileDialogForm_Resize measures width changes against.
			if (this.Size.Width > Screen.PrimaryScreen.WorkingArea.Width ||
				this.Size.Height > Screen.PrimaryScreen.WorkingArea.Height)
			{
				Size workingSize = this.Size;
				if (this.Size.Width > Screen.PrimaryScreen.WorkingArea.Width)
				{
					workingSize.Width = Screen.PrimaryScreen.WorkingArea.Width;
				}
				if (this.Size.Height > Screen.PrimaryScreen.WorkingArea.Height)
				{
					workingSize.Height = Screen.PrimaryScreen.WorkingArea.Height;
				}
				this._formSize = this.Size = workingSize;
			}
			else
			{
				this._formSize = this.Size;
			}

			// Connects the tree's folder view and the list's file view to each other, with one
			// assignment in each direction.
			shortcutFolderViewControl1.VaultTree.FolderView.FileView = vaultListControl.FileListView;
			vaultListControl.FolderView = shortcutFolderViewControl1.VaultTree.FolderView;

			// AfterSelect is where navigation updates the list, the location box and history.
			// BeforeShellCommandExecute drops deleted folders from history.
			shortcutFolderViewControl1.VaultTree.FolderView.AfterSelect +=
				new LogicNP.FolderViewControl.AfterSelectHandler(FolderView_AfterSelect);
			shortcutFolderViewControl1.VaultTree.FolderView.BeforeShellCommandExecute +=
				new LogicNP.FolderViewControl.BeforeShellCommandExecuteHandler(FolderView_BeforeShellCommandExecute);

			// Menu icons come from resource icons converted to images through the shared
			// converter.
			LayoutMenu_DetailsPane.Image = (Image)this.ImageConverter.ConvertTo(Resources.Details, typeof(Image));
			LayoutMenu_NavigationPane.Image = (Image)this.ImageConverter.ConvertTo(Resources.Navigation, typeof(Image));
			LayoutMenu_PreviewPane_Button.Image = (Image)this.ImageConverter.ConvertTo(Resources.Preview, typeof(Image));
			ViewMenu_Layout.Image = (Image)this.ImageConverter.ConvertTo(Resources.Layout, typeof(Image));

			// The location box follows the same folder view, and its key presses feed the shared
			// Escape counter.
			locationComboBox.ShComboBoxControl.SelectionChanged += new LogicNP.ShComboBoxControl.SelectionChangedHandler(ShComboBoxControl_SelectionChanged);
			locationComboBox.ShComboBoxControl.KeyDown += new KeyEventHandler(ShComboBoxControl_KeyDown);
			locationComboBox.ShComboBoxControl.FolderView = this.shortcutFolderViewControl1.VaultTree.FolderView;
		}

		void ShComboBoxControl_KeyDown(object sender, KeyEventArgs e)
		{
			ProcessKeyDownEvent(e);
		}

		/// <summary>
		/// Closes the form on the third consecutive Escape. The first two presses take the counter
		/// from 0 to 1 and then to 2, and the third sees 2 &gt; 1 and calls Close. Any other key
		/// resets the count to zero. Both the file name box and the location box feed this method.
		/// </summary>
		private void ProcessKeyDownEvent(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (_escapeCounter > 1)
				{
					this.Close();
				}
				_escapeCounter++;
			}
			else
			{
				_escapeCounter = 0;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread queued by UpdateFileViewPreview. It decodes the image here
		/// and posts it to RenderPreview on the UI thread. If anything fails, the exception is
		/// swallowed and nothing is posted, so the preview stays empty because
		/// UpdateFileViewPreview already cleared it.
		/// </summary>
		private void RenderFileSystemObjectPreview(object state)
		{
			string fileName = state as string;
			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}

			Image image = null;

			try
			{
				// .btw files are rendered through BtThumbnail, requested at 1024 by 1024. Every
				// other file gets its preview bytes from FilePreviewUtility.
				if (Path.GetExtension(fileName).Equals(".btw", StringComparison.CurrentCultureIgnoreCase))
				{
					BtThumbnail tn = new BtThumbnail(fileName);
					image = tn.GetThumbnailImage(new Size(1024, 1024));
				} 
				else 
				{
					// GDI+ needs a stream-backed Bitmap to keep its stream open. The image is
					// therefore copied into a new Bitmap before the two usings dispose the stream
					// and the temporary bitmap.
					using (var ms = new MemoryStream(FilePreviewUtility.GetPreviewFromFile(fileName)))
					using (var streamImage = new Bitmap(ms))
					{
						image = new Bitmap(streamImage);
					}
				}

				// Posting is skipped when the window handle no longer exists, since BeginInvoke
				// needs a handle.
				if (base.IsHandleCreated)
				{
					this.BeginInvoke(new PreviewRenderDelegate(RenderPreview), new object[] { image });
				}
			}
			catch { }
		}

		/// <summary>
		/// Runs on the UI thread. The previous image is disposed before it is replaced, so repeated
		/// selection changes do not pile up GDI objects. Once closing has begun, the new image is
		/// not attached.
		/// </summary>
		private void RenderPreview(Image previewImage)
		{
			if (!_formClosing)
			{
				if (previewBox.Image != null)
				{
					previewBox.Image.Dispose();
				}
				previewBox.Image = previewImage;
				previewBox.Refresh();
			}
		}

		/// <summary>
		/// Thread-pool counterpart for vault items, queued by UpdateVaultViewPreview. It follows
		/// the same decode-and-post pattern as the file version.
		/// </summary>
		private void RenderVaultObjectPreview(object state)
		{
			VaultItem vaultItem = state as VaultItem;
			if (vaultItem == null)
			{
				return;
			}

			Image previewImage = null;

			// Preview bytes already on the item are decoded directly and copied out of the stream,
			// as in the file case. If they cannot be decoded as a bitmap, FilePreviewUtility
			// builds the image from the item instead.
			if (vaultItem.PreviewData != null && vaultItem.PreviewData.Length > 1)
			{
                try
                {
                    using (var ms = new MemoryStream(vaultItem.PreviewData))
                    using (var streamImage = new Bitmap(ms))
                    {
                        Bitmap image = new Bitmap(streamImage);
                        previewImage = image;
                    }
                }
                catch
                {
                    previewImage = FilePreviewUtility.GetPreviewFromVaultItem(vaultItem);
                }
			}
			else
			{
				// When the item was loaded without its preview property, the revision is fetched
				// again as "path?revision". The four property assignments on the scratch item put
				// those keys into its Keys collection, which is then passed as the list of
				// properties to fetch.
				if (!vaultItem.ContainsKey(VaultItem.Property.PreviewData))
				{
					VaultItem localVaultItem = new VaultItem();
                    localVaultItem.Path = string.Empty;
                    localVaultItem.FileData = null;
                    localVaultItem.PreviewData = null;
                    localVaultItem.Name = string.Empty;
					try
					{
						localVaultItem = Vault.Get(string.Format("{0}?{1}", vaultItem.Path, vaultItem.Revision), localVaultItem.Keys);
                        previewImage = FilePreviewUtility.GetPreviewFromVaultItem(localVaultItem);
					}
                    catch (Exception) { }
				}
				else
				{
					previewImage = FilePreviewUtility.GetPreviewFromVaultItem(vaultItem);
				}
			}

            // Posting is guarded both by the handle check and by a catch, so a form that closes
            // mid-render simply gets no image.
            try
            {
                if (base.IsHandleCreated)
                {
                    this.BeginInvoke(new PreviewRenderDelegate(RenderPreview), new object[] { previewImage });
                }
            }
            catch { }
		}

        /// <summary>
        /// Write-only. It sets the static dialog type shared by all instances.
        /// </summary>
        public DialogType Mode
        {
            set
            {
                _dialogType = value;
            }
        }

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public int VerticalSplitterDistance
		{
			get { return _verticalSplitterDistance; }
			set { _verticalSplitterDistance = value; }
		}

		public IDictionary<string, int> FileViewDetaiViewParameters
		{
			get { return _fileViewDetaiViewParameters; }
			set { _fileViewDetaiViewParameters = value; }
		}

		public string InitialDirectory
		{
			get { return _initialDirectory; }
            set { _initialDirectory = value; }
		}

		/// <summary>
		/// Once the combo box has items, the live selection is returned instead of the stored
		/// value. Negative values are ignored by the setter. FileDialogForm_Load clamps a value
		/// past the end to the last filter.
		/// </summary>
		public int FilterIndex
		{
			get
			{
				if (filterCombobox != null && filterCombobox.Items.Count > 0)
				{
					return filterCombobox.SelectedIndex;
				}
				else
				{
					return _filterIndex;
				}
			}
			set
			{
				if(value >= 0)
					_filterIndex = value;
			}
		}

		public string Filter
		{
			get { return _filter; }
			set { _filter = value; }
		}

		public bool ShowPreview
		{
			get { return _showPreview; }
			set { _showPreview = value; }
		}

		public bool ShowDetails
		{
			get { return _showDetails; }
			set { _showDetails = value; }
		}

		public bool ShowVault
		{
			get { return _showVault; }
			set { _showVault = value; }
		}

		/// <summary>
		/// Before the dialog is shown, a starting file that FileDialogForm_Load navigates to. After
		/// an OK close, the selected path.
		/// </summary>
		public string FileName
		{
			get { return _fileName; }
            set { _fileName = value; }
		}

		public bool CheckFileExists
		{
			get { return _checkFileExists; }
			set { _checkFileExists = value; }
		}

		public bool CheckPathExists
		{
			get { return _checkPathExists; }
			set { _checkPathExists = value; }
		}

		public bool MultiSelect
		{
			get { return _multiSelect; }
			set { _multiSelect = value; }
		}

		public string DefaultExt
		{
			get { return _defaultExt; }
			set { _defaultExt = value; }
		}

		public bool OverwritePrompt
		{
			get { return _overwritePrompt; }
			set { _overwritePrompt = value; }
		}

		public bool CreatePrompt
		{
			get { return _createPrompt; }
			set { _createPrompt = value; }
		}

		/// <summary>
		/// Before showing, starting files. After OK, every selected path, or a single-element array
		/// when MultiSelect is set and one file was opened.
		/// </summary>
		public string[] FileNames
		{
			get { return _fileNames; }
			set { _fileNames = value; }
		}

		public string AcceptButtonText
		{
			get { return _okButtonText; }
			set { _okButtonText = value; }
		}

		public string CancelButtonText
		{
			get { return _cancelButtonText; }
			set { _cancelButtonText = value; }
		}

		public FileDialog.ViewType FileView
		{
			get { return _fileView; }
			set { _fileView = value; }
		}

		public bool ShowBasicView
		{
			get { return _showBasicView; }
			set { _showBasicView = value; }
		}

		/// <summary>
		/// Set from the vault overwrite prompt in VerifyVaultNodeOrFile. It becomes No when the
		/// user declines, or when the target is locked by another user.
		/// </summary>
		VaultOverwritePrompt.VaultDialogResults _vaultOverwriteResult;
		public VaultOverwritePrompt.VaultDialogResults VaultOverwriteResult
		{
			get { return _vaultOverwriteResult; }
		}

		internal ShortcutFolderViewControl ShortCutFolderView
		{
			get { return shortcutFolderViewControl1; }
		}

		internal VaultListControl VaultListView
		{
			get { return vaultListControl; }
		}

		public bool SelectOnlyDirectories
		{
			get { return _selectOnlyDirectories; }
			set { _selectOnlyDirectories = value; }
		}

		/// <summary>
		/// Updated by folder navigation, by folder clicks in directory-only mode, and by a
		/// multi-file OK.
		/// </summary>
		public string SelectedDirectory
		{
			get { return _selectedDirectory; }
		}

		public bool FilterUpdatesExtension
		{
			get { return _filterUpdatesExt; }
			set { _filterUpdatesExt = value; }
		}
		#endregion

		#region public methods
		/// <summary>
		/// Reports whether Vault.Connect succeeds, turning any exception into false.
		/// </summary>
		public bool TestVaultConnection()
		{
			try
			{
				Vault.Connect();
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region Utility
		/// <summary>
		/// Convenience overload that passes true for ignoreLoginOverride.
		/// </summary>
		public static bool HasPotentialPermission(SecurityPermission permission)
		{
			return SecurityManager.Instance.HasPotentialPermission(permission, true);
		}

		public static bool HasPotentialPermission(SecurityPermission permission, bool ignoreLoginOverride)
		{
			return SecurityManager.Instance.HasPotentialPermission(permission, ignoreLoginOverride);
		}

		/// <summary>
		/// bool whether has one list of permissions
		/// </summary>
		/// <param name="permissions"> list of permission</param>
		/// <param name="allowUI">if true will show one message box will ask user to login if the user is not login</param>
		/// <returns></returns>
		public static bool HasPermissions(List<SecurityPermission> permissions, bool allowUI)
		{
			// The last argument is the inverse of allowUI. A failed check with allowUI shows the
			// generic multiple-permissions denial.
			if(SecurityContext.Instance.HasPermissions(null, FileSystemPermission.None, SecurityPermission.None, null, permissions, null, false, !allowUI))
			{
				return true;
			}
			else if(allowUI)
			{
				ShowDenyMessage();
			}
			return false;
		}

		public static bool HasPermission(SecurityPermission permission, bool showMessage)
		{           
			// Same pattern for a single permission. A failed check with showMessage shows a denial
			// that names the permission.
			if (SecurityContext.Instance.HasPermissions(null, FileSystemPermission.None, permission, null, null, null, false, !showMessage))
			{
				return true;
			}
			else if(showMessage)
			{
				ShowDenyMessage(permission);
			}
			return false;
		}

		/// <summary>
		/// Builds the denial text from the current Windows account name and the application name.
		/// With no specific permission, the multiple-permissions text is used; otherwise
		/// permissionText, when given, replaces the permission's display name. The message box is
		/// owned by Instance.
		/// </summary>
		public static void ShowDenyMessage(SecurityPermission permission = SecurityPermission.None,
			SecurityApplication application = SecurityApplication.BitStream, string permissionText = null)
		{
			string message;
			string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
			string applicationName = SecurityPermissions.ApplicationName(application);
			if(permission != SecurityPermission.None)
			{
				message = string.Format(
					Resources.denyMessage, 
					userName, 
					permissionText ?? SecurityPermissions.PermissionName(permission), 
					applicationName);
			}
			else
			{
				message = string.Format(
					Resources.denyMultiplePermissions,
					userName,
					applicationName);
			}
			MessageBox.Show(
				Instance, message, Identity.Product.Name, 
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		#endregion

		#region private methods
		/// <summary>
		/// Refreshes toolbar and menu state after navigation or a view change. This covers the
		/// checked view style, whether a folder can be created here, the back and forward buttons
		/// and their tooltips, the parent button and the history drop-down.
		/// </summary>
		private void UpdateView()
		{
			this.setViewStyleChecked(this.vaultListControl.ViewType);
			LogicNP.FolderViewControl.FOVTreeNode node = this.shortcutFolderViewControl1.VaultTree.SelectedNode;

			// Vault nodes always allow a new folder. Shell nodes allow one only when they are
			// writable file-system folders, judged by their folder, file-system and read-only
			// attributes.
			if (node.IsCustom())
			{
				this.OrganizeMenu_NewFolder.Available = true;
				this.fileBar_CreateFolderButton.Enabled = true;
				this.OrganizeMenu_Separator1.Visible = OrganizeMenu_NewFolder.Available;
			}
			else
			{
				OrganizeMenu_NewFolder.Available =
					FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_FOLDER) &&
					FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_FILESYSTEM) &&
					!FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_READONLY);

				fileBar_CreateFolderButton.Enabled =
						FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_FOLDER) &&
						FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_FILESYSTEM) &&
						!FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_READONLY);
				OrganizeMenu_Separator1.Visible = OrganizeMenu_NewFolder.Available;
			}

			this.locationBar_BackButton.Enabled = this._history.BackwardHistoryAvailable;
			// Newer history entries sit at lower indices in the drop-down. The back tooltip
			// therefore names the item below the checked one, and the forward tooltip names the
			// item above it.
			int i = this.locationBar_HistoryDropDown.DropDownItems.IndexOf(_currentlyChecked);
			if (this.locationBar_BackButton.Enabled)
			{
				this.locationBar_BackButton.ToolTipText = string.Format(Properties.Resources.history_button_tooltip, Properties.Resources.backString,
					this.locationBar_HistoryDropDown.DropDownItems[i + 1].Text);
			}
			else
			{
				this.locationBar_BackButton.ToolTipText = Properties.Resources.backString;
			}

			this.locationBar_ForwardButton.Enabled = this._history.ForwardHistoryAvailable;
			if (this.locationBar_ForwardButton.Enabled)
			{
				this.locationBar_ForwardButton.ToolTipText = string.Format(Properties.Resources.history_button_tooltip, Properties.Resources.forward_string, 
					this.locationBar_HistoryDropDown.DropDownItems[i - 1].Text);           
			}
			else
			{
				this.locationBar_ForwardButton.ToolTipText = Properties.Resources.forward_string;
			}
			// The parent button is disabled only at a node that has no parent.
			this.locationBar_ParentFolderButton.Enabled = (this.shortcutFolderViewControl1.VaultTree.SelectedNode.Parent != null);
			this.locationBar_HistoryDropDown.Enabled = (this._history.BackwardHistoryAvailable || this._history.ForwardHistoryAvailable);
		}

		/// <summary>
		/// Shell namespace paths beginning with "::" and the Desktop and Recent folders are shown
		/// by their shell display name. Any other path is shown as it is.
		/// </summary>
		private string NodeLocationDisplayName(string path)
		{
			if (path.StartsWith("::")
				|| IsPathASpecialFolder(path, LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP)
				|| IsPathASpecialFolder(path, LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT)
				)
			{
				return this.shortcutFolderViewControl1.VaultTree.Utilities.GetDisplayNameFromPIDL(this.shortcutFolderViewControl1.VaultTree.Utilities.PIDLFromPath(path),
					LogicNP.FolderViewControl.DisplayNameFlags.SHGDN_NORMAL);
			}
			else
			{
				return path;
			}
		}

		/// <summary>
		/// Each switch stores the current splitter position for the mode being left and applies the
		/// one saved for the mode being entered. For example, in advanced mode with the splitter
		/// dragged to 250, going basic saves 250 and moves the splitter to 100. Returning to
		/// advanced saves 100 and moves it back to 250.
		/// </summary>
		private void SetBasicView(bool basicView)
		{
			if (basicView)
			{
				shortcutFolderViewControl1.ShowBasicView = true;
				shortcutFolderViewControl1.BorderStyle = BorderStyle.None;
				this._advancedDistance = explorerSplitContainer.SplitterDistance;
				LayoutMenu_AdvancedView_Button.Checked = false;
				LayoutMenu_BasicView_Button.Checked = true;           
				explorerSplitContainer.SplitterDistance = this._basicDistance;
				explorerSplitContainer.BorderStyle = BorderStyle.None;
			}
			else
			{
				shortcutFolderViewControl1.ShowBasicView = false;
				shortcutFolderViewControl1.BorderStyle = BorderStyle.None;
				_basicDistance = explorerSplitContainer.SplitterDistance;
				LayoutMenu_BasicView_Button.Checked = false;
				LayoutMenu_AdvancedView_Button.Checked = true;
				explorerSplitContainer.SplitterDistance = _advancedDistance;
				explorerSplitContainer.BorderStyle = BorderStyle.Fixed3D;
			}
		}

		/// <summary>
		/// Treats text containing * or ? as a filter rather than a file name, and returns true when
		/// it does so. For "C:\Docs\*.btw" the wildcard is at 8 and the last separator at 7, so the
		/// dialog navigates to "C:\Docs\" and the box keeps "*.btw". A pattern equal to one part of
		/// a listed filter selects that filter; otherwise an unlisted temporary filter is applied
		/// to the list.
		/// </summary>
		private bool ProcessFileName_Pattern()
		{
			string text = fileNameComboBox.Text;
			char[] separators = { '*', '?' };
			int pos = text.IndexOfAny(separators);

			if (pos >= 0)
			{
				// A wildcard at position 0 means there is no folder part to navigate to.
				if (pos != 0)
				{
					char[] pathSeparator = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
					int directoryPos = text.LastIndexOfAny(pathSeparator);

					if (directoryPos > -1)
					{
						string folderPath = text.Substring(0, directoryPos + 1);
						ProcessDirectory(folderPath);
					}

					text = Path.GetFileName(text);
					SetFileNameText(text);
				}

				bool found = false;
				foreach (FileDialogForm.FilterType filterType in filterCombobox.Items)
				{
					string filterPattern = filterType.FilterPattern;
					string[] filters = filterPattern.Split(';');
					foreach (string filter in filters)
					{
                        // The break leaves only the inner loop. Scanning goes on through later
                        // filters, so the last filter with a matching part is the one left
                        // selected.
                        if (StringUtility.EqualInvariantCultureIgnoreCase(filter, text))
						{
							filterCombobox.SelectedItem = filterType;                          
							vaultListControl.Filter = filterType;
							found = true;
							break;
						}
					}
				}

				if (!found)
				{
					// The temporary filter goes through the FilterType constructor, so shortcut
					// files are added to it unless the text contains "*.*".
					FileDialogForm.FilterType filterType = new FileDialogForm.FilterType("temp", text);
					vaultListControl.Filter = filterType;
				}
				fileNameComboBox.SelectAll();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Used by ProcessDirectory to select the Desktop by its PIDL when a typed path names it. A
		/// trailing separator is trimmed first; a root such as "C:\", whose directory name is null,
		/// yields null.
		/// </summary>
		private LogicNP.FolderViewControl.PIDL GetSpecialFolderPIDLForPath(string path)
		{
			string tempPath = path;
			if (path.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
				path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				tempPath = Path.GetDirectoryName(path);
				if (tempPath == null)
				{
					return null;
				}
			}
            string DesktopPath = shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPath(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP);
            if (tempPath.Equals(DesktopPath, StringComparison.CurrentCultureIgnoreCase))
			{
				return shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP);
			}
			else
			{
				this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPath(LogicNP.FolderViewControl.SpecialFolders.CSIDL_PERSONAL);
                if (tempPath.Equals(DesktopPath, StringComparison.CurrentCultureIgnoreCase))
				{
					return shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_PERSONAL);
				}
				else
				{
					this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPath(LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT);
                    if (tempPath.Equals(DesktopPath, StringComparison.CurrentCultureIgnoreCase))
					{
						return shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Navigates to a typed or starting folder and returns true when the text named a folder.
		/// Vault paths are walked with VerifyVaultNodeOrFile, after filling the vault tree if that
		/// never happened; when the vault is hidden, false is returned. Disk paths get a trailing
		/// separator so that VerifyDirectoryOrFile treats every segment as a folder, e.g. "C:\Docs"
		/// becomes "C:\Docs\" and verifies to "C:\Docs\".
		/// </summary>
		private bool ProcessDirectory(string directory)
		{
			if (string.IsNullOrEmpty(directory))
			{
				return false;
			}

			string path;
			bool isFile = false;
			LogicNP.FolderViewControl.PIDL pidl;

			if (directory.StartsWith(Constants.VaultPrefix))
			{
				if (this._showVault)
				{
					try
					{
						path = VerifyVaultNodeOrFile(directory, string.Empty, out isFile);
						if (!isFile)
						{
							fileNameComboBox.SelectAll();
							if (!shortcutFolderViewControl1.IsVaultTreeInitialized)
							{
								this.shortcutFolderViewControl1.AddVaultTreeNodes(this.shortcutFolderViewControl1.RootVaultNode, Constants.VaultRootString);
							}

							this.shortcutFolderViewControl1.SelectVaultNodeByPath(path);
						}
					}
					catch (Exception ex)
					{
						Support.HandleException(ex);
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					directory = directory + Path.DirectorySeparatorChar.ToString();
				}

				try
				{
					// Runs synchronously on the UI thread. If a middle folder is missing, the
					// deepest existing ancestor is returned and selected instead, e.g.
					// "C:\Docs\Missing\" lands on "C:\Docs\".
					path = this.VerifyDirectoryOrFile(directory, string.Empty, out isFile);
				}
				catch (PathTooLongException)
				{
					Support.ShowMessage(Resources.tooLongFileName, MessageBoxIcon.Exclamation);
					return false;
				}
				catch (Exception)
				{
					Support.ShowMessage(Resources.invalidCharacterWarning, MessageBoxIcon.Exclamation);
					return false;
				}

				if (!isFile)
				{
					fileNameComboBox.SelectAll();
					// UNC paths are selected by their string. Other paths first try the Desktop
					// PIDL mapping and otherwise fall back to the string.
					if (path.StartsWith(string.Concat(Path.DirectorySeparatorChar, Path.DirectorySeparatorChar)))
					{
						this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(path, true, true);
					}
					else
					{
						pidl = this.GetSpecialFolderPIDLForPath(path);
						if (pidl != null)
						{
							this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(pidl, true, true);
						}
						else
						{
							this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(path, true, true);
						}
					}
				}
			}
			return !isFile;
		}

		/// <summary>
		/// Entry point for the typed name. When FilterUpdatesExtension is set and no extension was
		/// typed, it first applies the selected filter's extension, then processes the box text.
		/// </summary>
		internal void GetFileName()
		{
			if (_filterUpdatesExt && fileNameComboBox.Text != string.Empty && !Path.HasExtension(fileNameComboBox.Text))
			{
				this.UpdateFileExt((((FilterType)filterCombobox.SelectedItem)).FilterPattern);               
			}

			GetFileName(fileNameComboBox.Text);
		}

		/// <summary>
		/// Routes the text to the right handler. Quoted names go to ProcessMultipleFiles and
		/// wildcards to ProcessFileName_Pattern. Absolute texts starting with the vault root take
		/// the synchronous vault walk. Other absolute disk paths, and names relative to a shell
		/// folder, start a background check. In that case path stays empty, so the
		/// OpenVerifiedLocation call at the end returns at once and the worker's completion handler
		/// finishes the job instead.
		/// </summary>
		internal void GetFileName(string fileNames)
		{
			if (string.IsNullOrEmpty(fileNames)) return;

			if (!fileNames.StartsWith("\""))
			{
				if (ProcessFileName_Pattern())
				{                   
					return;
				}

				fileNameComboBox.SelectAll();
				string path = string.Empty;
				bool isFile = false;

				if (fileNames.Contains(Path.VolumeSeparatorChar.ToString()) ||
					fileNames.StartsWith(string.Concat(Path.DirectorySeparatorChar, Path.DirectorySeparatorChar)))
				{
					if (fileNames.StartsWith(Constants.VaultRootString))
					{
						if (this._showVault)
						{
							path = this.VerifyVaultNodeOrFile(fileNames, string.Empty, out isFile);
							if (!isFile)
							{
								shortcutFolderViewControl1.SelectVaultNodeByPath(path);
								this.StopAllVerifyDirectoryOrFileWorkers();
								return;
							}
						}
						else
						{
							return;
						}
					}
					else
					{
						StartVerifyDirectoryOrFileWorkers(fileNames);
					}
				}
				else
				{
					if (!fileNames.StartsWith(Path.DirectorySeparatorChar.ToString()) &&
						!fileNames.StartsWith(Path.AltDirectorySeparatorChar.ToString()))
					{
						// Relative names cannot be resolved inside the virtual Computer or Network
						// folders.
						if (shortcutFolderViewControl1.VaultTree.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DRIVES) ||
							shortcutFolderViewControl1.VaultTree.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_NETWORK))
						{
							Support.HandleException(new Exception(Resources.illegalOperationOnSpecialFolder));
							return;
						}

						// Inside a vault folder, the name is resolved relative to that folder's
						// vault path. A folder name navigates there and cancels any pending disk
						// checks.
						if (shortcutFolderViewControl1.VaultTree.SelectedNode.IsCustom())
						{
							string DesktopPath = (shortcutFolderViewControl1.VaultTree.SelectedNode.UserData as VaultItem).Path;
							path = this.VerifyVaultNodeOrFile(fileNames, DesktopPath, out isFile);
							if (!isFile)
							{
								shortcutFolderViewControl1.SelectVaultNodeByPath(path);
								this.StopAllVerifyDirectoryOrFileWorkers();
								return;
							}
						}
						else
						{                           
							string DesktopPath = shortcutFolderViewControl1.VaultTree.SelectedNode.Path;
							try
							{
								// Relative disk names are made absolute against the current
								// folder, e.g. "..\a.btw" typed in "C:\Docs" becomes "C:\a.btw"
								// before the background check.
								StartVerifyDirectoryOrFileWorkers(Path.GetFullPath(Path.Combine(DesktopPath, fileNames)));
							}
							catch (PathTooLongException)
							{
								Support.ShowMessage(Resources.tooLongFileName, MessageBoxIcon.Exclamation);
							}
							catch (Exception)
							{
								Support.ShowMessage(Resources.invalidCharacterWarning, MessageBoxIcon.Exclamation);
							}
						}
					}
					else
					{
						// Text starting with a separator but not a UNC prefix is rejected as an
						// invalid name.
						Support.ShowMessage(Resources.invalidFileName, MessageBoxIcon.Exclamation);
					}
				}

				OpenVerifiedLocation(path, isFile);
			}
			else
			{
				ProcessMultipleFiles();
			}
		}

		/// <summary>
		/// Acts on a verified path. Folders are selected in the tree and pending checks are
		/// cancelled; files close the dialog through OpenFileAndClose. An empty path, which
		/// verification returns on refusal, cancellation or an unreachable network location, does
		/// nothing. Paths of 259 characters or more are refused with a message.
		/// </summary>
		private void OpenVerifiedLocation(string verifiedpath, bool isFile)
		{
			if (string.IsNullOrEmpty(verifiedpath))
			{
				return;
			}

			if (verifiedpath.Length >= 259)
			{
				Support.ShowMessage(Resources.tooLongFileName, MessageBoxIcon.Exclamation);
				return;
			}

			if (!isFile)
			{
				// A trailing separator is trimmed with GetDirectoryName so the comparison with the
				// selected node's path works, e.g. "C:\Docs\" becomes "C:\Docs". For a root such
				// as "C:\", GetDirectoryName returns null and the path is kept.
				if (verifiedpath.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
					verifiedpath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				{
					string directoryName = Path.GetDirectoryName(verifiedpath);
					if (directoryName != null)
					{
						verifiedpath = directoryName;
					}
				}

				// When the folder is already selected, it is not selected again.
				if (!verifiedpath.Equals(this.ShortCutFolderView.VaultTree.SelectedNode.Path, StringComparison.CurrentCultureIgnoreCase))
				{
					// UNC paths use the three-argument SelectNode, as ProcessDirectory does.
					if (verifiedpath.StartsWith(string.Concat(Path.DirectorySeparatorChar, Path.DirectorySeparatorChar)))
					{
						this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(verifiedpath, true, true);
					}
					else
					{
						this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(verifiedpath, true);
					}
				}
				StopAllVerifyDirectoryOrFileWorkers();
			}
			else
			{
				this.OpenFileAndClose(verifiedpath);
			}
		}

		/// <summary>
		/// Only requests cancellation. Each worker tests CancellationPending between steps, and the
		/// completion handler ignores results marked cancelled.
		/// </summary>
		private void StopAllVerifyDirectoryOrFileWorkers()
		{
			foreach (BackgroundWorker worker in _verifyDirectoryOrFileWorkers)
			{
				if (worker != null && !worker.CancellationPending && worker.IsBusy)
				{
					worker.CancelAsync();
				}
			}
		}

		/// <summary>
		/// For a .lnk name, asks SystemShortCut.Parse for the target using the extensions of the
		/// first filter, e.g. "*.btw;*.lnk" gives "btw" and "lnk". A non-empty target replaces both
		/// the returned path and the box text; otherwise the input comes back unchanged.
		/// </summary>
		private string ParseShourtCutPath(string fileNames)
		{
			string path = fileNames;
			if (!string.IsNullOrEmpty(fileNames) &&
				fileNames.ToLower().EndsWith(FileDialogForm.ShortCutExtension) &&
				filterCombobox != null &&
				filterCombobox.Items != null &&
				filterCombobox.Items.Count > 0)
			{
				FileDialogForm.FilterType filterItem = filterCombobox.Items[0] as FileDialogForm.FilterType;
				if (filterItem != null &&
					!string.IsNullOrEmpty(filterItem.FilterPattern))
				{
					string[] filters = filterItem.FilterPattern.Split(';');
					if (filters != null && filters.Length > 0)
					{
						IList<string> extensions = new List<string>();
						foreach (string ext in filters)
						{
							extensions.Add(ext.Replace("*.", string.Empty));
						}

						string shortcutPath = SystemShortCut.Parse(fileNames, extensions);
						if (!string.IsNullOrEmpty(shortcutPath))
						{
							path = shortcutPath;
							this.SetFileNameText(path);
						}
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Finishes an accepted selection. In directory-only mode the file argument is ignored and
		/// ProcessMultipleFiles builds the result from the box. Otherwise the default extension is
		/// added when none is present, e.g. "C:\Docs\label" with "btw" becomes "C:\Docs\label.btw",
		/// and the path is recorded as a recent document. List workers are stopped before the
		/// dialog closes with OK.
		/// </summary>
		internal void OpenFileAndClose(string file)
		{
			if (SelectOnlyDirectories)
			{
				ProcessMultipleFiles();
			}
			else
			{
				if (!string.IsNullOrEmpty(_defaultExt) && !Path.HasExtension(file))
				{
					file = Path.ChangeExtension(file, _defaultExt);
				}

				this.AddRecentDocument(file);
				this._fileName = file;
				if (_multiSelect)
				{
					_fileNames = new string[1];
					_fileNames[0] = file;
				}
			}

			vaultListControl.StopBackgroundWorkers();
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Rejects names containing ? &lt; &gt; | : or a double quote, and shows the warning itself
		/// so callers only need to return. Because the colon is included, callers apply it to
		/// single names or segments, never to a full path with a drive letter.
		/// </summary>
		internal bool fileNameContainsInvalidChars(string fileName)
		{
			string[] invalidStr = { "?", "<", ">", "|", ":", "\"" };
			foreach (string str in invalidStr)
			{
				if (fileName.Contains(str))
				{
					Support.ShowMessage(Resources.invalidCharacterWarning, MessageBoxIcon.Exclamation);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Walks a vault path one "/" segment at a time, with verifiedPath holding the part
		/// confirmed so far. A path that starts with the vault root restarts from the root. Each
		/// folder segment found by IsVaultNode recurses on the remainder, ".." steps back one
		/// level, and a missing folder ends the walk at the deepest verified folder. The last
		/// segment decides the outcome: an existing folder navigates there, while an existing file
		/// or an acceptable new name returns with isFile true.
		/// </summary>
		private string VerifyVaultNodeOrFile(string path, string verifiedPath, out bool isFile)
		{
			if (string.IsNullOrEmpty(path))
			{
				isFile = false;
				return verifiedPath;
			}

			if (path.StartsWith(Constants.VaultRootString))
			{
				return VerifyVaultNodeOrFile(path.Substring(Constants.VaultRootLength), Constants.VaultRootString, out isFile);
			}

			int separatorPos = path.IndexOf("/");
			string itemName = string.Empty;

			if (separatorPos == -1)
			{
				// ".." cuts verifiedPath at its last "/", but never shorter than the vault root
				// itself.
				if (path == "..")
				{
					string tmpPath = verifiedPath == Constants.VaultRootString ? verifiedPath :
						verifiedPath.Substring(0, (verifiedPath.LastIndexOf("/") < Constants.VaultRootLength) ? Constants.VaultRootLength : verifiedPath.LastIndexOf("/"));
					isFile = false;
					return tmpPath;
				}

				string itemPath;
				// IsVaultNode returns true only for folders, but fills itemPath for any matching
				// name. An empty itemPath after a false result therefore means nothing by that
				// name exists.
				if (IsVaultNode(path, verifiedPath, out itemPath))
				{
					isFile = false;
					return itemPath;
				}

				if (fileNameContainsInvalidChars(path))
				{
					isFile = false;
					return verifiedPath;
				}

				if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(path)))
				{
					Support.ShowMessage(Resources.invalidFileName, MessageBoxIcon.Exclamation);
					isFile = false;
					return verifiedPath;
				}

				// An existing file. In save mode with OverwritePrompt the user must confirm, and
				// CanCheckOut refuses a file locked by someone else.
				if (!string.IsNullOrEmpty(itemPath))
				{
					if (_dialogType == DialogType.Save && _overwritePrompt)
					{
						VaultOverwritePrompt dialog = new Seagull.Librarian.VaultOverwritePrompt(string.Format(Resources.vaultOverwritePrompt, path), this.Text);
						if (dialog.ShowDialog() == VaultOverwritePrompt.VaultDialogResults.No)
						{
							isFile = false;
							return verifiedPath;
						}
						else
						{
							if (this.CanCheckOut(itemPath))
							{
								this._vaultOverwriteResult = dialog.DialogResult;
							}
							else
							{
								_vaultOverwriteResult = VaultOverwritePrompt.VaultDialogResults.No;
								isFile = false;
								return verifiedPath;
							}
						}
					}
					isFile = true;
					return itemPath;
				}
				else
				{
					// With a default extension and none typed, the name with the extension is also
					// looked up, e.g. "label" becomes "label.btw". That extended name is kept for
					// the new-file handling below even when nothing matched.
					if (!string.IsNullOrEmpty(_defaultExt) && !Path.HasExtension(path))
					{
						string tmpPath = Path.ChangeExtension(path, _defaultExt);
						if (IsVaultNode(tmpPath, verifiedPath, out itemPath))
						{
							isFile = false;
							return itemPath;
						}
						else
						{
							if (!string.IsNullOrEmpty(itemPath))
							{
								if (_dialogType == DialogType.Save && _overwritePrompt)
								{
									VaultOverwritePrompt dialog = new Seagull.Librarian.VaultOverwritePrompt(string.Format(Resources.vaultOverwritePrompt, itemPath), this.Text);
									if (dialog.ShowDialog() == VaultOverwritePrompt.VaultDialogResults.No)
									{
										_vaultOverwriteResult = VaultOverwritePrompt.VaultDialogResults.No;
										isFile = false;
										return verifiedPath;
									}
									else
									{
										if (this.CanCheckOut(itemPath))
										{
											this._vaultOverwriteResult = dialog.DialogResult;
										}
										else
										{
											_vaultOverwriteResult = VaultOverwritePrompt.VaultDialogResults.No;
											isFile = false;
											return verifiedPath;
										}
									}
								}
								isFile = true;
								return itemPath;
							}
						}
						path = tmpPath;
					}

					// A new file. Save mode accepts it after the optional create prompt. Open mode
					// refuses it when CheckFileExists is set.
					string filePath = VaultPath.Combine(verifiedPath, path);
					if (_dialogType == DialogType.Save)
					{
						if (_createPrompt)
						{
							if (MessageBox.Show(
								this,
								string.Format(Resources.createFileCaption, filePath),
								Resources.saveAs,
								MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
								== DialogResult.No)
							{
								isFile = false;
								return verifiedPath;
							}
						}

						isFile = true;
						return filePath;
					}
					else
					{
						if (_createPrompt)
						{
							if (MessageBox.Show(
								this,
								string.Format(Resources.createFileCaption, filePath),
								this.Text,
								MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
								== DialogResult.No)
							{
								isFile = false;
								return verifiedPath;
							}
						}

						if (_checkFileExists)
						{
							string msg = string.Format(Resources.fileDoesNotExist, filePath);
							MessageBox.Show(this, msg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							isFile = false;
							return verifiedPath;
						}

						isFile = true;
						return filePath;
					}
				}
			}
			else
			{
				// Middle segment: only folders can be walked through. With CheckPathExists a
				// missing one is reported; either way the walk ends at the deepest verified
				// folder.
				itemName = path.Substring(0, separatorPos);
				if (itemName == "..")
				{
					string tmpPath = verifiedPath == Constants.VaultRootString ? verifiedPath :
						verifiedPath.Substring(0, (verifiedPath.LastIndexOf("/") < Constants.VaultRootLength) ? Constants.VaultRootLength : verifiedPath.LastIndexOf("/"));
					return VerifyVaultNodeOrFile(path.Substring(separatorPos + 1), tmpPath, out isFile);
				}

				string itemPath;
				if (IsVaultNode(itemName, verifiedPath, out itemPath))
				{
					return VerifyVaultNodeOrFile(path.Substring(separatorPos + 1), itemPath, out isFile);
				}

				string parentPath = VaultPath.Combine(verifiedPath, itemName);

				if (_checkPathExists)
				{
					string msg = string.Format(Resources.pathDoesNotExist, parentPath);
					MessageBox.Show(this, msg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}

				isFile = false;
				return verifiedPath;
			}
		}

		/// <summary>
		/// Refuses only when the item is locked by a different Windows account, compared
		/// case-insensitively. An unlocked item, a null result or a failed lookup all allow the
		/// overwrite.
		/// </summary>
		private bool CanCheckOut(string path)
		{
			try
			{
				VaultItem item = Vault.Get(path, VaultItem.Property.LockUser);
				if (item != null && !string.IsNullOrEmpty(item.LockUser))
				{
					string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

					if (!StringUtility.EqualInvariantCultureIgnoreCase(item.LockUser, userName))
					{
						Support.ShowMessage(Resources.fileLockedError, MessageBoxIcon.Error);
						return false;
					}
				}
			}
			catch { }
			return true;
		}

		/// <summary>
		/// Lists location and matches names case-insensitively. The three assignments on the
		/// scratch item put Path, SHA and Name into its Keys, which limits the properties fetched
		/// for the listing. A matching folder returns true. A matching file returns false with
		/// itemPath set. No match, or a listing error, returns false with itemPath empty.
		/// </summary>
		private bool IsVaultNode(string itemName, string location, out string itemPath)
		{
			itemPath = String.Empty;
			VaultItem vitem = new VaultItem();
            vitem.Path = string.Empty;
		    vitem[VaultItem.Property.SHA] = null;
            vitem.Name = string.Empty;

			try
			{
				IEnumerable<VaultItem.Property> propertiesWanted = vitem.Keys;
				foreach (VaultItem item in Vault.GetDirectoryListing(location, Librarian.Core.ListingFlags.Item | Librarian.Core.ListingFlags.File | Librarian.Core.ListingFlags.Directory, propertiesWanted, false))
				{
					if (item.Name.Equals(itemName, StringComparison.CurrentCultureIgnoreCase))
					{
						itemPath = item.Path;
						return item.IsDirectory;
					}
				}
			}
			catch (Exception ex)
			{
				Support.HandleException(ex);
			}
			return false;
		}

		/// <summary>
		/// Each check runs on its own cancellable worker, kept in the list so that later navigation
		/// or closing can cancel it.
		/// </summary>
		private void StartVerifyDirectoryOrFileWorkers(string fileNames)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.RunWorkerCompleted += this.VerifyDirectoryOrFileWorker_RunWorkerCompleted;
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += this.VerifyDirectoryOrFileWorker_DoWork;
			_verifyDirectoryOrFileWorkers.Add(worker);
			worker.RunWorkerAsync(fileNames);
		}

		/// <summary>
		/// Runs the disk walk off the UI thread and turns path exceptions into messages shown
		/// through ThreadSafeMessageBox. The result is reported as cancelled whenever cancellation
		/// was requested during the walk, so the completion handler drops it even though a path was
		/// computed.
		/// </summary>
		private void VerifyDirectoryOrFileWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			bool isFile = false;
			string currentpath = null;
			var worker = sender as BackgroundWorker;

			try
			{
				currentpath = VerifyDirectoryOrFile(e.Argument as string, string.Empty, out isFile, worker);
			}
			catch (PathTooLongException)
			{
				ThreadSafeMessageBox(Resources.tooLongFileName, Identity.Product.Name,
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation, worker.CancellationPending);
				e.Cancel = true;
				return;
			}
			catch (Exception)
			{
				ThreadSafeMessageBox(Resources.invalidCharacterWarning, Identity.Product.Name,
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation, worker.CancellationPending);
				e.Cancel = true;
				return;
			}

			var returnResult = new ReturnStateRunWorkerCompleted()
			{
				IsFile = isFile,
				Path = currentpath
			};

			e.Result = returnResult;
			// A missing worker is treated as cancelled.
			e.Cancel = (worker != null) ? worker.CancellationPending : true;
		}

		/// <summary>
		/// Runs on the UI thread. Cancelled checks are ignored; otherwise the verified path is
		/// opened.
		/// </summary>
		private void VerifyDirectoryOrFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				return;
			}

			var verifyResult = e.Result as ReturnStateRunWorkerCompleted;
			if (verifyResult != null)
			{
				this.OpenVerifiedLocation(verifyResult.Path, verifyResult.IsFile);
			}
		}

		/// <summary>
		/// Synchronous overload. The unstarted worker never has a pending cancellation, so the walk
		/// runs to the end.
		/// </summary>
		private string VerifyDirectoryOrFile(string path, string verifiedPath, out bool isFile)
		{
			return VerifyDirectoryOrFile(path, verifiedPath, out isFile, new BackgroundWorker());
		}

		/// <summary>
		/// Disk counterpart of VerifyVaultNodeOrFile, splitting on the directory separator. For
		/// "C:\Docs\label" from an empty verifiedPath: "C:\" exists, so it recurses with
		/// "Docs\label" and "C:\"; "C:\Docs\" exists, so it recurses with "label" and "C:\Docs\".
		/// The last segment is then checked in turn as a folder, an existing file, the name with
		/// the default extension, and finally a new file. An empty return means the check was
		/// cancelled or a network location was unreachable.
		/// </summary>
		private string VerifyDirectoryOrFile(string path, string verifiedPath, out bool isFile, BackgroundWorker worker)
		{
			isFile = false;
			if (string.IsNullOrEmpty(path))
			{
				return verifiedPath;
			}

			if (worker.CancellationPending)
			{
				return string.Empty;
			}

			// UNC paths: "\\server\share\dir" splits at the separator after position 2 into
			// "\\server" and "share\dir". The rest is then walked below the computer name.
			if (path.StartsWith(string.Concat(Path.DirectorySeparatorChar, Path.DirectorySeparatorChar)))     // UNC Directory
			{
				int separatorPos = path.IndexOf(Path.DirectorySeparatorChar, 2);

				// A bare "\\server" is accepted only when the share check passes.
				if (separatorPos == -1)
				{
					if (!NetworkShareUtility.HaveAccessToShare(path))
					{
						return string.Empty;
					}

					return path;
				}

				string computerName = path.Substring(0, separatorPos);
				string shareAndPath = path.Substring(separatorPos + 1);

				string verifiedUNCPath = VerifyDirectoryOrFile(shareAndPath, computerName, out isFile, worker);
				// If anything beyond the computer name was verified, that path is returned.
				// Otherwise the server itself is probed with a 20-second limit before the computer
				// name is returned.
				if (verifiedUNCPath.ToLower() != computerName.ToLower())
				{
					return verifiedUNCPath;
				}

				if (worker.CancellationPending)
				{
					return string.Empty;
				}

				// in case of server not available, stop the operation
				bool serverIsAvailable = NetworkShareUtility.AsyncCall(NetworkShareUtility.HaveAccessToShare, TimeSpan.FromSeconds(20), computerName);
				if (!serverIsAvailable)
				{
					return string.Empty;
				}

				return computerName;
			}
			else
			{
				int separatorPos = path.IndexOf(Path.DirectorySeparatorChar);

				if (separatorPos == -1)
				{
					if (fileNameContainsInvalidChars(path))
					{
						isFile = false;
						return verifiedPath;
					}

					if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(path)))
					{
						ThreadSafeMessageBox(Resources.invalidFileName, Identity.Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, worker.CancellationPending);
						isFile = false;
						return verifiedPath;
					}

					string filePath = Path.Combine(verifiedPath, path);
					string defaultFile = string.Empty;
					if (!string.IsNullOrEmpty(_defaultExt) && !Path.HasExtension(filePath))
					{
						defaultFile = Path.ChangeExtension(filePath, _defaultExt);
					}


					// The repeated CancellationPending tests make a cancelled walk take the first
					// branch and return quickly. DoWork then marks the result cancelled, so it is
					// discarded.
					if (worker.CancellationPending || Directory.Exists(filePath))
					{
						isFile = false;
						return filePath;
					}

					// An existing file. In save mode with OverwritePrompt, answering No returns
					// the parent folder, so the dialog stays open on it.
					if (worker.CancellationPending || File.Exists(filePath))
					{     
						if (_dialogType == DialogType.Save && _overwritePrompt)
						{
							if (ThreadSafeMessageBox(
								string.Format(Resources.fileReplacePrompt, filePath), 
								this.Text,
								MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, worker.CancellationPending) == DialogResult.No)
							{
								isFile = false;
								return verifiedPath;
							}
						}
						isFile = true;
						return filePath;
					}

					// Next comes the name with the default extension, e.g. "C:\Docs\label.btw"
					// when "C:\Docs\label" does not exist and the default is "btw".
					if (worker.CancellationPending || (!string.IsNullOrEmpty(defaultFile) && File.Exists(defaultFile)))
					{
						if (_dialogType == DialogType.Save && _overwritePrompt)
						{
							if (ThreadSafeMessageBox(
								string.Format(Resources.fileReplacePrompt,defaultFile),
								this.Text,
								MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, worker.CancellationPending) == DialogResult.No)
							{
								isFile = false;
								return verifiedPath;
							}
						}
						isFile = true;
						return defaultFile;
					}

					// Nothing exists under either name. A new file takes the default extension
					// when one applies.
					if (!string.IsNullOrEmpty(defaultFile))
					{
						filePath = defaultFile;
					}


					if (_dialogType == DialogType.Save)
					{
						if (_createPrompt)
						{
							if (ThreadSafeMessageBox(
								string.Format(Resources.createFileCaption, filePath),
								Resources.open,
								MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, worker.CancellationPending)
								== DialogResult.No)
							{
								isFile = false;
								return verifiedPath;
							}
						}

						isFile = true;
						return filePath;
					}
					else
					{
						if (_createPrompt)
						{
							if (ThreadSafeMessageBox(
								string.Format(Resources.createFileCaption, filePath),
								this.Text,
								MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, worker.CancellationPending)
								== DialogResult.No)
							{
								isFile = false;
								return verifiedPath;
							}
						}

						if (_checkFileExists)
						{
							ThreadSafeMessageBox(string.Format(Resources.fileDoesNotExist, filePath), this.Text,
								MessageBoxButtons.OK, MessageBoxIcon.Exclamation, worker.CancellationPending);
							isFile = false;
							return verifiedPath;
						}

						isFile = true;
						return filePath;
					}
				}
				else
				{
					// A middle segment keeps its trailing separator, so Path.Combine yields a
					// folder path such as "C:\Docs\". A missing folder ends the walk at the
					// deepest existing one.
					string directory = path.Substring(0, (separatorPos + 1));
					string parentPath = Path.Combine(verifiedPath, directory);

					if (worker.CancellationPending || Directory.Exists(parentPath))
					{
						return VerifyDirectoryOrFile(path.Substring(separatorPos + 1), parentPath, out isFile, worker);
					}
					else
					{
						if (_checkPathExists)
						{
							ThreadSafeMessageBox(string.Format(Resources.pathDoesNotExist, parentPath), this.Text,
								MessageBoxButtons.OK, MessageBoxIcon.Exclamation, worker.CancellationPending);
						}
						isFile = false;
						return verifiedPath;
					}
				}
			}
		}

		/// <summary>
		/// Called from a worker thread, it re-invokes itself synchronously on the UI thread and
		/// returns the user's answer. It shows nothing and returns None when the form is disposed
		/// or canceled is true. Callers pass the worker's cancellation state as it was at the call.
		/// Since None never equals No, a suppressed Yes/No prompt counts as acceptance.
		/// </summary>
		private DialogResult ThreadSafeMessageBox(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon, bool canceled)
		{
			if (base.InvokeRequired)
			{
				return (DialogResult)base.Invoke(
					new MessageBoxDelegate(ThreadSafeMessageBox),
					new object[] { msg, title, buttons, icon, canceled });
			}
			else
			{
				if (!base.IsDisposed && !canceled)
				{
					return MessageBox.Show(
						this, msg, title,
						buttons, icon);
				}
				else
				{
					return DialogResult.None;
				}
			}
		}

		/// <summary>
		/// Parses the quoted list that UpdateFileNameText writes. ""a.btw" "b.btw"" loses its outer
		/// quotes and splits on "" "" into a.btw and b.btw. Each name is combined with the selected
		/// directory, or with the vault folder path when a vault node is selected, and gets the
		/// default extension when it has none.
		/// </summary>
		private void ProcessMultipleFiles()
		{
			string files = this.fileNameComboBox.Text;
			string directory = string.Empty;
			bool ignoreFileExtension = false;
			if (SelectOnlyDirectories)
			{
				directory = _selectedDirectory;
			}
			else
			{
				if (shortcutFolderViewControl1.VaultTree.SelectedNode.IsCustom())
				{
					ignoreFileExtension = true;
					directory = (shortcutFolderViewControl1.VaultTree.SelectedNode.UserData as VaultItem).Path;
				}
				else
				{
					directory = shortcutFolderViewControl1.VaultTree.SelectedNode.Path;
				}
			}

			// Fewer than three characters cannot hold a quoted name, and the text must end with a
			// quote.
			if (files.Length < 3)
			{
				Support.ShowMessage(Resources.invalidFileName, MessageBoxIcon.Exclamation);
				return;
			}

			if (!files.EndsWith("\""))
			{
				Support.ShowMessage(Resources.invalidFileName, MessageBoxIcon.Exclamation);
				return;
			}

			string[] files2 = files.Substring(1, files.Length - 2).Split(new string[] { "\" \"" }, StringSplitOptions.RemoveEmptyEntries);
			List<string> list = new List<string>();
			foreach (string file in files2)
			{
				if (!string.IsNullOrEmpty(file))
				{
					// A single invalid name aborts the whole list after the warning.
					if (fileNameContainsInvalidChars(file))
					{
						return;
					}

					string path = ignoreFileExtension ? VaultPath.Combine(directory, file) : Path.Combine(directory, file);
					if (!string.IsNullOrEmpty(_defaultExt) && !Path.HasExtension(path))
					{
						path = Path.ChangeExtension(path, _defaultExt);
					}

					// With CheckFileExists, missing entries are skipped silently. If none remain,
					// the dialog stays open without a message.
					if (_checkFileExists && (ignoreFileExtension && !Vault.Exists(path) || !ignoreFileExtension && !File.Exists(path)))
						continue;

					list.Add(path);
				}
			}

			// The first entry also becomes FileName, and the directory used becomes
			// SelectedDirectory.
			if (list.Count > 0)
			{
				this._fileNames = list.ToArray();
				this._fileName = list[0];
				this._selectedDirectory = directory;
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Fills the details pane with size, created and modified times for a disk file. If
		/// FileInfo fails, for instance for a missing file, the three rows are still added with
		/// empty values.
		/// </summary>
		private void SetFileDetails(string path)
		{
			ListViewItem.ListViewSubItem value = new ListViewItem.ListViewSubItem();
			ListViewItem.ListViewSubItem created = new ListViewItem.ListViewSubItem();
			ListViewItem.ListViewSubItem modified = new ListViewItem.ListViewSubItem();
			ListViewItem size = new ListViewItem(Resources._Size);
			ListViewItem createTime = new ListViewItem(Resources.createdString);
			ListViewItem modifiedTime = new ListViewItem(Resources.dateModifiedString);

			detailsListView.Items.Clear();
			try
			{
				FileInfo fileInfo = new FileInfo(path);
				value.Text = Utility.ToHumanReadableBytes(fileInfo.Length);
				created.Text = fileInfo.CreationTime.ToString();
				modified.Text = fileInfo.LastWriteTime.ToString();
			}
			catch
			{
				value.Text = String.Empty;
				created.Text = String.Empty;
				modified.Text = String.Empty;
			}

			size.SubItems.Add(value);
			createTime.SubItems.Add(created);
			modifiedTime.SubItems.Add(modified);

			detailsListView.Items.Add(size);
			detailsListView.Items.Add(createTime);
			detailsListView.Items.Add(modifiedTime);
		}

		/// <summary>
		/// Vault items show only size and modified time.
		/// </summary>
		private void SetVaultItemDetails(VaultItem item)
		{
			detailsListView.Items.Clear();
			ListViewItem size = new ListViewItem(Resources._Size);
			ListViewItem.ListViewSubItem value = new ListViewItem.ListViewSubItem();
			size.SubItems.Add(value);
			ListViewItem modifiedTime = new ListViewItem(Resources.dateModifiedString);
			ListViewItem.ListViewSubItem modified = new ListViewItem.ListViewSubItem();
			modifiedTime.SubItems.Add(modified);

			value.Text = Utility.ToHumanReadableBytes(item.Size);
			modified.Text = item.ModifiedTime.ToString();

			detailsListView.Items.Add(size);
			detailsListView.Items.Add(modifiedTime);
		}

		/// <summary>
		/// Copies the list selection into the file name box. One file gives its name; several give
		/// the quoted form that ProcessMultipleFiles parses, e.g. "\"a.btw\" \"b.btw\"". Folders
		/// are skipped, and in directory-only mode the box is left unchanged.
		/// </summary>
		internal void UpdateFileNameText()
		{
			if (vaultListControl.FileViewVisible)
			{
				if (vaultListControl.SelectedCount == 1)
				{
					foreach (LogicNP.FileViewControl.ListItem item in vaultListControl.SelectedFileItems)
					{
						if (!item.IsFolder())
						{
							if(Instance.SelectOnlyDirectories)
							{
								break;
							}
							fileNameComboBox.SelectedIndex = -1;
							SetFileNameText(Path.GetFileName(item.Path));
						}
					}
				}
				else if (vaultListControl.SelectedCount > 1)
				{
					string[] filenames = new string[vaultListControl.SelectedCount];
					int index = 0;
					foreach (LogicNP.FileViewControl.ListItem item in vaultListControl.SelectedFileItems)
					{
						if (!item.IsFolder())
						{
							filenames[index++] = Path.GetFileName(item.Path);
						}
					}
					if (Instance.SelectOnlyDirectories)
					{
						return;
					}
					SetFileNameText("\"" + string.Join("\" \"", filenames) + "\"");
				}
			}
			else
			{
				if (vaultListControl.SelectedCount == 1)
				{
					foreach (ListViewItem item in vaultListControl.SelectedVaultItems)
					{
						VaultItem vaultItem = item.Tag as VaultItem;

						if (vaultItem != null && !vaultItem.IsDirectory)
						{                          
							SetFileNameText(vaultItem.Name);
						}
						else
						{
							ClearPreviewWindow();
						}
					}
				}
				else if (vaultListControl.SelectedCount > 1)
				{
					string[] filenames = new string[vaultListControl.SelectedCount];
					int index = 0;
					foreach (ListViewItem item in vaultListControl.SelectedVaultItems)
					{
						VaultItem vaultItem = item.Tag as VaultItem;

						if (vaultItem != null && !vaultItem.IsDirectory)
						{
							filenames[index++] = vaultItem.Name;
						}
					}
					SetFileNameText("\"" + string.Join("\" \"", filenames) + "\"");
					ClearPreviewWindow();
				}
			}
		}

		/// <summary>
		/// Picks the preview method by which of the two list views is visible.
		/// </summary>
		internal void UpdatePreviewWindow()
		{
			if (vaultListControl.FileViewVisible)
			{
				UpdateFileViewPreview();
			}
			else
			{
				UpdateVaultViewPreview();
			}
		}

		/// <summary>
		/// For a single file, Open becomes the accept button, the old image is cleared and decoding
		/// is queued when the preview pane is on, and details are filled when that pane is on. A
		/// single folder removes the accept button, except in directory-only mode, where the folder
		/// becomes SelectedDirectory. Multiple selection, no selection or any exception clears the
		/// panes.
		/// </summary>
		private void UpdateFileViewPreview()
		{
			try
			{
				if (vaultListControl.SelectedCount == 1)
				{
					foreach (LogicNP.FileViewControl.ListItem item in vaultListControl.SelectedFileItems)
					{
						if (!item.IsFolder())
						{
							this.SetFocusOnOpenButton(true);

							if (LayoutMenu_PreviewPane_Button.Checked)
							{
								if (previewBox.Image != null)
								{
									previewBox.Image.Dispose();
									previewBox.Image = null;
								}
								previewBox.BackColor = Color.FromArgb(112, 112, 112);
								if (previewBox.SizeMode != PictureBoxSizeMode.Zoom)
								{
									previewBox.SizeMode = PictureBoxSizeMode.Zoom;
								}
								ThreadPool.QueueUserWorkItem(new WaitCallback(this.RenderFileSystemObjectPreview), item.Path);
							}

							if (LayoutMenu_DetailsPane.Checked)
							{
								SetFileDetails(item.Path);
							}
						}
						else
						{
							if (!SelectOnlyDirectories)
							{
								this.SetFocusOnOpenButton(false);
							}
							else
							{
								SetFocusOnOpenButton(true);
								this._selectedDirectory = item.Path;
							}
							ClearPreviewWindow();
						}
					}
				}
				else if (vaultListControl.SelectedCount > 1)
				{
					this.SetFocusOnOpenButton(true);
					ClearPreviewWindow();
				}
				else
				{
					ClearPreviewWindow();
				}
			}
			catch
			{
				ClearPreviewWindow();
			}
		}

		/// <summary>
		/// Vault counterpart of UpdateFileViewPreview. A single file queues
		/// RenderVaultObjectPreview and fills details; a folder or several items clear the panes.
		/// </summary>
		private void UpdateVaultViewPreview()
		{
			if (vaultListControl.SelectedCount == 1)
			{
				foreach (ListViewItem item in vaultListControl.SelectedVaultItems)
				{
					VaultItem vaultItem = item.Tag as VaultItem;

					if (vaultItem != null && !vaultItem.IsDirectory)
					{
						if (LayoutMenu_PreviewPane_Button.Checked)
						{
							if (previewBox.SizeMode != PictureBoxSizeMode.Zoom)
							{
								previewBox.SizeMode = PictureBoxSizeMode.Zoom;
							}
							previewBox.BackColor = Color.FromArgb(112, 112, 112);
							if (previewBox.Image != null)
							{
								previewBox.Image.Dispose();
								previewBox.Image = null;
							}

							ThreadPool.QueueUserWorkItem(new WaitCallback(this.RenderVaultObjectPreview), vaultItem);
						}
						if (LayoutMenu_DetailsPane.Checked)
						{
							this.SetVaultItemDetails(vaultItem);
						}
					}
					else
					{
						ClearPreviewWindow();
					}
				}
			}
			else if (vaultListControl.SelectedCount > 1)
			{
				this.SetFocusOnOpenButton(true);
				ClearPreviewWindow();
			}
			else
			{
				ClearPreviewWindow();
			}
		}

		/// <summary>
		/// Disposes the current image before dropping it, since a PictureBox does not dispose an
		/// image it is given.
		/// </summary>
		private void ClearPreviewWindow()
		{
			this.detailsListView.Items.Clear();
			if (previewBox.Image != null)
			{
				previewBox.Image.Dispose();
			}
			previewBox.Image = null;
		}

		/// <summary>
		/// Rebuilds the history drop-down from scratch. Each location is inserted at index 0, so
		/// the last element of the list ends up on top and is marked current with a check, bold
		/// font and arrow. Paths starting with "::" are shown by their shell display name.
		/// </summary>
		internal void UpdateHistoryList()
		{
			locationBar_HistoryDropDown.DropDownItems.Clear();
			string[] locationList = _history.GetLocationList();
			if(locationList != null)
			{
				for (int i = 0; i < locationList.Length; i++)
				{
					string path = locationList[i];
					ToolStripMenuItem tsmi = new ToolStripMenuItem();
					tsmi.Tag = path;
					if (path.StartsWith(new String(Path.VolumeSeparatorChar, 2)))
					{
						LogicNP.FolderViewControl.PIDL pidl =
					 	shortcutFolderViewControl1.VaultTree.Utilities.PIDLFromPath(path);
						tsmi.Text = shortcutFolderViewControl1.VaultTree.Utilities.GetDisplayNameFromPIDL(pidl,
							LogicNP.FolderViewControl.DisplayNameFlags.SHGDN_NORMAL);
					}
					else
					{
						tsmi.Text = this.NodeLocationDisplayName(path);
					}
					tsmi.CheckOnClick = true;
					tsmi.ImageTransparentColor = Color.Black;
					tsmi.Click += new EventHandler(this.HistoryMenuItem_Click);
					locationBar_HistoryDropDown.DropDownItems.Insert(0, tsmi);
				}

				this._currentlyChecked = locationBar_HistoryDropDown.DropDownItems[0] as ToolStripMenuItem;

				this._currentlyChecked.Checked = true;
				this._currentlyChecked.Image = Resources.NavForward;
				this._currentlyChecked.Font = new Font(_currentlyChecked.Font, FontStyle.Bold);
			}
		}

		/// <summary>
		/// Keeps at most 20 entries, oldest first. Trimming happens before the duplicate check, so
		/// with 20 entries, adding a path already present still drops the oldest and leaves 19,
		/// while a new path brings the count back to 20.
		/// </summary>
		private void AddRecentDocument(string path)
		{
			while (this._recentDocs.Count >= 20)
			{
				this._recentDocs.RemoveAt(0);
			}

			if (!this._recentDocs.Contains(path))
			{
				this._recentDocs.Add(path);
			}
		}

		/// <summary>
		/// Without an accept button, Enter no longer clicks Open through the form.
		/// </summary>
		internal void SetFocusOnOpenButton(bool set)
		{
			if (set)
			{
				this.AcceptButton = this.buttonOpen;
			}
			else
			{
				this.AcceptButton = null;
			}
		}

		internal void SetFocusOnCancelButton(bool set)
		{
			if (set)
			{
				this.CancelButton = this.buttonCancel;
			}
			else
			{
				this.CancelButton = null;
			}
		}

		/// <summary>
		/// Asks the node for just that attribute and tests the flag in the result.
		/// </summary>
		private static bool HasAttribute(LogicNP.FolderViewControl.FOVTreeNode node, LogicNP.FolderViewControl.NodeAttributes attribute)
		{
			return ((node.GetAttributes(attribute) & attribute) != 0);
		}

		private static bool HasAttribute(LogicNP.FileViewControl.ListItem item, LogicNP.FileViewControl.ItemAttributes attribute)
		{
			return ((item.GetAttributes(attribute) & attribute) != 0);
		}

		/// <summary>
		/// Sets the organize-menu items for a shell folder from its attributes. Folders on CD-ROM
		/// or unknown drives lose cut, copy, paste, delete, rename and new folder; any failure of
		/// the drive lookup is ignored. For Desktop, Computer, Network and Documents, the move,
		/// copy, delete and rename attributes decide those items. Focus then goes back to the
		/// folder tree.
		/// </summary>
		private void SetFileOptionsBasedOnFolder(LogicNP.FolderViewControl.FOVTreeNode node)
		{
			OrganizeMenu_NewFolder.Available =
				FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_FOLDER) &&
				FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_FILESYSTEM) &&
				!FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_READONLY);
			OrganizeMenu_Separator1.Available = OrganizeMenu_NewFolder.Available;
			try
			{
				if (this.shortcutFolderViewControl1.VaultTree.Utilities.GetDriveType(Path.GetPathRoot(node.Path)) == LogicNP.FolderViewControl.DriveType.CDRom ||
					this.shortcutFolderViewControl1.VaultTree.Utilities.GetDriveType(Path.GetPathRoot(node.Path)) == LogicNP.FolderViewControl.DriveType.Unknown)
				{
					this.OrganizeMenu_Cut.Enabled = false;
					this.OrganizeMenu_Copy.Enabled = false;
					this.OrganizeMenu_Paste.Enabled = false;
					this.OrganizeMenu_Separator2.Available = false;
					this.OrganizeMenu_Delete.Available = false;
					this.OrganizeMenu_Rename.Available = false;
					this.OrganizeMenu_NewFolder.Available = false;
				}
				OrganizeMenu_Separator1.Available = OrganizeMenu_NewFolder.Available;
			}
			catch { }
			if (node.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP) ||
			   node.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DRIVES) ||
			   node.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_NETWORK) ||
			   node.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_PERSONAL))
			{
				this.OrganizeMenu_Cut.Enabled = FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_CANMOVE);
				this.OrganizeMenu_Copy.Enabled = FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_CANCOPY);
				this.OrganizeMenu_Paste.Enabled = this.OrganizeMenu_Copy.Visible || this.OrganizeMenu_Cut.Visible;
				this.OrganizeMenu_Separator2.Available = this.OrganizeMenu_Cut.Visible || this.OrganizeMenu_Copy.Visible || this.OrganizeMenu_Paste.Visible;
				this.OrganizeMenu_Delete.Available = FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_CANDELETE);
				this.OrganizeMenu_Rename.Available = FileDialogForm.HasAttribute(node, LogicNP.FolderViewControl.NodeAttributes.FOV_NA_CANRENAME);
			}
			this.shortcutFolderViewControl1.VaultTree.FolderView.Focus();
		}

		/// <summary>
		/// Case-insensitive comparison with the special folder's file-system path.
		/// </summary>
		private bool IsPathASpecialFolder(string path, LogicNP.FolderViewControl.SpecialFolders folder)
		{
			return StringUtility.EqualInvariantCultureIgnoreCase(path, this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPath(folder));
		}

		/// <summary>
		/// Navigates to the folder of a starting file and puts its name in the box. The create
		/// prompt is switched off while the folder is walked and restored afterwards. When the
		/// folder is reached it also becomes the initial directory and only the file name is shown;
		/// otherwise the full text is kept.
		/// </summary>
		private void ProcessStartingFile(string file)
		{
			string directory;
			if (file.StartsWith(Constants.VaultPrefix))
			{
				directory = VaultPath.GetDirectoryName(file);
			}
			else
			{
				directory = Path.GetDirectoryName(file);
			}
			bool createPrompt = _createPrompt;
			_createPrompt = false;
			bool result = ProcessDirectory(directory);
			_createPrompt = createPrompt;
			if (result)
			{
				_initialDirectory = directory;
			}

			if (File.Exists(file))
			{
				SetFileNameText(Path.GetFileName(file));
				SetFileDetails(file);
			}
			else
			{
				if (result)
				{
					SetFileNameText(Path.GetFileName(file));
				}
				else
				{
					SetFileNameText(file);
				}
			}
		}

		/// <summary>
		/// Handles several starting files the same way. The first folder reached becomes the
		/// initial directory, and the names are joined in the quoted form with the trailing space
		/// trimmed, e.g. "\"a.btw\" \"b.btw\"". Each file's folder is navigated in turn.
		/// </summary>
		private void ProcessStartingFiles(string[] files)
		{
			bool firstFile = true;
			string names = string.Empty;
			foreach (string file in files)
			{
				string startingFile;
				if (file.StartsWith(Constants.VaultPrefix))
				{
					startingFile = VaultPath.GetDirectoryName(file);
				}
				else
				{
					startingFile = Path.GetDirectoryName(file);
				}

				bool changed = ProcessDirectory(startingFile);

				if (changed)
				{
					if (firstFile)
					{
						_initialDirectory = startingFile;
						firstFile = false;
					}
				}

				if (File.Exists(file))
				{
					names += "\"" + Path.GetFileName(file) + "\" ";
				}
				else if (changed)
				{
					names += "\"" + Path.GetFileName(file) + "\" ";
				}
				else
				{
					names += "\"" + file + "\" ";
				}
			}
			SetFileNameText(names.Trim());
		}
		#endregion

		/// <summary>
		/// The vault is offered only to users who may hold the integration permission or the vault
		/// administrator permission.
		/// </summary>
		private bool HasLibrarianPermission()
		{
			return 
				HasPotentialPermission(SecurityPermission.BitStreamIntegration) || 
				HasPotentialPermission(SecurityPermission.VaultAdministrator);
		}

		#region private event

		/// <summary>
		/// Turns the option properties into UI state, and the order of steps matters. Vault
		/// visibility is settled first because tree nodes and vault navigation depend on it.
		/// _fileName, then _fileNames, then _initialDirectory are navigated, so the initial
		/// directory is the last selection made. Column widths are applied before the saved view
		/// type is set, and autocomplete is bound last.
		/// </summary>
		private void FileDialogForm_Load(object sender, EventArgs e)
		{
			base.UseWaitCursor = true;
			if (_showVault)
			{
				if (!Seagull.BtSystem.Support.SeagullAppManager.LibrarianInstalled)
				{
					_showVault = false;
				}
			}

			if (_showVault)
			{
				if (!HasLibrarianPermission())
				{
					_showVault = false;
				}
			}
			this.shortcutFolderViewControl1.SetupShortCutButtons();
			this.SetBasicView(this._showBasicView);
			if (string.IsNullOrEmpty(_title))
			{
				if (_dialogType == DialogType.Open)
				{
					this.Text = Seagull.Librarian.Properties.Resources.openDialogTitle;
				}
				else
				{
					this.Text = Seagull.Librarian.Properties.Resources.saveDialogTitle;
				}
			}
			else
			{
				this.Text = _title;
			}

			if (!string.IsNullOrEmpty(_okButtonText))
			{
				buttonOpen.Text = _okButtonText;
			}
			else
			{
				buttonOpen.Text = (_dialogType == DialogType.Open) ? Resources.open : Resources.save;
			}

			buttonCancel.Text = (!string.IsNullOrEmpty(_cancelButtonText) ? _cancelButtonText : buttonCancel.Text);

			if (this._showVault)
			{
				this.shortcutFolderViewControl1.ShowVault = true;
				this.AddVaultNodes();
			}
			this.vaultListControl.AllowMultiSelect = (this._multiSelect) && (_dialogType == DialogType.Open);
			OrganizeMenu_SelectAll.Visible = vaultListControl.AllowMultiSelect;
			OrganizeMenu_Separator3.Visible = vaultListControl.AllowMultiSelect;
			// For example, "Labels|*.btw|All files|*.*" yields two entries. A trailing unpaired
			// element is ignored by the i <= Length - 2 bound, and an index past the end is
			// clamped to the last entry.
			if (_filter.Equals("*.*") || string.IsNullOrEmpty(_filter))
			{
				FilterType filter = new FilterType(Properties.Resources.allFileFilter, _filter);
				this.filterCombobox.Items.Add(filter);
				this.filterCombobox.SelectedIndex = 0;
			}
			else
			{
				string[] filters = _filter.Split('|');
				for (int i = 0; i <= filters.Length - 2; i += 2)
				{
					FilterType filter = new FilterType(filters[i], filters[i + 1]);
					this.filterCombobox.Items.Add(filter);
				}

				if (this._filterIndex >= this.filterCombobox.Items.Count)
				{
					_filterIndex = this.filterCombobox.Items.Count - 1;
				}

				this.filterCombobox.SelectedIndex = this._filterIndex;
			}
			this.LayoutMenu_PreviewPane_Button.Checked = this._showPreview;
			this.LayoutMenu_DetailsPane.Checked = this._showDetails;
			// Inserting each entry at 0 lists the most recently added document first.
			foreach (string recent in _recentDocs)
			{
				this.fileNameComboBox.Items.Insert(0, recent);
			}
			// The dialog starts in file view. FolderView_AfterSelect switches to the vault view
			// when a vault node is chosen.
			this.vaultListControl.VaultViewVisible = false;
			this.vaultListControl.FileViewVisible = true;

			if (!string.IsNullOrEmpty(_fileName))
			{
				this.ProcessStartingFile(_fileName);
			}

			if (this._fileNames != null)
			{
				this.ProcessStartingFiles(_fileNames);
			}

			if (!string.IsNullOrEmpty(_initialDirectory))
			{
				ProcessDirectory(_initialDirectory);
				this._selectedDirectory = _initialDirectory;
			}
			SetUpDetailColumnWidth();
			this.vaultListControl.ViewType = _fileView;
			this.UpdateView();
			// In directory-only mode the name box is disabled, since the result comes from the
			// selected folder.
			if (_selectOnlyDirectories)
			{
				fileNameComboBox.Enabled = false;
			}
			else
			{
				fileNameComboBox.Select();
			}

			// handle the autocomplete
			this.fileNameComboBox.AutoCompleteMode = AutoCompleteMode.Suggest;
			this.fileNameComboBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
			// The compound source combines the shell file-system list with a custom list of names.
			// SetAutoCompleteSource creates the custom list on its first call and refreshes it
			// afterwards.
			compoundAutoComplete = new CompoundCustomSource();
			compoundAutoComplete.Bind(this.fileNameComboBox);
			// Add the VFS file list
			iacl2ListObject = compoundAutoComplete.AddAutoCompleteSourceACList(CompoundCustomSource.CLSID_ACListISF, AUTOCOMPLETELISTOPTIONS.ACLO_FILESYSONLY);

			// Add Library list
			if (!this._selectOnlyDirectories && vaultListControl.FileViewVisible)
			{
				this.SetAutoCompleteSource(
					AutoCompleteHelper.FillAutoCompleteForCurrentView(
						this._showVault),
						false);
			}

			// A saved width is applied only when one was stored.
			if (this._verticalSplitterDistance > 0)
			{
				this.previewSplitContainer.SplitterDistance = this._verticalSplitterDistance;
			}

			if (vaultListControl.FileListView != null)
			{
				vaultListControl.FileListView.Text = this.Text;
			}
			vaultListControl.StartTimer();
			base.UseWaitCursor = false;
		}

		/// <summary>
		/// Adds the library root location to the location box and
		/// to the folder tree.
		/// </summary>
		public void AddVaultNodes()
		{
			try
			{
				this.locationComboBox.AddVaultRootItem();
				this.shortcutFolderViewControl1.AddRootVaultNode();
				this.shortcutFolderViewControl1.LibrarianButtonText = Identity.Product.Name;
			}
			catch (Exception ex)
			{
				Support.HandleException(ex);
			}
		}

		/// <summary>
		/// The Cancel button's DialogResult, set in the designer, closes the form. This handler
		/// stops list workers and keeps any folder selection that follows out of the history.
		/// </summary>
		private void buttonClose_Click(object sender, EventArgs e)
		{
			_processFolderChange = false;
			vaultListControl.StopBackgroundWorkers();
		}

		private void parentFolderButton_Click(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			this.shortcutFolderViewControl1.VaultTree.FolderView.GoUp();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Vault folders are created through the list control; disk folders use the shell view's
		/// own new-folder command.
		/// </summary>
		private void createFolderButton_Click(object sender, EventArgs e)
		{
			LogicNP.FolderViewControl.FOVTreeNode node = this.shortcutFolderViewControl1.VaultTree.SelectedNode;
			if (node.IsCustom())
			{
				vaultListControl.AddNewFolder(this.shortcutFolderViewControl1.VaultTree.SelectedNode.UserData as VaultItem);
			}
			else
			{
				vaultListControl.FileListView.CreateNewFolder(true);
			}
		}

		/// <summary>
		/// Steps history back and moves the current marker one item down the drop-down, falling
		/// back to the last item if that index is out of range. _processFolderChange is cleared so
		/// the selection made here is not recorded as a new history entry. Vault locations are
		/// selected by vault path, Desktop and Recent by their PIDL, and anything else by path.
		/// </summary>
		private void locationBackButton_Click(object sender, EventArgs e)
		{
			if (!_history.BackwardHistoryAvailable)
			{
				return;
			}

			this.Cursor = Cursors.WaitCursor;
			_history.Back();
			_processFolderChange = false;
			this._currentlyChecked.Checked = false;
			this._currentlyChecked.Image = null;
			_currentlyChecked.Font = new Font(_currentlyChecked.Font, FontStyle.Regular);
			int index = this.locationBar_HistoryDropDown.DropDownItems.IndexOf(_currentlyChecked);
			try
			{
				this._currentlyChecked = this.locationBar_HistoryDropDown.DropDownItems[index + 1] as ToolStripMenuItem;
			}
			catch
			{
				this._currentlyChecked = this.locationBar_HistoryDropDown.DropDownItems[this.locationBar_HistoryDropDown.DropDownItems.Count - 1] as ToolStripMenuItem;
			}
			this._currentlyChecked.Checked = true;
			this._currentlyChecked.Font = new Font(_currentlyChecked.Font, FontStyle.Bold);
			this._currentlyChecked.Image = Resources.NavForward;

			if (this._history.CurrentLocation.StartsWith(Constants.VaultPrefix))
			{
				this.shortcutFolderViewControl1.SelectVaultNodeByPath(this._history.CurrentLocation);
			}
			else
			{
				if (this.IsPathASpecialFolder(this._history.CurrentLocation, LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP))
				{
					this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(
						this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP), true);
				}
				else if (this.IsPathASpecialFolder(this._history.CurrentLocation, LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT))
				{
					this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(
						this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT), true);
				}
				else
				{
					this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(this._history.CurrentLocation, true);
				}
			}
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Mirror of the back handler. The marker moves one item up, falling back to the first
		/// item.
		/// </summary>
		private void locationForwardButton_Click(object sender, EventArgs e)
		{
			if (!_history.ForwardHistoryAvailable)
			{
				return;
			}

			this.Cursor = Cursors.WaitCursor;
			_history.Forward();
			this._processFolderChange = false;
			this._currentlyChecked.Checked = false;
			this._currentlyChecked.Image = null;
			_currentlyChecked.Font = new Font(_currentlyChecked.Font, FontStyle.Regular);
			int index = this.locationBar_HistoryDropDown.DropDownItems.IndexOf(_currentlyChecked);
			try
			{
				this._currentlyChecked = this.locationBar_HistoryDropDown.DropDownItems[index - 1] as ToolStripMenuItem;
			}
			catch
			{
				this._currentlyChecked = this.locationBar_HistoryDropDown.DropDownItems[0] as ToolStripMenuItem;
			}
			this._currentlyChecked.Checked = true;
			this._currentlyChecked.Font = new Font(_currentlyChecked.Font, FontStyle.Bold);
			this._currentlyChecked.Image = Resources.NavForward;

			if (this._history.CurrentLocation.StartsWith(Constants.VaultPrefix))
			{
				this.shortcutFolderViewControl1.SelectVaultNodeByPath(this._history.CurrentLocation);
			}
			else
			{
				if (this.IsPathASpecialFolder(this._history.CurrentLocation, LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP))
				{
					this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(
						this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP), true);
				}
				else if (this.IsPathASpecialFolder(this._history.CurrentLocation, LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT))
				{
					this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(
						this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT), true);
				}
				else
				{
					this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(this._history.CurrentLocation, true);
				}
			}
			this.Cursor = Cursors.Default;
		}

		private void ViewMenu_Thumbnails_Click(object sender, EventArgs e)
		{
			this.vaultListControl.ViewType = FileDialog.ViewType.Thumbnail;

			this.UpdateView();
		}

		private void ViewMenu_Tiles_Click(object sender, EventArgs e)
		{
			this.vaultListControl.ViewType = FileDialog.ViewType.Icons;
			this.UpdateView();
		}

		private void ViewMenu_List_Click(object sender, EventArgs e)
		{
			this.vaultListControl.ViewType = FileDialog.ViewType.List;
			this.UpdateView();
		}

		private void ViewMenu_Details_Click(object sender, EventArgs e)
		{
			this.vaultListControl.ViewType = FileDialog.ViewType.Detail;
			this.UpdateView();
		}

		/// <summary>
		/// Keeps exactly one of the four view items checked. Other view types leave the checks as
		/// they are.
		/// </summary>
		private void setViewStyleChecked(FileDialog.ViewType style)
		{
			switch (style)
			{
				case FileDialog.ViewType.Icons:
					ViewMenu_Tiles.Checked = true;
					ViewMenu_List.Checked = ViewMenu_Details.Checked = ViewMenu_Thumbnails.Checked = false;
					break;
				case FileDialog.ViewType.List:
					ViewMenu_List.Checked = true;
					ViewMenu_Details.Checked = ViewMenu_Thumbnails.Checked = ViewMenu_Tiles.Checked = false;
					break;
				case FileDialog.ViewType.Detail:
					ViewMenu_Details.Checked = true;
					ViewMenu_List.Checked = ViewMenu_Thumbnails.Checked = ViewMenu_Tiles.Checked = false;
					break;
				case FileDialog.ViewType.Thumbnail:
					this.ViewMenu_Thumbnails.Checked = true;
					ViewMenu_List.Checked = ViewMenu_Details.Checked = ViewMenu_Tiles.Checked = false;
					break;
			}
		}

		/// <summary>
		/// Switches to detail view temporarily, because column widths are set there, applies the
		/// saved widths by column name, and restores the previous view. Widths below 1 become -1,
		/// the auto-size value; e.g. a saved 0 for a column is auto-sized. The loop stops before
		/// the last column.
		/// </summary>
		private void SetUpDetailColumnWidth()
		{
			if (vaultListControl != null && vaultListControl.FileListView != null)
			{
				FileDialog.ViewType viewType = vaultListControl.ViewType;
				vaultListControl.ViewType = FileDialog.ViewType.Detail;
				if (_fileViewDetaiViewParameters != null && _fileViewDetaiViewParameters.Count > 0)
				{
					for (int i = 0; i < vaultListControl.FileListView.ColumnCount - 1; i++)
					{
						string colName = vaultListControl.FileListView.GetColumnName(null, i);
						int colWidth = 0;
						if (_fileViewDetaiViewParameters.TryGetValue(colName, out colWidth))
						{
							if (colWidth < 1)	// if width is 0 or -, set it to autoadjust width
							{
								colWidth = -1;			// -1 will let the windows auto adjust the width
							}
							vaultListControl.FileListView.SetColumnWidth(string.Empty, i, colWidth);
						}
					}
				}
				vaultListControl.ViewType = viewType;
			}
		}
		/// <summary>
		/// Leaves the list in detail view. FileDialogForm_FormClosing reads ViewType into _fileView
		/// before calling this, and that order must be kept. An empty column set keeps the
		/// previously saved widths.
		/// </summary>
		private void SaveDetailColumnWidth()
		{
			if (vaultListControl  != null && vaultListControl.FileListView != null)
			{
				vaultListControl.ViewType = FileDialog.ViewType.Detail;
				IDictionary<string, int> fileViewDetaiViewParameters = new Dictionary<string, int>();
				for (int i = 0; i < vaultListControl.FileListView.ColumnCount; i++)
				{
					string colName = vaultListControl.FileListView.GetColumnName(null, i);
					fileViewDetaiViewParameters.Add(colName, vaultListControl.FileListView.GetColumnWidth(string.Empty, i));
				}
				_fileViewDetaiViewParameters = fileViewDetaiViewParameters.Count == 0 ? _fileViewDetaiViewParameters : fileViewDetaiViewParameters;
			}
		}

		/// <summary>
		/// Cut and copy mark paste as available, and paste clears the mark. All three run through
		/// ExecuteFileShellCommand.
		/// </summary>
		private void OrganizeMenu_Cut_Click(object sender, EventArgs e)
		{
			this.ExecuteFileShellCommand(LogicNP.FileViewControl.ShellCommands.Cut);
			this._pasteItemAvaliable = true;
		}

		private void OrganizeMenu_Copy_Click(object sender, EventArgs e)
		{
			this.ExecuteFileShellCommand(LogicNP.FileViewControl.ShellCommands.Copy);
			this._pasteItemAvaliable = true;
			this.UpdateView();
		}

		private void OrganizeMenu_Paste_Click(object sender, EventArgs e)
		{
			this.ExecuteFileShellCommand(LogicNP.FileViewControl.ShellCommands.Paste);
			this._pasteItemAvaliable = false;
			this.UpdateView();
		}

		private void OrganizeMenu_Properties_Click(object sender, EventArgs e)
		{
			this.ExecuteFileShellCommand(LogicNP.FileViewControl.ShellCommands.DisplayProperties);
		}

		private void OrganizeMenu_Delete_Click(object sender, EventArgs e)
		{
			this.ExecuteFileShellCommand(LogicNP.FileViewControl.ShellCommands.Delete);
		}

		private void OrganizeMenu_Rename_Click(object sender, EventArgs e)
		{
			this.ExecuteFileShellCommand(LogicNP.FileViewControl.ShellCommands.Rename);
		}

		/// <summary>
		/// Turning preview on uncovers the right-hand panel and the preview half; the details half
		/// follows the details menu item. Turning it off collapses the whole right-hand panel when
		/// details are already hidden, otherwise only the preview half.
		/// </summary>
		private void ViewMenu_Preview_CheckedChanged(object sender, EventArgs e)
		{
			if (LayoutMenu_PreviewPane_Button.Checked)
			{
				this.previewSplitContainer.Panel2Collapsed = false;
				this.detailsSplitContainer.Panel1Collapsed = false;
				if (LayoutMenu_DetailsPane.Checked)
				{
					this.detailsSplitContainer.Panel2Collapsed = false;
				}
				else
				{
					this.detailsSplitContainer.Panel2Collapsed = true;
				}
			}
			else
			{
				if (this.detailsSplitContainer.Panel2Collapsed)
				{
					this.previewSplitContainer.Panel2Collapsed = true;
				}
				else
				{
					this.detailsSplitContainer.Panel1Collapsed = true;
				}
			}
		}

		private void OrganizeMenu_SelectAll_Click(object sender, EventArgs e)
		{
			this.vaultListControl.SelectAll();
		}

		/// <summary>
		/// Commands go to the list when it has focus, and otherwise to the selected tree node, with
		/// vault nodes using the vault implementation. The command value is cast from the file
		/// view's enum to the folder view's.
		/// </summary>
		private void ExecuteFileShellCommand(LogicNP.FileViewControl.ShellCommands cmd)
		{
			if (this.vaultListControl.ContainsFocus)
			{
				this.vaultListControl.ExecuteFileShellCommand(cmd);
			}
			else
			{
				if (this.shortcutFolderViewControl1.VaultTree.SelectedNode.IsCustom())
				{
					this.shortcutFolderViewControl1.ExecuteCommandonVault((LogicNP.FolderViewControl.ShellCommands)cmd);
				}
				else
				{
					this.shortcutFolderViewControl1.VaultTree.SelectedNode.ExecuteShellCommand((LogicNP.FolderViewControl.ShellCommands)cmd);
				}
			}
		}

		internal void SetLocationComboBoxToVault()
		{
			this.locationComboBox.SelectVault();
		}

		internal void SetLocationComboBoxPath(string path)
		{
			this.locationComboBox.ChangeVaultPath(path);
		}

		/// <summary>
		/// Opens what is selected in the list when it matches the box, and otherwise what is typed.
		/// A folder with an empty path is found among the tree's children by display name; other
		/// folders are opened in place. A file whose name equals the box text exactly,
		/// case-sensitively, is resolved by its full path, or by its name for vault items.
		/// Exceptions are swallowed, so a failed open leaves the dialog as it was.
		/// </summary>
		private void buttonOpen_Click(object sender, EventArgs e)
		{
			string name = string.Empty;
			if (_filterUpdatesExt && fileNameComboBox.Text != string.Empty && !Path.HasExtension(fileNameComboBox.Text))
			{
				this.UpdateFileExt((((FilterType)filterCombobox.SelectedItem)).FilterPattern);
			}
			name = fileNameComboBox.Text;
			try
			{
                if (vaultListControl.FileViewVisible)
                {
                    LogicNP.FileViewControl.ListItem item = vaultListControl.FileViewLastSelected;
                    if (item != null)
                    {
                        if (item.IsFolder())
                        {
                            if (string.IsNullOrEmpty(item.Path))
                            {
                                this.shortcutFolderViewControl1.VaultTree.SelectedNode = this.shortcutFolderViewControl1.VaultTree.SelectedNode.FindChild(item.DisplayName);
                            }
                            else
                            {
                                item.Open();
                            }
                        }
                        else
                        {
                            string fileName = Path.GetFileName(item.Path);
                            if (fileName.Equals(name, StringComparison.CurrentCulture))
                            {
                                GetFileName(item.Path);
                            }
                            else
                            {
                                GetFileName();
                            }
                        }
                    }
                    else
                    {
                        this.GetFileName();
                    }
                }
                else
                {
                    ListViewItem litem = vaultListControl.VaultViewLastSelected;
                    if (litem != null)
                    {
                        VaultItem item = litem.Tag as VaultItem;
                        if (item != null)
                        {
                            if (item.IsDirectory)
                            {
                                this.shortcutFolderViewControl1.VaultTree.SelectVaultNodeByPath(item.Path);
                            }
                            else
                            {
                                if (item.Name.Equals(name, StringComparison.CurrentCulture))
                                {
                                    GetFileName(item.Name);
                                }
                                else
                                {
                                    GetFileName();
                                }
                            }
                        }
                    }
                    else
                    {
                        this.GetFileName();
                    }
                }

                this.fileNameComboBox.Focus();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Jumps several steps at once. Lower indices are newer, so clicking an item below the
		/// current one steps back by the difference, and clicking above steps forward; e.g. current
		/// at 0 and clicked at 2 calls Back twice. Clicking the current item just re-checks it,
		/// undoing CheckOnClick's toggle. If the history location is already selected, only the
		/// toolbar is refreshed.
		/// </summary>
		private void HistoryMenuItem_Click(object sender, EventArgs e)
		{
			if (sender is ToolStripMenuItem)
			{
				int currentIndex = this.locationBar_HistoryDropDown.DropDownItems.IndexOf(this._currentlyChecked);
				int newIndex = this.locationBar_HistoryDropDown.DropDownItems.IndexOf(sender as ToolStripMenuItem);
				if (newIndex == currentIndex)
				{
					(sender as ToolStripMenuItem).Checked = true;
					return;
				}
				else if (newIndex > currentIndex)
				{
					for (int i = newIndex - currentIndex; i > 0; i--)
					{
						this._history.Back();
					}
				}
				else
				{
					for (int i = currentIndex - newIndex; i > 0; i--)
					{
						this._history.Forward();
					}
				}
				if (this._currentlyChecked != null)
				{
					this._currentlyChecked.Checked = false;
					this._currentlyChecked.Image = null;
					this._currentlyChecked.Font = new Font(_currentlyChecked.Font, FontStyle.Regular);
				}
				this._processFolderChange = false;
				this._currentlyChecked = sender as ToolStripMenuItem;
				this._currentlyChecked.Font = new Font(_currentlyChecked.Font, FontStyle.Bold);
				this._currentlyChecked.Image = Resources.NavForward;

				if (!StringUtility.EqualInvariantCultureIgnoreCase(this._history.CurrentLocation, this.shortcutFolderViewControl1.VaultTree.SelectedNode.Path))
				{
					if (this._history.CurrentLocation.StartsWith(Constants.VaultPrefix))
					{
						this.shortcutFolderViewControl1.SelectVaultNodeByPath(this._history.CurrentLocation);
					}
					else
					{
						if (this.IsPathASpecialFolder(this._history.CurrentLocation, LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP))
						{
							this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(
								this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DESKTOP), true);
						}
						else if (this.IsPathASpecialFolder(this._history.CurrentLocation, LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT))
						{
							this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(
								this.shortcutFolderViewControl1.VaultTree.Utilities.GetSpecialFolderPIDL(LogicNP.FolderViewControl.SpecialFolders.CSIDL_RECENT), true);
						}
						else
						{
							this.shortcutFolderViewControl1.VaultTree.FolderView.SelectNode(this._history.CurrentLocation, true);
						}
					}
				}
				else
				{
					this.UpdateView();
				}
			}
		}

		/// <summary>
		/// Applies the chosen filter to the list, and redisplays vault folders explicitly with it.
		/// With FilterUpdatesExtension, the typed name takes the filter's first extension.
		/// </summary>
		private void filterCombobox_SelectedIndexChanged(object sender, EventArgs e)
		{
			FileDialogForm.FilterType ft = filterCombobox.SelectedItem as FileDialogForm.FilterType;
			vaultListControl.Filter = ft;
			if (this.shortcutFolderViewControl1.VaultTree.SelectedNode.IsCustom())
			{
				vaultListControl.DisplayVaultFiles(this.shortcutFolderViewControl1.VaultTree.SelectedNode.UserData as VaultItem);
			}

			if (_filterUpdatesExt)
			{
				this.UpdateFileExt(ft.FilterPattern);
			}
		}

		/// <summary>
		/// Runs as the organize menu opens. Everything is first reset to available, then narrowed
		/// by where focus is. A vault selection disables cut, copy and paste, and shows delete and
		/// rename only with vault user rights. Shell selections of Computer, Network or Documents
		/// items are judged by their attributes, and rename needs exactly one item. With nothing
		/// selected, the tree's folder decides, or everything item-specific is hidden.
		/// </summary>
		private void fileBar_FileDropDown_Click(object sender, EventArgs e)
		{
			OrganizeMenu_Separator1.Available = OrganizeMenu_NewFolder.Available;
			OrganizeMenu_Cut.Available = true;
			OrganizeMenu_Copy.Available = true;
			OrganizeMenu_Paste.Available = true;
			OrganizeMenu_Cut.Enabled = true;
			OrganizeMenu_Copy.Enabled = true;
			OrganizeMenu_Paste.Enabled = this._pasteItemAvaliable;
			OrganizeMenu_Separator2.Available = true;
			OrganizeMenu_Delete.Available = true;
			OrganizeMenu_Rename.Available = true;
			OrganizeMenu_Properties.Available = true;
			OrganizeMenu_Separator3.Available = true;

			if (this.vaultListControl.FileListView.Focused || this.vaultListControl.VaultViewHasFocus)
			{
				if (this.vaultListControl.SelectedCount > 0)
				{
					if (this.vaultListControl.VaultViewVisible)
					{
						bool hasPermission = HasPotentialPermission(SecurityPermission.VaultUser, false);
						OrganizeMenu_Cut.Enabled = false;
						OrganizeMenu_Copy.Enabled = false;
						OrganizeMenu_Paste.Enabled = false;
						OrganizeMenu_Separator2.Available = true;
						OrganizeMenu_Delete.Available = hasPermission;
						OrganizeMenu_Rename.Available = hasPermission;
					}
					else
					{
						foreach (LogicNP.FileViewControl.ListItem item in this.vaultListControl.FileListView.SelectedItems)
						{
							if (item.IsSpecialFolder(LogicNP.FileViewControl.SpecialFolders.CSIDL_DRIVES) ||
								item.IsSpecialFolder(LogicNP.FileViewControl.SpecialFolders.CSIDL_NETWORK) ||
								item.IsSpecialFolder(LogicNP.FileViewControl.SpecialFolders.CSIDL_PERSONAL))
							{
								OrganizeMenu_Cut.Enabled = OrganizeMenu_Cut.Visible && FileDialogForm.HasAttribute(item, LogicNP.FileViewControl.ItemAttributes.FVT_IA_CANMOVE);
								OrganizeMenu_Copy.Enabled = OrganizeMenu_Copy.Visible && FileDialogForm.HasAttribute(item, LogicNP.FileViewControl.ItemAttributes.FVT_IA_CANCOPY);
								OrganizeMenu_Paste.Enabled = this._pasteItemAvaliable && (OrganizeMenu_Cut.Visible || OrganizeMenu_Copy.Visible);
								OrganizeMenu_Separator2.Available = OrganizeMenu_Cut.Visible || OrganizeMenu_Copy.Visible || OrganizeMenu_Paste.Visible;
								OrganizeMenu_Delete.Available = OrganizeMenu_Delete.Visible && FileDialogForm.HasAttribute(item, LogicNP.FileViewControl.ItemAttributes.FVT_IA_CANDELETE);
							}
							if (this.vaultListControl.SelectedCount == 1)
							{
								OrganizeMenu_Rename.Available = FileDialogForm.HasAttribute(item, LogicNP.FileViewControl.ItemAttributes.FVT_IA_CANRENAME);
							}
						}
					}
					if (this.vaultListControl.SelectedCount > 1)
					{
						OrganizeMenu_Rename.Available = false;
					}
				}
				else
				{
					if (this.shortcutFolderViewControl1.VaultTree.FolderView.Visible)
					{
						this.shortcutFolderViewControl1.VaultTree.FolderView.Focus();
						this.RefreshOrganizeMenu_Folder();
					}
					else
					{
						this.RefreshOrganizeMenu_NoSelection();
					}
				}
			}
			else
			{
				if (this.shortcutFolderViewControl1.VaultTree.FolderView.Focused)
				{
					this.RefreshOrganizeMenu_Folder();
				}
				else
				{
					this.RefreshOrganizeMenu_NoSelection();
				}
			}
		}

		/// <summary>
		/// Vault folders allow delete and rename only for vault users. Shell folders are handled by
		/// SetFileOptionsBasedOnFolder.
		/// </summary>
		private void RefreshOrganizeMenu_Folder()
		{
			LogicNP.FolderViewControl.FOVTreeNode node = this.shortcutFolderViewControl1.VaultTree.SelectedNode;
			bool hasPermission = HasPotentialPermission(SecurityPermission.VaultUser, false);
			if (node.IsCustom())
			{
				this.OrganizeMenu_Cut.Enabled = false;
				this.OrganizeMenu_Copy.Enabled = false;
				this.OrganizeMenu_Paste.Enabled = false;
				this.OrganizeMenu_Separator2.Available = true;
				this.OrganizeMenu_Delete.Available = hasPermission;
				this.OrganizeMenu_Rename.Available = hasPermission;
			}
			else
			{
				this.SetFileOptionsBasedOnFolder(node);
			}
		}

		/// <summary>
		/// Only paste can remain, and only after a cut or copy.
		/// </summary>
		private void RefreshOrganizeMenu_NoSelection()
		{
			this.OrganizeMenu_Cut.Enabled = false;
			this.OrganizeMenu_Copy.Enabled = false;
			this.OrganizeMenu_Paste.Enabled = this._pasteItemAvaliable;
			this.OrganizeMenu_Separator2.Available = this.OrganizeMenu_Cut.Visible || this.OrganizeMenu_Copy.Visible || this.OrganizeMenu_Paste.Visible;
			this.OrganizeMenu_Delete.Available = false;
			this.OrganizeMenu_Rename.Available = false;
			this.OrganizeMenu_Properties.Available = false;
			this.OrganizeMenu_Separator3.Available = false;
		}

		private void fileNameComboBox_Click(object sender, EventArgs e)
		{
			this.SetFocusOnOpenButton(true);
		}

		/// <summary>
		/// Clicking the mode that is already active would uncheck it through CheckOnClick, so the
		/// check is set back.
		/// </summary>
		private void basicViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!shortcutFolderViewControl1.ShowBasicView)
			{
				this.SetBasicView(true);
			}
			else
			{
				LayoutMenu_BasicView_Button.Checked = true;
			}
		}

		/// <summary>
		/// Same rule as the basic view handler, for the advanced view.
		/// </summary>
		private void advancedViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (shortcutFolderViewControl1.ShowBasicView)
			{
				this.SetBasicView(false);
			}
			else
			{
				LayoutMenu_AdvancedView_Button.Checked = true;
			}
		}

		/// <summary>
		/// Hiding the navigation pane also disables the basic and advanced choices, which only
		/// change that pane.
		/// </summary>
		private void LayoutMenu_NavigationPane_CheckedChanged(object sender, EventArgs e)
		{
			this.explorerSplitContainer.Panel1Collapsed = !LayoutMenu_NavigationPane.Checked;
			LayoutMenu_BasicView_Button.Enabled = !explorerSplitContainer.Panel1Collapsed;
			LayoutMenu_AdvancedView_Button.Enabled = !explorerSplitContainer.Panel1Collapsed;
		}

		/// <summary>
		/// Picking a vault entry in the location box switches the tree to the vault.
		/// ProcessSelectionChange lets one change skip this step, and it is set back to true on
		/// every call.
		/// </summary>
		private void ShComboBoxControl_SelectionChanged(object Sender, EventArgs e)
		{
			if (this.locationComboBox.ProcessSelectionChange)
			{
				if (this.locationComboBox.ShComboBoxControl.SelectedItem.Text.Contains(Constants.VaultPrefix))
				{
					this.shortcutFolderViewControl1.SetSelectedNodeToVault();
				}
			}
			this.locationComboBox.ProcessSelectionChange = true;
		}

		/// <summary>
		/// Central navigation handler. Vault nodes connect to the vault and switch the list to
		/// vault view. They fill the vault tree the first time its root is selected, and outside a
		/// refresh they load the folder's items and point the location box at it. Shell nodes
		/// switch to file view, taking the path from the PIDL for special folders whose path is
		/// empty. The preview is then cleared, the folder becomes SelectedDirectory, and history
		/// grows unless a handler suppressed it. Finally the flag is reset and the toolbar
		/// refreshed.
		/// </summary>
		private void FolderView_AfterSelect(object sender, LogicNP.FolderViewControl.FolderViewEventArgs e)
		{
			if (_formClosing)
			{
				return;
			}

			if(e.Node.Pidl == null)
			{
				return;
			}

			try
			{
				string path;
				if (e.Node.IsCustom())
				{
					using (new ScopedSecurityContext())
					{
						Vault.Connect();
						vaultListControl.FileViewVisible = false;
						vaultListControl.VaultViewVisible = true;
						VaultItem item = e.Node.UserData as VaultItem;
						path = item.Path;
						if (StringUtility.EqualInvariantCultureIgnoreCase(item.Path, Constants.VaultRootString) && !this.shortcutFolderViewControl1.IsVaultTreeInitialized)
						{
							this.shortcutFolderViewControl1.AddVaultTreeNodes(e.Node, item.Path);
							e.Node.Expanded = true;
						}

						if (!inRefresh)
						{
							this.vaultListControl.DisplayVaultFiles(item);
							this.SetLocationComboBoxPath(path);
							this.SetLocationComboBoxToVault();
						}
					}
				}
				else
				{
					path = e.Node.Path;
					// Path is empty when special folders are opened, 
					// if empty, get the path of the special folder 
					if (string.IsNullOrEmpty(path)) path = shortcutFolderViewControl1.VaultTree.Utilities.PathFromPIDL(e.Node.Pidl);

					locationComboBox.ChangeVaultPath(Constants.VaultPrefix);
					vaultListControl.FileViewVisible = true;
					vaultListControl.VaultViewVisible = false;
				}

				AutoCompleteHelper.ResetLastOp();
				this.previewBox.Image = null;
				_selectedDirectory = path;
				if (_processFolderChange)
				{
					_history.Add(path);
					UpdateHistoryList();
				}
				_processFolderChange = true;
				this.UpdateView();
			}
			catch (Exception ex)
			{
				Support.HandleException(ex);
			}
		}

		/// <summary>
		/// Before a shell delete of an ordinary folder, its path is removed from history. Desktop
		/// and special folders such as Computer, Documents, Music, Pictures, Videos and Network
		/// stay in history.
		/// </summary>
		private void FolderView_BeforeShellCommandExecute(object sender, LogicNP.FolderViewControl.BeforeShellCommandExecuteEventArgs e)
		{
			if (e.Command == LogicNP.FolderViewControl.ShellCommands.Delete)
			{
				LogicNP.FolderViewControl.FolderView folderView = sender as LogicNP.FolderViewControl.FolderView;
				if (!folderView.SelectedNode.IsDesktop() &&
					!folderView.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_DRIVES) &&
					!folderView.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_PERSONAL) &&
					!folderView.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_MYMUSIC) &&
					!folderView.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_MYPICTURES) &&
					!folderView.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_MYVIDEO) &&
					!folderView.SelectedNode.IsSpecialFolder(LogicNP.FolderViewControl.SpecialFolders.CSIDL_NETWORK)
					)
				{
					this._history.Remove(folderView.SelectedNode.Path);
					FileDialogForm.Instance.UpdateHistoryList();
				}
			}
		}

		/// <summary>
		/// Mirror of the preview handler with the two halves swapped.
		/// </summary>
		private void LayoutMenu_DetailsPane_CheckedChanged(object sender, EventArgs e)
		{
			if (this.LayoutMenu_DetailsPane.Checked)
			{
				this.previewSplitContainer.Panel2Collapsed = false;
				this.detailsSplitContainer.Panel2Collapsed = false;

				if (this.LayoutMenu_PreviewPane_Button.Checked)
				{
					this.detailsSplitContainer.Panel1Collapsed = false;
				}
				else
				{
					this.detailsSplitContainer.Panel1Collapsed = true;
				}
			}
			else
			{
				if (this.detailsSplitContainer.Panel1Collapsed)
				{
					this.previewSplitContainer.Panel2Collapsed = true;
				}
				else
				{
					this.detailsSplitContainer.Panel2Collapsed = true;
				}
			}
		}

		/// <summary>
		/// Keeps the location box stretched with the form by adding the width change since the last
		/// resize. For example, going from 800 to 900 pixels widens the box by 100, and going back
		/// to 750 narrows it by 150. A zero baseline means InitializeForm has not recorded a size
		/// yet, so resizes during InitializeComponent are ignored.
		/// </summary>
		private void FileDialogForm_Resize(object sender, EventArgs e)
		{
			if (this._formSize.Width == 0)
			{
				return;
			}

			int widthDelta = this.Size.Width - this._formSize.Width;

			if (widthDelta < 0)
			{
				locationComboBox.Control.Width -= Math.Abs(widthDelta);
			}
			else
			{
				locationComboBox.Control.Width += Math.Abs(widthDelta);
			}
			this._formSize = this.Size;
		}

		private void locationBar_RefreshButton_Click(object sender, EventArgs e)
		{
			this.RefreshView();
		}

		/// <summary>
		/// File view refreshes directly. A vault refresh happens at most once every two seconds,
		/// and inRefresh stops FolderView_AfterSelect from reloading the list while it runs.
		/// Autocomplete is reset so it refills for the current view.
		/// </summary>
		internal void RefreshView()
		{
			this.Cursor = Cursors.WaitCursor;
			if (vaultListControl.FileViewVisible)
			{
				vaultListControl.FileListView.RefreshView();
			}
			else
			{
				DateTime refreshTime = DateTime.UtcNow;
				if (refreshTime - lastRefreshTime > TimeSpan.FromSeconds(2))
				{
					inRefresh = true;
					shortcutFolderViewControl1.RefreshVault();
					vaultListControl.VaultView.Update();
					lastRefreshTime = refreshTime;
					inRefresh = false;
				}
			}

			AutoCompleteHelper.ResetLastOp();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Settings are copied back to the properties only for an OK close, so a cancelled dialog
		/// leaves the caller's options unchanged. Autocomplete sources are removed before the
		/// compound source is released. Pending disk checks are cancelled, so their results are
		/// dropped rather than reopening a location after closing.
		/// </summary>
		private void FileDialogForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			_formClosing = true;
			vaultListControl.StopTimer();
			if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				this._showBasicView = shortcutFolderViewControl1.ShowBasicView;
				this._showDetails = LayoutMenu_DetailsPane.Checked;
				this._showPreview = LayoutMenu_PreviewPane_Button.Checked;
				this._fileView = vaultListControl.ViewType;
				this._filterIndex = this.filterCombobox.SelectedIndex;
				this._verticalSplitterDistance = this.previewSplitContainer.Panel1.Width;
				SaveDetailColumnWidth();
			}

			// release the autocomplete
			if (compoundAutoComplete != null)
			{
				// Remove the VFS file list
				compoundAutoComplete.RemoveAutoCompleteSourceACList(iacl2ListObject);
				// Remove Library list
				compoundAutoComplete.RemoveAutoCompleteSourceCustomList(acCustomList);
				// Reset all
				compoundAutoComplete.Release();
			}
			StopAllVerifyDirectoryOrFileWorkers();
		}

		/// <summary>
		/// KeyPreview is on, so the form sees keys before its controls do. Enter clicks Open unless
		/// the name box has focus, because that box handles Enter itself in
		/// fileNameComboBox_KeyDown.
		/// </summary>
		private void FileDialogForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F5)
			{
                RefreshView();
			}
			else if (e.KeyCode == Keys.Return && buttonOpen != null && !fileNameComboBox.Focused)
			{
				this.buttonOpen.PerformClick();
			}
		}

		private void fileNameComboBox_KeyDown(object sender, KeyEventArgs e)
		{            
            if (e.KeyCode == Keys.Return)
            {
                GetFileName();
            }
		}
        
		/// <summary>
		/// Defaults to sending the down key, so the suggestion list refreshes while the user types.
		/// </summary>
		private void SetAutoCompleteSource(string[] sSource)
		{
			SetAutoCompleteSource(sSource, true);
		}

		/// <summary>
		/// The first call creates the custom list; later calls rebind the combo box and replace the
		/// list's contents. {DOWN} is sent only to a focused box.
		/// </summary>
		private void SetAutoCompleteSource(string[] sSource, bool sendUpdateKey)
		{
			if (acCustomList == null)
			{
				this.acCustomList = compoundAutoComplete.AddAutoCompleteSourceCustomList(sSource);
			}
			else
			{

				compoundAutoComplete.Rebind(fileNameComboBox);
				compoundAutoComplete.RefreshAutoCompleteSourceCustomList(acCustomList, sSource);
				
			}

			if (sendUpdateKey && fileNameComboBox.Focused)
			{
				SendKeys.Send("{DOWN}");
			}
		}

		private void UpdateAutoCompleteSource()
		{
			string text = fileNameComboBox.Text;
			if (text.StartsWith("lib" + Path.VolumeSeparatorChar + Path.AltDirectorySeparatorChar + Path.AltDirectorySeparatorChar))   // lib://, then display vault item
			{
				if (this._showVault)
				{
					int vaultPathLength = text.LastIndexOf(Path.AltDirectorySeparatorChar) + 1;
					string vaultPath = text.Substring(0, vaultPathLength);     // begin with "lib://"
					if (!vaultPath.Equals(AutoCompleteHelper.LastPath) || AutoCompleteHelper.LastOp != AutoCompleteHelper.LastOperation.FillForPath)
					{
						this.SetAutoCompleteSource(AutoCompleteHelper.FillAutoCompleteForPath(vaultPath));
						AutoCompleteHelper.LastPath = vaultPath;
					}
				}
			}
			else
			{
				if (AutoCompleteHelper.LastOp != AutoCompleteHelper.LastOperation.FillForCurrent)
				{
					this.SetAutoCompleteSource(AutoCompleteHelper.FillAutoCompleteForCurrentView(this._showVault));
				}
			}
		}

		/// <summary>
		/// With forceChange false, the box is changed only when at most one starting file was
		/// given.
		/// </summary>
		internal void SetFileNameText(string text, bool forceChange=true)
		{
			if(forceChange || (_fileNames != null && _fileNames.Length <= 1))
			{				
				fileNameComboBox.Text = text;
			}
		}

		public void SetCustomShortcutButton(ShortcutButton button_type, ShortcutFolderButton button)
		{
			this.shortcutFolderViewControl1.SetCustomShortcutButton(button_type, button);
		}

		private void fileNameComboBox_TextUpdate(object sender, EventArgs e)
		{
			this.ChangeComboBoxAutoCompleteSource();
		}

        /// <summary>
        /// Decides after each edit whether suggestions need a new source. Text containing "/" may
        /// be a library path. Plain names without "\" or ":" need the current-view list unless it
        /// is already loaded. The update is posted with BeginInvoke so it runs after the combo box
        /// has finished handling the edit.
        /// </summary>
        public void ChangeComboBoxAutoCompleteSource()
        {
            //change autocomplete source
            bool updateAutoComplete = false;
            if (fileNameComboBox.Text.Length > 0)
            {
                if (fileNameComboBox.Text.Contains(Path.AltDirectorySeparatorChar.ToString()))
                {
                    updateAutoComplete = true;
                }
                else if (!fileNameComboBox.Text.Contains(Path.DirectorySeparatorChar.ToString()) &&
                 !fileNameComboBox.Text.Contains(Path.VolumeSeparatorChar.ToString()) &&
                 AutoCompleteHelper.LastOp != AutoCompleteHelper.LastOperation.FillForCurrent)
                {
                    updateAutoComplete = true;
                }

                if (updateAutoComplete)
                {
                    this.BeginInvoke(new AutoCompleteDelegate(this.UpdateAutoCompleteSource));
                }
            }
        }

		/// <summary>
		/// Replaces the typed extension with that of the first pattern. For example,
		/// "C:\Docs\label" with "*.btw;*.lnk" becomes "C:\Docs\label.btw", and a bare "label"
		/// becomes "label.btw". An all-files first pattern leaves the name alone.
		/// </summary>
		private void UpdateFileExt(string filterPattern)
		{
			if (fileNameComboBox.Text != null && fileNameComboBox.Text != string.Empty)
			{
				string[] exts = filterPattern.Split(';');
				if (exts.Length > 0 && !string.Equals(exts[0], "*.*"))
				{
					string fileDir = Path.GetDirectoryName(fileNameComboBox.Text);
					string fileName = Path.GetFileName(fileNameComboBox.Text);
					if (fileName != string.Empty)
					{
						fileName = Path.ChangeExtension(fileName, Path.GetExtension(exts[0]));
						fileNameComboBox.Text = Path.Combine(fileDir, fileName);
					}
				}
			}
		}

		/// <summary>
		/// After the list is filled, the current-view suggestions are reloaded without sending a
		/// key.
		/// </summary>
		private void vaultListControl_AfterFill(object sender, EventArgs e)
		{
			if (compoundAutoComplete != null)
			{
				this.SetAutoCompleteSource(
					AutoCompleteHelper.FillAutoCompleteForCurrentView(
						this._showVault),
						false);
			}
		}

		/// <summary>
		/// Feeds the name box's keys to the shared Escape counter.
		/// </summary>
		private void fileNameComboBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			this.ProcessKeyDownEvent(new KeyEventArgs(e.KeyData));
		}
		#endregion
		#region IMessageFilter Members

		/// <summary>
		/// Sees every message posted to the application. For WM_XBUTTONDOWN, the low word of wParam
		/// holds the key state, so MK_XBUTTON1 goes back and MK_XBUTTON2 goes forward. Returning
		/// false lets every message continue on to its control.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == WM_XBUTTONDOWN)
			{
				int n = m.WParam.ToInt32() & 0xffff;
				if (n == MK_XBUTTON1)
				{
					this.locationBackButton_Click(this, new EventArgs());
				}
				else if (n == MK_XBUTTON2)
				{
					this.locationForwardButton_Click(this, new EventArgs());
				}
			}
			return false;
		}
		#endregion
	}
}
