namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// The kind of a transaction: a four-letter code (ADDE, CHKI, ...), the resource name of its
	/// display text and that text in English. Rows are added on first use of a code.
	/// </summary>
	[VaultTable("LibActions")]
	internal class ActionEntity : GenericEntity<ActionEntity>
	{
		#region Class Fields

		private int _actionID;
		[VaultPrimaryKey]
		public int ActionID
		{
			get { return _actionID; }
			set { _actionID = value; }
		}

		private string _code;
		public string Code
		{
			get { return _code; }
			set { _code = value; }
		}

		private string _resourceID;
		public string ResourceID
		{
			get { return _resourceID; }
			set { _resourceID = value; }
		}

		private string _description;
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		#endregion

		#region Constants

		public class Field
		{
			public const string ActionID = "ActionID";
			public const string Code = "Code";
			public const string ResourceID = "ResourceID";
			public const string Description = "Description";
		}
		#endregion
	}
}
