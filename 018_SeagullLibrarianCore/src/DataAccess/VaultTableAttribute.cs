using System;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// An attribute used to decorate a class, specifying the name of the table that is mapped
	/// to all properties of the class in the VaultEntity class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class VaultTableAttribute : Attribute
	{
		#region Members

		private string _name;

		#endregion

		#region Construction

		/// <summary>
		/// The name is the database table that the decorated entity class maps to.
		/// </summary>
		public VaultTableAttribute(string name)
		{
			_name = name;
		}

		#endregion

		#region Properties

		public string TableName { get { return _name; } }

		#endregion
	}
}
