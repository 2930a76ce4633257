using System;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// An attribute used to decorate a property indicating that the property should not
	/// be treated as a table field when performing SQL operations. Doesn't change the
	/// base behavior of the property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class VaultNonFieldAttribute : Attribute
	{
		#region Construction
		/// <summary>
		/// Marks a property that the SQL mapping skips, such as the metadata properties on
		/// VaultEntity.
		/// </summary>
		public VaultNonFieldAttribute()
		{
		}
		#endregion
	}
}
