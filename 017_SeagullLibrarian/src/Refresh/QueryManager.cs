using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Seagull.Librarian.Core;

namespace Seagull.Librarian.Refresh
{
    /// <summary>
    /// This class provides a thread-safe interface for querying the vault. 
    /// I.e., we check the current desired state of the ListView settings in the setup dialog, if the current
    /// setting is for Directories, we only query for the requested properties for Directories. For Files, 
    /// only Files, etc.  By using a QueryManager, the main program is insulated from having to track the 
    /// desired state (e.g. showing directories only, with the Deleted property).
    /// The QueryManager caches the requested properties for each query type.
    /// </summary>
    internal class QueryManager
    {
        /// <summary>
        /// Decide whether to show deleted items in queries.
        /// </summary>
        public bool ShowDeleted
        {
            get
            {
                // The lock makes this flag read consistent with the queries, which read the field
                // under the same lock.
                lock (_lock)
                {
                    return _showDeleted;
                }
            }
            set
            {
                lock (_lock)
                {
                    _showDeleted = value;
                }
            }
        }

        /// <summary>
        /// Decide whether to show unopenable items in queries.
        /// </summary>
        public bool ShowUnopenable
        {
            get
            {
                lock (_lock)
                {
                    return _showUnopenable;
                }
            }
            set
            {
                lock (_lock)
                {
                    _showUnopenable = value;
                }
            }
        }

        /// <summary>
        /// A reference to the current workflow states.
        /// </summary>
        IWorkflow _workflow = new Workflow();

        /// <summary>
        /// The cached current properties requested in each query type.
        /// </summary>
        Dictionary<ItemType, VaultItem>  _requestedProperties = new Dictionary<ItemType,VaultItem>();

        /// <summary>
        /// Internal cache of ShowDelted property.
        /// </summary>
        bool _showDeleted = false;

        /// <summary>
        /// Internal cache of ShowUnopenable property.
        /// </summary>
        bool _showUnopenable = false;

        /// <summary>
        /// Synchronization object
        /// </summary>
        Object _lock = new Object();


        /// <summary>
        /// Instantiate a new QueryManager object.
        /// </summary>
        public QueryManager()
        {
            // Cache an list of the requested properties for each query type.
            foreach (ItemType itemType in Enum.GetValues(typeof(ItemType)))
            {
                // Every ItemType gets its own entry here, so later lookups by any defined enum
                // value always find a cached item.
                _requestedProperties[itemType] = new VaultItem();
            }
        }


        /// <summary>
        /// Re-establish the connection to the vault.
        /// </summary>
        public void RefreshConnection()
        {
            lock (_lock)
            {
                // Reconnecting under the lock keeps any query from running while the connection is
                // being re-established.
                Vault.Connect();
            }
        }


        /// <summary>
        /// Used to set the query properties in the ListView.
        /// </summary>
        /// <param name="properties"></param>
        public void SetRequestedProperties(ItemType itemType, VaultItem properties)
        {
            lock (_lock)
            {
                VaultItem requestedProperties = _requestedProperties[itemType];

                // The cached item is reused in place rather than replaced, and only its keys
                // count. Each requested property is stored with a null value as a placeholder.
                requestedProperties.Clear();

                foreach (VaultItem.Property property in properties.Keys)
                {
                    requestedProperties[property] = null;
                }
            }
        }


        /// <summary>
        /// Get a list of the items in the selected directory.
        /// </summary>
        /// <param name="directory">A directory path.</param>
        /// <returns>A list of the items in the directory</returns>
        public IEnumerable<VaultItem> GetItems(string path, ItemType queryType)
        {
            lock (_lock)
            {
                VaultItem requestedProperties = _requestedProperties[queryType];

                switch (queryType)
                {
                    case ItemType.Directory:
                    case ItemType.File:

                        // Flags start by excluding deleted items. Unopenable items are excluded
                        // unless requested.
                        ListingFlags flags = ListingFlags.NotDeleted;

                        if (!_showUnopenable) flags |= ListingFlags.NotOpenable;
                        // Example: ShowDeleted true and ShowUnopenable false gives NotOpenable
                        // only. Both false gives NotDeleted | NotOpenable.
                        if (_showDeleted) flags &= ~ListingFlags.NotDeleted;

                        // Only request properties required so that the revided columns are filled in.
                        switch (queryType)
                        {
                            case ItemType.Directory:   flags |= ListingFlags.DirectoriesOnly;  break;
                            case ItemType.File:        flags |= ListingFlags.FilesOnly;        break;
                        }

                        // This is added on every call, so it survives the Clear in
                        // SetRequestedProperties.
                        requestedProperties[VaultItem.Property.VersionObjectID] = null; // Required, but no column to display it.

                        return Vault.GetDirectoryListing(path, flags, requestedProperties.Keys, false);

                    case ItemType.Transaction:
                        // Get the file history.
                        return Vault.GetFileHistory(path, requestedProperties.Keys);

                    default:
                        // Item types with no query here return null, and callers must allow for
                        // that.
                        return null;
                }
            }
        }


        /// <summary>
        /// Used by the BackgroundWorker to get a specific item's properties
        /// </summary>
        /// <param name="item">The file or directory to get properties for.</param>
        /// <returns></returns>
        public VaultItem GetProperties(string path, ItemType queryType )
        {
            lock (_lock)
            {
                VaultItem properties = GetProperties(path, _requestedProperties[queryType].Keys);

                // An item whose kind does not match the query type is dropped, for example a
                // directory found by a File query. History (Transaction) results skip this check.
                if ((queryType != ItemType.Transaction) && (properties != null) && (properties.IsDirectory != (queryType == ItemType.Directory)))
                    return null;


                return properties;
            }
        }

        /// <summary>
        /// Retrieve the current states in the workflow.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<FileState> GetFileStates()
        {
            lock (_lock)
            {
                return _workflow.GetStates();
            }
        }


        /// <summary>
        /// Gets the properties of the item in the vault.
        /// </summary>
        /// <param name="name">The file or directory to get properties for.</param>
        /// <returns>The VaultItem that describes the item</returns>
        private VaultItem GetProperties(string path, IEnumerable<VaultItem.Property> requestedProperties)
        {
            // This is only called from inside the lock in the public overload, so reading
            // _showDeleted directly is consistent with the rest of the query.
            VaultItem properties = Vault.Get(path, requestedProperties);

            if ((properties != null) && properties.IsDeleted && !_showDeleted)
                return null;

            return properties;
        }
    }
}
