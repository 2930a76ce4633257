using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Seagull.Framework.Utility;
using Seagull.Framework.OS;
using Seagull.Librarian.Core;
using Seagull.Services.SecuritySettings.Client;
using Microsoft.Win32;

namespace Seagull.Librarian
{
	/// <summary>
	/// Displays a dialog box that prompts the user for the location of a file. 
	/// Use the <see cref="Open()"/> and <see cref="Save()"/> methods to display an OpenFileDialog and SaveFileDialog respectively. </summary>
	public class FileDialog
	{
	    /// <summary>
	    /// Specifies the views that can be used in the file dialog.
	    /// </summary>
	    public enum ViewType
	    {
            /// <summary>Files are displayed as icons. The icons can be small or large.</summary>
            Icons = 0,
            /// <summary>Files are displayed as a list.</summary>
            List = 1,
            /// <summary>Files are displayed with columns of information next to file icons.</summary>
            Detail = 2,
            /// <summary>Files are displayed as thumbnails of the actual file contents.</summary>
            Thumbnail = 3
	    }

		private string _title = null;
		private string _filter = null;
		private string _initialDirectory = string.Empty;
		private string _fileName = null;
		private string[] _fileNames = null;
		private string _acceptButtonText = string.Empty;
		private string _cancelButtonText = string.Empty;
		private string _selectedDirectory = string.Empty;
		private int _filterIndex = 0;
		private string _defaultExt = null;
	    private bool _showPreview = false;
		private bool _showDetails = false;
		private bool _multiselect = false;
		private bool _checkFileExist = false;
		private bool _checkPathExist = false;
        private bool _overwritePrompt = false;
	    private bool _createPrompt = false;
	    private bool _showVault = false;
	    private ViewType _fileView = ViewType.Icons;
	    private bool _showBasicView = true;
	    private bool _selectOnlyDirectories; 
		private VaultOverwritePrompt.VaultDialogResults _vaultOverwriteResult = VaultOverwritePrompt.VaultDialogResults.None;
	    private ShortcutFolderButton _docButton;
	    private bool _filterUpdatesExtension = false;

        private string[] _recentDocuments = new string[0];
        private Size _size = new Size(0, 0);
        private Point _location = new Point(-1, -1);
        private int _verticalSplitterDistance = -1;

		private DialogResult _results;

		bool _saveMode;
		bool _topMost = false;

        private IDictionary<string, int> _fileViewDetaiViewParameters = null;

		private IWin32Window _parent;

	    private const string RegKeyFileDialog = "UserRoot:File Dialog";

        internal static readonly string VaultRootName = Identity.Product.Name + " (" + Constants.VaultPrefix + ")";
        private static readonly string[] _dependencies = { "drprov.dll", "ntlanman.dll", "davclnt.dll", "WpdShext.dll", "PortableDeviceApi.dll", "wintrust.dll", "audiodev.dll", "browseui.dll" };
        private static IntPtr[] _libraries = new IntPtr[_dependencies.Length];
        /// <summary>
        /// Displays an Open dialog box with the specified owner.
        /// Use the AcceptButtonText property to set the label of the accept button.
        /// Use the CancleButtonText property to set the sublabel text of the cancel button.
        /// Use the CustomDocShortcutButton to configure a custom shortcut button.
        /// </summary>
        /// <returns>DialogResult.OK if succeeded else DialogResult.Cancel.</returns>
        public DialogResult Open()
        {
            return Open((IWin32Window)null);
        }

        /// <summary>
        /// Displays a Save dialog box with the specified owner.
        /// Use the AcceptButtonText property to set the label of the accept button.
        /// Use the CancleButtonText property to set the sublabel text of the cancel button.
        /// Use the CustomDocShortcutButton to configure a custom shortcut button.
        /// </summary>
        /// <returns>DialogResult.OK if succeeded else DialogResult.Cancel.</returns>
        public DialogResult Save()
        {
            return Save((IWin32Window)null);
        }

        /// <summary>
        /// Displays an Open dialog box with the specified owner.
        /// Use the AcceptButtonText property to set the label of the accept button.
        /// Use the CancleButtonText property to set the sublabel text of the cancel button.
        /// Use the CustomDocShortcutButton to configure a custom shortcut button.
        /// </summary>
        /// <param name="parent">A IntPtr representing the window handle of the control that owns the common dialog box.</param>
        /// <returns>DialogResult.OK if succeeded else DialogResult.Cancel.</returns>
		public DialogResult Open(IntPtr parent)
		{
			return Open(new WindowWrapper(parent));
		}

