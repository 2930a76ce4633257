/*
 * Wraps one item revision row and lazily loads what hangs off it: its transaction, user, client,
 * workflow state, content blob, preview and parent or child revision. Static methods locate
 * revisions by item and number, by transaction or by ID. Others batch-load transactions, children
 * and head revisions for lists, caching the results back onto each wrapper. A draft is a revision
 * row whose parent is the item's head and that has no transaction yet. AddRevision and Rollback
 * commit that draft by creating a transaction, storing its ID on the row and making it the item's
 * head.
 */
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Diagnostics;
using Seagull.Librarian.Core.Properties;
using System;
using System.Collections.Generic;

namespace Seagull.Librarian.Core
{
	internal class RepositoryRevision
	{
		#region Constants

		/// <summary>
		/// Sentinel revision number meaning the item's current head rather than a numbered
		/// revision; real revision numbers start at 1.
		/// </summary>
		public const int HeadRevision = -1;

		#endregion Constants

		#region Fields

		private VaultConnection _cn;
		private ItemRevisionEntity _entity;
		private UserEntity _user;
		private ClientEntity _client;
		private FileStateEntity _state;
		private ItemBlobEntity _blob;
		private ItemPreviewEntity _preview;
		private RepositoryItem _item;
		private RepositoryNode _location;
		private RepositoryTransaction _transaction;
		private RepositoryRevision _parent;
		private RepositoryRevision _child;
		/// <summary>
		/// Set once the child lookup has succeeded, so that a null _child means there is no child
		/// and need not be queried again. GetChildRevisions sets it for a whole list at once.
		/// </summary>
		private bool _childQueried;

		#endregion Fields

		#region Properties

		public ItemRevisionEntity Entity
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
				// Resolved from the node recorded on this revision's transaction. Any exception
				// leaves the field null, and the lookup is retried on the next read.
				if (_location == null)
				{
					try
					{
						_location = RepositoryNode.GetFileLocation(_cn, Transaction.Entity.NodeID, false);
					}
					catch { }
				}

