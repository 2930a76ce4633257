/*
 * Copies a DataRow's columns onto the matching properties of a VaultEntity, turning DBNull into
 * null. It also defines the int range used for identity values, where int.MinValue marks a row
 * that has no identity.
 */
using System;
using System.Data;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
	internal class DbSupport
	{
		#region Constants

		/// <summary>
		/// The value "-2^31", indicating no identity.
		/// </summary>
		public const int IdentityNone = int.MinValue; // -2^31

		public const int IdentityMin = IdentityNone + 1; // -2^31+1

		public const int IdentityMax = int.MaxValue; // 2^31-1

		#endregion Constants

		#region Public Methods

		/// <summary>
		/// Columns with no entry in the entity's FieldInfoByName map are skipped. A null row leaves
		/// the entity unchanged.
		/// </summary>
		public static void FillEntityFromDataRow(DataRow row, VaultEntity entity)
		{
			if (row == null)
				return;

			foreach (DataColumn column in row.Table.Columns)
			{
				PropertyInfo property = null;
				if (entity.FieldInfoByName.TryGetValue(column.ColumnName, out property))
				{
					object val = GetPropertyValue(property, row[column]);
					property.SetValue(entity, val, null);
				}
			}
		}

		#endregion Public Methods

		#region Helper Methods

		/// <summary>
		/// The PropertyInfo is not consulted; only DBNull is turned into null, and every other
		/// value is returned as it came from the row.
		/// </summary>
		private static object GetPropertyValue(PropertyInfo p, object fieldValue)
		{
			object val = fieldValue;

			if (val.GetType() == typeof(DBNull))
				val = null;

			return val;
		}

		#endregion Helper Methods
	}
}