        /// <summary>
        /// Displays an Open dialog box with the specified owner.
        /// Use the AcceptButtonText property to set the label of the accept button.
        /// Use the CancleButtonText property to set the sublabel text of the cancel button.
        /// Use the CustomDocShortcutButton to configure a custom shortcut button.
        /// </summary>
        /// <param name="parent">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <returns>DialogResult.OK if succeeded else DialogResult.Cancel.</returns>
        [UIPermission(SecurityAction.Demand, Window = UIPermissionWindow.AllWindows)]
        public DialogResult Open(IWin32Window parent)
		{
			// _saveMode and _parent must be set before either dialog path runs, because both read
			// them instead of taking parameters.
			_saveMode = false;
			_parent = parent;
			// A per-user registry value picks the Windows common dialog. With no value set, the
			// custom dialog is used.
			if (UsingCommonDialog())
				ShowCommonDialog();
			else
                StartFileDialogThread();
			return _results;
		}

        /// <summary>
        /// Displays a Save dialog box with the specified owner.
        /// Use the AcceptButtonText property to set the label of the accept button.
        /// Use the CancleButtonText property to set the sublabel text of the cancel button.
        /// Use the CustomDocShortcutButton to configure a custom shortcut button.
        /// </summary>
        /// <param name="parent">A IntPtr representing the window handle of the control that owns the common dialog box.</param>
        /// <returns>DialogResult.OK if succeeded else DialogResult.Cancel.</returns>
        public DialogResult Save(IntPtr parent)
		{
			return Save(new WindowWrapper(parent));
		}

        /// <summary>
        /// Displays a Save dialog box with the specified owner.
        /// Use the AcceptButtonText property to set the label of the accept button.
        /// Use the CancleButtonText property to set the sublabel text of the cancel button.
        /// Use the CustomDocShortcutButton to configure a custom shortcut button.
        /// </summary>
        /// <param name="parent">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <returns>DialogResult.OK if succeeded else DialogResult.Cancel.</returns>
        [UIPermission(SecurityAction.Demand, Window = UIPermissionWindow.AllWindows)]
        public DialogResult Save(IWin32Window parent)
		{
			// Same order as in Open: mode and owner first, then dialog selection.
			_saveMode = true;
			_parent = parent;
			if (UsingCommonDialog())
				ShowCommonDialog();
			else
                StartFileDialogThread();
			return _results;
		}

        /// <summary>
        /// Runs the custom dialog on an STA thread, because shell access needs one. If the caller
        /// is already STA it runs inline. Otherwise it blocks until the worker thread stops
        /// running, which keeps Open and Save synchronous for the caller.
        /// </summary>
        private void StartFileDialogThread()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                // Already in thread state to run dialog.
                ShowFileDialog();
                return;
            }

            // Create thread to run the dialog; thread must be in STA mode to access
            // the Shell.
            Thread fileDialogThread = new Thread(ShowFileDialog);
            fileDialogThread.SetApartmentState(ApartmentState.STA);
            fileDialogThread.Start();

