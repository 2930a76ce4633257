namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// One revision of an item: its number, its parent revision, its content (blob) and preview,
	/// the workflow state it carries and the transaction that committed it. A revision without a
	/// transaction is the item's draft.
	/// </summary>
	[VaultTable("LibItemRevisions")]
	internal class ItemRevisionEntity : GenericEntity<ItemRevisionEntity>
	{
		#region Class Fields

		private int _revisionID;
		[VaultPrimaryKey]
		public int RevisionID
		{
			get { return _revisionID; }
			set { _revisionID = value; }
		}

		private int _itemID;
		[VaultForeignKey(typeof(ItemEntity))]
		public int ItemID
		{
			get { return _itemID; }
			set { _itemID = value; }
		}

		private int? _parentRevisionID;
		/// <summary>
		/// Null for the first revision of an item.
		/// </summary>
		[VaultForeignKey(typeof(ItemRevisionEntity))]
		public int? ParentRevisionID
		{
			get { return _parentRevisionID; }
			set { _parentRevisionID = value; }
		}

		private int _revisionNumber;
		public int RevisionNumber
		{
			get { return _revisionNumber; }
			set { _revisionNumber = value; }
		}

		private int _blobID;
		/// <summary>
		/// int.MinValue (DbSupport.IdentityNone) when the revision has no content.
		/// </summary>
		[VaultForeignKey(typeof(ItemBlobEntity))]
		public int BlobID
		{
			get { return _blobID; }
			set { _blobID = value; }
		}

		private int _size;
		public int Size
		{
			get { return _size; }
			set { _size = value; }
		}

		private int _previewID;
		/// <summary>
		/// int.MinValue (DbSupport.IdentityNone) when the revision has no preview.
		/// </summary>
		public int PreviewID
		{
			get { return _previewID; }
			set { _previewID = value; }
		}

		private int _stateID;
		[VaultForeignKey(typeof(FileStateEntity))]
		public int StateID
		{
			get { return _stateID; }
			set { _stateID = value; }
		}

		private int? _transactionID;
		/// <summary>
		/// Null while the revision is a draft.
		/// </summary>
		[VaultForeignKey(typeof(ItemTransactionEntity))]
		public int? TransactionID
		{
			get { return _transactionID; }
			set { _transactionID = value; }
		}

		private long _lastWriteDateTime;
		/// <summary>
		/// UTC ticks of the last write of the revision's content.
		/// </summary>
		public long LastWriteDateTime
		{
			get { return _lastWriteDateTime; }
			set { _lastWriteDateTime = value; }
		}
		#endregion

		#region Constants

		public class Field
		{
			public const string RevisionID = "RevisionID";
			public const string ItemID = "ItemID";
			public const string ParentRevisionID = "ParentRevisionID";
			public const string RevisionNumber = "RevisionNumber";
			public const string BlobID = "BlobID";
			public const string Size = "Size";
			public const string PreviewID = "PreviewID";
			public const string StateID = "StateID";
			public const string TransactionID = "TransactionID";
			public const string LastWriteDateTime = "LastWriteDateTime";
		}
		#endregion
	}
}
