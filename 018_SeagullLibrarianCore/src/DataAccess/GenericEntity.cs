/*
 * Typed wrappers over VaultEntity queries: each instance method passes itself as T to its
 * Connection or to the base lookups, and the static helpers take the connection explicitly.
 */
using System.Collections.Generic;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Typed base class of entities, giving access to typed query helpers.
	/// </summary>
	internal abstract class GenericEntity<T> : VaultEntity where T : VaultEntity, new()
	{
		#region Construction

		protected GenericEntity()
		{
		}

		#endregion

		#region Methods

		public List<T> FindAll(params string[] whereFields)
		{
			// Replaces the current where selection rather than adding to it; with no names given,
			// the selection ends up empty.
			SelectForWhere(whereFields);
			return Connection.FindAll<T>(this as T);
		}

		public List<T> FindAll()
		{
			// Reuses whatever where selection an earlier call left behind.
			return Connection.FindAll<T>(this as T);
		}

		public static T FindByID(VaultConnection cn, int ID)
		{
			return cn.FindByID<T>(ID);
		}

		public static T Create(VaultConnection cn)
		{
			T entity = new T();
			// Sets the primary key and any int foreign keys to int.MinValue before the connection
			// is attached.
			entity.Initialize();
			entity.Connection = cn;
			return entity;
		}

		public int Find(params string[] whereFields)
		{
			SelectForWhere(whereFields);
			return Connection.Find<T>(this as T);
		}

		public int Find()
		{
			return Connection.Find<T>(this as T);
		}

		public T FindParent(string foreignKey)
		{
			return FindOwner<T>(foreignKey);
		}

		public List<T> FindChildren(string foreignKey)
		{
			return FindAssociated<T>(foreignKey);
		}

		public static bool DeleteByID(VaultConnection cn, int ID)
		{
			return cn.DeleteByID<T>(ID);
		}

		#endregion
	}
}
