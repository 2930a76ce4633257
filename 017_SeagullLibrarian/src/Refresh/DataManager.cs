/*
 * Keeps an in-memory cache of vault directories, files and transactions, with one root CacheData
 * for each kind, and brings it in line with QueryManager results. A refresh asks for the current
 * items under each root's path and compares them with the cached children. It returns a tree of
 * Added, Removed and Modified entries wrapped in RefreshChanges. A flat path index lets callers
 * look up cached items, and every node that is attached to or detached from a tree is also added
 * to or removed from that index. Refreshes run on demand, on the thread pool, or from a one-shot
 * timer that rearms itself while auto-refresh is on, and the async paths report through Refreshed.
 * One lock guards all of this shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Seagull.Framework.Utility;
using Seagull.IO;
using Seagull.Librarian.Core;
using Seagull.Services.SecuritySettings.Client;
using System.Threading;
using System.Timers;

namespace Seagull.Librarian.Refresh
{
    public class DataManager
    {
        #region Events

        public event RefreshEventHandler Refreshed;

        #endregion Events

        #region Fields

        /// <summary>
        /// Holds one root for each ItemType; the constructor fills every enum value. A root's Path
        /// chooses the vault location whose children are loaded under it.
        /// </summary>
        private Dictionary<ItemType, CacheData> _dataByType = new Dictionary<ItemType, CacheData>();
        private Dictionary<ItemType, ItemType> _dataDependencies = new Dictionary<ItemType, ItemType>();
        /// <summary>
        /// Maps lowercased paths to cached nodes. Transaction nodes add a "?t" suffix and their
        /// transaction, so several revisions of one file get separate keys (see Register).
        /// </summary>
        private Dictionary<string, DataTreeNode> _nodesByPath = new Dictionary<string, DataTreeNode>();
        private bool _autoRefreshEnabled;
        /// <summary>
        /// Holds the snapshot from the last RefreshFileStates or FullRefresh, and stays null until
        /// one of them has run.
        /// </summary>
        private ReadOnlyCollection<FileState> _fileStates;
        private QueryManager _queryManager = new QueryManager();
        private System.Timers.Timer _refreshTimer = new System.Timers.Timer();
        /// <summary>
        /// Guards the roots, the path index, _fileStates and the auto-refresh flag. C# locks are
        /// reentrant, so the private methods can take the lock again while a public caller already
        /// holds it.
        /// </summary>
        private object _lock = new object();

        #endregion Fields

        #region Constructors

        public DataManager()
        {
            _dataDependencies[ItemType.File] = ItemType.Directory;
            _dataDependencies[ItemType.Transaction] = ItemType.File;

            // Gives every ItemType an empty root, so Data[itemType] never misses for a defined
            // enum value.
            foreach (ItemType itemType in Enum.GetValues(typeof(ItemType)))
            {
                _dataByType[itemType] = new CacheData();
            }

            // Only the directory root starts at the vault root, which Refresh(ItemType) exempts
            // from its existence check. The file and transaction roots keep a null Path, and
            // Refresh reports them as Removed until SetFilesPath or SetHistoryPath is called.
            Directories.Path = Constants.VaultRootString;

            // With AutoReset off, each Start raises Elapsed once; _refreshTimer_Elapsed rearms the
            // timer after each refresh, so timer-driven refreshes never pile up.
            _refreshTimer.AutoReset = false;
            _refreshTimer.Elapsed += new ElapsedEventHandler(_refreshTimer_Elapsed);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Returns the shared dictionary itself. The lock covers only the read of the reference, so
        /// code that changes the roots takes _lock itself, as Clear and SetPath do.
        /// </summary>
        private Dictionary<ItemType, CacheData> Data
        {
            get
            {
                lock (_lock)
                {
                    return _dataByType;
                }
            }
        }

        private CacheData Directories
        {
            get
            {
                lock (_lock)
                {
                    return _dataByType[ItemType.Directory];
                }
            }
        }

        private CacheData Files
        {
            get
            {
                lock (_lock)
                {
                    return _dataByType[ItemType.File];
                }
            }
        }

        private CacheData Transactions
        {
            get
            {
                lock (_lock)
                {
                    return _dataByType[ItemType.Transaction];
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Does nothing when the timer is already on: the flag keeps a second Start from restarting
        /// a pending countdown.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (!_autoRefreshEnabled)
                {
                    _refreshTimer.Start();
                    _autoRefreshEnabled = true;
                }
            }
        }

        /// <summary>
        /// A refresh already running on the timer thread still finishes, but afterwards its handler
        /// sees the cleared flag and does not rearm the timer.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_autoRefreshEnabled)
                {
                    _refreshTimer.Stop();
                    _autoRefreshEnabled = false;
                }
            }
        }

        /// <summary>
        /// Swaps in a whole new collection under the lock, so readers of FileStates get either the
        /// old snapshot or the new one.
        /// </summary>
        public void RefreshFileStates()
        {
            lock (_lock)
            {
                _fileStates = _queryManager.GetFileStates();
            }
        }

        /// <summary>
        /// Points the file tree at a directory path. Refresh empties the tree and reports it
        /// Removed unless that directory is already indexed as a cached directory node.
        /// </summary>
        public void SetFilesPath(string path)
        {
            SetPath(ItemType.File, path);
        }

        /// <summary>
        /// Points the transaction tree at a file path. That path must already be indexed as a
        /// cached file, otherwise Refresh empties the tree and reports it Removed.
        /// </summary>
        public void SetHistoryPath(string path)
        {
            SetPath(ItemType.Transaction, path);
        }

        public void SetRequestedProperties(ItemType itemType, VaultItem requested)
        {
            _queryManager.SetRequestedProperties(itemType, requested);
        }

        public ReadOnlyCollection<FileState> FileStates
        {
            get
            {
                lock (_lock)
                {
                    return _fileStates;
                }
            }
        }

        public bool ShowDeleted
        {
            get
            {
                return _queryManager.ShowDeleted;
            }
            set
            {
                _queryManager.ShowDeleted = value;
            }
        }

        public bool ShowUnopenable
        {
            get
            {
                return _queryManager.ShowUnopenable;
            }
            set
            {
                _queryManager.ShowUnopenable = value;
            }
        }

        /// <summary>
        /// Write-only, in milliseconds, as System.Timers.Timer expects.
        /// </summary>
        public double RefreshInterval
        {
            set
            {
                lock (_lock)
                {
                    _refreshTimer.Interval = value;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and returns at once; the result, or any exception, arrives
        /// through Refreshed instead of a return value.
        /// </summary>
        public void RefreshAsync(params ItemType[] itemTypes)
        {
            ThreadPool.QueueUserWorkItem(DoRefreshAsync, itemTypes);
        }

        /// <summary>
        /// Empties every tree and unregisters each removed node. Each root keeps its Path, so a
        /// later Refresh reloads the same locations from scratch.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                foreach (ItemType itemType in Enum.GetValues(typeof(ItemType)))
                {
                    RemoveChildren(Data[itemType], itemType);
                }
            }
        }

        public void Clear(ItemType itemType)
        {
            lock (_lock)
            {
                RemoveChildren(Data[itemType], itemType);
            }
        }

        /// <summary>
        /// Refreshes in dependency order: directories come first because the file root must be an
        /// indexed directory, and files come before transactions because the transaction root must
        /// be an indexed file. File states are reloaded afterwards.
        /// </summary>
        public RefreshChanges FullRefresh()
        {
            using (ScopedSecurityContext sect = new ScopedSecurityContext())
            {
                RefreshChanges refreshChanges = this.Refresh(ItemType.Directory, ItemType.File, ItemType.Transaction);
                _fileStates = _queryManager.GetFileStates();
                return refreshChanges;
            }
        }

        /// <summary>
        /// The order of itemTypes matters for the same reason as in FullRefresh. The connection is
        /// refreshed once under the lock, then each type is compared in turn, and the result maps
        /// each requested type to its change tree.
        /// </summary>
        public RefreshChanges Refresh(params ItemType[] itemTypes)
        {
            using (ScopedSecurityContext secc = new ScopedSecurityContext())
            {
                using (SuppressSecurityUI ssui = new SuppressSecurityUI())
                {
                    Dictionary<ItemType, RefreshChange<VaultItem>> changedItems = new Dictionary<ItemType, RefreshChange<VaultItem>>();

                    lock (_lock)
                    {
                        this._queryManager.RefreshConnection();

                        foreach (ItemType itemType in itemTypes)
                        {
                            changedItems[itemType] = this.Refresh(itemType);
                        }
                    }

                    return new RefreshChanges(changedItems);
                }
            }
        }

        /// <summary>
        /// The path may carry a '?'-separated transaction part. Only the text before '?' is used to
        /// find the cached node, for example "Docs/A.txt?t5" looks up "docs/a.txt", while the query
        /// gets the full string. The node's data is replaced only when the query returns an item.
        /// The result is null if the path is not cached or the query found nothing.
        /// </summary>
        public VaultItem UpdateVaultItem(string path)
        {
            VaultItem vfp = null;
            string[] pathAndTransactionID = path.Split(new char[] { '?' });

            DataTreeNode node = GetNodeByPath(pathAndTransactionID[0]);

            if (node != null)
            {
                vfp = _queryManager.GetProperties(path, ItemType.File);

                if (vfp != null)
                {
                    node.Data = vfp;
                }
            }

            return vfp;
        }

        /// <summary>
        /// Looks up the path index without regard to case; a transaction entry needs the "?t"
        /// suffix that Register adds. Returns null when nothing is cached under that path.
        /// </summary>
        public VaultItem GetVaultItem(string path)
        {
            DataTreeNode node = GetNodeByPath(path);

            if (node != null)
            {
                return node.Data;
            }

            return null;
        }

        #endregion Methods

        #region Private methods

        /// <summary>
        /// A root other than the vault root must name a path already in the index, otherwise its
        /// tree is emptied and reported Removed with no child list. A valid root is reported as
        /// None, and its child list carries the actual changes.
        /// </summary>
        private RefreshChange<VaultItem> Refresh(ItemType itemType)
        {
            lock (_lock)
            {
                CacheData data = Data[itemType];

                if (data.Path != Constants.VaultRootString)
                {
                    if (data.Path == null || !this._nodesByPath.ContainsKey(data.Path.ToLowerInvariant()))
                    {
                        RemoveChildren(data, itemType);
                        return new RefreshChange<VaultItem>(data.Path, ChangeType.Removed, null);
                    }
                }

                List<RefreshItem<VaultItem>> childrenChanges = RefreshChildren(data, itemType);

                return new RefreshChange<VaultItem>(data.Path, ChangeType.None, childrenChanges);
            }
        }

        /// <summary>
        /// Compares paths without regard to case, so a change that only alters letter case keeps
        /// the cache. A real change clears the tree before storing the new path, so old children
        /// never appear under the new root.
        /// </summary>
        private void SetPath(ItemType itemType, string path)
        {
            lock (_lock)
            {
                CacheData data = Data[itemType];
                bool pathHasChanged = !StringUtility.EqualInvariantCultureIgnoreCase(data.Path, path);

                if (pathHasChanged)
                {
                    Clear(itemType);
                    data.Path = path;
                }
            }
        }

        /// <summary>
        /// Keys are lowercased when inserted, so lowering the path here makes lookups
        /// case-insensitive; a null path throws.
        /// </summary>
        private DataTreeNode GetNodeByPath(string path)
        {
            DataTreeNode node;

            lock (_lock)
            {
                _nodesByPath.TryGetValue(path.ToLowerInvariant(), out node);
            }

            return node;
        }

        /// <summary>
        /// Refreshes synchronously on the timer thread, so the next countdown starts only after
        /// this one ends. Exceptions, including those thrown from Refreshed handlers, are swallowed
        /// so that a failure does not stop the timer from rearming, while the flag check lets Stop
        /// end the cycle.
        /// </summary>
        private void _refreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DoRefreshAsync(new ItemType[] { ItemType.Directory, ItemType.File, ItemType.Transaction });
            }
            catch (Exception)
            {
            }

            lock (_lock)
            {
                if (_autoRefreshEnabled)
                {
                    _refreshTimer.Start();
                }
            }
        }

        /// <summary>
        /// On failure Refreshed receives null changes and the exception; on success it receives the
        /// changes and a null exception. A state that is not an ItemType[] becomes null, which
        /// makes Refresh throw, and that is reported the same way.
        /// </summary>
        private void DoRefreshAsync(object state)
        {
            RefreshChanges changes = null;
            Exception exception = null;

            try
            {
                ItemType[] itemTypes = state as ItemType[];
                changes = Refresh(itemTypes);
            }
            catch (Exception ex)
            {
                Refreshed(this, null, ex);
                return;
            }

            Refreshed(this, changes, exception);
        }

        /// <summary>
        /// Compares a node's cached children with the current query items in three steps. Cached
        /// children with no matching item are removed along with their subtrees. Matched children
        /// are updated, and directories are descended into. Items with no cached match become new
        /// nodes. Matching follows IsMatch, so the work grows with the number of cached children
        /// times the number of current items.
        /// </summary>
        private List<RefreshItem<VaultItem>> RefreshChildren(IDataTree parent, ItemType childType)
        {
            List<RefreshItem<VaultItem>> refreshItems = new List<RefreshItem<VaultItem>>();

            // Get latest at the path
            List<DataTreeNode> oldChildren = parent.Children;
            // A null or empty parent path gives no current items, so every cached child is then
            // removed.
            IEnumerable<VaultItem> properties = GetCurrentChildren(parent.Path, childType);

            // Unchanged will hold those items in the property list that are already in the cache.
            Dictionary<VaultItem, DataTreeNode> unchanged = new Dictionary<VaultItem, DataTreeNode>();

            // Deleted will hold those cached children that are not in the property list.
            List<DataTreeNode> deleted = new List<DataTreeNode>();

            // Partition old children among those that are Unchanged and those that are Deleted
            foreach (DataTreeNode oldChild in oldChildren)
            {
                // Example with files: cached A and B against current a and C. A matches a without
                // regard to case and is kept, B finds no match and is deleted, and C is added as
                // new.
                bool isDeleted = true;

                foreach (VaultItem property in properties)
                {
                    bool isMatch = IsMatch(oldChild.Data, property, childType);

                    if (isMatch)
                    {
                        // Found in property list, so add it to the Unchanged dictionary
                        unchanged[property] = oldChild;

                        isDeleted = false;
                        break;
                    }
                }

                if (isDeleted)
                {
                    // Not found in property list, so add it to the Deleted list
                    deleted.Add(oldChild);
                }
            }

            // Remove deleted entries
            foreach (DataTreeNode node in deleted)
            {
                // Each removal also unregisters the child's whole subtree and records it as
                // Removed.
                RefreshItem<VaultItem> refreshItem = RemoveChild(parent, node, childType);
                refreshItems.Add(refreshItem);
            }

            // Update existing entries
            foreach (VaultItem property in unchanged.Keys)
            {
                DataTreeNode node = unchanged[property];
                // Returns null when neither the item nor its subtree changed, so unchanged entries
                // add nothing to the result.
                RefreshItem<VaultItem> refreshItem = RefreshDataNode(node, property, childType);

                if (refreshItem != null)
                {
                    refreshItems.Add(refreshItem);
                }
            }

            // Add new entries
            foreach (VaultItem property in properties)
            {
                if (!unchanged.ContainsKey(property))
                {
                    DataTreeNode node = new DataTreeNode(property);
                    // The new node is registered before the recursion, so new subdirectories are
                    // indexed as soon as they load.
                    AddChild(parent, node, childType);

                    List<RefreshItem<VaultItem>> grandchildChanges = null;

                    // Only directories recurse, because files and transactions are leaves. The
                    // whole subtree of a new directory is loaded and reported in this same pass.
                    if (childType == ItemType.Directory)
                    {
                        grandchildChanges = RefreshChildren(node, childType);
                    }

                    RefreshItem<VaultItem> refreshItem = new RefreshItem<VaultItem>(property, ChangeType.Added, grandchildChanges);
                    refreshItems.Add(refreshItem);
                }
            }

            return refreshItems;
        }

        /// <summary>
        /// Reports Modified when the item's properties differ, None when only its descendants
        /// changed, and null when nothing changed. Directories are always descended into, even when
        /// their own properties are equal, because their children can change on their own.
        /// </summary>
        private RefreshItem<VaultItem> RefreshDataNode(DataTreeNode dataNode, VaultItem newProperties, ItemType itemType)
        {
            bool propertiesHaveChanged = false;

            if (newProperties != null)
            {
                propertiesHaveChanged = HavePropertiesChanged(dataNode.Data, newProperties);
            }

            List<RefreshItem<VaultItem>> childChanges = null;

            if (itemType == ItemType.Directory)
            {
                childChanges = RefreshChildren(dataNode, itemType);
            }

            bool childrenHaveChanged = childChanges != null && childChanges.Count > 0;

            if (!propertiesHaveChanged && !childrenHaveChanged)
            {
                return null;
            }

            if (propertiesHaveChanged)
            {
                // The node takes the new item only when something differs, so an equal item leaves
                // the cached instance in place.
                dataNode.Data = newProperties;
            }

            ChangeType changeType = propertiesHaveChanged ? ChangeType.Modified : ChangeType.None;

            return new RefreshItem<VaultItem>(dataNode.Data, changeType, childChanges);
        }

        /// <summary>
        /// Attaching and indexing happen together so that the tree and _nodesByPath stay in step.
        /// </summary>
        private void AddChild(IDataTree parent, DataTreeNode child, ItemType itemType)
        {
            parent.Children.Add(child);
            Register(child, itemType);
        }

        /// <summary>
        /// The returned Removed item nests the Removed entries of all the child's descendants, so
        /// callers see the whole subtree that went away.
        /// </summary>
        private RefreshItem<VaultItem> RemoveChild(IDataTree parent, DataTreeNode child, ItemType itemType)
        {
            // Remove the child's children first, so they will be unregistered
            List<RefreshItem<VaultItem>> childrenChanges = RemoveChildren(child, itemType);

            // Remove the child
            parent.Children.Remove(child);
            Unregister(child, itemType);

            return new RefreshItem<VaultItem>(child.Data, ChangeType.Removed, childrenChanges);
        }

        private List<RefreshItem<VaultItem>> RemoveChildren(IDataTree parent, ItemType itemType)
        {
            List<RefreshItem<VaultItem>> children = new List<RefreshItem<VaultItem>>();

            // Always takes index 0, because each RemoveChild shortens the list; a foreach over the
            // same list would throw once the list changed.
            while (parent.Children.Count > 0)
            {
                DataTreeNode child = parent.Children[0];
                children.Add(RemoveChild(parent, child, itemType));
            }

            return children;
        }

        /// <summary>
        /// Files and directories pair by path, ignoring case, and transactions by TransactionID.
        /// Any other type never matches, so cached children of that type are deleted and added
        /// again on every refresh.
        /// </summary>
        private bool IsMatch(VaultItem properties1, VaultItem properties2, ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.File:
                case ItemType.Directory:
                    return StringUtility.EqualInvariantCultureIgnoreCase(properties1.Path, properties2.Path);
                case ItemType.Transaction:
                    return (properties1.TransactionID == properties2.TransactionID);
                default:
                    return false;
            }
        }

        private bool HavePropertiesChanged(VaultItem oldProperties, VaultItem newProperties)
        {
            // A null cached item counts as changed, so RefreshDataNode then replaces the node's
            // data.
            if (oldProperties == null || newProperties == null)
            {
                return true;
            }

            return !(oldProperties.PropertiesAreEqual(newProperties));
        }

        /// <summary>
        /// Builds the key from the lowercased path, and for transaction nodes adds "?t" and the
        /// transaction; a file at "Docs/A.txt" whose Transaction renders as 12 gets
        /// "docs/a.txt?t12". A later node with the same key replaces the earlier entry.
        /// </summary>
        private void Register(DataTreeNode node, ItemType itemType)
        {
            lock (_lock)
            {
                VaultItem data = node.Data;
                string path = data.Path;

                if (itemType == ItemType.Transaction)
                {
                    path += "?t" + data.Transaction;
                }

                _nodesByPath[path.ToLowerInvariant()] = node;
            }
        }

        /// <summary>
        /// Must build the same key as Register. Nodes with null data are skipped because no key can
        /// be formed for them.
        /// </summary>
        private void Unregister(DataTreeNode node, ItemType itemType)
        {
            lock (_lock)
            {
                VaultItem data = node.Data;

                if (data == null)
                {
                    return;
                }

                string path = data.Path;

                if (itemType == ItemType.Transaction)
                {
                    path += "?t" + data.Transaction;
                }

                _nodesByPath.Remove(path.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Return the set of properties that should be children of the given path
        /// </summary>
        private IEnumerable<VaultItem> GetCurrentChildren(string path, ItemType childType)
        {
            // Skips the query for a null or empty path and returns an empty array instead.
            if (!string.IsNullOrEmpty(path))
            {
                return _queryManager.GetItems(path, childType);
            }
            else
            {
                return new VaultItem[0];
            }
        }

        #endregion Private methods
    }
}
