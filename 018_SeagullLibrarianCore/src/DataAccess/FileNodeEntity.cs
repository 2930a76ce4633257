/*
 * Maps one row of the LibFileNodes vault table, a file or folder node, to typed properties backed
 * by plain fields. NodeID is the primary key. ParentID is a foreign key back to this same entity,
 * so nodes form a tree. LockUserID is a nullable foreign key to a user.
 */
using Seagull.Framework;
using Seagull.Librarian.Core;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Entity representing a file or folder in the IDVault.
	/// </summary>
	[VaultTable("LibFileNodes")]
	internal class FileNodeEntity : GenericEntity<FileNodeEntity>
	{
		/// <summary>
		/// Each string constant names its matching property, so a field can be passed by name, as
		/// ItemEntity.Field.NodeID is passed to Find elsewhere.
		/// </summary>
		public class Field
		{
            public const string NodeID = "NodeID";
            public const string IsDeleted = "IsDeleted";
            public const string IsDirectory = "IsDirectory";
            public const string IsVisible = "IsVisible";
            public const string LockUserID = "LockUserID";
            public const string Name = "Name";
            public const string ParentID = "ParentID";
            public const string Permissions = "Permissions";
		}

		private int _nodeID;
		private bool _isDeleted;
        /// <summary>
        /// A new node starts as a visible directory unless a caller clears these flags.
        /// </summary>
        private bool _isDirectory = true;
        private bool _isVisible = true;
		/// <summary>
		/// Null means no user holds the lock.
		/// </summary>
		private int? _lockUserID;
        private string _name;
        private int _parentID;
        private string _permissions;

		[VaultPrimaryKey]
		public int NodeID
		{
			get { return _nodeID; }
			set { _nodeID = value; }
		}

		public bool IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}

		public bool IsDirectory
		{
			get { return _isDirectory; }
			set { _isDirectory = value; }
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

        [VaultForeignKey(typeof(UserEntity))]
		public int? LockUserID
		{
			get { return _lockUserID; }
			set { _lockUserID = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

        [VaultForeignKey(typeof(FileNodeEntity))]
		public int ParentID
		{
			get { return _parentID; }
			set { _parentID = value; }
		}

		public string Permissions
		{
			get { return _permissions; }
			set { _permissions = value; }
		}
	}
}
