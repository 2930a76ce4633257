/*
 * Turns a repository node, revision or change record into a VaultItem, a map from property to
 * value, holding only the properties the caller asked for. Each entry point settles the node and
 * the item, then passes getters for the revision and the change record to the private Build. That
 * Build walks the requested properties once and calls each getter at most once, and only when a
 * requested property needs that source. TryGetValue picks each value and returns false to leave a
 * property out. When it returns true with a null value, the property is kept with null.
 */
using System;
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Builds the vault item that describes a node, a revision or a change record, filling only
	/// the requested properties. Node and item values come from the node and its item; revision
	/// values (Revision, Size, Bytes, State, ...) from the revision; change values (Comment,
	/// ModifiedTime, user, computer, ...) from the change record. A value whose source does not
	/// exist (a folder has no revision) is left out.
	/// </summary>
	internal class VaultItemBuilder
	{
		/// <summary>
		/// The requested properties, in request order; a null argument becomes an empty array, so
		/// Build then returns an empty item.
		/// </summary>
		protected IEnumerable<VaultItem.Property> _requested;

		public VaultItemBuilder(IEnumerable<VaultItem.Property> requested)
		{
			_requested = requested ?? new VaultItem.Property[0];
		}

		#region Static entry points

		/// <summary>
		/// Each static entry point makes a throwaway builder for one call.
		/// </summary>
		public static VaultItem Build(RepositoryNode location, IEnumerable<VaultItem.Property> requested)
		{
			return new VaultItemBuilder(requested).Build(location);
		}

		public static VaultItem Build(RepositoryRevision revision, IEnumerable<VaultItem.Property> requested)
		{
			return new VaultItemBuilder(requested).Build(revision);
		}

		public static VaultItem Build(RepositoryTransaction transaction, IEnumerable<VaultItem.Property> requested)
		{
			return new VaultItemBuilder(requested).Build(transaction);
		}

		#endregion

		#region Builders

		/// <summary>A folder, or a file described by its head revision and last change.</summary>
		public VaultItem Build(RepositoryNode location)
		{
			// A folder gets no item, so its item, revision and change values are all left out.
			RepositoryItem item = location.Entity.IsDirectory ? null : location.Item;
			// The lambdas put off reading the head revision and the last change until a property
			// needs them.
			return Build(location, item,
				() => item == null ? null : item.HeadRevision,
				() => item == null ? null : item.LastTransaction);
		}

		/// <summary>A revision, with the change record that committed it.</summary>
		public VaultItem Build(RepositoryRevision revision)
		{
			RepositoryItem item = revision.Item;
			// Without an item, the revision's own location serves as the node. TransactionID is
			// checked first, so a draft gives null without reading revision.Transaction.
			return Build(item == null ? revision.Location : item.Location, item,
				() => revision,
				() => revision.Entity.TransactionID.HasValue ? revision.Transaction : null);
		}

		/// <summary>A change record, with the revision it refers to.</summary>
		public VaultItem Build(RepositoryTransaction transaction)
		{
			RepositoryItem item = transaction.Item;
			// A change record without its own item borrows the item of its revision.
			if (item == null && transaction.Revision != null)
				item = transaction.Revision.Item;
			return Build(item == null ? transaction.Location : item.Location, item,
				() => transaction.Revision,
				() => transaction);
		}

		private VaultItem Build(RepositoryNode node, RepositoryItem item, Func<RepositoryRevision> getRevision, Func<RepositoryTransaction> getTransaction)
		{
			VaultItem result = new VaultItem();
			RepositoryRevision revision = null;
			RepositoryTransaction transaction = null;
			bool revisionRead = false, transactionRead = false;

			foreach (VaultItem.Property property in _requested)
			{
				// A property asked for twice is filled once, on its first occurrence.
				if (result.ContainsKey(property))
					continue;

				// The flag records the read even when the getter returned null, so a missing
				// source is asked for only once. For example, requesting Revision, Size and State
				// calls getRevision once.
				if (IsRevisionProperty(property) && !revisionRead)
				{
					revision = getRevision();
					revisionRead = true;
				}
				if (IsTransactionProperty(property) && !transactionRead)
				{
					transaction = getTransaction();
					transactionRead = true;
				}

				object value;
				// On false the property stays absent from the result, which is not the same as
				// being present with null.
				if (TryGetValue(property, node, item, revision, transaction, out value))
					result[property] = value;
			}

			return result;
		}

		#endregion

		#region Values

		private static bool IsRevisionProperty(VaultItem.Property property)
		{
			switch (property)
			{
				case VaultItem.Property.Revision:
				case VaultItem.Property.LastWriteTime:
				case VaultItem.Property.Size:
				case VaultItem.Property.Bytes:
				case VaultItem.Property.Preview:
				case VaultItem.Property.State:
				case VaultItem.Property.IsPublished:
				case VaultItem.Property.RevisionTransaction:
					return true;
				default:
					return false;
			}
		}

		private static bool IsTransactionProperty(VaultItem.Property property)
		{
			switch (property)
			{
				case VaultItem.Property.Comment:
				case VaultItem.Property.ModifiedTime:
				case VaultItem.Property.DomainUserName:
				case VaultItem.Property.UserName:
				case VaultItem.Property.UserDisplayName:
				case VaultItem.Property.UserPrincipalName:
				case VaultItem.Property.Computer:
				case VaultItem.Property.Transaction:
				case VaultItem.Property.TransactionID:
				case VaultItem.Property.TransactionType:
				case VaultItem.Property.TransactionPath:
				case VaultItem.Property.Action:
					return true;
				default:
					return false;
			}
		}

		private static bool TryGetValue(VaultItem.Property property, RepositoryNode node, RepositoryItem item,
			RepositoryRevision revision, RepositoryTransaction transaction, out object value)
		{
			value = null;
			// These guards let the revision and change-record cases below use their source without
			// null checks.
			if (IsRevisionProperty(property) && revision == null)
				return false;
			if (IsTransactionProperty(property) && transaction == null)
				return false;

			switch (property)
			{
				// The node
				case VaultItem.Property.Name:
					if (node == null) return false;
					value = node.Entity.Name;
					return true;
				case VaultItem.Property.Path:
					if (node == null) return false;
					value = node.Path;
					return true;
				case VaultItem.Property.IsDirectory:
					if (node == null) return false;
					value = node.Entity.IsDirectory;
					return true;
				case VaultItem.Property.IsDeleted:
					if (node == null) return false;
					value = node.Entity.IsDeleted;
					return true;
				case VaultItem.Property.Locked:
					if (node == null) return false;
					// Locked is true whenever a lock user ID is set, even if the user cannot be
					// found.
					value = node.Entity.LockUserID != null;
					return true;
				case VaultItem.Property.LockedByUser:
					if (node == null || node.Entity.LockUserID == null) return false;
					// The lock user comes from the connection's cache. An unknown ID keeps the
					// property with a null value.
					UserEntity lockUser = node.Entity.Connection.GetCachedEntity<UserEntity>(node.Entity.LockUserID.Value);
					value = lockUser == null ? null : lockUser.DomainUserName;
					return true;
				case VaultItem.Property.ConnectionString:
					if (node == null) return false;
					value = node.Entity.Connection.DbConnection.ConnectionString;
					return true;

				// The item
				case VaultItem.Property.ItemID:
					if (item == null) return false;
					value = item.Entity.ItemID;
					return true;
				case VaultItem.Property.CreatedTime:
					if (item == null) return false;
					// The stored value is read as UTC ticks and shown in local time.
					value = new DateTime(item.Entity.CreatedDateTime, DateTimeKind.Utc).ToLocalTime();
					return true;
				case VaultItem.Property.HeadRevision:
					// This is the item's head revision number, which can differ from the Revision
					// value of an older revision.
					if (item == null || item.HeadRevision == null) return false;
					value = item.HeadRevision.Entity.RevisionNumber;
					return true;
				case VaultItem.Property.IsInDraft:
					if (item == null) return false;
					value = item.IsInDraft();
					return true;

				// The revision
				case VaultItem.Property.Revision:
					value = revision.Entity.RevisionNumber;
					return true;
				case VaultItem.Property.LastWriteTime:
					value = new DateTime(revision.Entity.LastWriteDateTime, DateTimeKind.Utc).ToLocalTime();
					return true;
				case VaultItem.Property.Size:
					value = revision.Entity.Size;
					return true;
				case VaultItem.Property.Bytes:
					// Open permission on the revision is checked before its content is read.
					SecuritySupport.ValidateOpenPermission(revision);
					value = revision.Bytes;
					return true;
				case VaultItem.Property.Preview:
					value = revision.PreviewBytes;
					return true;
				case VaultItem.Property.State:
					// A revision without a state keeps State with a null value.
					value = revision.State == null ? null : revision.State.Name;
					return true;
				case VaultItem.Property.IsPublished:
					value = WorkflowSupport.IsStatePublished(revision.State);
					return true;
				case VaultItem.Property.RevisionTransaction:
					// A draft revision has no change record, so this property is left out for it.
					if (!revision.Entity.TransactionID.HasValue || revision.Transaction == null) return false;
					value = revision.Transaction.Entity.TransactionNumber;
					return true;

				// The change record
				case VaultItem.Property.Comment:
					value = transaction.Entity.Comment;
					return true;
				case VaultItem.Property.ModifiedTime:
					// The stored ticks are already local time and are not converted, unlike the
					// UTC values above.
					value = new DateTime(transaction.Entity.TransactionTimeLocal, DateTimeKind.Local);
					return true;
				case VaultItem.Property.DomainUserName:
					if (transaction.User == null) return false;
					value = transaction.User.DomainUserName;
					return true;
				case VaultItem.Property.UserName:
					if (transaction.User == null) return false;
					value = transaction.User.UserName;
					return true;
				case VaultItem.Property.UserDisplayName:
					if (transaction.User == null) return false;
					value = transaction.User.DisplayName;
					return true;
				case VaultItem.Property.UserPrincipalName:
					if (transaction.User == null) return false;
					value = transaction.User.UserPrincipalName;
					return true;
				case VaultItem.Property.Computer:
					if (transaction.Client == null) return false;
					value = transaction.Client.Name;
					return true;
				case VaultItem.Property.Transaction:
					value = transaction.Entity.TransactionNumber;
					return true;
				case VaultItem.Property.TransactionID:
					value = transaction.Entity.TransactionID;
					return true;
				case VaultItem.Property.TransactionType:
					value = transaction.TransactionType;
					return true;
				case VaultItem.Property.TransactionPath:
					// The path of the change record's own location, which can differ from the
					// node's Path.
					if (transaction.Location == null) return false;
					value = transaction.Location.Path;
					return true;
				case VaultItem.Property.Action:
					value = transaction.TypeDescription;
					return true;

				// VersionObjectID, SHA and Properties have no column in this vault.
				default:
					// Any property without a case here is left out of the result.
					return false;
			}
		}

		#endregion
	}
}
