using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Seagull.Framework;

using Seagull.Librarian;
using Seagull.Librarian.Core;
using Seagull.Librarian.Core.DataAccess;

using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// The item object stored in the repository.
    /// </summary>
    class RepositoryItem
    {
        /// <summary>
        /// Create an item in the repository.
        /// </summary>
        public static RepositoryItem GetItem(VaultConnection cn, string path, bool create = false)
        {
            // Resolves the path to a node and then loads the item there; with create false a
            // missing node gives null instead of creating folders or the item.
            RepositoryItem item = null;
            RepositoryNode location = RepositoryNode.GetFileLocation(cn, path, create, create);
            if (location != null)
            {
                item = GetItem(location, create);
            }

			return item;

        }

        /// <summary>
        /// Create an item in the repository.
        /// </summary>
        public static RepositoryItem GetItem(VaultConnection cn, int itemID, bool create = false)
        {
            // Int32.MinValue after Find is the not-found marker throughout this class, so an
            // unknown itemID returns null before any node lookup.
            ItemEntity itemEntity = GenericEntity<ItemEntity>.Create(cn);
            itemEntity.ItemID = itemID;
            itemEntity.Find(ItemEntity.Field.ItemID);
            if (itemEntity.ItemID == Int32.MinValue)
            {
                return null;
            }

            // The node is looked up even when hidden, and is only unhidden when create is true.
            RepositoryNode location = RepositoryNode.GetLocation(cn, itemEntity.NodeID, false, create);
            if (location == null)
            {
                return null;
            }

            return GetItem(location, create);
        }

        /// <summary>
        /// Loads the item stored at a node. With create, a hidden node is made visible and a
        /// missing item is created and saved with the current time as its creation ticks. Without
        /// create, a missing item yields null.
        /// </summary>
        public static RepositoryItem GetItem(RepositoryNode location, bool create = false)
        {
            RepositoryItem item = null;

            item = new RepositoryItem(location.Entity.Connection);
            if (item.FindAt(location))
            {
                if (!location.Entity.IsVisible)
                {
                    if (create)
                    {
                        location.Unhide();
                    }
                }
            }
            else if (create)
            {
                location.Unhide();

                item.Entity.CreatedDateTime = DateTime.Now.Ticks;
                item.Entity.Save();
            }

            // Still Int32.MinValue here only when nothing was found and create was false.
            if (item.Entity.ItemID == Int32.MinValue)
            {
                return null;
            }

            // Links the node back to this item so later lookups through the node reuse it.
            location.Item = item;

            return item;
        }

        /// <summary>
        /// Get the head revisions for a list items
        /// </summary>
        /// <param name="items">The items to get the renvisions for</param>
        /// <remarks>The head revision for each item is set as a side-effect
        /// of calling this function.</remarks>
        public static List<RepositoryRevision> GetHeadRevisions(IList<RepositoryItem> items)
        {
            List<RepositoryItem> targets = new List<RepositoryItem>();
            foreach (RepositoryItem item in items)
            {
                if (item.Entity.HeadRevisionID != null)
                {
                    targets.Add(item);
                }
            }

            if (targets.Count == 0)
            {
                return new List<RepositoryRevision>();
            }

            // Results are expected in the same order as targets; the positional match is tried
            // first and a search by RevisionID is used only when the order differs.
            List<RepositoryRevision> result = RepositoryRevision.GetHeadRevisions(targets);

            // Set the head revisions into the list of items
            for (int i = 0; i < result.Count; i++)
            {
                RepositoryRevision rev = result[i];
                RepositoryItem target = targets[i];

                // If no target has this RevisionID, target stays null and the assignment below
                // throws.
                if (target.Entity.HeadRevisionID != rev.Entity.RevisionID)
                {
                    target = null;
                    foreach (RepositoryItem item in targets)
                    {
                        if (item.Entity.HeadRevisionID == rev.Entity.RevisionID)
                        {
                            target = item;
                            break;
                        }
                    }
                }

                target._headRevision = rev;

            }
			return result;
        }

        /// <summary>
        /// Same pattern as GetHeadRevisions, keyed on LastTransactionID; items without a last
        /// transaction are skipped and the rest cache their transaction.
        /// </summary>
        public static List<RepositoryTransaction> GetLastTransactions(IList<RepositoryItem> items)
        {
            List<RepositoryItem> targets = new List<RepositoryItem>();
            foreach (RepositoryItem item in items)
            {
                if (item.Entity.LastTransactionID != null)
                {
                    targets.Add(item);
                }
            }

            if (targets.Count == 0)
            {
                return new List<RepositoryTransaction>();
            }

            List<RepositoryTransaction> result = RepositoryTransaction.GetLastTransactions(targets);

            // Set the last transactions into the list of items
            for (int i = 0; i < result.Count; i++)
            {
                RepositoryTransaction trans = result[i];
                RepositoryItem target = targets[i];

                if (target.Entity.LastTransactionID != trans.Entity.TransactionID)
                {
                    target = null;
                    foreach (RepositoryItem item in targets)
                    {
                        if (item.Entity.LastTransactionID == trans.Entity.TransactionID)
                        {
                            target = item;
                            break;
                        }
                    }
                }

                target._lastTransaction = trans;
            }
			return result;
        }

        /// <summary>
        /// Builds one item per node that has an item row. Nodes without an item produce nothing, so
        /// the result can be shorter than locations, and every node must share the first node's
        /// connection.
        /// </summary>
        public static List<RepositoryItem> GetItems(IList<RepositoryNode> locations)
        {
            List<RepositoryItem> items = new List<RepositoryItem>();
            if (locations.Count == 0)
            {
                return items;
            }

            // All nodes are assumed to share this connection because one query is issued for the
            // whole list.
            VaultConnection cn = locations[0].Entity.Connection;

            List<object> nodeIDs = new List<object>();
            foreach (RepositoryNode location in locations)
            {
                nodeIDs.Add(location.Entity.NodeID);
            }

            List<ItemEntity> results = cn.FindAll<ItemEntity>(ItemEntity.Field.NodeID, nodeIDs);
			if (results == null)
			{
				return items;
			}

            // A null entry means no item for that node; the index only lines up with locations
            // while no earlier entry was dropped, hence the search below.
            for (int i = 0; i < results.Count; i++)
            {
                ItemEntity itemEnt = results[i];
                if (itemEnt != null)
                {
                    RepositoryItem item = new RepositoryItem(cn, itemEnt);
                    RepositoryNode location = locations[i];
                    if (location.Entity.NodeID != itemEnt.NodeID)
                    {
                        // This replaces a ordinal matching NodeID.
                        // NodeID was probably not found. Search the list for a match.
                        location = null;
                        foreach (RepositoryNode node in locations)
                        {
                            if (node.Entity.NodeID == itemEnt.NodeID)
                            {
                                location = node;
                                break;
                            }
                        }
                    }

                    item._location = location;
                    items.Add(item);
                }
            }

            return items;
        }

        private VaultConnection _cn;
        private ItemEntity _entity;
        private RepositoryNode _location = null;
        private RepositoryRevision _headRevision = null;
        private RepositoryTransaction _lastTransaction = null;

        public RepositoryNode Location
        {
            get
            {
                if (_location == null)
                {
                    _location = RepositoryNode.GetLocation(_cn, _entity.NodeID, false, false);
                }
                return _location;
            }
        }

        public ItemEntity Entity
        {
            get
            {
                return _entity;
            }
        }

        /// <summary>
        /// Loaded lazily on first read; -1 asks for the head revision. A null result is not cached,
        /// so each read retries the query.
        /// </summary>
        public RepositoryRevision HeadRevision
        {
            get
            {
                if (_headRevision == null)
                {
                    _headRevision = RepositoryRevision.GetRevision(this, -1);
                }
                return _headRevision;
            }
            set
            {
                _headRevision = value;
            }
        }

        /// <summary>
        /// Loaded lazily like HeadRevision, with -1 for the latest transaction.
        /// </summary>
        public RepositoryTransaction LastTransaction
        {
            get
            {
                if (_lastTransaction == null)
                {
                    _lastTransaction = RepositoryTransaction.GetTransaction(this, -1);
                }
                return _lastTransaction;
            }
            set
            {
                _lastTransaction = value;
            }
        }

        private RepositoryItem(VaultConnection cn)
        {
            _cn = cn;
            _entity = GenericEntity<ItemEntity>.Create(cn);
        }

        private RepositoryItem(VaultConnection cn, ItemEntity entity)
        {
            _cn = cn;
            _entity = entity;
        }

        /// <summary>
        /// Add a new revision to the head of the item.
        /// </summary>
        public RepositoryRevision AddRevision(byte[] data, VaultItem transactionProperties, byte[] preview, int? stateID, bool setLocked)
        {
            Location.EnforceLock();

            // Revision history will be changing if draft is disabled 
            EnableDraft(false);

            Location.Undelete(null);

            RepositoryUser user = RepositoryUser.GetCurrentUser(_cn);
            if (HeadRevision != null)
            {
                // Bug[9] #2500: Comment on check in is not working with localization on
                // AddRevision() may get called from a background thread that has a different
                // CurrentUICulture from the user's. So we need to lock the item with the comment 
                // from the we typed before to do check in.
                Location.Lock(user, true, true, transactionProperties);
            }

            // A null stateID keeps the current state; this path records no separate ChangeState
            // transaction.
            if (stateID != null)
            {
                SetWorkflowStateByID((int)stateID, null, transactionProperties, false);
            }

            // Change the state before adding the revision so it it the correct head state.
            RepositoryRevision revision = RepositoryRevision.AddRevision(this, data, transactionProperties, preview);
            if (revision == null)
            {
                throw new VaultException(String.Format(Properties.Resources.ErrorRevisionNotCreated, Location.Path), VaultException.Code.RevisionCreateFailed);
            }

            

            // Updates the stored head and last transaction, and the node if the revision moved it.
            SetHeadRevision(revision);

            if (setLocked)
            {
                if (!Location.IsLockedByCurrentUser)
                {
                    // Vault client comments pass in this bit
                    Location.Lock(user, true, true, transactionProperties);
                }
                else
                {
                    // This lands here when we're in an InComplete FLEXWorks Job: where the del is deleted but
                    // still in complete so it have check in without commit checkin yet
                    RecordTransaction(TransactionType.CheckOut, transactionProperties, null);
                }
            }
            else
            {
                // Regular upload: Not for commit Checkin.
                // Since a checkin is a series of transactions, unlock as a
                // separate transaction afterwards to make sure the transactions are
                // always added in the right order.
                Location.Lock(user, false, false, transactionProperties);
            }

            return revision;
        }

        /// <summary>
        /// Set the state of the file.
        /// </summary>
        /// <param name="stateEnumeration">New State</param>
        /// <param name="recordTransaction">
        /// True to create a transaction, false to only change the current 
        /// state and not record it as a transaction.
        /// </param>
        public void SetWorkflowState(int stateEnumeration, int? revisionNumber, VaultItem transactionProperties, bool recordTransaction)
        {
            // Looks the state up by its enumeration; an enumeration with no matching state throws
            // StateNotFound instead of leaving the state unchanged.
            FileStateEntity state = GenericEntity<FileStateEntity>.Create(_entity.Connection);
            state.Enumeration = stateEnumeration;
            state.Find(FileStateEntity.Field.Enumeration);

            if (state.FileStateID == Int32.MinValue)
            {
                // This comes up when a duplicate system workflow is being used because
                // of a hidden workflow state that won't show up in the intellisense.
                // The _SYSTEM workflow will be added as the single workflow for the file.
                // Then the hidden state will attempt to set the state with the same enumeraiton
                // as the state that preceded it.
                throw new VaultException(Properties.Resources.ErrorStateNewNotFound, VaultException.Code.StateNotFound);
            }

            SetWorkflowState(state, revisionNumber, transactionProperties, recordTransaction);

        }

        /// <summary>
        /// Set the state of the item based on a unique identifier.
        /// This is used internally for bulk insert because of its performance benefits.
        /// </summary>
        private void SetWorkflowStateByID(int stateID, int? revisionNumber, VaultItem transactionProperties, bool recordTransaction)
        {
            // Int32.MinValue means no state, so nothing changes and no error is raised.
            if(stateID == Int32.MinValue)
            {
                return;
            }

            FileStateEntity state = GenericEntity<FileStateEntity>.FindByID(Entity.Connection, stateID);
            if(state == null || state.FileStateID == Int32.MinValue)
            {
                throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);
            }

            SetWorkflowState(state, revisionNumber, transactionProperties, recordTransaction);
        }

        private void SetWorkflowState(FileStateEntity state, int? revisionNumber, VaultItem transactionProperties, bool recordTransaction)
        {
            // Permission is needed for the target state, and below also for the revision's current
            // state before it can be left.
            SecuritySupport.ValidateFileStatePermission(state.Enumeration);

            // Recording attaches the state to a revision and logs a ChangeState transaction;
            // without recording only the item's current StateID is saved.
            if (recordTransaction)
            {
                RepositoryRevision rev;
                if (revisionNumber == null)
                {
                    rev = HeadRevision;
                }
                else
                {
                    // A revision number that is not found leaves rev null, and the State read
                    // below then throws.
                    rev = RepositoryRevision.GetRevision(this, (int)revisionNumber);
                }

                if (rev.State != null)
                {
                    // Bug[9] #2781: No  permission to change state
                    // Also being performed by the UI, but missing for API
                    SecuritySupport.ValidateFileStatePermission(rev.State.Enumeration);
                }
                rev.SetWorkflowState(state.ID);

                RepositoryTransaction trans = RepositoryTransaction.CreateTransaction(this, TransactionType.ChangeState, state.ID, Entity.NodeID, transactionProperties, rev.Entity.RevisionID);
                SetLastTransaction(trans);
            }
            else
            {
                _entity.StateID = state.ID;
                _entity.Save();
            }
        }

        /// <summary>
        /// Record that the current item was renamed
        /// </summary>
        public void Rename(int nodeID, VaultItem transactionProperties)
        {
            // The transaction keeps the current state and carries the new node ID;
            // SetLastTransaction moves the item to that node only if the transaction's revision is
            // the head.
            RepositoryTransaction trans = RepositoryTransaction.CreateTransaction(this, TransactionType.Rename, Entity.StateID, nodeID, transactionProperties, null);
            if (trans == null)
            {
                throw new VaultException(String.Format(Properties.Resources.ErrorTransactionNotCreated, Location.Path), VaultException.Code.TransactionCreateFailed);
            }

            SetLastTransaction(trans);
        }

        /// <summary>
        /// Creates or reuses the item at path and adds this item's head content and preview as a
        /// new revision there, keeping the state and leaving the target unlocked.
        /// </summary>
        public RepositoryItem Copy(string path, VaultItem transactionProperties)
        {
            RepositoryItem item = GetItem(_cn, path, true);
            if (item == null)
            {
                throw new VaultException(
                    String.Format(Properties.Resources.ErrorItemNotFound, path),
                    VaultException.Code.FileNotFound);
            }

            RepositoryRevision rev = HeadRevision;
            if (rev == null)
            {
                throw new VaultException(
                    Properties.Resources.ErrorRevisionNotFound,
                    VaultException.Code.RevisionNotFound);
            }

            // Int32.MinValue is turned into null so the copy keeps its current state instead of
            // failing the state lookup.
            int? stateID = _entity.StateID == Int32.MinValue ? (int?)null : _entity.StateID;
            item.AddRevision(rev.Bytes, transactionProperties, rev.PreviewBytes, stateID, false);

            return item;
        }

        public void RecordTransaction(TransactionType type, VaultItem transactionProperties, int? revisionID = null)
        {
            RepositoryTransaction trans = RepositoryTransaction.CreateTransaction(this, type, Entity.StateID, Entity.NodeID, transactionProperties, revisionID);
            if (trans == null)
            {
                throw new VaultException(String.Format(Properties.Resources.ErrorTransactionNotCreated, Location.Path), VaultException.Code.TransactionCreateFailed);
            }

            SetLastTransaction(trans);
        }

        /// <summary>
        /// Get a revision at a specific point.
        /// </summary>
        public RepositoryRevision GetRevision(int revisionNumber)
        {
            return RepositoryRevision.GetRevision(this, revisionNumber);
        }

        /// <summary>
        /// Get a transaction at a specific point.
        /// </summary>
        public RepositoryTransaction GetTransaction(int transactionNumber)
        {
            return RepositoryTransaction.GetTransaction(this, transactionNumber);
        }

        /// <summary>
        /// Rollback the item to a specific revision.
        /// </summary>
        public RepositoryRevision Rollback(int revisionNumber, VaultItem transactionProperties)
        {
            Location.EnforceLock();

            // Revision history will be changing if draft is disabled 
            EnableDraft(false);

            // A null revision leaves the head unchanged and is returned as is.
            RepositoryRevision revision = RepositoryRevision.Rollback(this, revisionNumber, true, transactionProperties);

            if (revision != null)
            {
                SetHeadRevision(revision);
            }

            return revision;
        }

        /// <summary>
        /// Get the revision history for the item.
        /// </summary>
        public List<RepositoryRevision> GetRevisionHistory()
        {
            return RepositoryRevision.GetHistory(this);
        }

        /// <summary>
        /// Get the transaction history for a file.
        /// </summary>
        public List<RepositoryTransaction> GetTransactionHistory()
        {
            return RepositoryTransaction.GetHistory(this);
        }

        /// <summary>
        /// Get the last published revision by searching for a revision in the
        /// Published workflow state if such a state exists.
        /// </summary>
        public RepositoryRevision GetLastPublishedRevision()
        {
            // Starts at the head and walks back through parents. If no Published state exists the
            // head is returned unchanged; if none is published the walk ends at null.
            RepositoryRevision revision = RepositoryRevision.GetRevision(this, -1);

            Workflow wf = new Workflow();
            if (wf.HasPublishedWorkflowState)
            {
                while (revision != null)
                {
                    if (WorkflowSupport.IsStatePublished(revision.State))
                    {
                        break;
                    }

                    revision = revision.Parent;
                }
            }

            return revision;
        }

        /// <summary>
        /// Gets either the head or last published revision depending on the current user and state.
        /// In cases where there is no last published the head revision may null.
        /// </summary>
        /// <returns>Null if the head revision is not accessible and no allowed revision was found.</returns>
        public RepositoryRevision GetLastAllowedRevision()
        {
            // Modify permission sees the head; published-only permission sees the last published
            // revision; anyone else gets null.
            bool hasModifyFilesPermission = WorkflowSupport.HasPotentialModifyFilesPermission();
            if (hasModifyFilesPermission)
            {
                return RepositoryRevision.GetRevision(this, -1);
            }
            else if (WorkflowSupport.HasPotentialOpenPublishedPermission())
            {
                return GetLastPublishedRevision();
            }

            return null;
        }

        /// <summary>
        /// Enable/disable draft revision for item.
        /// </summary>
        public void EnableDraft(bool enable)
        {
            RepositoryRevision.EnableDraft(this, enable);
        }

        /// <summary>
        /// Check if the item is in draft mode.
        /// </summary>
        public bool IsInDraft()
        {
            return RepositoryRevision.IsDraftEnabled(this);
        }

        #region Private Methods

        /// <summary>
        /// Records the node even when no item is found, so a later create saves the item at that
        /// node.
        /// </summary>
        private bool FindAt(RepositoryNode node)
        {
            _location = node;

            _entity.NodeID = node.Entity.NodeID;
            _entity.Find(ItemEntity.Field.NodeID);

            return _entity.ItemID != Int32.MinValue;
        }

        private void SetHeadRevision(RepositoryRevision revision)
        {
            if (revision != null)
            {
                

                // Creation time is taken from the first revision's transaction only; later
                // revisions keep it.
                if (_entity.HeadRevisionID == null)
                {
                    _entity.CreatedDateTime = revision.Transaction.Entity.TransactionDateTime;
                }

                _entity.HeadRevisionID = revision.Entity.RevisionID;
                _entity.LastTransactionID = revision.Transaction.Entity.TransactionID;

                if (_entity.NodeID != revision.Transaction.Entity.NodeID)
                {
                    _entity.NodeID = revision.Transaction.Entity.NodeID;
                    // Clears the cached node because it no longer matches NodeID.
                    _location = null;
                }

                _entity.Save();

                _headRevision = revision;
                _lastTransaction = revision.Transaction;

            }
        }

        private void SetLastTransaction(RepositoryTransaction transaction)
        {
            if (transaction != null)
            {
                _entity.LastTransactionID = transaction.Entity.TransactionID;

                // Node and state are carried over only for transactions on the head revision, so
                // changes made against older revisions do not move or restate the item.
                if (transaction.Entity.RevisionID == Entity.HeadRevisionID)
                {
                    // If renamed while checked out: change node id.
                    if (_entity.NodeID != transaction.Entity.NodeID)
                    {
                        _entity.NodeID = transaction.Entity.NodeID;
                        _location = null;
                    }

                    // If state changed while checked out then the state changes on check-in.
                    if (_entity.StateID != transaction.Entity.StateID)
                    {
                        _entity.StateID = transaction.Entity.StateID;
                    }
                }

                _entity.Save();

                _lastTransaction = transaction;
            }
        }

        #endregion

        public override string ToString()
        {
            if (_location == null)
            {
                return this.GetType().ToString();
            }

            return _location.Entity.Name;
        }
    }
}
