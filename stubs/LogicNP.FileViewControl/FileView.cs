// Stand-in for the third-party LogicNP FileView shell list control (LogicNP.FileViewControl, not on
// NuGet): a plain WinForms ListView that lists the real file system folder set in CurrentFolder,
// with only the members the vault dialogs call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
    public enum BorderStyles { None, FixedSingle, Fixed3D }

    public enum ViewStyles { LargeIcons, SmallIcons, List, Details, Thumbnails }

    /// <summary>Shell commands; the values match LogicNP.FolderViewControl.ShellCommands.</summary>
    public enum ShellCommands { Delete = 1, Rename = 2, Cut = 3, Copy = 4, Paste = 5, DisplayProperties = 6, Properties = 6, Refresh = 7 }

    [Flags]
    public enum ItemAttributes { FVT_IA_CANCOPY = 0x1, FVT_IA_CANMOVE = 0x2, FVT_IA_CANRENAME = 0x10, FVT_IA_CANDELETE = 0x20, FVT_IA_FOLDER = 0x20000000 }

    /// <summary>Shell special folders (CSIDL values).</summary>
    public enum SpecialFolders
    {
        Desktop = 0, CSIDL_DESKTOP = 0, Personal = 5, MyDocuments = 5, CSIDL_PERSONAL = 5, MyMusic = 13, MyVideo = 14,
        MyComputer = 17, CSIDL_DRIVES = 17, Network = 18, CSIDL_NETWORK = 18, MyPictures = 39
    }

    public class FileViewEventArgs : EventArgs
    {
        public FileViewEventArgs(ListItem item) { Item = item; }
        public ListItem Item { get; private set; }
    }

    public class ItemLabelEditEventArgs : FileViewEventArgs
    {
        public ItemLabelEditEventArgs(ListItem item, string label) : base(item) { Label = label; }
        public string Label { get; private set; }
        public bool CancelEdit { get; set; }
    }

    public class BeforeShellCommandExecuteEventArgs : EventArgs
    {
        public BeforeShellCommandExecuteEventArgs(ShellCommands command) { Command = command; }
        public ShellCommands Command { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void AfterLabelEditEventHandler(object sender, ItemLabelEditEventArgs e);
    public delegate void BeforeLabelEditEventHandler(object sender, ItemLabelEditEventArgs e);
    public delegate void AfterSelectionChangeEventHandler(object sender, FileViewEventArgs e);
    public delegate void AfterItemAddEventHandler(object sender, FileViewEventArgs e);
    public delegate void BeforeShellCommandExecuteHandler(object sender, BeforeShellCommandExecuteEventArgs e);
    public delegate void BeforeFillEventHandler(object sender, EventArgs e);
    public delegate void AfterFillEventHandler(object sender, EventArgs e);

    /// <summary>Display strings of the control, replaceable per key.</summary>
    public class StringResourceManager
    {
        public const int STR_ARRANGEICONS = 1, STR_ASWEBSITE = 2, STR_AUTOARRANGE = 3, STR_COLUMNNAME_DATEMODIFIED = 4,
            STR_COLUMNNAME_NAME = 5, STR_COLUMNNAME_SIZE = 6, STR_COLUMNNAME_TYPE = 7, STR_DATE = 8, STR_DETAILS = 9,
            STR_FOLDER = 10, STR_LARGEICONS = 11, STR_LIST = 12, STR_NAME = 13, STR_NEW = 14, STR_NEWFOLDER = 15,
            STR_PASTE = 16, STR_PASTESHORTCUT = 17, STR_PROPERTIES = 18, STR_REFRESH = 19, STR_SHORTCUT = 20,
            STR_SHOWINGROUPS = 21, STR_SIZE = 22, STR_SMALLICONS = 23, STR_THUMBNAILS = 24, STR_TILES = 25, STR_TYPE = 26, STR_VIEW = 27;

        private readonly Dictionary<int, string> _strings = new Dictionary<int, string>
        {
            { STR_COLUMNNAME_NAME, "Name" }, { STR_COLUMNNAME_SIZE, "Size" }, { STR_COLUMNNAME_TYPE, "Type" },
            { STR_COLUMNNAME_DATEMODIFIED, "Date Modified" }, { STR_NEWFOLDER, "New Folder" }, { STR_FOLDER, "Folder" }
        };
        private readonly Action _changed;

        internal StringResourceManager(Action changed) { _changed = changed; }

        public string this[int id]
        {
            get { string s; return _strings.TryGetValue(id, out s) ? s : string.Empty; }
            set { _strings[id] = value; _changed(); }
        }

        /// <summary>Only the built-in (English) strings ship with this control.</summary>
        public bool IsCultureSupported(CultureInfo culture)
        {
            return culture != null && culture.TwoLetterISOLanguageName == "en";
        }

        public void SetCulture(CultureInfo culture) { }
    }

    /// <summary>One file or folder of the listed folder.</summary>
    public class ListItem : ListViewItem
    {
        internal ListItem(FileSystemInfo info)
        {
            Info = info;
            Text = info.Name;
        }

        internal FileSystemInfo Info { get; private set; }

        public string Path { get { return Info.FullName; } }

        public string DisplayName { get { return Info.Name; } }

        public bool IsFolder() { return Info is DirectoryInfo; }

        public bool IsSpecialFolder(SpecialFolders folder)
        {
            return string.Equals(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar),
                FileView.SpecialFolderPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.Ordinal);
        }

        /// <summary>Reports the wanted attributes the item has: read-only items can only be copied.</summary>
        public ItemAttributes GetAttributes(ItemAttributes wanted)
        {
            ItemAttributes has = ItemAttributes.FVT_IA_CANCOPY;
            if ((Info.Attributes & FileAttributes.ReadOnly) == 0)
                has |= ItemAttributes.FVT_IA_CANMOVE | ItemAttributes.FVT_IA_CANRENAME | ItemAttributes.FVT_IA_CANDELETE;
            if (IsFolder())
                has |= ItemAttributes.FVT_IA_FOLDER;
            return has & wanted;
        }

        /// <summary>Takes the item out of the list (the file stays).</summary>
        public void Delete() { Remove(); }

        /// <summary>A folder is opened in the list; a file with its shell handler.</summary>
        public void Open()
        {
            FileView view = ListView as FileView;
            if (IsFolder() && view != null)
                view.CurrentFolder = Path;
            else if (view == null || view.AllowFileExecution)
                Process.Start(Path);
        }
    }

    /// <summary>Lists the files and folders of CurrentFolder that match FilePattern.</summary>
    public class FileView : ListView
    {
        private string _currentFolder = string.Empty;
        private string _filePattern = "*.*";
        private ViewStyles _viewStyle = ViewStyles.LargeIcons;
        private readonly StringResourceManager _strings;
        private ListItem _cutItem;
        /// <summary>
        /// Copy and Cut keep their paths in this list, not on the Windows clipboard. Only a later
        /// Paste in this same control sees them, and nothing copied in Explorer can be pasted here.
        /// </summary>
        private List<string> _clipboard = new List<string>();

        public FileView()
        {
            _strings = new StringResourceManager(SetColumns);
            View = View.LargeIcon;
            LabelEdit = true;
            SetColumns();
        }

        public FileView(IContainer container) : this()
        {
            if (container != null) container.Add(this);
        }

        public new event AfterLabelEditEventHandler AfterLabelEdit;
        public new event BeforeLabelEditEventHandler BeforeLabelEdit;
        public event AfterSelectionChangeEventHandler AfterSelectionChange;
        public event AfterItemAddEventHandler AfterItemAdd;
        public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute;
        public event BeforeFillEventHandler BeforeFill;
        public event AfterFillEventHandler AfterFill;

        public bool AllowFileExecution { get; set; }

        public bool ShowHiddenItems { get; set; }

        public bool ShowSpecialFolders { get; set; }

        public new BorderStyles BorderStyle
        {
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.None : base.BorderStyle == System.Windows.Forms.BorderStyle.FixedSingle ? BorderStyles.FixedSingle : BorderStyles.Fixed3D; }
            set { base.BorderStyle = value == BorderStyles.None ? System.Windows.Forms.BorderStyle.None : value == BorderStyles.FixedSingle ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.Fixed3D; }
        }

        public bool AllowMultipleSelection
        {
            get { return MultiSelect; }
            set { MultiSelect = value; }
        }

        public StringResourceManager StringResources { get { return _strings; } }

        /// <summary>The listed folder; a folder that does not exist lists nothing.</summary>
        public string CurrentFolder
        {
            get { return _currentFolder; }
            set { _currentFolder = value ?? string.Empty; Fill(); }
        }

        /// <summary>Semicolon separated wildcards, e.g. "*.btw;*.lnk".</summary>
        public string FilePattern
        {
            get { return _filePattern; }
            set { _filePattern = string.IsNullOrEmpty(value) ? "*.*" : value; Fill(); }
        }

        public ViewStyles ViewStyle
        {
            get { return _viewStyle; }
            set
            {
                _viewStyle = value;
                // Thumbnails has no ListView counterpart here and falls through to large icons, so
                // no image previews are drawn.
                View = value == ViewStyles.Details ? View.Details : value == ViewStyles.List ? View.List
                    : value == ViewStyles.SmallIcons ? View.SmallIcon : View.LargeIcon;
            }
        }

        public new IEnumerable<ListItem> Items { get { return base.Items.OfType<ListItem>().ToList(); } }

        public new IEnumerable<ListItem> SelectedItems { get { return base.SelectedItems.OfType<ListItem>().ToList(); } }

        public int SelectedCount { get { return base.SelectedItems.Count; } }

        public int ColumnCount { get { return Columns.Count; } }

        public string GetColumnName(object item, int index) { return Columns[index].Text; }

        public int GetColumnWidth(string item, int index) { return Columns[index].Width; }

        public void SetColumnWidth(string item, int index, int width) { Columns[index].Width = width; }

        public void RefreshView() { Fill(); }

        /// <summary>Creates "New Folder" (numbered when taken) in the current folder and, if asked, starts renaming it.</summary>
        public void CreateNewFolder(bool editLabel)
        {
            if (!Directory.Exists(_currentFolder)) return;
            string baseName = _strings[StringResourceManager.STR_NEWFOLDER];
            string path = System.IO.Path.Combine(_currentFolder, baseName);
            for (int i = 2; Directory.Exists(path) || File.Exists(path); i++)
                path = System.IO.Path.Combine(_currentFolder, baseName + " (" + i + ")");
            Directory.CreateDirectory(path);
            Fill();
            ListItem item = Items.FirstOrDefault(i => i.Path == path);
            if (item != null && editLabel)
            {
                item.Selected = true;
                item.BeginEdit();
            }
        }

        public void ExecuteCmdForFolder(ShellCommands cmd)
        {
            if (!RaiseBefore(cmd)) return;
            // Only Refresh and Paste act on the folder. Any other command, Properties included,
            // passes the cancel check and then does nothing, while the shell would carry it out.
            if (cmd == ShellCommands.Refresh) Fill();
            else if (cmd == ShellCommands.Paste) Paste();
        }

        public void ExecuteCmdForAllSelected(ShellCommands cmd)
        {
            if (!RaiseBefore(cmd)) return;
            List<ListItem> selected = SelectedItems.ToList();
            switch (cmd)
            {
                case ShellCommands.Delete:
                    foreach (ListItem item in selected)
                    {
                        // Deletion is permanent through File.Delete and Directory.Delete. The
                        // shell's Delete command by default moves items to the Recycle Bin
                        // instead.
                        if (item.IsFolder()) Directory.Delete(item.Path, true); else File.Delete(item.Path);
                        item.Remove();
                    }
                    break;
                case ShellCommands.Rename:
                    if (selected.Count == 1) selected[0].BeginEdit();
                    break;
                case ShellCommands.Copy:
                case ShellCommands.Cut:
                    _clipboard = selected.Select(i => i.Path).ToList();
                    _cutItem = cmd == ShellCommands.Cut && selected.Count > 0 ? selected[0] : null;
                    break;
                case ShellCommands.Paste:
                    Paste();
                    break;
                case ShellCommands.Refresh:
                    Fill();
                    break;
            }
        }

        private void Paste()
        {
            foreach (string source in _clipboard)
            {
                string target = System.IO.Path.Combine(_currentFolder, System.IO.Path.GetFileName(source));
                // Only files are pasted. A copied folder fails File.Exists and is skipped, and a
                // name that already exists in the current folder is skipped without a prompt. The
                // shell would copy folders and ask about the conflict.
                if (File.Exists(source) && !File.Exists(target))
                {
                    if (_cutItem != null) File.Move(source, target); else File.Copy(source, target);
                }
            }
            _cutItem = null;
            Fill();
        }

        private bool RaiseBefore(ShellCommands cmd)
        {
            BeforeShellCommandExecuteEventArgs e = new BeforeShellCommandExecuteEventArgs(cmd);
            if (BeforeShellCommandExecute != null) BeforeShellCommandExecute(this, e);
            return !e.Cancel;
        }

        internal static string SpecialFolderPath(SpecialFolders folder)
        {
            switch (folder)
            {
                case SpecialFolders.Desktop: return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                case SpecialFolders.Personal: return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case SpecialFolders.MyMusic: return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                case SpecialFolders.MyVideo: return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                case SpecialFolders.MyPictures: return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                // My Computer, a virtual shell folder with no file system path, maps here to the
                // root of the current directory's drive. Network, and any folder not listed, gives
                // an empty string, so IsSpecialFolder cannot match it.
                case SpecialFolders.MyComputer: return System.IO.Path.GetPathRoot(Environment.CurrentDirectory);
                default: return string.Empty;
            }
        }

        private void SetColumns()
        {
            if (Columns.Count == 0)
            {
                Columns.Add(string.Empty, 200);
                Columns.Add(string.Empty, 80);
                Columns.Add(string.Empty, 100);
                Columns.Add(string.Empty, 140);
            }
            Columns[0].Text = _strings[StringResourceManager.STR_COLUMNNAME_NAME];
            Columns[1].Text = _strings[StringResourceManager.STR_COLUMNNAME_SIZE];
            Columns[2].Text = _strings[StringResourceManager.STR_COLUMNNAME_TYPE];
            Columns[3].Text = _strings[StringResourceManager.STR_COLUMNNAME_DATEMODIFIED];
        }

        /// <summary>Lists folders first, then the files matching the pattern, each raising AfterItemAdd.</summary>
        private void Fill()
        {
            if (BeforeFill != null) BeforeFill(this, EventArgs.Empty);
            BeginUpdate();
            base.Items.Clear();
            if (Directory.Exists(_currentFolder))
            {
                DirectoryInfo dir = new DirectoryInfo(_currentFolder);
                List<FileSystemInfo> entries = new List<FileSystemInfo>();
                try
                {
                    entries.AddRange(dir.GetDirectories().OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase));
                    HashSet<string> seen = new HashSet<string>();
                    foreach (string pattern in _filePattern.Split(';'))
                        foreach (FileInfo f in dir.GetFiles(pattern.Trim()))
                            if (seen.Add(f.FullName)) entries.Add(f);
                }
                catch (UnauthorizedAccessException) { }
                foreach (FileSystemInfo info in entries.OrderBy(i => i is FileInfo).ThenBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    // Names starting with a dot are hidden as well, which Windows Explorer does
                    // not do. There only the Hidden attribute hides an item.
                    if (!ShowHiddenItems && ((info.Attributes & FileAttributes.Hidden) != 0 || info.Name.StartsWith(".")))
                        continue;
                    ListItem item = new ListItem(info);
                    FileInfo file = info as FileInfo;
                    // Sizes are whole kilobytes plus one: an empty file shows 1 KB and a 2048-byte
                    // file 3 KB, where Explorer shows 0 KB and 2 KB.
                    item.SubItems.Add(file != null ? (file.Length / 1024 + 1) + " KB" : string.Empty);
                    item.SubItems.Add(file != null ? file.Extension : _strings[StringResourceManager.STR_FOLDER]);
                    item.SubItems.Add(info.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                    base.Items.Add(item);
                    if (AfterItemAdd != null) AfterItemAdd(this, new FileViewEventArgs(item));
                }
            }
            EndUpdate();
            if (AfterFill != null) AfterFill(this, EventArgs.Empty);
        }

        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            base.OnItemSelectionChanged(e);
            if (AfterSelectionChange != null) AfterSelectionChange(this, new FileViewEventArgs(e.Item as ListItem));
        }

        protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            ItemLabelEditEventArgs args = new ItemLabelEditEventArgs(base.Items[e.Item] as ListItem, e.Label);
            if (BeforeLabelEdit != null) BeforeLabelEdit(this, args);
            e.CancelEdit = args.CancelEdit;
        }

        /// <summary>Renames the file or folder on disk, then reports the new name.</summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            ListItem item = base.Items[e.Item] as ListItem;
            if (e.CancelEdit || item == null || string.IsNullOrEmpty(e.Label)) return;
            string target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(item.Path), e.Label);
            try
            {
                if (item.IsFolder()) Directory.Move(item.Path, target); else File.Move(item.Path, target);
            }
            catch (IOException)
            {
                e.CancelEdit = true;
                return;
            }
            ListItem renamed = new ListItem(item.IsFolder() ? (FileSystemInfo)new DirectoryInfo(target) : new FileInfo(target));
            if (AfterLabelEdit != null) AfterLabelEdit(this, new ItemLabelEditEventArgs(renamed, e.Label));
            BeginInvokeFill();
        }

        private void BeginInvokeFill()
        {
            if (IsHandleCreated) BeginInvoke(new MethodInvoker(Fill)); else Fill();
        }
    }
}
