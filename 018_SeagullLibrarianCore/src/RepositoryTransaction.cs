/*
 * Wraps one ItemTransactionEntity row and loads its related location, parent, client, user, state,
 * action and revision on first access, caching each in a field. Static methods create a
 * transaction, look one up by number or ID, and list or delete an item's history. Batch helpers
 * fetch many rows with one FindAll by ID list and fill those cached fields. A transaction's type
 * is stored only as an action row keyed by a four-letter code from the static tables, and the
 * TransactionType getter maps the code back. Each new transaction chains to the item's last one by
 * parent ID and takes a number one higher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
    internal class RepositoryTransaction
    {
        /// <summary>
        /// Sentinel for GetTransaction and Find that asks for the item's latest transaction through
        /// its LastTransactionID rather than by number. Stored numbers start at 1, so -1 never
        /// matches one.
        /// </summary>
        public const int LastTransaction = -1;

        /// <summary>
        /// Maps each type to the Code stored on its action row; the TransactionType getter searches
        /// this table in reverse.
        /// </summary>
        private static Dictionary<TransactionType, string> _actionCodes;
        /// <summary>
        /// Resource names stored as ActionEntity.ResourceID and used to fetch an action's
        /// description when its row is first created. Revert maps to "UndoCheckOut", not a name of
        /// its own.
        /// </summary>
        private static Dictionary<TransactionType, string> _actionResourceIDs;

        private VaultConnection _cn;
        /// <summary>
        /// The row every property reads from; the entity fields that follow are caches filled on
        /// first access or by the batch helpers.
        /// </summary>
        private ItemTransactionEntity _entity;
        private UserEntity _user;
        private ClientEntity _client;
        private FileStateEntity _state;
        private ActionEntity _action;

        /// <summary>
        /// Null for transactions built from a revision, so anything that needs the item, such as
        /// Parent, cannot resolve for them.
        /// </summary>
        private RepositoryItem _item;
        private RepositoryNode _location;
        private RepositoryTransaction _parent;
        private RepositoryRevision _revision;

        /// <summary>
        /// The last type matched by the TransactionType getter. If no code matches, it keeps its
        /// previous value, which starts as the enum's default.
        /// </summary>
        private TransactionType _transactionType;

        public ItemTransactionEntity Entity
        {
            get { return _entity; }
        }

        public RepositoryItem Item
        {
            get { return _item; }
        }

        public RepositoryNode Location
        {
            get
            {
                // Resolved once from the row's NodeID. Any exception is swallowed and leaves the
                // field null, so a failed lookup returns null and is tried again on the next read.
                if (_location == null)
                {
                    try
                    {
                        _location = RepositoryNode.GetFileLocation(_cn, _entity.NodeID, false);
                    }
                    catch
                    {
                    }
                }
                return _location;
            }
        }

        public RepositoryTransaction Parent
        {
            get
            {
                // Loads only when a parent ID exists. GetTransactionByID returns null for a
                // missing row or one from another item, and any exception is swallowed. A null
                // result can mean a first transaction, no match or a failure, and it is retried on
                // the next read.
                if (_parent == null && _entity.ParentTransactionID != null)
                {
                    try
                    {
                        _parent = GetTransactionByID(_item, _entity.ParentTransactionID.Value);
                    }
                    catch
                    {
                    }
                }
                return _parent;
            }
        }

        public ClientEntity Client
        {
            get
            {
                // Client, User and State read through the connection's entity cache using the IDs
                // on the row. A null result is not remembered, so it is fetched again the next
                // time.
                if (_client == null)
                    _client = _entity.Connection.GetCachedEntity<ClientEntity>(_entity.ClientID);
                return _client;
            }
        }

        public UserEntity User
        {
            get
            {
                if (_user == null)
                    _user = _entity.Connection.GetCachedEntity<UserEntity>(_entity.UserID);
                return _user;
            }
        }

        public FileStateEntity State
        {
            get
            {
                if (_state == null)
                    _state = _entity.Connection.GetCachedEntity<FileStateEntity>(_entity.StateID);
                return _state;
            }
        }

        public bool IsRevision
        {
            get
            {
                // Only Add, CheckIn and Rollback count as revisions, and every other type returns
                // false. This depends on TransactionType, which queries Action.
                switch (TransactionType)
                {
                    case TransactionType.Add:
                    case TransactionType.CheckIn:
                    case TransactionType.Rollback:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public TransactionType TransactionType
        {
            get
            {
                // Reverse lookup through the code table by the action row's Code. Action is read
                // here without the null check that TypeDescription makes, so a missing action row
                // throws.
                string actionCode = Action.Code;
                foreach (TransactionType t in _actionCodes.Keys)
                {
                    if (_actionCodes[t] == actionCode)
                    {
                        _transactionType = t;
                        break;
                    }
                }
                return _transactionType;
            }
        }

        public string TypeDescription
        {
            get
            {
                ActionEntity action = Action;
                if (action == null)
                {
                    return null;
                }
                // Looks up the localized text for the repository's culture. If that throws, it
                // falls back to the description stored on the action row. A resource that is
                // simply absent makes ResourceManager.GetString return null rather than throw.
                try
                {
                    return Resources.ResourceManager.GetString(action.ResourceID, Repository.CultureInfo);
                }
                catch
                {
                    return action.Description;
                }
            }
        }

        private ActionEntity Action
        {
            get
            {
                // Already set when GetActions filled it for a batch; otherwise loaded once from
                // the connection cache by ActionID.
                if (_action == null)
                    _action = _entity.Connection.GetCachedEntity<ActionEntity>(_entity.ActionID);
                return _action;
            }
        }

        public RepositoryRevision Revision
        {
            get
            {
                // Resolved through RepositoryRevision.GetRevisionByID with this transaction's
                // item. Transactions built from a revision already have _revision set, and
                // GetRevisions fills it for a batch.
                if (_revision == null)
                    _revision = RepositoryRevision.GetRevisionByID(_item, _entity.RevisionID);
                return _revision;
            }
        }

        public static RepositoryTransaction GetTransaction(RepositoryItem item, int transactionNumber)
        {
            RepositoryTransaction transaction = null;

            // Starts from a fresh, empty entity that Find fills in. It returns null when the item
            // has no transactions or no row matches the number.
            transaction = new RepositoryTransaction(item.Entity.Connection);
            if (!transaction.Find(item, transactionNumber))
                return null;

            return transaction;
        }

        public static RepositoryTransaction GetTransactionByID(RepositoryItem item, int transactionID)
        {
            RepositoryTransaction transaction = null;

            // Reads through the connection cache, then refuses a row that belongs to a different
            // item. Both a missing row and a foreign row give null.
            ItemTransactionEntity transactionEntity = item.Entity.Connection.GetCachedEntity<ItemTransactionEntity>(transactionID);
            if (transactionEntity != null && transactionEntity.ItemID == item.Entity.ItemID)
            {
                transaction = new RepositoryTransaction(item, transactionEntity);
            }

            return transaction;
        }

        public static RepositoryTransaction CreateTransaction(RepositoryItem item, TransactionType type, int stateID, int nodeID, VaultItem transactionProperties, int? revisionID)
        {
            RepositoryTransaction transaction = new RepositoryTransaction(item.Entity.Connection);

            transaction.Entity.ItemID = item.Entity.ItemID;
            transaction.Entity.NodeID = nodeID;
            transaction.Entity.StateID = stateID;
            // With no explicit revision the transaction points at the item's current head.
            // HeadRevisionID must then be set, since .Value on a null int? throws
            // InvalidOperationException.
            transaction.Entity.RevisionID = (revisionID != null) ? revisionID.Value : item.Entity.HeadRevisionID.Value;

            // Finds or creates the action row for this type before the comment, times, client and
            // user are filled in from the supplied properties.
            ActionEntity actionEntity = GetActionEntity(item.Entity.Connection, type);
            transaction.Entity.ActionID = actionEntity.ActionID;
            ProcessTransactionProperties(transaction.Entity, transactionProperties, type);

            // Chains onto the item's current last transaction. For example, if the last is number
            // 7 with ID 120, the new one gets parent 120 and number 8; an item with no history
            // gets number 1 and no parent.
            RepositoryTransaction lastTransaction = item.LastTransaction;
            if (lastTransaction == null)
            {
                transaction.Entity.TransactionNumber = 1;
            }
            else
            {
                transaction._parent = lastTransaction;
                transaction.Entity.ParentTransactionID = lastTransaction.Entity.TransactionID;
                transaction.Entity.TransactionNumber = lastTransaction.Entity.TransactionNumber + 1;
            }

            // A Save result of int.MinValue means the row was not stored. The method then returns
            // null and leaves the item's LastTransaction untouched.
            if (transaction.Entity.Save() == int.MinValue)
                return null;

            // The item's pointer is moved only after a successful save, so the next
            // CreateTransaction chains from this row.
            item.LastTransaction = transaction;

            return transaction;
        }

        public static List<RepositoryTransaction> GetHistory(RepositoryItem item)
        {
            // Runs one query for every row with this ItemID and wraps each with the item already
            // set. The list keeps the order FindAll returns, and a null result gives an empty
            // list.
            List<RepositoryTransaction> transactions = new List<RepositoryTransaction>();
            ItemTransactionEntity entity = ItemTransactionEntity.Create(item.Entity.Connection);

            entity.ItemID = item.Entity.ItemID;
            List<ItemTransactionEntity> entities = entity.FindAll("ItemID");
            if (entities != null)
            {
                foreach (ItemTransactionEntity e in entities)
                {
                    transactions.Add(new RepositoryTransaction(item, e));
                }
            }

            return transactions;
        }

        public static void RemoveHistory(RepositoryItem item)
        {
            // A null item is ignored. Otherwise every transaction row of the item is deleted, then
            // every revision row, each list walked from its end to its start.
            if (item == null)
                return;

            ItemTransactionEntity entity = ItemTransactionEntity.Create(item.Entity.Connection);
            entity.ItemID = item.Entity.ItemID;
            List<ItemTransactionEntity> entities = entity.FindAll("ItemID");
            for (int iTransaction = entities.Count - 1; iTransaction >= 0; iTransaction--)
            {
                ItemTransactionEntity e = entities[iTransaction];
                e.Delete("TransactionID");
            }

            // Revisions are removed only after the transactions, which carry a RevisionID, are
            // gone.
            ItemRevisionEntity revEntity = ItemRevisionEntity.Create(item.Entity.Connection);
            revEntity.ItemID = item.Entity.ItemID;
            List<ItemRevisionEntity> revEntities = revEntity.FindAll("ItemID");
            for (int iRevision = revEntities.Count - 1; iRevision >= 0; iRevision--)
            {
                ItemRevisionEntity e = revEntities[iRevision];
                e.Delete("RevisionID");
            }
        }

        public static List<RepositoryTransaction> GetLastTransactions(IList<RepositoryItem> items)
        {
            List<RepositoryTransaction> transactions = new List<RepositoryTransaction>();
            // An empty input returns an empty list at once, which also keeps items[0] below from
            // going out of range.
            if (items.Count == 0)
                return transactions;

            // The first item's connection serves the single query for all items.
            var cn = items[0].Entity.Connection;

            // Get the transaction IDs that we need.
            List<object> transactionIDs = new List<object>();
            foreach (RepositoryItem item in items)
            {
                // IDs are added as they are, so an item without transactions contributes null and
                // duplicates are kept.
                transactionIDs.Add(item.Entity.LastTransactionID);
            }

            // Retrieve the transaction entities.
            List<ItemTransactionEntity> entities = cn.FindAll<ItemTransactionEntity>("TransactionID", transactionIDs);

            // Map the retrieved entities onto the transactions.
            if (entities == null)
                return transactions;

            // Result i is first tried against items[i]; if the IDs differ, the whole list is
            // searched for the item whose LastTransactionID matches. For example, items A (last 5)
            // and B (last 9) with results [9, 5] pair 9 with B and 5 with A. With no match the
            // transaction gets a null item. Null entries are skipped, so the result can be shorter
            // than the input.
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                if (entity != null)
                {
                    RepositoryItem item = items[i];
                    if (item.Entity.LastTransactionID != entity.TransactionID)
                    {
                        item = null;

                        foreach (RepositoryItem matchItem in items)
                        {
                            if (matchItem.Entity.LastTransactionID == entity.TransactionID)
                            {
                                item = matchItem;
                                break;
                            }
                        }
                    }
                    RepositoryTransaction transaction = new RepositoryTransaction(item, entity);
                    transactions.Add(transaction);
                }
            }

            return transactions;
        }

        public static List<RepositoryTransaction> GetTransactions(IList<RepositoryRevision> revisions)
        {
            List<RepositoryTransaction> transactions = new List<RepositoryTransaction>();
            // An empty input returns an empty list and keeps revisions[0] below in range.
            if (revisions.Count == 0)
                return transactions;

            var cn = revisions[0].Entity.Connection;

            // Get the transaction IDs that we need.
            List<object> transactionIDs = new List<object>();
            foreach (RepositoryRevision revision in revisions)
            {
                // Collects the TransactionID recorded on each revision, so the single query below
                // fetches one row per revision.
                transactionIDs.Add(revision.Entity.TransactionID);
            }

            // Retrieve the transaction entities.
            List<ItemTransactionEntity> entities = cn.FindAll<ItemTransactionEntity>("TransactionID", transactionIDs);

            // Map the retrieved entities onto the transactions.
            if (entities == null)
                return transactions;

            // Pairs results with revisions the same way GetLastTransactions pairs them with items,
            // matching on the revision's TransactionID. The results use the revision constructor,
            // so each has _revision set and _item null.
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                if (entity != null)
                {
                    RepositoryRevision revision = revisions[i];
                    if (revision.Entity.TransactionID != entity.TransactionID)
                    {
                        revision = null;

                        foreach (RepositoryRevision matchItem in revisions)
                        {
                            if (matchItem.Entity.TransactionID == entity.TransactionID)
                            {
                                revision = matchItem;
                                break;
                            }
                        }
                    }
                    RepositoryTransaction transaction = new RepositoryTransaction(revision, entity);
                    transactions.Add(transaction);
                }
            }

            return transactions;
        }

        public static List<RepositoryRevision> GetRevisions(IList<RepositoryTransaction> transactions)
        {
            // Fetches the revisions in one batch, then gives each transaction the revision whose
            // RevisionID matches, so a later Revision read needs no query. Transactions with no
            // match keep lazy loading, and the matching costs transactions times revisions
            // comparisons.
            List<RepositoryRevision> revisions = RepositoryRevision.GetRevisions(transactions);

            foreach (RepositoryTransaction transaction in transactions)
            {
                foreach (RepositoryRevision revision in revisions)
                {
                    if (transaction.Entity.RevisionID == revision.Entity.RevisionID)
                    {
                        transaction._revision = revision;
                        break;
                    }
                }
            }

            return revisions;
        }

        public static void GetActions(IList<RepositoryTransaction> transactions)
        {
            // An empty list needs no query and also keeps transactions[0] below in range.
            if (transactions.Count == 0)
                return;

            var cn = transactions[0].Entity.Connection;

            // Get the action IDs that we need.
            List<object> actionIDs = new List<object>();
            foreach (RepositoryTransaction transaction in transactions)
            {
                int actionID = transaction.Entity.ActionID;
                // Each action ID is kept once, since many transactions share few actions; ten
                // check-ins need a single ID. Contains compares the boxed ints by value.
                if (!actionIDs.Contains(actionID))
                    actionIDs.Add(actionID);
            }

            // Retrieve the action entities.
            List<ActionEntity> entities = cn.FindAll<ActionEntity>("ActionID", actionIDs);

            // Map the retrieved entities onto the transactions.
            if (entities == null)
                return;

            // Gives each transaction its matching action. A transaction whose action was not
            // returned keeps loading lazily.
            foreach (RepositoryTransaction transaction in transactions)
            {
                foreach (ActionEntity entity in entities)
                {
                    if (transaction.Entity.ActionID == entity.ActionID)
                    {
                        transaction._action = entity;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Both tables must hold every type passed to CreateTransaction, because GetActionEntity
        /// indexes them directly and a missing key throws KeyNotFoundException.
        /// </summary>
        static RepositoryTransaction()
        {
            _actionCodes = new Dictionary<TransactionType, string>();
            _actionCodes[TransactionType.Add] = "ADDE";
            _actionCodes[TransactionType.Rollback] = "ROLL";
            _actionCodes[TransactionType.Delete] = "DELE";
            _actionCodes[TransactionType.Undelete] = "UNDE";
            _actionCodes[TransactionType.Rename] = "RENA";
            _actionCodes[TransactionType.ChangeState] = "STAT";
            _actionCodes[TransactionType.CheckOut] = "CHKO";
            _actionCodes[TransactionType.CheckIn] = "CHKI";
            _actionCodes[TransactionType.Revert] = "REVE";
            _actionCodes[TransactionType.AddComment] = "COMM";

            _actionResourceIDs = new Dictionary<TransactionType, string>();
            _actionResourceIDs[TransactionType.Add] = "Add";
            _actionResourceIDs[TransactionType.Rollback] = "Rollback";
            _actionResourceIDs[TransactionType.Delete] = "Delete";
            _actionResourceIDs[TransactionType.Undelete] = "Undelete";
            _actionResourceIDs[TransactionType.Rename] = "Rename";
            _actionResourceIDs[TransactionType.ChangeState] = "ChangeState";
            _actionResourceIDs[TransactionType.CheckOut] = "CheckOut";
            _actionResourceIDs[TransactionType.CheckIn] = "CheckIn";
            _actionResourceIDs[TransactionType.Revert] = "UndoCheckOut";
            _actionResourceIDs[TransactionType.AddComment] = "AddComment";
        }

        /// <summary>
        /// An unsaved transaction around a new, empty entity with no item yet; GetTransaction fills
        /// it through Find and CreateTransaction sets its fields.
        /// </summary>
        private RepositoryTransaction(VaultConnection cn)
        {
            _cn = cn;
            _entity = ItemTransactionEntity.Create(cn);
        }

        private RepositoryTransaction(RepositoryItem item, ItemTransactionEntity transaction)
        {
            _item = item;
            _cn = transaction.Connection;
            _entity = transaction;
        }

        /// <summary>
        /// Wraps a row reached from a revision; _item stays null here.
        /// </summary>
        private RepositoryTransaction(RepositoryRevision revision, ItemTransactionEntity transaction)
        {
            _revision = revision;
            _cn = transaction.Connection;
            _entity = transaction;
        }

        private bool Find(RepositoryItem item, int transactionNumber)
        {
            _item = item;
            // An item with no LastTransactionID has no history, so any number fails without a
            // query.
            if (_item.Entity.LastTransactionID == null)
                return false;

            // The LastTransaction sentinel uses the ID stored on the item. Any other number is
            // found by ItemID and TransactionNumber, so 3 finds the item's third transaction.
            if (transactionNumber == LastTransaction)
            {
                _entity.TransactionID = _item.Entity.LastTransactionID.Value;
                _entity.Find("TransactionID");
            }
            else
            {
                _entity.ItemID = _item.Entity.ItemID;
                _entity.TransactionNumber = transactionNumber;
                _entity.Find("ItemID", "TransactionNumber");
            }

            // int.MinValue in TransactionID marks that no row matched.
            return (_entity.TransactionID != int.MinValue);
        }

        private static ActionEntity GetActionEntity(VaultConnection cn, TransactionType type)
        {
            ActionEntity entity = ActionEntity.Create(cn);
            entity.Code = _actionCodes[type];
            entity.Find("Code");
            // If no row has this code yet, the method fills in the resource name and an en-US
            // description and saves the row, so the first use of each type creates its action row.
            if (entity.ActionID == int.MinValue)
            {
                entity.ResourceID = _actionResourceIDs[type];

                // The stored description is always en-US. TypeDescription localizes from
                // ResourceID when read and uses this text only if that lookup throws.
                CultureInfo cultureInfo = new CultureInfo("en-US");
                entity.Description = Resources.ResourceManager.GetString(entity.ResourceID, cultureInfo);
                entity.Save();
            }
            return entity;
        }

        private static void ProcessTransactionProperties(ItemTransactionEntity entity, VaultItem transactionProperties, TransactionType type)
        {
            // Determine values to use
            string comment = null;
            // The defaults are no comment, the current time, and int.MinValue IDs that mean not
            // yet resolved.
            DateTime time = DateTime.Now;
            DateTime utcTime = time.ToUniversalTime();
            int clientID = int.MinValue;
            int userID = int.MinValue;

            if (transactionProperties != null)
            {
                object value;

                // Get comment
                switch (type)
                {
                    // Undelete, CheckOut and Revert never store a comment even when one is
                    // supplied, and every other type reads it.
                    case TransactionType.Undelete:
                    case TransactionType.CheckOut:
                    case TransactionType.Revert:
                        break;

                    default:
                        if (transactionProperties.TryGetValue(VaultItem.Property.Comment, out value))
                        {
                            comment = value as string;
                        }
                        break;
                }

                // Get current or original file time
                if (transactionProperties.TryGetValue(VaultItem.Property.ModifiedTime, out value))
                {
                    // A supplied modified time replaces the clock for both stored times. The cast
                    // throws if the value is not a DateTime, and ToUniversalTime treats a value of
                    // unspecified kind as local.
                    time = (DateTime)value;
                    utcTime = time.ToUniversalTime();
                }

                // Get computer
                if (transactionProperties.TryGetValue(VaultItem.Property.Computer, out value))
                {
                    string computerName = value as string;
                    clientID = RepositorySupport.GetClientID(entity.Connection, computerName);
                }

                // Get user
                if (transactionProperties.TryGetValue(VaultItem.Property.DomainUserName, out value))
                {
                    string domainUserName = value as string;
                    // userName starts as the domain user name and is replaced if a separate user
                    // name is supplied.
                    string userName = value as string;
                    string userPrincipalName = null;
                    string userDisplayName = null;
                    // The user ID is resolved here only when all four values are present: domain
                    // user name, user name, principal name and display name. If any one is
                    // missing, userID stays unresolved and the default lookup below applies.
                    if (transactionProperties.TryGetValue(VaultItem.Property.UserName, out value))
                    {
                        userName = value as string;

                        if (transactionProperties.TryGetValue(VaultItem.Property.UserPrincipalName, out value))
                        {
                            userPrincipalName = value as string;

                            if (transactionProperties.TryGetValue(VaultItem.Property.UserDisplayName, out value))
                            {
                                userDisplayName = value as string;

                                userID = RepositorySupport.GetUserID(entity.Connection, domainUserName, userName, userPrincipalName, userDisplayName);
                            }
                        }
                    }
                }
            }

            // Any ID not resolved from the properties, including every ID when no properties were
            // given, falls back to the parameterless lookups on the connection.
            if (clientID == int.MinValue)
                clientID = RepositorySupport.GetClientID(entity.Connection);
            if (userID == int.MinValue)
                userID = RepositorySupport.GetUserID(entity.Connection);

            entity.Comment = comment;
            // Both fields hold the same moment as ticks, one in UTC and one in local time. For
            // example, 14:00 local at UTC+2 stores 12:00 UTC ticks in TransactionDateTime and
            // 14:00 ticks in TransactionTimeLocal.
            entity.TransactionDateTime = utcTime.Ticks;
            entity.TransactionTimeLocal = time.Ticks;
            entity.ClientID = clientID;
            entity.UserID = userID;
        }
    }
}
