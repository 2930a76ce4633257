// Stand-in for the third-party LogicNP FolderView shell tree control (LogicNP.FolderViewControl, not
// on NuGet): a plain WinForms TreeView over the real file system (Desktop, Documents, Computer with
// its drives, Network), plus custom nodes that a host adds, with only the members the vault dialogs call.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LogicNP.FolderViewControl
{
    /// <summary>Shell special folders (CSIDL values); the plain names are aliases.</summary>
    public enum SpecialFolders
    {
        Desktop = 0, CSIDL_DESKTOP = 0, Personal = 5, Documents = 5, MyDocuments = 5, CSIDL_PERSONAL = 5,
        Recent = 8, CSIDL_RECENT = 8, MyMusic = 13, CSIDL_MYMUSIC = 13, MyVideo = 14, CSIDL_MYVIDEO = 14,
        MyComputer = 17, CSIDL_DRIVES = 17, Network = 18, NetworkNeighborhood = 18, CSIDL_NETWORK = 18,
        MyPictures = 39, CSIDL_MYPICTURES = 39
    }

    /// <summary>Shell commands; the values match LogicNP.FileViewControl.ShellCommands.</summary>
    public enum ShellCommands { Delete = 1, SHC_DELETE = 1, Rename = 2, SHC_RENAME = 2, Cut = 3, Copy = 4, Paste = 5, DisplayProperties = 6, Refresh = 7 }

    [Flags]
    public enum NodeAttributes
    {
        FOV_NA_CANCOPY = 0x1, FOV_NA_CANMOVE = 0x2, FOV_NA_CANRENAME = 0x10, FOV_NA_CANDELETE = 0x20,
        FOV_NA_READONLY = 0x40000, FOV_NA_FOLDER = 0x20000000, FOV_NA_FILESYSTEM = 0x40000000
    }

    public enum DisplayNameFlags { SHGDN_NORMAL = 0, SHGDN_INFOLDER = 1, SHGDN_FORPARSING = 0x8000 }

    public enum ShellIconTypes { ICON_SMALL, ICON_LARGE }

    public enum DriveType { Unknown, NoRootDirectory, Removable, Fixed, Network, CDRom, Ram }

    /// <summary>Identifies a shell item: a special folder or a file system path.</summary>
    public sealed class PIDL
    {
        internal PIDL(string path, SpecialFolders? special)
        {
            Path = path ?? string.Empty;
            Special = special;
        }

        internal string Path { get; private set; }
        internal SpecialFolders? Special { get; private set; }

        internal bool SameAs(PIDL other)
        {
            return other != null && (Special.HasValue ? Special == other.Special
                : !other.Special.HasValue && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class FolderViewEventArgs : EventArgs
    {
        public FolderViewEventArgs(FOVTreeNode node) { Node = node; }
        public FOVTreeNode Node { get; private set; }
    }

    public class FolderViewNodeLabelEditEventArgs : FolderViewEventArgs
    {
        public FolderViewNodeLabelEditEventArgs(FOVTreeNode node, string label) : base(node) { Label = label; }
        public string Label { get; private set; }
        public bool CancelEdit { get; set; }
    }

    public class BeforeShellCommandExecuteEventArgs : FolderViewEventArgs
    {
        public BeforeShellCommandExecuteEventArgs(FOVTreeNode node, ShellCommands command) : base(node) { Command = command; }
        public ShellCommands Command { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void AfterSelectHandler(object sender, FolderViewEventArgs e);
    public delegate void NodeAddHandler(object sender, FolderViewEventArgs e);
    public delegate void BeforeLabelEditHandler(object sender, FolderViewNodeLabelEditEventArgs e);
    public delegate void AfterLabelEditHandler(object sender, FolderViewNodeLabelEditEventArgs e);
    public delegate void BeforeShellCommandExecuteHandler(object sender, BeforeShellCommandExecuteEventArgs e);

    /// <summary>A folder of the tree; custom nodes belong to the host, which keeps its data in UserData.</summary>
    public class FOVTreeNode : TreeNode
    {
        private const string Placeholder = "\0";
        private bool _loaded;

        internal FOVTreeNode(string text, PIDL pidl, bool custom)
        {
            Text = text;
            Pidl = pidl;
            Custom = custom;
            // A file system folder shows an expander until its children are read.
            if (!custom && pidl != null && (pidl.Special != SpecialFolders.Network))
                Nodes.Add(new TreeNode(Placeholder));
            else
                _loaded = true;
        }

        internal bool Custom { get; private set; }

        public PIDL Pidl { get; internal set; }

        /// <summary>The file system path, "::{…}" for a virtual folder, empty for a custom node.</summary>
        public string Path { get { return Pidl == null ? string.Empty : ShellUtilities.PathOf(Pidl); } }

        public object UserData { get; set; }

        public new FOVTreeNode Parent { get { return base.Parent as FOVTreeNode; } }

        public FolderView FolderView { get { return TreeView as FolderView; } }

        public bool HasChildren { get { return Nodes.Count > 0; } }

        public bool Expanded
        {
            get { return IsExpanded; }
            set { if (value) Expand(); else Collapse(); }
        }

        public bool IsCustom() { return Custom; }

        public bool IsFolder() { return !Custom && Pidl != null; }

        public bool IsDesktop() { return IsSpecialFolder(SpecialFolders.Desktop); }

        public bool IsSpecialFolder(SpecialFolders folder)
        {
            return Pidl != null && Pidl.Special.HasValue && Pidl.Special.Value == folder;
        }

        /// <summary>Returns those of the wanted attributes the node has.</summary>
        public NodeAttributes GetAttributes(NodeAttributes wanted)
        {
            NodeAttributes has = 0;
            if (IsFolder()) has |= NodeAttributes.FOV_NA_FOLDER;
            string path = Path;
            if (!Custom && Directory.Exists(path))
            {
                has |= NodeAttributes.FOV_NA_FILESYSTEM | NodeAttributes.FOV_NA_CANCOPY;
                bool readOnly = (new DirectoryInfo(path).Attributes & FileAttributes.ReadOnly) != 0 || !CanWrite(path);
                if (readOnly) has |= NodeAttributes.FOV_NA_READONLY;
                else if (!Pidl.Special.HasValue && Parent != null && Parent.Parent != null)
                    has |= NodeAttributes.FOV_NA_CANMOVE | NodeAttributes.FOV_NA_CANRENAME | NodeAttributes.FOV_NA_CANDELETE;
            }
            return has & wanted;
        }

        private static bool CanWrite(string path)
        {
            try
            {
                string probe = System.IO.Path.Combine(path, ".fov" + Guid.NewGuid().ToString("N"));
                using (File.Create(probe, 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>The child with this display name (case-insensitive), reading the children first.</summary>
        public FOVTreeNode FindChild(string name)
        {
            LoadChildren();
            return Nodes.OfType<FOVTreeNode>().FirstOrDefault(n => string.Equals(n.Text, name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>Runs a shell command on this folder: Delete removes it from disk, Rename edits its label.</summary>
        public void ExecuteShellCommand(ShellCommands command)
        {
            FolderView view = FolderView;
            if (view != null && !view.RaiseBeforeShellCommand(this, command)) return;
            // Only Delete, Rename and Refresh do anything here; Cut, Copy, Paste and
            // DisplayProperties still raise BeforeShellCommandExecute but then have no effect,
            // whereas the shell carries out each of these commands.
            if (command == ShellCommands.Delete && (GetAttributes(NodeAttributes.FOV_NA_CANDELETE) != 0))
            {
                // Directory.Delete removes the folder and everything in it at once, with no
                // Recycle Bin, while the shell's Delete command normally moves items to the
                // Recycle Bin.
                Directory.Delete(Path, true);
                Remove();
            }
            else if (command == ShellCommands.Rename && (GetAttributes(NodeAttributes.FOV_NA_CANRENAME) != 0))
            {
                if (view != null) view.LabelEdit = true;
                BeginEdit();
            }
            else if (command == ShellCommands.Refresh)
            {
                _loaded = false;
                LoadChildren();
            }
        }

        /// <summary>Reads the subfolders once (special folders add their fixed children).</summary>
        internal void LoadChildren()
        {
            if (_loaded) return;
            _loaded = true;
            FolderView view = FolderView;
            foreach (TreeNode n in Nodes.Cast<TreeNode>().Where(n => n.Text == Placeholder).ToList())
                n.Remove();
            if (IsSpecialFolder(SpecialFolders.Desktop) && view != null)
            {
                AddChild(view, new FOVTreeNode(ShellUtilities.DisplayName(SpecialFolders.Personal), new PIDL(null, SpecialFolders.Personal), false));
                AddChild(view, new FOVTreeNode(ShellUtilities.DisplayName(SpecialFolders.MyComputer), new PIDL(null, SpecialFolders.MyComputer), false));
                if (view.ShowSpecialFolders)
                    AddChild(view, new FOVTreeNode(ShellUtilities.DisplayName(SpecialFolders.Network), new PIDL(null, SpecialFolders.Network), false));
            }
            if (IsSpecialFolder(SpecialFolders.MyComputer))
            {
                foreach (string drive in ShellUtilities.Drives())
                    AddChild(view, new FOVTreeNode(drive, new PIDL(drive, null), false));
                return;
            }
            string path = Path;
            // Network and Computer paths are "::{…}" names, which Directory.Exists rejects, so
            // such a virtual folder never lists any children past this point, whereas the shell
            // enumerates the network's contents.
            if (!Directory.Exists(path)) return;
            string[] dirs;
            try { dirs = Directory.GetDirectories(path); }
            catch (UnauthorizedAccessException) { return; }
            catch (IOException) { return; }
            foreach (string dir in dirs.OrderBy(d => d, StringComparer.CurrentCultureIgnoreCase))
            {
                string name = System.IO.Path.GetFileName(dir);
                // A leading dot is enough to hide a folder here, and the Hidden attribute is never
                // checked, whereas the Windows shell hides folders by attribute and lists
                // dot-named ones.
                if (name.StartsWith(".")) continue;
                AddChild(view, new FOVTreeNode(name, new PIDL(dir, null), false));
            }
        }

        private void AddChild(FolderView view, FOVTreeNode child)
        {
            Nodes.Add(child);
            if (view != null) view.RaiseNodeAdd(child);
        }
    }

    /// <summary>Shell look-ups of paths, names and icons of special folders.</summary>
    public class ShellUtilities
    {
        private static readonly string ComputerPath = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
        private static readonly string NetworkPath = "::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";

        internal static string PathOf(PIDL pidl)
        {
            if (!pidl.Special.HasValue) return pidl.Path;
            switch (pidl.Special.Value)
            {
                case SpecialFolders.MyComputer: return ComputerPath;
                case SpecialFolders.Network: return NetworkPath;
                case SpecialFolders.Desktop: return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                case SpecialFolders.Personal: return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case SpecialFolders.Recent: return Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                case SpecialFolders.MyMusic: return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                case SpecialFolders.MyVideo: return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                case SpecialFolders.MyPictures: return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Fixed English names are returned, while the shell gives these names in the user's
        /// language; a folder without a case here gets its enum name, such as MyMusic.
        /// </summary>
        internal static string DisplayName(SpecialFolders folder)
        {
            switch (folder)
            {
                case SpecialFolders.Desktop: return "Desktop";
                case SpecialFolders.Personal: return "Documents";
                case SpecialFolders.Recent: return "Recent Items";
                case SpecialFolders.MyComputer: return "Computer";
                case SpecialFolders.Network: return "Network";
                default: return folder.ToString();
            }
        }

        /// <summary>Drive roots: the lettered drives on Windows, "/" elsewhere.</summary>
        internal static string[] Drives()
        {
            return System.IO.Path.DirectorySeparatorChar == '\\' ? Environment.GetLogicalDrives() : new[] { "/" };
        }

        public string GetSpecialFolderPath(SpecialFolders folder) { return PathOf(new PIDL(null, folder)); }

        public PIDL GetSpecialFolderPIDL(SpecialFolders folder) { return new PIDL(null, folder); }

        /// <summary>A special folder's path or "::{…}" name gives its PIDL; any other text is a file system path.</summary>
        public PIDL PIDLFromPath(string path)
        {
            if (path == ComputerPath) return new PIDL(null, SpecialFolders.MyComputer);
            if (path == NetworkPath) return new PIDL(null, SpecialFolders.Network);
            return new PIDL(path, null);
        }

        public string PathFromPIDL(PIDL pidl) { return pidl == null ? string.Empty : PathOf(pidl); }

        public string GetDisplayNameFromPIDL(PIDL pidl, DisplayNameFlags flags)
        {
            if (pidl == null) return string.Empty;
            if (pidl.Special.HasValue && flags != DisplayNameFlags.SHGDN_FORPARSING) return DisplayName(pidl.Special.Value);
            string name = System.IO.Path.GetFileName(pidl.Path.TrimEnd('\\', '/'));
            return flags == DisplayNameFlags.SHGDN_FORPARSING || string.IsNullOrEmpty(name) ? pidl.Path : name;
        }

        public Icon GetShellIconFromPIDL(PIDL pidl, ShellIconTypes type)
        {
            // The pidl argument is ignored: every item gets the WinLogo system icon, only resized
            // for ICON_SMALL, whereas a shell look-up gives each item its own icon.
            Icon icon = SystemIcons.WinLogo;
            return type == ShellIconTypes.ICON_SMALL ? new Icon(icon, 16, 16) : icon;
        }

        public DriveType GetDriveType(string root)
        {
            try { return (DriveType)(int)new DriveInfo(root).DriveType; }
            catch (Exception) { return DriveType.Unknown; }
        }
    }

    /// <summary>The folder tree; its root is the Desktop. A linked FileView lists the selected folder.</summary>
    public class FolderView : TreeView
    {
        private readonly ShellUtilities _utilities = new ShellUtilities();
        private FOVTreeNode _desktop;
        private bool _showSpecialFolders = true;

        /// <summary>
        /// The Desktop is selected from the start, as in the shell's tree.
        /// </summary>
        public FolderView()
        {
            HideSelection = false;
            LabelEdit = true;
            base.SelectedNode = DesktopNode;
        }

        public new event AfterSelectHandler AfterSelect;
        public event NodeAddHandler NodeAdd;
        public new event BeforeLabelEditHandler BeforeLabelEdit;
        public new event AfterLabelEditHandler AfterLabelEdit;
        public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute;

        public ShellUtilities Utilities { get { return _utilities; } }

        public LogicNP.FileViewControl.FileView FileView { get; set; }

        public bool ShowSpecialFolders
        {
            get { return _showSpecialFolders; }
            set
            {
                _showSpecialFolders = value;
                if (!value && _desktop != null)
                    foreach (FOVTreeNode node in _desktop.Nodes.OfType<FOVTreeNode>().Where(n => n.IsSpecialFolder(SpecialFolders.Network)).ToList())
                        node.Remove();
            }
        }

        /// <summary>The Desktop root, made on first use.</summary>
        public FOVTreeNode DesktopNode
        {
            get
            {
                if (_desktop == null)
                {
                    _desktop = new FOVTreeNode(ShellUtilities.DisplayName(SpecialFolders.Desktop), new PIDL(null, SpecialFolders.Desktop), false);
                    Nodes.Insert(0, _desktop);
                    _desktop.LoadChildren();
                    _desktop.Expand();
                }
                return _desktop;
            }
        }

        public new FOVTreeNode SelectedNode
        {
            get { return base.SelectedNode as FOVTreeNode; }
            set { base.SelectedNode = value; }
        }

        /// <summary>Adds a node owned by the host under parent (or at the top level).</summary>
        public FOVTreeNode AddCustomNode(FOVTreeNode parent, string text, object userData)
        {
            FOVTreeNode node = new FOVTreeNode(text, null, true) { UserData = userData };
            if (parent == null) Nodes.Add(node); else parent.Nodes.Add(node);
            RaiseNodeAdd(node);
            return node;
        }

        public void EndUpdate(bool refresh)
        {
            EndUpdate();
            if (refresh) Refresh();
        }

        /// <summary>Selects the folder at path, reading the folders on the way.</summary>
        public bool SelectNode(string path, bool expand, bool ensureVisible = false)
        {
            FOVTreeNode node = FindNode(path);
            if (node == null) return false;
            SelectedNode = node;
            if (expand) node.Expand();
            if (ensureVisible) node.EnsureVisible();
            return true;
        }

        public bool SelectNode(PIDL pidl, bool expand, bool ensureVisible = false)
        {
            if (pidl == null) return false;
            FOVTreeNode desktop = DesktopNode;
            FOVTreeNode node = desktop.Pidl.SameAs(pidl) ? desktop
                : desktop.Nodes.OfType<FOVTreeNode>().FirstOrDefault(n => n.Pidl != null && n.Pidl.SameAs(pidl));
            if (node == null) return SelectNode(ShellUtilities.PathOf(pidl), expand, ensureVisible);
            SelectedNode = node;
            if (expand) node.Expand();
            if (ensureVisible) node.EnsureVisible();
            return true;
        }

        /// <summary>Selects the parent of the selected folder.</summary>
        public void GoUp()
        {
            FOVTreeNode node = SelectedNode;
            if (node != null && node.Parent != null) SelectedNode = node.Parent;
        }

        private FOVTreeNode FindNode(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            FOVTreeNode desktop = DesktopNode;
            foreach (FOVTreeNode special in new[] { desktop }.Concat(desktop.Nodes.OfType<FOVTreeNode>()))
                if (special.Pidl != null && string.Equals(special.Path.TrimEnd('\\', '/'), path.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase) && special.Path.Length > 0)
                    return special;
            string full;
            try { full = Path.GetFullPath(path); }
            catch (Exception) { return null; }
            if (!Directory.Exists(full)) return null;
            FOVTreeNode computer = desktop.Nodes.OfType<FOVTreeNode>().First(n => n.IsSpecialFolder(SpecialFolders.MyComputer));
            computer.LoadChildren();
            string root = Path.GetPathRoot(full);
            FOVTreeNode node = computer.Nodes.OfType<FOVTreeNode>().FirstOrDefault(n => string.Equals(n.Path, root, StringComparison.OrdinalIgnoreCase));
            if (node == null) return null;
            foreach (string part in full.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
            {
                FOVTreeNode child = node.FindChild(part);
                if (child == null)
                {
                    // A hidden folder (not listed) is added when asked for by path.
                    child = new FOVTreeNode(part, new PIDL(Path.Combine(node.Path, part), null), false);
                    node.Nodes.Add(child);
                    RaiseNodeAdd(child);
                }
                node = child;
            }
            return node;
        }

        internal void RaiseNodeAdd(FOVTreeNode node)
        {
            if (NodeAdd != null) NodeAdd(this, new FolderViewEventArgs(node));
        }

        internal bool RaiseBeforeShellCommand(FOVTreeNode node, ShellCommands command)
        {
            BeforeShellCommandExecuteEventArgs e = new BeforeShellCommandExecuteEventArgs(node, command);
            if (BeforeShellCommandExecute != null) BeforeShellCommandExecute(this, e);
            return !e.Cancel;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            FOVTreeNode node = e.Node as FOVTreeNode;
            if (node != null && !node.Custom) node.LoadChildren();
            base.OnBeforeExpand(e);
        }

        /// <summary>The linked FileView lists the newly selected file system folder before AfterSelect is raised.</summary>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            FOVTreeNode node = e.Node as FOVTreeNode;
            if (node == null) return;
            if (FileView != null && !node.Custom) FileView.CurrentFolder = node.Path;
            if (AfterSelect != null) AfterSelect(this, new FolderViewEventArgs(node));
        }

        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            FolderViewNodeLabelEditEventArgs args = new FolderViewNodeLabelEditEventArgs(e.Node as FOVTreeNode, e.Label);
            if (BeforeLabelEdit != null) BeforeLabelEdit(this, args);
            e.CancelEdit = args.CancelEdit;
        }

        /// <summary>A file system folder is renamed on disk; a custom node's rename is the host's.</summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            FOVTreeNode node = e.Node as FOVTreeNode;
            if (node == null || e.CancelEdit || string.IsNullOrEmpty(e.Label)) return;
            if (!node.Custom && node.Pidl != null && !node.Pidl.Special.HasValue)
            {
                string target = Path.Combine(Path.GetDirectoryName(node.Path.TrimEnd('\\', '/')), e.Label);
                try { Directory.Move(node.Path, target); node.Pidl = new PIDL(target, null); }
                catch (IOException) { e.CancelEdit = true; return; }
            }
            FolderViewNodeLabelEditEventArgs args = new FolderViewNodeLabelEditEventArgs(node, e.Label);
            if (AfterLabelEdit != null) AfterLabelEdit(this, args);
            e.CancelEdit = args.CancelEdit;
        }
    }
}
