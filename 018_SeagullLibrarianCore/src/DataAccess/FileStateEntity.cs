namespace Seagull.Librarian.Core.DataAccess {
	using System;
	using System.Data.Common;

	/// <summary>
	/// Maps to the LibFileStates table; Field holds the column names as they appear in the schema.
	/// </summary>
	[VaultTable("LibFileStates")]
	internal class FileStateEntity : GenericEntity<FileStateEntity> {
		/// <summary>
		/// Only these columns are listed here; AllowOnAddOrCheckIn and DefaultOnAddOrCheckIn have
		/// no entry in Field.
		/// </summary>
		public class Field {
			/// <summary>
			/// Schema name: FileStateID, data type: System.Int32, size: 0. 
			/// </summary>
			public const string FileStateID = "FileStateID";
			/// <summary>
			/// Schema name: Name, data type: System.String, size: 100. 
			/// </summary>
			public const string Name = "Name";
			/// <summary>
			/// Schema name: Enumeration, data type: System.Int32, size: 0. 
			/// </summary>
			public const string Enumeration = "Enumeration";
			/// <summary>
			/// Schema name: SortIndex, data type: System.Int32, size: 0. 
			/// </summary>
			public const string SortIndex = "SortIndex";
			/// <summary>
			/// Schema name: Published, data type: System.Boolean, size: 0. 
			/// </summary>
			public const string Published = "Published";
			/// <summary>
			/// Schema name: AllowedPreviousStates, data type: System.Int64, size: 0. 
			/// </summary>
			public const string AllowedPreviousStates = "AllowedPreviousStates";
		}

		private int _fileStateID;
		/// <summary>
		/// Primary key of the table; the rest of the record is addressed through this value.
		/// </summary>
		[VaultPrimaryKey]
		public int FileStateID {
			get { return _fileStateID; }
			set { _fileStateID = value; }
		}

		private string _name;
		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		private int _enumeration;
		public int Enumeration {
			get { return _enumeration; }
			set { _enumeration = value; }
		}

		private int _sortIndex;
		public int SortIndex {
			get { return _sortIndex; }
			set { _sortIndex = value; }
		}

		private bool _published;
		public bool Published {
			get { return _published; }
			set { _published = value; }
		}

		private bool _allowOnAddOrCheckIn;
		public bool AllowOnAddOrCheckIn {
			get { return _allowOnAddOrCheckIn; }
			set { _allowOnAddOrCheckIn = value; }
		}

		private bool _defaultOnAddOrCheckIn;
		public bool DefaultOnAddOrCheckIn {
			get { return _defaultOnAddOrCheckIn; }
			set { _defaultOnAddOrCheckIn = value; }
		}

		/// <summary>
		/// Declared as long to match the Int64 column, so up to 64 bits are available if it is read
		/// as a set of flags.
		/// </summary>
		private long _allowedPreviousStates;
		public long AllowedPreviousStates {
			get { return _allowedPreviousStates; }
			set { _allowedPreviousStates = value; }
		}
	}
}