				return _location;
			}
		}

		public RepositoryRevision Parent
		{
			get
			{
				if (_parent == null)
				{
					// Only loaded when the row has a ParentRevisionID. GetRevisionByID returns
					// null for a row of another item, and a null result is looked up again on the
					// next read.
					if (_entity.ParentRevisionID != null)
					{
						try
						{
							_parent = GetRevisionByID(_item, _entity.ParentRevisionID.Value);
						}
						catch { }
					}
				}

				return _parent;
			}
		}

		public RepositoryRevision Child
		{
			get
			{
				if (!_childQueried)
				{
					try
					{
						ItemRevisionEntity childRevision = GetChildRevision();
						if (childRevision != null)
							_child = new RepositoryRevision(Item, childRevision);

						// The flag is set only after the query succeeds, so an exception leaves it
						// false and the next read queries again.
						_childQueried = true;
					}
					catch { }
				}

				return _child;
			}
		}

		public ItemBlobEntity Blob
		{
			get
			{
				// A BlobID of int.MinValue (DbSupport.IdentityNone) means the revision has no
				// content, as SaveDraft stores when given null data. In that case both Blob and
				// Bytes return null.
				if (_blob == null && _entity.BlobID != int.MinValue)
				{
					ItemBlobEntity blob = GenericEntity<ItemBlobEntity>.Create(_entity.Connection);
					blob.BlobID = _entity.BlobID;
					blob.Find("BlobID");
					_blob = blob;
				}

				return _blob;
			}
		}

		public ItemPreviewEntity Preview
		{
			get
			{
				// Same rule as Blob: int.MinValue in PreviewID means there is no preview, so
				// Preview and PreviewBytes return null.
				if (_preview == null && _entity.PreviewID != int.MinValue)
				{
					ItemPreviewEntity preview = GenericEntity<ItemPreviewEntity>.Create(_entity.Connection);
					preview.PreviewID = _entity.PreviewID;
					preview.Find("PreviewID");
					_preview = preview;
				}

				return _preview;
			}
		}

		public byte[] Bytes
		{
			get
			{
				ItemBlobEntity blob = Blob;
				if (blob != null)
					return blob.Data;
				else
					return null;
			}
		}

		public byte[] PreviewBytes
		{
			get
			{
				ItemPreviewEntity preview = Preview;
				if (preview != null)
					return preview.Data;
				else
					return null;
			}
		}

		public ClientEntity Client
		{
			get
			{
				// Copied from the transaction and cached; reading Transaction can throw for a row
				// without a TransactionID.
				if (_client == null)
				{
					RepositoryTransaction trans = Transaction;
					if (trans != null)
						_client = trans.Client;
				}

				return _client;
			}
		}

		public UserEntity User
		{
			get
			{
				if (_user == null)
				{
					RepositoryTransaction trans = Transaction;
					if (trans != null)
						_user = trans.User;
				}

				return _user;
			}
		}

		public RepositoryTransaction Transaction
		{
			get
			{
				if (_transaction == null)
				{
					// Reads TransactionID.Value, so a revision without a transaction ID, such as a
					// draft, throws InvalidOperationException here instead of returning null.
					// GetTransactions can prefill this cache in bulk.
					_transaction = RepositoryTransaction.GetTransactionByID(_item, _entity.TransactionID.Value);
				}
				return _transaction;
			}
		}

		public FileStateEntity State
		{
			get
			{
				if (_state == null)
				{
					// Fetched from the connection's entity cache by StateID. A result whose
					// FileStateID is still int.MinValue is treated as not found and not cached, so
					// the next read looks again.
					FileStateEntity state = _entity.Connection.GetCachedEntity<FileStateEntity>(_entity.StateID);
					if (state != null && state.FileStateID != int.MinValue)
						_state = state;
				}
				return _state;
			}
		}

		#endregion Properties

		#region Methods

		public static RepositoryRevision GetRevision(VaultConnection cn, VString path)
		{
			RepositoryRevision revn = null;

			RepositoryItem item = RepositoryItem.GetItem(cn, path.Item, false);
			if (item != null)
			{
				// A path with a revision option picks that number, and any other option resolves
				// to the head. Example: a path carrying revision 3 calls GetRevision(item, 3).
				int revisionNumber = (path.OptionType == VString.VStringOptionType.Revision) ? path.Revision : HeadRevision;
				revn = GetRevision(item, revisionNumber);
			}

			return revn;
		}

		public static RepositoryRevision GetRevision(RepositoryItem item, int revisionNumber)
		{
			RepositoryRevision revn = null;
			revn = new RepositoryRevision(item.Entity.Connection);
			// Find fills the fresh entity; null comes back when the item has no head or no row has
			// that number.
			if (!revn.Find(item, revisionNumber))
				return null;

			return revn;
		}

		public static RepositoryRevision GetRevision(RepositoryTransaction transaction)
		{
			RepositoryRevision revn = null;
			// Walks up the parent chain until it reaches a transaction that is a revision. If
			// there is none, null is returned.
			for (; transaction != null && !transaction.IsRevision; transaction = transaction.Parent) ;
			if (transaction != null)
			{
				revn = new RepositoryRevision(transaction.Entity.Connection);
				if (!revn.Find(transaction))
					return null;
			}

			return revn;
		}

		public static RepositoryRevision GetRevisionByID(RepositoryItem item, int revisionID)
		{
			RepositoryRevision revn = null;
			ItemRevisionEntity entity = GenericEntity<ItemRevisionEntity>.FindByID(item.Entity.Connection, revisionID);
			// A row that exists but belongs to another item is rejected, giving null.
			if (entity != null && entity.ItemID == item.Entity.ItemID)
				revn = new RepositoryRevision(item, entity);

			return revn;
		}

		public static RepositoryRevision AddRevision(RepositoryItem item, byte[] data, VaultItem transactionProperties, byte[] preview)
		{
			// The lock on the item's location is enforced before anything is written. SaveDraft
			// then stores the content or reuses an existing draft row.
			item.Location.EnforceLock();

			RepositoryRevision revn = SaveDraft(item, data, preview);

			// HeadRevision is read here before it is reassigned below. The first revision of an
			// item is recorded as AddChild, and later ones as AddRevision.
			TransactionType tty = (item.HeadRevision == null) ? TransactionType.AddChild : TransactionType.AddRevision;
			RepositoryTransaction trans = RepositoryTransaction.CreateTransaction(item, tty, item.Entity.StateID, item.Entity.NodeID, transactionProperties, revn.Entity.RevisionID);

			// Giving the draft a TransactionID is what commits it, since GetHistory lists only
			// rows that have one. Setting item.HeadRevision last makes this revision the parent of
			// the next draft.
			revn.Entity.StateID = item.Entity.StateID;
			revn.Entity.TransactionID = trans.Entity.TransactionID;
			revn.Entity.LastWriteDateTime = DateTime.Now.ToUniversalTime().Ticks;
			revn.Entity.Save();
			item.HeadRevision = revn;

			return revn;
		}

		public static RepositoryRevision SaveDraft(RepositoryItem item, byte[] data, byte[] preview)
		{
			RepositoryRevision revn = new RepositoryRevision(item.Entity.Connection);
			revn._item = item;

			revn.Entity.ItemID = item.Entity.ItemID;
			// The new row's parent is the current head and its number is the head's plus one, or 1
			// when there is no head. Example: a head at revision 4 yields a row numbered 5 whose
			// ParentRevisionID is revision 4's ID.
			RepositoryRevision existingRevision = item.HeadRevision;
			if (existingRevision == null)
			{
				revn.Entity.RevisionNumber = 1;
			}
			else
			{
				revn.Entity.ParentRevisionID = existingRevision.Entity.RevisionID;
				revn.Entity.RevisionNumber = existingRevision.Entity.RevisionNumber + 1;
			}

			// Looks for an existing row with the same item, parent and number. When one is found,
			// RevisionID is no longer IdentityNone, and its blob and preview rows are reused and
			// overwritten below instead of new ones being added.
			revn.Entity.Find("ItemID", "ParentRevisionID", "RevisionNumber");

			// Null data or a null preview leaves the ID at IdentityNone, which the Blob and
			// Preview getters read as having none.
			int blobID = DbSupport.IdentityNone;
			int previewID = DbSupport.IdentityNone;

			if (data != null)
			{
				ItemBlobEntity blob = GenericEntity<ItemBlobEntity>.Create(item.Entity.Connection);
				if (revn.Entity.RevisionID != DbSupport.IdentityNone)
				{
					blob.BlobID = revn.Entity.BlobID;
					blob.Find("BlobID");
				}
				blob.Data = data;
				blob.Save();
				blobID = blob.BlobID;
			}

			if (preview != null)
			{
				ItemPreviewEntity p = GenericEntity<ItemPreviewEntity>.Create(item.Entity.Connection);
				if (revn.Entity.RevisionID != DbSupport.IdentityNone)
				{
					p.PreviewID = revn.Entity.PreviewID;
					p.Find("PreviewID");
				}
				p.Data = preview;
				p.Save();
				previewID = p.PreviewID;
			}

			revn.Entity.BlobID = blobID;
			// Size is the byte count of the data, or 0 when there is none.
			revn.Entity.Size = (data == null) ? 0 : data.Length;
			revn.Entity.PreviewID = previewID;
			revn.Entity.LastWriteDateTime = DateTime.Now.ToUniversalTime().Ticks;

			// Save returning int.MinValue signals failure, which callers see as null.
			if (revn.Entity.Save() == int.MinValue)
				return null;

			return revn;
		}

		/// <summary>
		/// Enabling saves a draft with no data, so an existing draft's BlobID and PreviewID are
		/// reset to IdentityNone. Disabling deletes the head's child revision together with its
		/// blob and preview rows.
		/// </summary>
		public static void EnableDraft(RepositoryItem item, bool enable)
		{
			if (enable)
				SaveDraft(item, null, null);
			else
				DeleteDraft(item);
		}

		public static bool IsDraftEnabled(RepositoryItem item)
		{
			return (GetDraftRevision(item) != null);
		}

		public static RepositoryRevision Rollback(RepositoryItem item, int revisionNumber, bool preserveCurrentLocation, VaultItem transactionProperties)
		{
			RepositoryRevision currentRevision = item.HeadRevision;
			if (currentRevision == null)
				return null;

			RepositoryRevision revn = null;
			// HeadRevision is never looked up here, so passing it, or an unknown number, throws
			// RevisionNotFound. Naming the current head's own number throws InvalidOperation.
			if (revisionNumber != HeadRevision)
				revn = GetRevision(item, revisionNumber);

			if (revn == null)
				throw new VaultException(Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);

			if (revn.Entity.RevisionNumber == currentRevision.Entity.RevisionNumber)
				throw new VaultException(Resources.ErrorRevisionRollbackInvalid, VaultException.Code.InvalidOperation);

			RepositoryNode location;
			// With preserveCurrentLocation the file stays at its current node. Otherwise it moves
			// back to the node recorded on the target revision's transaction.
			if (preserveCurrentLocation)
			{
				location = item.Location;
			}
			else
			{
				location = RepositoryNode.GetFileLocation(item.Entity.Connection, revn.Transaction.Entity.NodeID, true);
				if (location == null)
					return null;

				// When that node differs from the current one, a visible node holding another item
				// blocks the rollback. Otherwise the target node is locked, the current node
				// hidden and the target unhidden, so the lock check runs before anything moves.
				if (location.Entity.NodeID != item.Location.Entity.NodeID)
				{
					if (location.Entity.IsVisible && location.Item.Entity.ItemID != revn.Entity.ItemID)
						throw new VaultException(String.Format(Resources.ErrorLocationFileExists, location.Entity.Name), VaultException.Code.FileAlreadyExists);

					location.EnforceLock();
					item.Location.Hide();
					location.Unhide();
				}
			}

			string comment = null;
			if (transactionProperties != null && transactionProperties.ContainsKey(VaultItem.Property.Comment))
				comment = transactionProperties.Comment;
			if (String.IsNullOrEmpty(comment))
				comment = revn.Transaction.Entity.Comment;

			// The new head points at the target revision's blob and preview IDs and reuses its
			// size instead of copying the bytes, so both revisions then refer to the same blob
			// row.
			RepositoryRevision newRevision = SaveDraft(item, revn.Entity.BlobID, revn.Entity.Size, revn.Entity.PreviewID);
			// Uses the same commit sequence as AddRevision, but records it as a Rollback
			// transaction at the chosen location's node.
			RepositoryTransaction trans = RepositoryTransaction.CreateTransaction(item, TransactionType.Rollback, item.Entity.StateID, location.Entity.NodeID, transactionProperties, newRevision.Entity.RevisionID);

			newRevision.Entity.StateID = item.Entity.StateID;
			newRevision.Entity.TransactionID = trans.Entity.TransactionID;
			newRevision.Entity.LastWriteDateTime = DateTime.Now.ToUniversalTime().Ticks;
			newRevision.Entity.Save();
			item.HeadRevision = newRevision;

			return newRevision;
		}

		public void Remove()
		{
			// Deletes only the revision row; its blob and preview rows are left in place.
			_entity.Delete("RevisionID");
		}

		public static List<RepositoryRevision> GetHistory(RepositoryItem item)
		{
			List<RepositoryRevision> revisions = new List<RepositoryRevision>();

			ItemRevisionEntity entity = GenericEntity<ItemRevisionEntity>.Create(item.Entity.Connection);
			entity.ItemID = item.Entity.ItemID;
			List<ItemRevisionEntity> entities = entity.FindAll("ItemID");
			if (entities != null)
			{
				foreach (ItemRevisionEntity revision in entities)
				{
					// Rows without a transaction ID, which are drafts, are left out, so the list
					// holds committed revisions in the order FindAll returns them.
					if (revision.TransactionID.HasValue)
						revisions.Add(new RepositoryRevision(item, revision));
				}
			}

			return revisions;
		}

		public void SetWorkflowState(int stateID)
		{
			_entity.StateID = stateID;
			_entity.Save();
		}

		public void Update(byte[] data)
		{
			// Updates size and write time on the row, then overwrites the existing blob's bytes.
			// The revision must already have a blob, because Blob is null otherwise and the
			// assignment below throws.
			_entity.Size = data.Length;
			_entity.LastWriteDateTime = DateTime.Now.ToUniversalTime().Ticks;
			_entity.Save();

			ItemBlobEntity blob = Blob;
			blob.Data = data;
			blob.Save();
		}

		#endregion Methods

		#region Helper Methods

		public static RepositoryRevision GetDraftRevision(RepositoryItem item)
		{
			if (item == null)
				return null;

			// The draft is reached through the head wrapper's Child, which caches the lookup on
			// that wrapper.
			RepositoryRevision h = item.HeadRevision;
			if (h == null)
				return null;

			// If there is a child revision, it is the draft revision, otherwise null.
			return h.Child;
		}

		/// <summary>
		/// Uses the same draft lookup and numbering as the public SaveDraft, but points the row at
		/// existing blob and preview IDs instead of writing content. Rollback uses it to reuse an
		/// older revision's content.
		/// </summary>
		private static RepositoryRevision SaveDraft(RepositoryItem item, int blobID, int size, int previewID)
		{
			RepositoryRevision revn = new RepositoryRevision(item.Entity.Connection);
			revn._item = item;

			revn.Entity.ItemID = item.Entity.ItemID;
			RepositoryRevision existingRevision = item.HeadRevision;
			if (existingRevision == null)
			{
				revn.Entity.RevisionNumber = 1;
			}
			else
			{
				revn.Entity.ParentRevisionID = existingRevision.Entity.RevisionID;
				revn.Entity.RevisionNumber = existingRevision.Entity.RevisionNumber + 1;
			}

			revn.Entity.Find("ItemID", "ParentRevisionID", "RevisionNumber");
			revn.Entity.BlobID = blobID;
			revn.Entity.Size = size;
			revn.Entity.PreviewID = previewID;
			revn.Entity.LastWriteDateTime = DateTime.Now.ToUniversalTime().Ticks;

			if (revn.Entity.Save() == int.MinValue)
				return null;

			return revn;
		}

		private static void DeleteDraft(RepositoryItem item)
		{
			RepositoryRevision revn = GetDraftRevision(item);
			if (revn == null)
				return;

			// The content rows are deleted before the revision row that refers to them.
			ItemBlobEntity blob = revn.Blob;
			if (blob != null)
				blob.Delete("BlobID");

			ItemPreviewEntity preview = revn.Preview;
			if (preview != null)
				preview.Delete("PreviewID");

			revn.Entity.Delete("RevisionID");
		}

		public static List<RepositoryTransaction> GetTransactions(IList<RepositoryRevision> revisions)
		{
			// Only revisions with a transaction ID are sent to the batch query.
			List<RepositoryRevision> withTransactionID = new List<RepositoryRevision>();
			foreach (RepositoryRevision rev in revisions)
			{
				if (rev.Entity.TransactionID != null)
					withTransactionID.Add(rev);
			}
			if (withTransactionID.Count == 0)
				return new List<RepositoryTransaction>();

			List<RepositoryTransaction> transactions = RepositoryTransaction.GetTransactions(withTransactionID);
			for (int i = 0; i < transactions.Count; i++)
			{
				RepositoryTransaction transaction = transactions[i];
				RepositoryRevision rev = withTransactionID[i];
				// Results are matched by position first. When a transaction ID does not match at
				// that position, a linear search on TransactionID finds the owning revision, whose
				// cached _transaction is then set.
				if (rev.Entity.TransactionID != transaction.Entity.TransactionID)
				{
					rev = null;
					foreach (RepositoryRevision temp in withTransactionID)
					{
						if (temp.Entity.TransactionID == transaction.Entity.TransactionID)
						{
							rev = temp;
							break;
						}
					}
				}
				rev._transaction = transaction;
			}
			return transactions;
		}

		public static List<RepositoryRevision> GetChildRevisions(IList<RepositoryRevision> revisions)
		{
			List<RepositoryRevision> children = new List<RepositoryRevision>();
			if (revisions.Count == 0)
				return children;

			// All revisions are assumed to share the first one's connection, and a single query
			// fetches children for every RevisionID.
			VaultConnection cn = revisions[0].Entity.Connection;
			List<object> queryParameters = new List<object>();
			foreach (RepositoryRevision revision in revisions)
				queryParameters.Add(revision.Entity.RevisionID);

			List<ItemRevisionEntity> entities = cn.FindAll<ItemRevisionEntity>("ParentRevisionID", queryParameters);
			if (entities == null)
				return children;

			// entities[i] is paired with revisions[i] and may be null where a revision has no
			// child. When the parent ID does not match, the parent is found by searching the list.
			for (int i = 0; i < entities.Count; i++)
			{
				ItemRevisionEntity child = entities[i];
				if (child != null)
				{
					RepositoryRevision parent = revisions[i];
					if (parent.Entity.RevisionID != child.ParentRevisionID)
					{
						parent = null;
						foreach (RepositoryRevision temp in revisions)
						{
							if (temp.Entity.RevisionID == child.ParentRevisionID)
							{
								parent = temp;
								break;
							}
						}
					}

					RepositoryRevision childRevn = new RepositoryRevision(parent.Item, child);
					children.Add(childRevn);
					parent._child = childRevn;
				}
			}
			// Every input revision is marked as queried, including those with no child, so their
			// Child getter returns null without a further query.
			foreach (RepositoryRevision revision in revisions)
				revision._childQueried = true;

			return children;
		}

		public static List<RepositoryRevision> GetHeadRevisions(IList<RepositoryItem> items)
		{
			List<RepositoryRevision> revisions = new List<RepositoryRevision>();
			if (items.Count == 0)
				return revisions;

			VaultConnection cn = items[0].Entity.Connection;
			List<object> queryParameters = new List<object>();
			foreach (RepositoryItem item in items)
				queryParameters.Add(item.Entity.HeadRevisionID);

			// Queries by each item's HeadRevisionID and pairs rows back to items by position or,
			// failing that, by search. Unlike GetChildRevisions, nothing is cached on the items.
			List<ItemRevisionEntity> entities = cn.FindAll<ItemRevisionEntity>("RevisionID", queryParameters);
			if (entities == null)
				return revisions;

			for (int i = 0; i < entities.Count; i++)
			{
				ItemRevisionEntity revn = entities[i];
				if (revn != null)
				{
					RepositoryItem item = items[i];
					if (item.Entity.HeadRevisionID != revn.RevisionID)
					{
						item = null;
						foreach (RepositoryItem temp in items)
						{
							if (temp.Entity.HeadRevisionID == revn.RevisionID)
							{
								item = temp;
								break;
							}
						}
					}
					RepositoryRevision rev = new RepositoryRevision(item, revn);
					revisions.Add(rev);
				}
			}

			return revisions;
		}

		public static List<RepositoryRevision> GetRevisions(IList<RepositoryTransaction> transactions)
		{
			List<RepositoryRevision> revisions = new List<RepositoryRevision>();
			if (transactions.Count == 0)
				return revisions;

			VaultConnection cn = transactions[0].Entity.Connection;
			List<object> queryParameters = new List<object>();
			foreach (RepositoryTransaction transaction in transactions)
			{
				int revn = transaction.Entity.RevisionID;
				// Duplicate revision IDs are queried once, so two transactions of one revision
				// yield a single wrapper.
				if (!queryParameters.Contains(revn))
					queryParameters.Add(revn);
			}

			List<ItemRevisionEntity> entities = cn.FindAll<ItemRevisionEntity>("RevisionID", queryParameters);
			if (entities == null)
				return revisions;

			// Every wrapper is tied to the first transaction's item, so the list is expected to
			// come from a single item.
			RepositoryItem item = transactions[0].Item;
			foreach (ItemRevisionEntity entity in entities)
			{
				RepositoryRevision rev = new RepositoryRevision(item, entity);
				revisions.Add(rev);
			}

			return revisions;
		}

		/// <summary>
		/// Starts with an empty row on the connection, which Find or SaveDraft fills later.
		/// </summary>
		private RepositoryRevision(VaultConnection cn)
		{
			_cn = cn;
			_entity = GenericEntity<ItemRevisionEntity>.Create(cn);
		}

		/// <summary>
		/// Wraps a row that is already loaded and takes the connection from it.
		/// </summary>
		private RepositoryRevision(RepositoryItem item, ItemRevisionEntity revision)
		{
			_item = item;
			_cn = revision.Connection;
			_entity = revision;
		}

		private ItemRevisionEntity GetChildRevision()
		{
			ItemRevisionEntity childEntity = GenericEntity<ItemRevisionEntity>.Create(_entity.Connection);
			childEntity.ParentRevisionID = _entity.RevisionID;
			// Find returning IdentityNone means no row has this revision as its parent.
			if (childEntity.Find("ParentRevisionID") == DbSupport.IdentityNone)
				return null;

			return childEntity;
		}

		private bool Find(RepositoryItem item, int revisionNumber)
		{
			_item = item;
			// An item with no head has no revisions to find. HeadRevision looks the row up by the
			// head's ID, and any other number by item and number; success means RevisionID has
			// left IdentityNone.
			if (_item.Entity.HeadRevisionID == null)
				return false;

			if (revisionNumber == HeadRevision)
			{
				_entity.RevisionID = _item.Entity.HeadRevisionID.Value;
				_entity.Find("RevisionID");
			}
			else
			{
				_entity.ItemID = _item.Entity.ItemID;
				_entity.RevisionNumber = revisionNumber;
				_entity.Find("ItemID", "RevisionNumber");
			}

			return (_entity.RevisionID != DbSupport.IdentityNone);
		}

		private bool Find(RepositoryTransaction transaction)
		{
			// The transaction is cached even when the lookup fails. A transaction that is not a
			// revision fails at once without a query.
			_transaction = transaction;
			if (!_transaction.IsRevision)
				return false;

			_entity.TransactionID = _transaction.Entity.TransactionID;
			_entity.Find("TransactionID");

			return (_entity.RevisionID != DbSupport.IdentityNone);
		}

		#endregion Helper Methods
	}
}
