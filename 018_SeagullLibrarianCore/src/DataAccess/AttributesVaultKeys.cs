using System;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// An attribute used to decorate a property specifying that the property represents a database key.
	/// Only used as a base class for the derived attributes, PrimaryKey and ForeignKey.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	internal abstract class VaultKeyAttribute : Attribute
	{
		#region Construction
		/// <summary>
		/// Protected so that only the primary and foreign key attributes can be applied.
		/// </summary>
		protected VaultKeyAttribute()
		{
		}
		#endregion
	}

	/// <summary>
	/// An attribute used to decorate a property specifying that the property represents the primary
	/// key of the containing table. 
	/// Can only decorate one property per class. Duplicates are not permitted.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal sealed class VaultPrimaryKeyAttribute : VaultKeyAttribute
	{
		#region Construction
		public VaultPrimaryKeyAttribute()
		{
		}
		#endregion
	}

	/// <summary>
	/// An attribute used to decorate a property specifying that the property represents the foreign
	/// key reference to the table indicated by the PrimaryKeyTable parameter. The type of the primary key of the
	/// foreign table (not the referring table) is expected to be an Integer type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class VaultForeignKeyAttribute : VaultKeyAttribute
	{
		#region Members

		private Type _type;

		#endregion
	
		#region Construction
		/// <summary>
		/// The type names the entity class whose table holds the referenced primary key, not a
		/// column type.
		/// </summary>
		public VaultForeignKeyAttribute(Type type)
		{
			_type = type;
		}
		#endregion

		#region Properties

		/// <summary>
		/// EntityJanitor groups foreign keys by this type to find the rows that may be orphaned.
		/// </summary>
		public Type PrimaryKeyTable { get { return _type; } }
		
		#endregion
	}
}
