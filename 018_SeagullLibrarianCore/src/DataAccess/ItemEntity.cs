/*
 * Maps one row of LibItems, tying an item to its file node, state, head revision and last
 * transaction through foreign keys.
 */
namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Item Entity to represent items in the Seagull Vault
	/// </summary>
	[VaultTable("LibItems")]
	internal class ItemEntity : GenericEntity<ItemEntity>
	{
		#region Class Fields

		private int _itemID;
		[VaultPrimaryKey]
		public int ItemID
		{
			get { return _itemID; }
			set { _itemID = value; }
		}

		private long _createdDateTime;
		public long CreatedDateTime
		{
			get { return _createdDateTime; }
			set { _createdDateTime = value; }
		}

		/// <summary>
		/// Nullable, so Initialize leaves it untouched, dependency sorting ignores it, and
		/// FindOwner returns null while it is unset.
		/// </summary>
		private int? _headRevisionID;
		[VaultForeignKey(typeof(ItemRevisionEntity))]
		public int? HeadRevisionID
		{
			get { return _headRevisionID; }
			set { _headRevisionID = value; }
		}

		private int? _lastTransactionID;
		[VaultForeignKey(typeof(ItemTransactionEntity))]
		public int? LastTransactionID
		{
			get { return _lastTransactionID; }
			set { _lastTransactionID = value; }
		}

		/// <summary>
		/// Non-nullable foreign keys like this one and StateID are reset to int.MinValue by
		/// Initialize, and they make EntityJanitor order FileNodeEntity and FileStateEntity before
		/// this type.
		/// </summary>
		private int _nodeID;
		[VaultForeignKey(typeof(FileNodeEntity))]
		public int NodeID
		{
			get { return _nodeID; }
			set { _nodeID = value; }
		}

		private int _stateID;
		[VaultForeignKey(typeof(FileStateEntity))]
		public int StateID
		{
			get { return _stateID; }
			set { _stateID = value; }
		}
		#endregion

		#region Constants

		/// <summary>
		/// These names match the property names, because SelectForWhere looks them up in
		/// FieldInfoByName.
		/// </summary>
		public class Field
		{
			public const string ItemID = "ItemID";
			public const string CreatedDateTime = "CreatedDateTime";
			public const string HeadRevisionID = "HeadRevisionID";
			public const string LastTransactionID = "LastTransactionID";
			public const string NodeID = "NodeID";
			public const string StateID = "StateID";
		}
		#endregion
	}
}