            // Wait for the dialog to come up and finish.
            const int SleepInterval = 60; // milleseconds
            // The loop ends only once the thread has finished, and _results is read
            // only after that. Pumping messages here keeps the calling thread's windows responsive
            // while it waits.
            while (fileDialogThread.IsAlive)
            {
                Thread.Sleep(SleepInterval);
                // Without DoEvents the calling thread would process no messages for the whole time
                // the dialog is open.
                Application.DoEvents();
            }
        }
 
        /// <summary>
        /// Pre-load commonly used DLLs utilized by the file dialog.
        /// </summary>
        public static void LoadDependencies()
        {
            // Loading runs on a pool thread so the caller does not wait for the disk.
            ThreadPool.QueueUserWorkItem(DoLoadDependencies);
        }
        /// <summary>
        /// The lock is shared with UnloadDependencies, so an unload cannot run in the middle of a
        /// load. Any exception leaves the remaining entries unloaded. A failed LoadLibrary stores
        /// IntPtr.Zero, which UnloadDependencies skips.
        /// </summary>
        private static void DoLoadDependencies(object state)
        {
            try
            {
                // Both methods lock the same array, so the handles it holds are read and written
                // under one lock.
                lock (_libraries)
                {
                    for (int i = 0; i < _dependencies.Length; i++)
                    {
                        var dll = _dependencies[i];
                        _libraries[i] = LoadLibrary(dll);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unload any dependent DLLs previously loaded using FileDialog.LoadDependencies(). This will not break
        /// the instance where the reference was added.
        /// </summary>
        public static void UnloadDependencies()
        {
            try
            {
                lock (_libraries)
                {
                    // Each slot is cleared after it is freed, so a second unload call does
                    // nothing. A later LoadDependencies call can refill the slots.
                    for (int i = 0; i < _libraries.Length; i++)
                    {
                        var library = _libraries[i];
                        if (library != IntPtr.Zero)
                        {
                            FreeLibrary(library);
                            _libraries[i] = IntPtr.Zero;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        [Flags]
        private enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags fuFlags, uint uTimeout, out UIntPtr lpdwResult);

        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        private static extern uint GetClassLongPtr32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetClassLongPtr")]
        private static extern IntPtr GetClassLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Runs on the dialog's STA thread. It copies every setting into a new form and, after the
        /// form closes, copies the results and the remembered layout back into the fields. After
        /// that, Save*Settings can persist them.
        /// </summary>
        private void ShowFileDialog()
	    {
            using (var dlg = new FileDialogForm())
            {
                dlg.Mode = (_saveMode) ? FileDialogForm.DialogType.Save : FileDialogForm.DialogType.Open;
                // The list is cleared first so the form shows only this instance's recent paths,
                // never ones left over from an earlier use.
                dlg.RecentDocuments.Clear();
                dlg.RecentDocuments.AddRange(_recentDocuments);
                // The icon stays hidden unless one can be found from the owner. If every lookup
                // below fails, the dialog shows no icon.
                dlg.ShowIcon = false;

                if (_parent != null)
                {
                    if (_parent is Form)
                    {
                        dlg.Icon = (_parent as Form).Icon;
                    }
                    else
                    {
                        try
                        {
                            // For a non-Form owner, the code walks from the owner handle up
                            // through its parent windows. At each window it tries three icon
                            // sources in turn and stops at the first nonzero handle.
                            for (IntPtr hWnd = _parent.Handle; hWnd != IntPtr.Zero; hWnd = GetParent(hWnd))
                            {
                                UIntPtr lpdwResult = new UIntPtr(0);
                                // The 1000 ms timeout and the abort-if-hung flag keep a hung owner
                                // window from freezing the dialog before it opens.
                                SendMessageTimeout(hWnd, 0x7f, new UIntPtr(0), IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out lpdwResult);
                                IntPtr hIcon = new IntPtr(lpdwResult.ToUInt32());
                                if (hIcon == IntPtr.Zero)
                                {
                                    // If the 32-bit entry point throws, the 64-bit one is tried
                                    // next.
                                    try
                                    {
                                        hIcon = new IntPtr(GetClassLongPtr32(hWnd, -34));
                                    }
                                    catch
                                    {
                                        hIcon = new IntPtr(GetClassLongPtr64(hWnd, -34).ToInt32());
                                    }
                                }
                                if (hIcon == IntPtr.Zero)
                                {
                                    SendMessageTimeout(hWnd, 0x37, new UIntPtr(0), IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out lpdwResult);
                                    hIcon = new IntPtr(lpdwResult.ToUInt32());
                                }
                                if (hIcon != IntPtr.Zero)
                                {
                                    dlg.Icon = Icon.FromHandle(hIcon);
                                    dlg.ShowIcon = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Null or empty values are not passed on, so the form keeps its own defaults for
                // them.
                if (!string.IsNullOrEmpty(_title))
                    dlg.Title = _title;
                if (!string.IsNullOrEmpty(_filter))
                    dlg.Filter = _filter;
                if (!string.IsNullOrEmpty(_defaultExt))
                    dlg.DefaultExt = _defaultExt;
                if (!string.IsNullOrEmpty(_fileName))
                    dlg.FileName = _fileName;
                if (_fileNames != null)
                    dlg.FileNames = _fileNames;
                if (!string.IsNullOrEmpty(_initialDirectory))
                    dlg.InitialDirectory = _initialDirectory;
                if (!string.IsNullOrEmpty(_acceptButtonText))
                    dlg.AcceptButtonText = _acceptButtonText;
                if (!string.IsNullOrEmpty(_cancelButtonText))
                    dlg.CancelButtonText = _cancelButtonText;
                if (_docButton != null)
                    dlg.SetCustomShortcutButton(ShortcutButton.Docs, _docButton);

                dlg.MultiSelect = _multiselect;
                dlg.CheckFileExists = _checkFileExist;
                dlg.CheckPathExists = _checkPathExist;
                dlg.ShowPreview = _showPreview;
                dlg.ShowDetails = _showDetails;
                dlg.ShowBasicView = _showBasicView;
                dlg.FilterIndex = _filterIndex;
                dlg.OverwritePrompt = _overwritePrompt;
                dlg.CreatePrompt = _createPrompt;
                // The vault is shown only when it was asked for and the security system database
                // is configured.
                dlg.ShowVault = _showVault && SecurityManager.Instance.SystemDatabaseConfigured();
                dlg.FileView = _fileView;
                dlg.SelectOnlyDirectories = _selectOnlyDirectories;
                dlg.FilterUpdatesExtension = _filterUpdatesExtension;
                dlg.VerticalSplitterDistance = _verticalSplitterDistance;
                dlg.FileViewDetaiViewParameters = _fileViewDetaiViewParameters;
                dlg.TopMost = this.TopMost;
                // A saved size is used only if it meets the form's minimum in both dimensions.
                // This rejects the 0x0 default and missing registry values. Each dimension is then
                // clamped to the primary screen, so a 3000x900 size on a 1920x1080 screen becomes
                // 1920x900.
                if (_size.Width >= dlg.MinimumSize.Width && _size.Height >= dlg.MinimumSize.Height)
                {
                    Size newSize = _size;
                    if (_size.Height > Screen.PrimaryScreen.Bounds.Height)
                        newSize.Height = Screen.PrimaryScreen.Bounds.Height;
                    if (_size.Width > Screen.PrimaryScreen.Bounds.Width)
                        newSize.Width = Screen.PrimaryScreen.Bounds.Width;
                    dlg.Size = newSize;
                }
                // The saved location is used only if the whole window, at its final size, fits on
                // the primary screen. The default (-1,-1) always fails this test and falls back to
                // centering on the parent.
                Rectangle boundingRect = new Rectangle(_location, dlg.Size);
                if (Screen.PrimaryScreen.Bounds.Contains(boundingRect))
                {
                    dlg.StartPosition = FormStartPosition.Manual;
                    dlg.Location = _location;
                }
                else
                {
                    dlg.StartPosition = FormStartPosition.CenterParent;
                }

                // These values are copied back even when the dialog is cancelled, so the
                // remembered view, size and position always reflect the last time it was shown.
                _results = dlg.ShowDialog(_parent);
                _fileName = dlg.FileName;
                _fileNames = dlg.FileNames;
                _selectedDirectory = dlg.SelectedDirectory;
                _filterIndex = dlg.FilterIndex;
                _fileView = dlg.FileView;
                _showBasicView = dlg.ShowBasicView;
                _showPreview = dlg.ShowPreview;
                _showDetails = dlg.ShowDetails;
                _location = dlg.Location;
                _size = dlg.Size;
                _recentDocuments = dlg.RecentDocuments.ToArray();
                _vaultOverwriteResult = dlg.VaultOverwriteResult;
                _verticalSplitterDistance = dlg.VerticalSplitterDistance;
                _fileViewDetaiViewParameters = dlg.FileViewDetaiViewParameters;
            }
	    }

        /// <summary>
        /// Fallback to the Windows common dialog. It supports fewer options than the custom form:
        /// no vault, preview, view state or recent files.
        /// </summary>
        private void ShowCommonDialog()
        {
            using (System.Windows.Forms.FileDialog dlg = ((_saveMode) ? (System.Windows.Forms.FileDialog)new SaveFileDialog() : (System.Windows.Forms.FileDialog)new OpenFileDialog()))
            {
                if (!string.IsNullOrEmpty(_title))
                    dlg.Title = _title;
                if (!string.IsNullOrEmpty(_filter))
                    dlg.Filter = _filter;
                if (!string.IsNullOrEmpty(_defaultExt))
                    dlg.DefaultExt = _defaultExt;
                // Only file system paths are passed on. Paths of any other type, such
                // as vault paths, are left out so the Windows dialog opens at its own default.
                if (!string.IsNullOrEmpty(_fileName) && RepositoryClientSupport.GetPathType(_fileName) == RepositoryClientSupport.PathType.File)
                    dlg.FileName = _fileName;
                if (!string.IsNullOrEmpty(_initialDirectory) && RepositoryClientSupport.GetPathType(_initialDirectory) == RepositoryClientSupport.PathType.File)
                    dlg.InitialDirectory = _initialDirectory;
                if (_saveMode)
                {
                    SaveFileDialog saveDialog = dlg as SaveFileDialog;
                    saveDialog.OverwritePrompt = _overwritePrompt;
                    saveDialog.CreatePrompt = _createPrompt;
                }
                else
                {
                    OpenFileDialog openDialog = dlg as OpenFileDialog;
                    openDialog.Multiselect = _multiselect;
                }
                dlg.CheckFileExists = _checkFileExist;
                dlg.CheckPathExists = _checkPathExist;
                
                // This class keeps a zero-based filter index, but the Windows dialog counts from
                // 1. So 0 becomes 1 going in, and the result is reduced by 1 coming back.
                dlg.FilterIndex = _filterIndex + 1;
        		_results = dlg.ShowDialog(_parent);
                _fileName = dlg.FileName;
                _fileNames = dlg.FileNames;
                _filterIndex = dlg.FilterIndex - 1;
                // SelectedDirectory comes from the first chosen file. It keeps its previous value
                // when nothing was returned.
                if (!string.IsNullOrEmpty(_fileName))
                    _selectedDirectory = Path.GetDirectoryName(_fileName);
                else if (_fileNames != null && _fileNames.Length != 0)
                    _selectedDirectory = Path.GetDirectoryName(_fileNames[0]);
            }
        }

		/// <summary>Title of the dialog.</summary>
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		/// <summary>Sets the file filter.</summary>
		public string Filter
		{
			get { return _filter; }
			set { _filter = value; }
		}

		/// <summary>Use the first filter to show.</summary>
		public int FilterIndex
		{
			get { return _filterIndex; }
			set { _filterIndex = value; }
		}

		/// <summary>Default extension to be used.</summary>
		public string DefaultExt
		{
			get { return _defaultExt; }
			set { _defaultExt = value; }
		}

		/// <summary>Gets or sets the intial directory to present to the user.</summary>
		public string InitialDirectory
		{
			get { return _initialDirectory; }
			set { _initialDirectory = value; }
		}

		/// <summary>Display a preview pane.</summary>
		public bool ShowPreview
		{
			get { return _showPreview; }
			set { _showPreview = value; }
		}

		/// <summary>Shows the details of the current image.</summary>
		public bool ShowDetails
		{
			get { return _showDetails; }
			set { _showDetails = value; }
		}

		/// <summary>Use multiple selection</summary>
		public bool Multiselect
		{
			get { return _multiselect; }
			set { _multiselect = value; }
		}

		/// <summary>		
		/// Checks whether the file name exists.
		/// </summary>
		public bool CheckFileExists
		{
			get { return _checkFileExist; }
			set { _checkFileExist = value; }
		}

		/// <summary>		
		/// Checks whether the file path exists.
		/// </summary>
		public bool CheckPathExists
		{
			get { return _checkPathExist; }
			set { _checkPathExist = value; }
		}

		/// <summary>
		/// Checks whether the user should be prompted before an existing file is overwritten.
		/// </summary>
		public bool OverwritePrompt
		{
			get { return _overwritePrompt; }
			set { _overwritePrompt = value; }
		}

        /// <summary>
        /// Checks whether the path should be created if it does not exist.
        /// </summary>
        public bool CreatePrompt
        {
            get { return _createPrompt; }
            set { _createPrompt = value; }
        }

		/// <summary>Display the Vault locations in navigation area.</summary>
		public bool ShowVault
		{
			get { return _showVault; }
			set { _showVault = value; }
		}

		/// <summary>Specifies the view used to display files.</summary>
		public ViewType FileView
		{
			get { return _fileView; }
			set { _fileView = value; }
		}

		/// <summary>The text to show in the "Open" button.</summary>
		public string AcceptButtonText
		{
			get { return _acceptButtonText; }
			set { _acceptButtonText = value; }
		}

		/// <summary>The text to show in the "Cancel" button.</summary>
		public string CancelButtonText
		{
			get { return _cancelButtonText; }
			set { _cancelButtonText = value; }
		}

		/// <summary>The selected file.</summary>
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		/// <summary>The selected files if multiselect is true.</summary>
		public string[] FileNames
		{
			get { return _fileNames; }
			set { _fileNames = value; }
		}

		/// <summary>The selected directory.</summary>
		public string SelectedDirectory
		{
			get { return _selectedDirectory; }
		}

		/// <summary>If true, only directories can be selected.</summary>
		public bool SelectOnlyDirectories
		{
			get { return _selectOnlyDirectories; }
			set { _selectOnlyDirectories = value; }
		}

		/// <summary>Show the basic view (set false for tree view).</summary>
		public bool ShowBasicView
		{
			get { return _showBasicView; }
			set { _showBasicView = value; }
		}

		/// <summary>Gets the results when the user closes the vault overwrite dialog.</summary>
		public VaultOverwritePrompt.VaultDialogResults VaultOverwriteResult
		{
			get { return _vaultOverwriteResult; }
		}

	    /// <summary>Gets or sets a custom shortcut button for the documents shortcut.</summary>
	    public ShortcutFolderButton CustomDocShortcutButton
	    {
	        get { return _docButton; }
	        set { _docButton = value; }
	    }

		/// <summary>Size of the window.</summary>
		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}

		/// <summary>Position of the window.</summary>
		public Point Location
		{
			get { return _location; }
			set { _location = value; }
		}

		/// <summary>
		/// Filter updates the extension in the file name.
		/// </summary>
		public bool FilterUpdatesExtension
		{
			get { return _filterUpdatesExtension; }
			set { _filterUpdatesExtension = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the dialog box is displayed as a top-most dialog box.
		/// </summary>
		/// <returns>true if the dialog will displayed as a top-most dialog box, otherwise, false. The default is false.</returns>
		public bool TopMost
		{
			get { return _topMost; }
			set { _topMost = value; }
		}

	    /// <summary>
	    /// Restores the current values for file view settings saved in the Registry.
	    /// </summary>
	    /// <param name="keyName">The name of the key used to save the data in the Registry.</param>
	    public void LoadViewSettings(string keyName)
	    {
            // A missing key leaves every field unchanged. When the key exists, values missing from
            // it reset location and splitter to -1 and size to 0, which ShowFileDialog treats as
            // "use the default".
            using (RegistryKey rootKey = RegistryUtility.OpenKeyReadOnly(
                Core.Storage.Registry.RootName, RegKeyFileDialog + "\\Views\\" + keyName))
            {
                if (rootKey != null)
                {
                    // The view mode is cast without a range check. A stored integer outside
                    // ViewType's values passes through unchanged.
                    _fileView = (ViewType)RegistryUtility.GetInt(rootKey, "View Mode", (int)_fileView);
                    RegistryUtility.LoadBool(rootKey, "Show Basic View", ref _showBasicView);
                    RegistryUtility.LoadBool(rootKey, "Show Preview", ref _showPreview);
                    RegistryUtility.LoadBool(rootKey, "Show Details", ref _showDetails);
                    _location.X = RegistryUtility.GetInt(rootKey, "Location.X", -1);
                    _location.Y = RegistryUtility.GetInt(rootKey, "Location.Y", -1);
                    _verticalSplitterDistance = RegistryUtility.GetInt(rootKey, "VerticalSplitterDistance", -1);
                    _fileViewDetaiViewParameters = RegistryUtility.GetDictionary(rootKey, "FileViewDetaiViewParameters", new Dictionary<string, int>());
                    _size.Width = RegistryUtility.GetInt(rootKey, "Size.Width", 0);
                    _size.Height = RegistryUtility.GetInt(rootKey, "Size.Height", 0);
                }
            }
	    }

	    /// <summary>
	    /// Saves the current values for file view settings in the Registry.
	    /// </summary>
	    /// <param name="keyName">The name of the key used to save the data in the Registry.</param>
	    public void SaveViewSettings(string keyName)
	    {
            // Writes the same value names that LoadViewSettings reads. Renaming any of them would
            // make earlier saved settings unreadable.
            using (RegistryKey rootKey = RegistryUtility.CreateKey(
                Core.Storage.Registry.RootName, RegKeyFileDialog + "\\Views\\" + keyName))
	        {
	            if (rootKey != null)
	            {
                    RegistryUtility.SaveInt(rootKey, "View Mode", (int)_fileView);
                    RegistryUtility.SaveBool(rootKey, "Show Basic View", _showBasicView);
	                RegistryUtility.SaveBool(rootKey, "Show Preview", _showPreview);
	                RegistryUtility.SaveBool(rootKey, "Show Details", _showDetails);
                    RegistryUtility.SaveInt(rootKey, "Location.X", _location.X);
                    RegistryUtility.SaveInt(rootKey, "Location.Y", _location.Y);
                    RegistryUtility.SaveInt(rootKey, "VerticalSplitterDistance", _verticalSplitterDistance);
                    RegistryUtility.SaveDictionary(rootKey, "FileViewDetaiViewParameters", _fileViewDetaiViewParameters);
                    RegistryUtility.SaveInt(rootKey, "Size.Width", _size.Width);
                    RegistryUtility.SaveInt(rootKey, "Size.Height", _size.Height);
	            }
	        }
	    }

	    /// <summary>
	    /// Restores the current values for path settings saved in the Registry.
	    /// </summary>
	    /// <param name="keyName">The name of the key used to save the data in the Registry.</param>
	    public void LoadPathSettings(string keyName)
	    {
            using (RegistryKey rootKey = RegistryUtility.OpenKeyReadOnly(
                Core.Storage.Registry.RootName, RegKeyFileDialog + "\\Paths\\" + keyName))
            {
                if (rootKey != null)
                {
                    // A missing key keeps the current initial directory and recent file list.
                    RegistryUtility.LoadString(rootKey, "Last Directory", ref _initialDirectory);
                    RegistryUtility.LoadStringArray(rootKey, "Recent Files", ref _recentDocuments);
                }
            }
	    }

	    /// <summary>
	    /// Saves the current values for path settings in the Registry.
	    /// </summary>
	    /// <param name="keyName">The name of the key used to save the data in the Registry.</param>
	    public void SavePathSettings(string keyName)
	    {
            using (RegistryKey rootKey = RegistryUtility.CreateKey(
                Core.Storage.Registry.RootName, RegKeyFileDialog + "\\Paths\\" + keyName))
	        {
	            if (rootKey != null)
	            {
                    // The directory chosen last is saved under "Last Directory", and
                    // LoadPathSettings reads it back as the next InitialDirectory.
                    RegistryUtility.SaveString(rootKey, "Last Directory", SelectedDirectory);
                    RegistryUtility.SaveStringArray(rootKey, "Recent Files", _recentDocuments);
	            }
	        }
	    }

        /// <summary>
        /// Determines whether the Windows common file dialog should be used instead of the custom dialog.
        /// </summary>
        private bool UsingCommonDialog()
        {
            bool useCommonDlg = false;
            using (RegistryKey key = RegistryUtility.OpenKeyReadOnly(Core.Storage.Registry.RootName, RegKeyFileDialog))
            {
                if (key == null)
                    return false;

                // Only an integer value counts. A value of any other type, or a missing value
                // (which yields the "" default), means the custom dialog is used. Any nonzero
                // integer turns the common dialog on.
                object value = key.GetValue("Use Windows Dialog", "");
                if (value is int)
                {
                    useCommonDlg = ((int)value == 0) ? false : true;
                }
            }

            return useCommonDlg;
        }

        /// <summary>
        /// Uses supported image open file filter.
        /// </summary>
        public void UseOpenImageFilter()
        {
            Filter = ImageUtility.OpenImageFileFilter;
        }

        /// <summary>
        /// Uses supported image save file filter.
        /// </summary>
        public void UseSaveImageFilter()
        {
            Filter = ImageUtility.SaveImageFileFilter;
        }

        /// <summary>
        /// Gets the pictures shortcut path for the current user.
        /// </summary>
        public string PicturesShortcutPath
        {
            get
            {
                var manager = new Seagull.Librarian.LocationSetup.DotNetLocationManager();
                return manager.GetLocation("BarTender", "Pictures");
            }
        }
        
        /// <summary>
        /// Adds pictures shortcut.
        /// </summary>
        public void AddPicturesShortcut()
        {
            try
            {
                // Any failure while reading the icon is ignored, and the default documents
                // shortcut stays in place.
                using (var icon = ImageUtility.GetSpecialFolderLargeIcon(Environment.SpecialFolder.MyPictures))
                {
                    // An empty or zero-sized icon is skipped, so no shortcut is made without an
                    // image.
                    if (icon != null && icon.Height > 0 && icon.Width > 0)
                    {
                        var image = icon.ToBitmap();
                        CustomDocShortcutButton = new ShortcutFolderButton(Properties.Resources.pictures,
                                                        PicturesShortcutPath, image);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
	}
}
