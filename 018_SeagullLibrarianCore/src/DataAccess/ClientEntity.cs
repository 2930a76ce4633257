namespace Seagull.Librarian.Core.DataAccess
{	
	/// <summary>
	/// Client Entity for use in database
	/// </summary>
	[VaultTable("LibClients")]
	internal class ClientEntity : GenericEntity<ClientEntity>
	{
		#region Class Fields

		/// <summary>
		/// Every entity must have exactly one property marked as primary key for ID to work.
		/// </summary>
		private int _clientID;
		/// <summary>
		/// Primary key
		/// </summary>
		[VaultPrimaryKey]
		public int ClientID 
		{
			get { return _clientID; }
			set { _clientID = value; }
		}

		private string _domain;
		/// <summary>
		/// Domain
		/// </summary>
		public string Domain 
		{
			get { return _domain; }
			set { _domain = value; }
		}

		private string _ipAddress;
		/// <summary>
		/// IP address of the client at time of entry
		/// </summary>
		public string IPAddress 
		{
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}

		private string _name;
		/// <summary>
		/// Name of the client at time of entry
		/// </summary>
		public string Name 
		{
			get { return _name; }
			set { _name = value; }
		}

		private string _workgroup;
		/// <summary>
		/// Workgroup if workgroup domain used
		/// </summary>
		public string Workgroup 
		{
			get { return _workgroup; }
			set { _workgroup = value; }
		}

		#endregion

		/// <summary>
		/// Public static string constants which refer to the fields in the table
		/// this class represents.
		/// </summary>
		public class Field
		{
			#region Constants

			public const string ClientID = "ClientID";
			public const string Domain = "Domain";
			public const string IPAddress = "IPAddress";
			public const string Name = "Name";
			public const string Workgroup = "Workgroup";
			#endregion
		}
	}
}
